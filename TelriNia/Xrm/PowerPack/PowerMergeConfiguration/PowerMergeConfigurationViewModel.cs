/*
 * View model that connects the configuration page to a PowerPackRegistration and to the CRM OData
 * service. The registration calls back through IRegistration to report progress and results.
 * Status changes on the registration are passed on as changes to this model's Status. The setup
 * part loads each configuration record whose name has the setting prefix into SetupProperties,
 * keeping the loaded value in OValue, and SaveSetup writes back only the values that differ from
 * it. All errors end in a dispatched message box that also clears IsBusy.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Text;
using System.Collections.ObjectModel;
using System.Json;
using System.Windows.Browser;
using TelriNia.Xrm.PowerPack.Service;

namespace TelriNia.Xrm.PowerPack.PowerMergeConfiguration
{
    //ViewModel for PowerMergeConfiguration
    public class PowerMergeConfigurationViewModel : INotifyPropertyChanged, IRegistration
    {
        #region "Private Variables"
        /// <summary>
        /// RetrieveSetup shows only records whose name begins with this prefix.
        /// </summary>
        private const string _sSettingPrefix = "setup_"; 
        private PowerPackRegistration _oRegistration;

        
        private string _sProgress = "";
        private ObservableCollection<PropertyItem> _SetupProperties = new ObservableCollection<PropertyItem>();
        private bool _isBusy = false;

        #endregion

        public PowerMergeConfigurationViewModel()
        {
            _oRegistration = new PowerPackRegistration(this);
            _oRegistration.CrmLoginRequired = false;
            // This handler passes the registration's Status changes on to this model's own Status
            // binding.
            _oRegistration.PropertyChanged += new PropertyChangedEventHandler(_oRegistration_PropertyChanged);
        }

        #region "Public Binding Properties"   
        public string Progress
        {
            get { return _sProgress; }
            set { _sProgress = value; RaisePropertyChanged("Progress"); }
        }

        public PowerPackRegistration Registration
        {
            get { return _oRegistration; }     
        }

        /// <summary>
        /// The payment section depends on ActionIsBuy only while the service is inactive or on
        /// trial. In every other case it is shown.
        /// </summary>
        public bool ShowPaymentSection
        {
           get
            {
                return (_oRegistration.Status == RegistrationStatus.InactiveService || _oRegistration.Trial) ? 
                    _oRegistration.ActionIsBuy : true;
            }
        }

        public string Status
        {
            // The result is the prefix followed by the enum's text.
            get { return "Status: " + _oRegistration.Status; }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }



       

        /// <summary>
        /// List of the different setup/configuration properties for the PowerPack
        /// </summary>
        public ObservableCollection<PropertyItem> SetupProperties
        {
            get { return _SetupProperties; }
            set { _SetupProperties = value; RaisePropertyChanged("SetupProperties"); }
        }
       

        #endregion

        #region "INotifyPropertyChanged"
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region "Public Methods"

        public string PowerPackCode
        {
            get { return "PowerMergeConfiguration"; }
        }

        /// <summary>
        /// A new key is built on every read. RetrieveSetup reads the entity, the name, value and id
        /// fields from it, while SavePropertyToCRM writes to the same entity and value field by
        /// literal name, so the two must be changed together.
        /// </summary>
        public ConfigurationEntity ConfigKey
        {
            get { ConfigurationEntity objKey = new ConfigurationEntity();
                objKey.EntityName = "new_poconfiguration"; 
                objKey.PrimaryKey = "new_poconfigurationId";
                objKey.POName = "new_name";
                objKey.PONameValue = "PowerMergeConfiguration";
                objKey.POValue = "new_pomark";
                objKey.POValueValue = "";
                return objKey;
            }
        }


        public void RegistrationMessage(string message)
        {
            Progress = message;
        }

        public void RegistrationResponse(bool success, string message)
        {
            // An empty property name tells bindings that every property may have changed.
            this.RaisePropertyChanged("");
            if (!success)
            {
                MessageBox.Show(message);
            }
        }

        public void RetrieveRegistration()
        {
            _oRegistration.Retrieve();
        }
        
        public void Submit()
        {
            _oRegistration.Submit();
        }

        public void Unsubscribe()
        {
            _oRegistration.Unsubscribe();
        }

        /// <summary>
        /// Lists the setup values: the records of ConfigKey's entity whose name starts with the setting
        /// prefix, each with its value as last saved.
        /// </summary>
        public void RetrieveSetup()
        {
            try
            {
                IsBusy = true;
                ConfigurationEntity key = ConfigKey;
                // The call is synchronous, and its result carries success, status and responseText
                // as script properties.
                ScriptObject objSO = CrmODataService.RetrieveMultipleSync(key.EntityName);
                if (!(bool)objSO.GetProperty("success"))
                {
                    DisplayError((string)objSO.GetProperty("status"), (string)objSO.GetProperty("responseText"));
                    // DisplayError ends in DisplayMessage, which clears IsBusy, so returning early
                    // here does not leave the page busy.
                    return;
                }
                // The list is cleared only after a successful fetch, so a failed fetch leaves the
                // earlier values on screen.
                _SetupProperties.Clear();
                foreach (JsonObject record in (JsonArray)JsonValue.Parse((string)objSO.GetProperty("responseText"))["value"])
                {
                    string name = (string)record[key.POName];
                    if (name.StartsWith(_sSettingPrefix))
                    {
                        JsonValue value;
                        // A record without the value field leaves value null, which
                        // GetTextFromJSONObject turns into "".
                        record.TryGetValue(key.POValue, out value);
                        string text = GetTextFromJSONObject(value);
                        // The id is read under the lowercased key, new_poconfigurationid. OValue
                        // keeps the loaded text so that SavePropertyToCRM can detect edits.
                        _SetupProperties.Add(new PropertyItem { Id = new Guid((string)record[key.PrimaryKey.ToLower()]), Name = name, Value = text, OValue = text });
                    }
                }
                // On the exception path DisplayException clears IsBusy instead.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                DisplayException(ex);
            }
        }

        public void SaveSetup()
        {
                       
            try
            {
                IsBusy = true;
                // An exception stops the loop, so the properties after it are not saved in this
                // pass.
                foreach (PropertyItem oProp in _SetupProperties)
                {
                    // A failed update shows its error without throwing, and the loop goes on to
                    // the next property.
                    SavePropertyToCRM(oProp);
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                DisplayException(ex);
            }
        }
        #endregion

        #region "Private Methods"
        private void _oRegistration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty name means all of the registration's properties changed.
            if (e.PropertyName == "Status" || e.PropertyName == "")
            {
                this.RaisePropertyChanged("Status");
            }
        }
       
        private void SavePropertyToCRM(PropertyItem oProp)
        {
            // Unchanged values are skipped, so no request is sent for them.
            if (!oProp.Value.Equals(oProp.OValue))
                {
                    JsonObject update = new JsonObject();
                    update["new_pomark"] = oProp.Value;

                    string objJson = update.ToString();                  
                    
                    ScriptObject objSO = CrmODataService.UpdateSync(oProp.Id.ToString(), "new_poconfiguration", objJson);

                    string status = (string)objSO.GetProperty("status");
                    string response = (string)objSO.GetProperty("responseText");
                    bool success = (bool)objSO.GetProperty("success");

                    if (success)
                    {
                        // The baseline moves only on success, so a failed value still counts as
                        // changed and is sent again on the next save.
                        oProp.OValue = oProp.Value;
                    }                    
                    else
                    {
                        DisplayError(status, response);
                    }
                }            
        }

        /// <summary>
        /// Null and arrays give "". Strings give their raw text, and numbers and booleans give
        /// their JSON text, so 5 gives "5" and true gives "true". Objects typed as an entity
        /// collection or a string collection give the text of their "value" member by these same
        /// rules. Any other object gives "".
        /// </summary>
        private string GetTextFromJSONObject(JsonValue JSON)
        {
            string Result = "";
            if (JSON != null)
            {
                if (JSON.JsonType == JsonType.Array) // Make blank
                {
                    Result = "";
                }
                else
                {
                    if (JSON.JsonType == JsonType.String) // Extract the Text from the result object
                    {
                        Result = (string)JSON;
                    }
                    else
                    {
                        if (JSON.JsonType == JsonType.Number || JSON.JsonType == JsonType.Boolean) // Extract the Text from the result object
                        {
                            Result = JSON.ToString();
                        }
                        else
                        {
                            if (JSON.JsonType == JsonType.Object)
                            {
                                if ((string)JSON["@odata"]["type"] == "#Microsoft.Dynamics.CRM.EntityCollection")
                                {
                                    Result = GetTextFromJSONObject(JSON["value"]);
                                }
                                else
                                {
                                    if ((string)JSON["@odata"]["type"] == "#Collection(Edm.String)")
                                    {
                                        Result = GetTextFromJSONObject(JSON["value"]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Status is parsed as JSON and the text at error.responseText.value is appended as
        /// Details. If any step of that path fails to parse or cast, the raw status is appended
        /// instead; a status of "Bad Request" gives "&lt;message&gt; Response: Bad Request".
        /// </summary>
        private void DisplayError(string status, string message)
        {
            try
            {
                JsonObject error = (JsonObject)JsonValue.Parse(status);
                error = (JsonObject)error["error"];
                if (error != null)
                {
                    error = (JsonObject)error["responseText"];
                    if (error != null)
                    {
                        JsonValue detail = error["value"];
                        if (detail != null)
                        {
                            message = message + " Details: " + (string)detail;
                        }
                    }
                }
            }
            catch
            {
                message = message + " Response: " + status;
            }
            DisplayMessage(message);
        }

        /// <summary>
        /// The loop walks the inner-exception chain, writing each message and stack trace on its
        /// own lines. Every entry after the first is prefixed with "InnerException: ".
        /// </summary>
        private void DisplayException(Exception ex)
        {
            string msg = "";
            StringBuilder sb = new StringBuilder();

            while (null != ex)
            {
                sb.Append(msg);
                sb.AppendLine(ex.Message);
                sb.AppendLine(ex.StackTrace);
                msg = "InnerException: ";

                ex = ex.InnerException;
            }
            DisplayMessage(sb.ToString());
        }

        private void DisplayMessage(string msg)
        {
            //dispatch to the main UI thread
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                IsBusy = false;
                MessageBox.Show(msg, "Exception", MessageBoxButton.OK);
            });
        }
        #endregion
    }
}
