/*
 * Finds and merges duplicate records through an organization service. Picking an entity loads its
 * updatable attribute metadata and its active saved views. Picking a view pages through that
 * view's records 5000 at a time, and each page is scanned for duplicates on the checked keys
 * (email, first name, last name, account name) and merged one pair at a time. Every service call
 * is asynchronous, and results are handed to the UI dispatcher. Each merge callback calls
 * MergeDuplicateRecords again, and when a pass finds nothing to merge it requests the next page,
 * so one merge or fetch is in flight at a time. The page index, paging cookie, more-records flag
 * and running totals live in shared fields that selecting a view resets, and property changes are
 * raised on the UI thread for binding.
 */
namespace Power_Merge.ViewModels
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using TelriNia.Xrm.PowerPack;
    using TelriNia.Xrm.OrganizationService;
    using System.Windows;
    using Power_Merge.Utilities;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using AttributeEntry = TelriNia.Xrm.OrganizationService.KeyValuePair<string, object>;
    using AttributeCollection = TelriNia.Xrm.OrganizationService.AttributeCollection;
    #endregion // Using Directives
    /// <summary>
    /// Keeps two record lists that must not be confused. The private entityRecordsCollection holds
    /// every record of the page just fetched and is what merging walks and shrinks. The bound
    /// EntityRecordsCollection holds only the records found to be duplicates on that page and is
    /// what the screen shows.
    /// </summary>
    public class MainViewModel : IPowerPack, IRegistration, INotifyPropertyChanged
    {
        #region DECLARATIONS OR VARIABLES
        #region Variable Decalaration for CRM fetch        
        #region Variables    
        /// <summary>
        /// The last page returned by the view query. Its MoreRecords and PagingCookie decide
        /// whether and from where the next page is fetched.
        /// </summary>
        private EntityCollection entityCollection;
        /// <summary>
        /// Proxy for metadata, view and record queries, created on first use. Merges go through
        /// mergeService, a second proxy that is also created lazily.
        /// </summary>
        private IOrganizationService service = null;
        private IOrganizationService mergeService = null;
        /// <summary>
        /// Every record of the current page. GetSelectedEntityRecords refills it, and
        /// MergeDuplicateRecords removes records from it as they are merged away or found to have
        /// no duplicates.
        /// </summary>
        private ObservableCollection<EntityRecord> entityRecordsCollection = new ObservableCollection<EntityRecord>();
        /// <summary>
        /// One-based number of the next page to request. GetSelectedEntityRecords adds one after
        /// each page, so while a page is processed this is one past that page. A null paging cookie
        /// or the end of the view sets it back to 1.
        /// </summary>
        private int currentPageIndex = 1;
        /// <summary>
        /// Number of merges requested for the current page. It is reset before each page is fetched
        /// and shown in ProgressCountText.
        /// </summary>
        private int mergeFetchCounter = 0;
        #endregion	// Variables
        #region Properties
        /// <summary>
        /// A value of 1 means the view is being read from its start, which also resets the key
        /// checkboxes from the view's fetch XML. The records callback runs the duplicate and merge
        /// chain on any page when this is 2, and not only from page 2 on.
        /// </summary>
        public int retrieveType = 1;
        /// <summary>
        /// Cookie from the last page, passed back so the server continues after it. Null restarts
        /// at page 1.
        /// </summary>
        public string pagingCookie = null;
        /// <summary>
        /// True while the server reports further pages. When it is false,
        /// RetreiveSelectedViewRecords ends the run and reports time and totals instead of
        /// fetching.
        /// </summary>
        public bool moreRecords = false;
        /// <summary>
        /// Subtracted from endTime, which is taken when the last page is done, to report query
        /// execution time.
        /// </summary>
        public DateTime startTime = new DateTime();
        private DateTime endTime = new DateTime();
        /// <summary>
        /// Running count of duplicate records across the pages of a run, shown in
        /// DuplicateCountText. For example, 2 duplicates on one page and 4 on the next give 6.
        /// </summary>
        public int mergeableRecordsCount = 0;
        /// <summary>
        /// Running count of records fetched across the pages of a run. Each loaded page adds its
        /// size, and selecting a view resets it to 0.
        /// </summary>
        public int totalRecordsOf = 0;
        #endregion	// Properties
        #endregion Variable Decalaration for CRM fetch
        #region Variables for PowerPack 

        /// <summary>
        /// Configuration handed over through the PowerPackConfig property. PowerPackLoaded reads
        /// its Expired flag.
        /// </summary>
        private PowerPackConfig _config;
        /// <summary>
        /// Backing delegate for PropertyChanged. The event accessors update it atomically, and
        /// RaisePropertyChanged invokes it.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;


        #region Variables for control enablement

        bool processing = false;
        bool expired = false;
        /// <summary>
        /// Inverted meaning: true means no message is shown. MessageIsVisible returns its negation.
        /// It starts true so the constructor starts loading, and ShowMessage sets it false.
        /// </summary>
        bool isMessageVisible = true;
        /// <summary>
        /// Set by RegistrationResponse on success, so a later expired-config load stops processing
        /// instead of checking in again.
        /// </summary>
        bool isRegistrationResponseSuccess = false;
        string message = "";
        string regProgress = "";

        /// <summary>
        /// Updatable attributes of the selected entity, rebuilt by RetrieveEntityMetadataCallBack.
        /// It is passed into each page query and consulted by CheckAttibuteMetaData to tell lookups
        /// apart.
        /// </summary>
        List<AttributeMetaInfo> allAttributesList = new List<AttributeMetaInfo>();

        #endregion Variables for controlenablement
        #endregion Variables for PowerPack        

        #region Variable Declartion for Merge  

   
        QueryExpression queryExpression = new QueryExpression();
        /// <summary>
        /// When true, loading the views list also selects its first view. The SelectedEntityName
        /// setter clears it, so a new entity leaves the choice to the user.
        /// </summary>
        bool isRefreshRecords = false;
        Visibility m_ProgVisibility = Visibility.Visible;
        int progMinValue = 0;
        int progMaxValue = 10;
        double progCurrentValue = 0;
        /// <summary>
        /// Checked flags choose the keys CheckForDuplicate compares. Enabled flags record whether
        /// the view's fetch XML mentions the key at all. ChangeSyatemViewsValues resets and sets
        /// both.
        /// </summary>
        bool m_IsEmailChecked = false;
        bool m_IsEmailEnabled = false;
        bool m_IsFirstNameChecked = false;
        bool m_IsFirstNameEnabled = false;
        bool m_IsLastNameChecked = false;
        bool m_IsLastNameEnabled = false;
        bool m_IsAccountNameChecked = false;
        bool m_IsAccountNameEnabled = false;

        
        #endregion Variable Declartion for Merge 
        #endregion	// DECLARATIONS OR VARIABLES

        #region PROPERTIES

        #region Properties for support in power pack
        /// <summary>
        /// Hides the progress bar, which also enables the controls, and then starts the power pack
        /// load with Processing on.
        /// </summary>
        public MainViewModel()
        {
            ProgressBarVisibility = Visibility.Collapsed;
            if (isMessageVisible)
            {
                Processing = true;

                // The loader receives this object, which supplies PowerPackCode and ConfigKey and
                // implements the PowerPackLoaded and PowerPackMessage members.
                PowerPackLoader loader = new PowerPackLoader();
                loader.Load(this);
            }
        }

        public string RegProgress
        {
            get
            {
                return regProgress;
            }
            set
            {
                regProgress = value;
                RaisePropertyChanged("RegProgress");
            }
        }
        #endregion Properties for support in power pack

        #region Properties for support in UI        

        private void ShowException(Exception error)
        {
            ShowMessage(ServiceUtility.ConvertToString(error));
        }

        /// <summary>
        /// Marshals to the UI dispatcher, so it can be called from service callback threads. It
        /// stores the text, marks the message as shown and ends processing.
        /// </summary>
        private void ShowMessage(string message)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                isMessageVisible = false;
                this.message = message;
                Processing = false;
                // An empty property name tells bindings that every property may have changed, so
                // Message, MessageIsVisible and Processing all refresh from this one call.
                RaisePropertyChanged("");
            });
        }

        public bool Processing
        {
            get { return processing; }
            set { processing = value; RaisePropertyChanged("Processing"); }
        }

        public bool Expired
        {
            get { return expired; }
            set { expired = value; RaisePropertyChanged("Expired"); }
        }

        public bool MessageIsVisible
        {
            get { return !isMessageVisible; }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged("Message");
            }
        }

        public Visibility ProgVisibility
        {
            get { return m_ProgVisibility; }
            set
            {
                m_ProgVisibility = value;
                RaisePropertyChanged("ProgVisibility");
            }
        }

        public int ProgMinValue
        {
            get { return progMinValue; }
            set
            {
                progMinValue = value;
                RaisePropertyChanged("ProgMinValue");
            }
        }

        public int ProgMaxValue
        {
            get { return progMaxValue; }
            set
            {
                progMaxValue = value;
                RaisePropertyChanged("ProgMaxValue");
            }
        }

        public double ProgCurrentValue
        {
            get { return progCurrentValue; }
            set
            {
                progCurrentValue = value;
                RaisePropertyChanged("ProgCurrentValue");
            }
        }

        public bool IsEmailChecked
        {
            get
            {
                return m_IsEmailChecked;
            }
            set
            {
                m_IsEmailChecked = value;
                RaisePropertyChanged("IsEmailChecked");
            }
        }

        public bool IsEmailEnabled
        {
            get
            {
                return m_IsEmailEnabled;
            }
            set
            {
                m_IsEmailEnabled = value;
                RaisePropertyChanged("IsEmailEnabled");
            }
        }

        public bool IsFirstNameChecked
        {
            get
            {
                return m_IsFirstNameChecked;
            }
            set
            {
                m_IsFirstNameChecked = value;
                RaisePropertyChanged("IsFirstNameChecked");
            }
        }

        public bool IsFirstNameEnabled
        {
            get
            {
                return m_IsFirstNameEnabled;
            }
            set
            {
                m_IsFirstNameEnabled = value;
                RaisePropertyChanged("IsFirstNameEnabled");
            }
        }

        public bool IsLastNameChecked
        {
            get
            {
                return m_IsLastNameChecked;
            }
            set
            {
                m_IsLastNameChecked = value;
                RaisePropertyChanged("IsLastNameChecked");
            }
        }

        public bool IsLastNameEnabled
        {
            get
            {
                return m_IsLastNameEnabled;
            }
            set
            {
                m_IsLastNameEnabled = value;
                RaisePropertyChanged("IsLastNameEnabled");
            }
        }

        public bool IsAccountNameChecked
        {
            get
            {
                return m_IsAccountNameChecked;
            }
            set
            {
                m_IsAccountNameChecked = value;
                RaisePropertyChanged("IsAccountNameChecked");
            }
        }

        public bool IsAccountNameEnabled
        {
            get
            {
                return m_IsAccountNameEnabled;
            }
            set
            {
                m_IsAccountNameEnabled = value;
                RaisePropertyChanged("IsAccountNameEnabled");
            }
        }
        
        #endregion // Properties for support in UI
        #endregion // PROPERTIES

        #region METHODS        
        #region Methods for power pack  

        public string PowerPackCode
        {
            get { return "pm"; }
        }

        /// <summary>
        /// Builds a new description on each read naming the configuration entity, its key column,
        /// and the name and value columns with the values to use for them.
        /// </summary>
        public ConfigurationEntity ConfigKey
        {
            get
            {
                ConfigurationEntity retVal = new ConfigurationEntity();

                retVal.EntityName = "sample_pkconfig";
                retVal.PrimaryKey = "configurationid";
                retVal.POName = "sample_poname";
                retVal.PONameValue = "powerpackkey";
                retVal.POValue = "sample_povalue";
                retVal.POValueValue = "";

                return retVal;
            }
        }

        public PowerPackConfig PowerPackConfig
        {
            get
            {
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        /// <summary>
        /// On failure, processing stops, the expired state is copied from the config and the
        /// message is shown. On success with an expired config, a registration check-in starts
        /// unless a registration already succeeded. On success with a valid config, nothing here
        /// changes Processing.
        /// </summary>
        public void PowerPackLoaded(bool success, string message)
        {
            // check if successful
            if (!success)
            {
                Processing = false;

                Expired = _config.Expired;

                // alert user of failure
                ShowMessage(message);
            }
            else
            {
                if (_config.Expired)
                {
                    if (!isRegistrationResponseSuccess)
                    {
                        // The registration receives this object as IRegistration, and
                        // RegistrationMessage and RegistrationResponse handle its progress text
                        // and result.
                        PowerPackRegistration registration = new PowerPackRegistration(this);
                        registration.CheckIn();
                    }
                    else
                    {
                        Processing = false;

                        Expired = _config.Expired;
                    }
                }
            }
        }               

        public void PowerPackMessage(string message)
        {
            MessageBox.Show("Power Pack Message: " + message);
        }

        #endregion Methods for power pack  

        #region Methods for retrieve of records

        /// <summary>
        /// The getter returns the name lowercased and trimmed, which the "account" and "lead"
        /// comparisons elsewhere rely on. The setter stores the raw value.
        /// </summary>
        public string SelectedEntityName
        {
            get { return _selectedEntityName.ToLower().Trim(); }

            set
            {
                _selectedEntityName = value;
                RaisePropertyChanged("SelectedEntityName");
                isRefreshRecords = false;
                // Selecting an entity starts the chain: metadata first, whose callback then loads
                // the entity's saved views.
                RetrieveEntityMetadata(_selectedEntityName);
            }
        }


        string m_TotalRecordCount = StringResources.StringDecoder.DecodeString(2739);
        public string TotalRecords
        {
            get { return m_TotalRecordCount; }
            set
            {
                m_TotalRecordCount = value;
                RaisePropertyChanged("TotalRecords");
            }
        }

        /// <summary>
        /// Counts the bound duplicate list, not the whole page, and is empty when that list is
        /// empty.
        /// </summary>
        public string RecordCountText
        {
            get
            {
                if (EntityRecordsCollection != null && EntityRecordsCollection.Count > 0)
                    return string.Format("Duplicate records found: {0}", EntityRecordsCollection.Count);
                else
                    return string.Empty;
            }           
        }

        private ObservableCollection<EntityRecord> m_entityRecordsCollection = new ObservableCollection<EntityRecord>();
        public ObservableCollection<EntityRecord> EntityRecordsCollection
        {
            get { return m_entityRecordsCollection; }
            set
            {
                m_entityRecordsCollection = value;
                RaisePropertyChanged("EntityRecordsCollection");
            }
        }


        ObservableCollection<SystemViewsRecord> systemViewsCollection = new ObservableCollection<SystemViewsRecord>();

        public ObservableCollection<SystemViewsRecord> SystemViewsRecords
        {
            get
            {
                return systemViewsCollection;
            }
            set
            {
                systemViewsCollection = value;
                RaisePropertyChanged("SystemViewsRecords");
            }
        }

        private SystemViewsRecord m_SelectedSystemView = new SystemViewsRecord();
        /// <summary>
        /// Selecting a view resets every piece of per-run state before the first fetch. moreRecords
        /// is set true so RetreiveSelectedViewRecords fetches rather than finishing, and the null
        /// cookie restarts paging.
        /// </summary>
        public SystemViewsRecord SelectedSystemView
        {
            get
            {
                return m_SelectedSystemView;
            }
            set
            {
                m_SelectedSystemView = value;
                RaisePropertyChanged("SelectedSystemView");
                currentPageIndex = 1;
                moreRecords = true;
                mergeableRecordsCount = 0;
                TotalRecords = "";
                ProgressCountText = "";
                DuplicateCountText = "";
                totalRecordsOf = 0;
                // retrieveType 1 makes the first fetch also reset the key checkboxes from the
                // newly selected view's fetch XML.
                retrieveType = 1;
                pagingCookie = null;
                RetreiveSelectedViewRecords();
              
            }
        }

        private string _selectedEntityName = string.Empty;


        private Visibility _progressBarVisibility = Visibility.Collapsed;
        /// <summary>
        /// Controls are disabled while the bar is visible and enabled otherwise, so any caller that
        /// shows progress also locks the UI.
        /// </summary>
        public Visibility ProgressBarVisibility
        {
            get
            {
                return _progressBarVisibility;
            }
            set
            {
                _progressBarVisibility = value;
                if(value == Visibility.Visible)
                    IsControlEnabled = false;
                else
                    IsControlEnabled = true;

                RaisePropertyChanged("ProgressBarVisibility");
            }

        }

        private string _progressCountText = "";
        public string ProgressCountText
        {
            get
            {
                return _progressCountText;
            }
            set
            {
                _progressCountText = value;
                RaisePropertyChanged("ProgressCountText");
            }
        }

        private string _dupCountText = "";
        public string DuplicateCountText
        {
            get
            {
                return _dupCountText;
            }
            set
            {
                _dupCountText = value;
                RaisePropertyChanged("DuplicateCountText");
            }
        }

        bool _isControlenabled = true;
        public bool IsControlEnabled
        {
            get
            {
                return _isControlenabled;
            }
            set
            {
                _isControlenabled = value;
                RaisePropertyChanged("IsControlEnabled");
            }
        }

       
        /// <summary>
        /// Gets the system views for selected entity
        /// </summary>
        /// <param name="entityName"></param>
        public void getSelectedEntitySystemViews(string entityName)
        {
            // Builds a query for active saved views matching the entity's type code and sends it.
            // The results arrive in GetSelectedEntitySystemViewsCallBack.
            try
            {
                // Returned type code used to filter views: 1 for account, 4 for lead, and 2 (contact)
                // for any other entity.
                int _ReturnedTypeCode = 2;

                // Nothing is queried until an entity has been selected.
                if (!string.IsNullOrEmpty(SelectedEntityName))
                {
                    if (SelectedEntityName == "account")
                    {
                        _ReturnedTypeCode = 1;
                    }
                    else if (SelectedEntityName == "lead")
                    {
                        _ReturnedTypeCode = 4;
                    }
                    // A null or empty name queries the entity named by SystemViewsHelper and
                    // clears the views list first. A non-empty name appends to the existing list.
                    if (string.IsNullOrEmpty(entityName))
                    {
                        entityName = SystemViewsHelper.EntityName;
                        Deployment.Current.Dispatcher.BeginInvoke(() =>{ SystemViewsRecords.Clear(); });
                    }
                    QueryExpression queryExpression = new QueryExpression
                    {
                        EntityName = entityName,

                        Criteria = new FilterExpression
                        {
                            Conditions =
                        { 
                            new ConditionExpression 
                            {
                                // Query type 0 and state code 0 are the two zero-valued
                                // conditions. Together with the returned type code, they limit
                                // results to the matching type.
                                AttributeName = SystemViewsHelper.fn_Query_Type,
                                Operator = ConditionOperator.Equal,
                                Values = {0}
                            },
                            new ConditionExpression 
                            {
                                AttributeName = SystemViewsHelper.fn_Returned_Type_Code,
                                Operator = ConditionOperator.Equal,
                                Values = {_ReturnedTypeCode}
                            },
                            new ConditionExpression
                            {
                                AttributeName=SystemViewsHelper.fn_State_Code,
                                Operator = ConditionOperator.Equal,
                                Values = {0}
                            }
                        }
                        },
                        ColumnSet = new ColumnSet
                        {
                            Columns = {                               
                                SystemViewsHelper.fn_Name,
                                SystemViewsHelper.fn_Query_Type,
                                SystemViewsHelper.fn_Fetch_XML,
                                SystemViewsHelper.fn_Returned_Type_Code
                                
                            }
                        },
                        Orders =new ObservableCollection<OrderExpression>(){
                        new OrderExpression
                        {
                            // Sorting by name here gives the views list its display order, because
                            // results are appended in the order returned.
                            AttributeName = SystemViewsHelper.fn_Name,
                            OrderType = OrderType.Ascending
                        }
                    }

                    };

                    if (service == null) service = ServiceUtility.GetSoapService();

                    // The proxy is passed as async state so the callback ends the call on the same
                    // instance.
                    service.BeginRetrieveMultiple(queryExpression, GetSelectedEntitySystemViewsCallBack, service);

                }

            }
            catch (System.Exception ex)
            {
                // Failures here happen before any request is sent, so only the message and hiding
                // the progress bar follow.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occured while reteriving link sources,please try again Error: {0}", ex.Message));
                });
                ProgressBarVisibility = Visibility.Collapsed;
            }
           
        }

        /// <summary>
        /// Runs on a service callback thread. It ends the request there and then moves the list
        /// update to the UI thread, because SystemViewsRecords is bound.
        /// </summary>
        void GetSelectedEntitySystemViewsCallBack(IAsyncResult asyncResult)
        {
            try
            {
                IOrganizationService service = (IOrganizationService)asyncResult.AsyncState;
                EntityCollection result = service.EndRetrieveMultiple(asyncResult);

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    GetSelectedEntitySystemViews(result);
                });
             
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occurred while retreiving Entity's systemviews,please try again Error: {0}", ex.Message));
                });
                ProgressBarVisibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Appends each returned view to SystemViewsRecords, skipping any view whose name contains
        /// "duplicate" in any letter case. The progress bar is hidden afterwards even when nothing
        /// came back or an error was shown.
        /// </summary>
        void GetSelectedEntitySystemViews(EntityCollection entityCollection)
        {
            try
            {                
                if (entityCollection != null && entityCollection.Entities.Count > 0)
                {
                    
                    foreach (Entity entity in entityCollection.Entities)
	                {                        
                        SystemViewsRecord systemView = new SystemViewsRecord();
                        systemView.Primary_Id = entity.Id;                       
                        systemView.Name = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(SystemViewsHelper.fn_Name), SystemViewsHelper.fn_Name, entity);
                        systemView.Fetch_XML = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(SystemViewsHelper.fn_Fetch_XML), SystemViewsHelper.fn_Fetch_XML, entity);
                        systemView.Query_Type = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(SystemViewsHelper.fn_Query_Type), SystemViewsHelper.fn_Query_Type, entity); 
                        if (!systemView.Name.ToLower().Trim().Contains("duplicate"))
                        SystemViewsRecords.Add(systemView);
	                }
                    // The first remaining view is selected automatically only when
                    // isRefreshRecords is set, and selecting it starts fetching that view's
                    // records.
                    if (isRefreshRecords && SystemViewsRecords.Count > 0)
                        SelectedSystemView = SystemViewsRecords[0];
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error occurred while fetching system views,please try again Error: {0}", ex.Message));
            }
            ProgressBarVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Retrive the records based on selected view
        /// </summary>
        public void RetreiveSelectedViewRecords()
        {
            // Fetches the next page of the selected view, or ends the run when the previous page
            // was the last one. Its callback decides whether the page is only loaded or also
            // scanned and merged.
            string retrieveQuery = string.Empty;
            try
            {

                // The bound duplicate list is emptied before each page, so it only ever shows the
                // current page's duplicates.
                EntityRecordsCollection.Clear();
                

                if (SelectedSystemView != null)
                {

                    if (!string.IsNullOrEmpty(SelectedSystemView.Fetch_XML))
                    {
                        // The checkboxes are reset from the view's XML only on a fresh read, so
                        // the user's key choices survive the later pages of the same run.
                        if (retrieveType == 1) //If record is retreiving for duplicate first time
                        {
                            ChangeSyatemViewsValues(SelectedSystemView.Fetch_XML);
                        }
                        // Without a cookie, the server cannot continue from a later page, so
                        // paging restarts from the first page.
                        if (pagingCookie == null)
                            currentPageIndex = 1;

                        // Requests pages of 5000 records at currentPageIndex, continuing from the
                        // cookie. It also passes the chosen keys and the updatable attributes, so
                        // the query reflects the current checkbox state.
                        retrieveQuery = XMLUtility.AddPaggingInformation(SelectedSystemView.Fetch_XML, currentPageIndex, 5000, pagingCookie, IsEmailChecked, IsFirstNameChecked,
                        IsLastNameChecked, IsAccountNameChecked, allAttributesList);

                        FetchExpression fetchExpression = new FetchExpression
                        {
                           Query = retrieveQuery
                        };
                         
                        mergeFetchCounter = 0;
                        
                        // The end-of-run branch resets the page index and moreRecords to their
                        // starting values and zeroes the progress. It then reports elapsed hours
                        // and minutes with the record total, and returns without sending a query.
                        if (!moreRecords)
                        {
                            currentPageIndex = 1;
                           
                            moreRecords = true;
                            
                            ProgCurrentValue = 0;
                            endTime = System.DateTime.Now;
                            TimeSpan diff = endTime.Subtract(startTime);                            

                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                ProgressBarVisibility = Visibility.Collapsed;

                            });
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                // Only the Hours and Minutes components are shown. For example, 1
                                // hour 5 minutes 30 seconds prints "1 hours 5 minutes" and drops
                                // the seconds.
                                ProgressCountText = "Query Execution Time: " + diff.Hours + " hours " + diff.Minutes + " minutes Total records=" + totalRecordsOf + " retrieved.";
                            });

                            return;
                            
                        }
                        if (service == null) service = ServiceUtility.GetSoapService();
                        service.BeginRetrieveMultiple(fetchExpression, RetrieveSelectedViewRecordsCallBack, service);

                        // The bar is shown after the request is sent. This also disables the
                        // controls until a later step hides the bar again.
                        ProgressBarVisibility = Visibility.Visible;
                    }
                }
                else
                {
                    ChangeSyatemViewsValues(string.Empty);
                }
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occured while reteriving records,please try again Error: {0}", ex.Message));
                });
            }
        }

        /// <summary>
        /// Stores the page and its paging state, then either just loads it or loads it and runs the
        /// duplicate scan and merge chain on the UI dispatcher.
        /// </summary>
        void RetrieveSelectedViewRecordsCallBack(IAsyncResult asyncResult)
        {
           
            try
            {
                IOrganizationService service = (IOrganizationService)asyncResult.AsyncState;
                entityCollection = service.EndRetrieveMultiple(asyncResult);
                // The cookie is kept only when more pages exist. On the last page, moreRecords
                // becomes false, which makes the next RetreiveSelectedViewRecords call end the
                // run.
                if (entityCollection.MoreRecords)
                {
                    
                    pagingCookie = entityCollection.PagingCookie;
                    moreRecords = true;
                }
                else
                {
                    
                    moreRecords = false;
                }

                // Example: right after a view is selected, currentPageIndex is 1 and retrieveType
                // is 1, so the first page is only loaded. A non-empty page 2 or later goes through
                // load, duplicate scan and merge. An empty later page is only loaded.
                if ((entityCollection.Entities.Count > 0 && currentPageIndex > 1) || (currentPageIndex >= 1 && retrieveType == 2))
                {                  
                    // The page is loaded on this callback thread before anything is queued. The
                    // queued steps then run on the UI thread in the order given: identify
                    // duplicates, size the progress bar to the duplicate count, start it at one
                    // above its minimum, show it, and begin merging.
                    GetSelectedEntityRecords(entityCollection);
                    Deployment.Current.Dispatcher.BeginInvoke(() => { IdentifyDuplicateRecords(); });
                    Deployment.Current.Dispatcher.BeginInvoke(() => { ProgMaxValue = EntityRecordsCollection.Count(); });
                    Deployment.Current.Dispatcher.BeginInvoke(() => { ProgCurrentValue = ProgMinValue + 1; });
                    Deployment.Current.Dispatcher.BeginInvoke(() => { ProgressBarVisibility = Visibility.Visible; });
                    Deployment.Current.Dispatcher.BeginInvoke(() => { MergeDuplicateRecords(); });
                
                }
                else
                {
                    // Loading alone happens on the UI thread. Nothing else is queued after it, so
                    // scanning and merging this page depend on CheckForDuplicateRecords or
                    // MergeDuplicateRecords being called later.
                    Deployment.Current.Dispatcher.BeginInvoke(() => { GetSelectedEntityRecords(entityCollection); });
                   
                }

            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occurred while retreiving record,please try again Error: {0}", ex.Message + "\nInner Exception" + (ex.InnerException != null ? ex.InnerException.ToString() : string.Empty)));
                });
                ProgressBarVisibility = Visibility.Collapsed;

            }

        }


        /// <summary>
        /// Gets the records of the selected view page
        /// </summary>
        /// <param name="entityCollection"></param>
        void GetSelectedEntityRecords(EntityCollection entityCollection)
        {
            try
            {
                // The page list is replaced, not appended to, so duplicates are only ever found
                // within a single page.
                entityRecordsCollection.Clear();
               

                if (entityCollection != null && entityCollection.Entities.Count > 0)
                {
                    foreach (Entity entity in entityCollection.Entities)
                    {
                        EntityRecord EntityCont = new EntityRecord();
                        EntityCont.Primary_Id = entity.Id;
                        EntityCont.First_Name = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(EntityHelper.fn_First_Name), EntityHelper.fn_Last_Name, entity);
                        EntityCont.Last_Name = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(EntityHelper.fn_Last_Name), EntityHelper.fn_Last_Name, entity);
                        EntityCont.Email = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(EntityHelper.fn_Email), EntityHelper.fn_Email, entity);
                        EntityCont.AccountName = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(EntityHelper.fn_AccountName), EntityHelper.fn_AccountName, entity);
                        EntityCont.State_Code = UtilityFunction.GetAttributeValue(entity.GetAttributeValue<object>(EntityHelper.fn_State_Code), EntityHelper.fn_State_Code, entity);

                        // A record without a parent customer gets an empty reference rather than
                        // null, so the Guid.Empty checks in MergeDuplicateRecords can read its Id.
                        if (entity.Attributes.ContainsKey(EntityHelper.fn_Parent_Customer))
                            EntityCont.Parent_Customer = entity.GetAttributeValue<object>(EntityHelper.fn_Parent_Customer) as EntityReference;
                        else
                            EntityCont.Parent_Customer = new EntityReference();

                        // Every attribute except those whose key contains the parent customer name
                        // is kept. These are later compared key by key with the other record of a
                        // pair to build the merge's update content.
                        foreach (var attribute in entity.Attributes)
                        {
                            if (!attribute.Key.Contains(EntityHelper.fn_Parent_Customer))
                            {
                                if (EntityCont.attributeCollection == null)
                                    EntityCont.attributeCollection = new List<AttributeEntry>();
                                EntityCont.attributeCollection.Add(attribute);
                            }
                        }               


                        entityRecordsCollection.Add(EntityCont);


                    }

                   
                    // Example: a first page of 5000 records with more to come shows "5000=>", and
                    // a final page of 1200 then shows "6200".
                    totalRecordsOf = totalRecordsOf + entityRecordsCollection.Count();

                    if (moreRecords)
                    {
                        TotalRecords = totalRecordsOf + "=>";
                     
                    }
                    else
                    {
                      
                        TotalRecords = totalRecordsOf.ToString();
                    }
           

                }

            }

            catch (System.Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occured while fetching records,please try again Error: {0}", ex.Message));
                });
            }

            // These two steps run even after an error or an empty page, so the page index always
            // advances once per loaded page.
            ProgressBarVisibility = Visibility.Collapsed;
            currentPageIndex = currentPageIndex + 1;
        }
        #endregion Methods for retrieve of records
       
        #region Methods for Merge fetch a records
        
        /// <summary>
        /// Recomputes the duplicate list for the current page with the current key checkboxes. The
        /// count restarts from zero, so it is not added to earlier totals.
        /// </summary>
        public void CheckForDuplicateRecords()
        {

            // The button state and duplicate detection run in that order on the UI thread, which
            // owns the bound list of duplicates.
            mergeableRecordsCount = 0;          
            // Both calls are queued on the UI thread in this order, so the progress bar is shown
            // before the scan and hidden again at its end.
            Deployment.Current.Dispatcher.BeginInvoke(() => { ManageMergeButton(); });
            Deployment.Current.Dispatcher.BeginInvoke(() => { IdentifyDuplicateRecords(); });
        
        }

        void ManageMergeButton()
        {

            ProgressBarVisibility = Visibility.Visible;
        }

               

        /// <summary>
        /// Rebuilds the bound duplicate list from the page list. Only records with state code "0"
        /// or "1" are compared, and every record found to share keys with another is added once.
        /// </summary>
        void IdentifyDuplicateRecords()
        {
            try
            {
                
                List<EntityRecord> lstDuplicates;

                if (EntityRecordsCollection.Count > 0)
                {
                    EntityRecordsCollection.Clear();
                }

                // The loop reads the private page list while the cleared list that is filled is
                // the bound one, so the scan does not change what it iterates.
                foreach (EntityRecord tempRecord in entityRecordsCollection)
                {
                    lstDuplicates = new List<EntityRecord>();
                    if (tempRecord.State_Code == "0" ||tempRecord.State_Code=="1")
                    {
                        CheckForDuplicate(ref lstDuplicates, tempRecord);

                        if (lstDuplicates.Count != 0)
                        {
                            // Pairs are found from both sides. When A and B share keys, A's pass
                            // adds A and B, and B's pass adds nothing new, so the count for that
                            // pair is 2.
                            if (!EntityRecordsCollection.Contains(tempRecord))
                                EntityRecordsCollection.Add(tempRecord);

                            foreach (EntityRecord dupRecord in lstDuplicates)
                            {
                                if (!EntityRecordsCollection.Contains(dupRecord))
                                    EntityRecordsCollection.Add(dupRecord);
                            }
                        }
                    }
                }

                // The page's duplicate count is added to the run total rather than replacing it,
                // which is why view selection and CheckForDuplicateRecords reset it to 0.
                mergeableRecordsCount = mergeableRecordsCount + EntityRecordsCollection.Count();
                DuplicateCountText = mergeableRecordsCount.ToString();

                 ProgressBarVisibility = Visibility.Collapsed;

            }
            catch (System.Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occurred while identifying duplicate records,please try again Error: {0}", ex.Message));
                });
            }
            RaisePropertyChanged("MergeEntityText");
        }

        /// <summary>
        /// Email is checked first, then first name, last name and account name. Each later key
        /// narrows the list found so far. A key searches the whole page only when the list is empty
        /// and every earlier key is unchecked. Email is matched ignoring
        /// case; names also ignore surrounding spaces. The record itself is excluded by id, and a
        /// record with an empty value for a key is not matched on it.
        /// </summary>
        private void CheckForDuplicate(ref List<EntityRecord> lstDuplicates, EntityRecord record)
        {
            // Example with email and last name checked: a record whose email matches no other
            // record gets an empty list, and the last-name step does not search the page because
            // email is checked. A record with an empty email skips the email step, and the same
            // rule then leaves its list empty.
            if (IsEmailChecked && !string.IsNullOrEmpty(record.Email))
                lstDuplicates = entityRecordsCollection.Where(e => (e.State_Code == "0" || e.State_Code =="1")
                                                      && !string.IsNullOrEmpty(e.Email)
                                                      && e.Email.ToLower() == record.Email.ToLower()
                                                      && e.Primary_Id != record.Primary_Id
                                                      ).ToList();
            if (IsFirstNameChecked && !string.IsNullOrEmpty(record.First_Name))
            {

                if (lstDuplicates.Count > 0)
                    lstDuplicates = lstDuplicates.Where(e => (e.State_Code == "0" || e.State_Code == "1")
                                                    && !string.IsNullOrEmpty(e.First_Name)
                                                    && e.First_Name.ToLower().Trim() == record.First_Name.ToLower().Trim()
                                                    && e.Primary_Id != record.Primary_Id
                                                    ).ToList();
                else if (!IsEmailChecked)
                    lstDuplicates = entityRecordsCollection.Where(e => (e.State_Code == "0" || e.State_Code == "1")
                                                    && !string.IsNullOrEmpty(e.First_Name)
                                                    && e.First_Name.ToLower().Trim() == record.First_Name.ToLower().Trim()
                                                    && e.Primary_Id != record.Primary_Id
                                                    ).ToList();
            }

            if (IsLastNameChecked && !string.IsNullOrEmpty(record.Last_Name))
            {
                if (lstDuplicates.Count > 0)
                    lstDuplicates = lstDuplicates.Where(e => (e.State_Code == "0" || e.State_Code == "1")
                                         && !string.IsNullOrEmpty(e.Last_Name)
                                         && e.Last_Name.ToLower().Trim() == record.Last_Name.ToLower().Trim()
                                         && e.Primary_Id != record.Primary_Id
                                         ).ToList();
                else if (!IsEmailChecked && !IsFirstNameChecked)
                    lstDuplicates = entityRecordsCollection.Where(e => (e.State_Code == "0" || e.State_Code == "1")
                                         && !string.IsNullOrEmpty(e.Last_Name)
                                         && e.Last_Name.ToLower().Trim() == record.Last_Name.ToLower().Trim()
                                         && e.Primary_Id != record.Primary_Id
                                         ).ToList();
            }

            if (IsAccountNameChecked && !string.IsNullOrEmpty(record.AccountName))
            {
                if (lstDuplicates.Count > 0)
                    lstDuplicates = lstDuplicates.Where(e => (e.State_Code == "0" || e.State_Code == "1")
                                                          && !string.IsNullOrEmpty(e.AccountName)
                                                          && e.AccountName.ToLower().Trim() == record.AccountName.ToLower().Trim()
                                                          && e.Primary_Id != record.Primary_Id
                                                          ).ToList();
                else if (!IsEmailChecked && !IsFirstNameChecked && !IsLastNameChecked)
                    lstDuplicates = entityRecordsCollection.Where(e => (e.State_Code == "0" || e.State_Code == "1")
                                                  && !string.IsNullOrEmpty(e.AccountName)
                                                  && e.AccountName.ToLower().Trim() == record.AccountName.ToLower().Trim()
                                                  && e.Primary_Id != record.Primary_Id
                                                  ).ToList();

            }
        }

        /// <summary>
        /// Performs at most one merge per call. It walks the page list, finds the first record with
        /// an eligible duplicate, sends the merge and returns. DDRecordsMergeCallBack calls this
        /// again, and a pass with no merge asks for the next page.
        /// </summary>
        public void MergeDuplicateRecords()
        {
            bool IsMerge = false;
            
            try
            {
                if (mergeService == null) {
                    mergeService = ServiceUtility.GetSoapService();
                }

                // Size of the bound duplicate list for this page, used only in the progress text.
                int count = EntityRecordsCollection.Count();
                // Collects records that had no duplicates during this pass. After a merge they are
                // dropped from the page list so the next pass does not test them again.
                ObservableCollection<EntityRecord> collection = new ObservableCollection<EntityRecord>();
                
                    foreach (EntityRecord record in entityRecordsCollection)                   
                    {
                        List<EntityRecord> lstDuplicates = new List<EntityRecord>();
                        CheckForDuplicate(ref lstDuplicates, record);

                        if (lstDuplicates.Count != 0)
                        {
                            foreach (EntityRecord dupRecord in lstDuplicates)
                            {
                                // For leads, a pair is merged only when both records have state
                                // code "1". For other entities, a pair is skipped when either
                                // record's state code equals the value from the string decoder.
                                if (SelectedEntityName == "lead")
                                {
                                    if (dupRecord.State_Code != "1" || record.State_Code != "1")
                                        continue;
                                }
                                else
                                {
                                    if (dupRecord.State_Code == StringResources.StringDecoder.DecodeString(2325) || record.State_Code == StringResources.StringDecoder.DecodeString(2325))
                                        continue;
                                }

                                Guid mergerPrimaryId = Guid.Empty;

                                Entity opTarget = new Entity();
                                // Decides which record survives. If the current record has no
                                // parent customer and the duplicate has one, the current record
                                // becomes the subordinate and the duplicate the target. Otherwise
                                // the duplicate is subordinate and the current record is the
                                // target.
                                if (record.Parent_Customer.Id == Guid.Empty && dupRecord.Parent_Customer.Id != Guid.Empty)
                                {
                                    opTarget.LogicalName = SelectedEntityName;
                                    opTarget.Id = record.Primary_Id;
                                    foreach (AttributeEntry opUpdate in record.attributeCollection)
                                    {
                                        // Only attributes the target record lacks are copied into
                                        // the update content. An attribute both records have is
                                        // left as it is on the target.
                                        List<AttributeEntry> value = dupRecord.attributeCollection.Where(e => e.Key == opUpdate.Key).ToList();

                                        if (value.Count == 0)
                                        {
                                            AttributeEntry update = new AttributeEntry();
                                            if (opTarget.Attributes == null) opTarget.Attributes = new AttributeCollection();

                                            // Lookups are copied as a new reference holding only
                                            // Id and LogicalName, and a null lookup is left out.
                                            // Any other attribute is copied as it is.
                                            if (CheckAttibuteMetaData(opUpdate.Key))
                                            {
                                                if (opUpdate.Value != null)
                                                {
                                                    EntityReference Ref = (EntityReference)opUpdate.Value;
                                                    update.Key = opUpdate.Key;
                                                    update.Value = new EntityReference()
                                                    {
                                                        Id = Ref.Id,
                                                        LogicalName = Ref.LogicalName

                                                    };

                                                    opTarget.Attributes.Add(update);
                                                }
                                            }
                                            else
                                            {
                                                opTarget.Attributes.Add(opUpdate);
                                            }
                                            
                                        }
                                    }
                                    // The subordinate leaves the page list at once, so later
                                    // passes neither pair it again nor see it as a duplicate.
                                    entityRecordsCollection.Remove(record);
                                    mergerPrimaryId = dupRecord.Primary_Id;
                                }
                                else
                                {
                                    opTarget.LogicalName = SelectedEntityName;
                                    // The mirror of the branch above, with the duplicate's
                                    // attributes moving onto the current record as target.
                                    opTarget.Id = dupRecord.Primary_Id;
                                    foreach (AttributeEntry opUpdate in dupRecord.attributeCollection)
                                    {
                                        List<AttributeEntry> value = record.attributeCollection.Where(e => e.Key == opUpdate.Key).ToList();

                                        if (value.Count == 0)
                                        {
                                            AttributeEntry update = new AttributeEntry();
                                            if (opTarget.Attributes == null) opTarget.Attributes = new AttributeCollection();

                                            if (CheckAttibuteMetaData(opUpdate.Key))
                                            {
                                                if (opUpdate.Value != null)
                                                {
                                                    EntityReference Ref = (EntityReference)opUpdate.Value;

                                                    update.Key = opUpdate.Key;
                                                    update.Value = new EntityReference()
                                                    {
                                                        Id = Ref.Id,
                                                        LogicalName = Ref.LogicalName
                                                    };
                                                    opTarget.Attributes.Add(update);
                                                }
                                            }
                                            else
                                            {
                                                opTarget.Attributes.Add(opUpdate);
                                            }

                                        }
                                    }
                                    // The subordinate is dropped from the page list before the
                                    // merge is sent.
                                    entityRecordsCollection.Remove(dupRecord);
                                    mergerPrimaryId = record.Primary_Id;
                                }
                                mergeFetchCounter = mergeFetchCounter + 1;
                               
                                // The subordinate's id and attributes travel in opTarget, and
                                // mergerPrimaryId names the surviving record.
                                DoDMerge(mergerPrimaryId, opTarget);

                                ProgCurrentValue = ProgCurrentValue + 1;
                                IsMerge = true;

                                // Only the first eligible duplicate is merged. A duplicate skipped
                                // for its state code lets the loop try the next one.
                                break;

                            }

                            // currentPageIndex - 1 is the page being merged, since loading already
                            // advanced the index. For example, it shows 2 while page 2 is merged.
                            ProgressCountText = mergeFetchCounter + "records have been merged on total" + count + "records on " + (currentPageIndex - 1);

                            // After a merge, the outer loop also stops, so the page list is not
                            // enumerated again after the removals in this pass, and the next pass
                            // starts from the trimmed list.
                            if (IsMerge)
                            {
                                foreach (EntityRecord record1 in collection)
                                {
                                    entityRecordsCollection.Remove(record1);
                                }
                                collection = null;

                                break;
                            }
                        }
                        else
                        {
                            // A record with duplicates whose pairs were all skipped for state is
                            // not collected, so later passes test it again.
                            collection.Add(record);
                        }

                    }

                    // A pass with no merge means the page is done. The bar is hidden and the next
                    // page is requested, or the run ends if no pages remain.
                    if (!IsMerge)
                    {

                        ProgressBarVisibility = Visibility.Collapsed;
                        RetreiveSelectedViewRecords();
                    }

                
            }
            catch (System.Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occured while merging duplicate records,please try again Error: {0}", ex.Message));
                });
            }
            RaisePropertyChanged("MergeEntityText");


        }

       

        /// <summary>
        /// Sends the platform's Merge request. Target names the surviving record, SubordinateId and
        /// UpdateContent come from the subordinate entity, and its attributes are applied to the
        /// target.
        /// </summary>
        private void DoDMerge(Guid mergePrimaryId, Entity entityAttList)
        {

            try
            {
                EntityReference target = new EntityReference();
                target.Id = mergePrimaryId;
                target.LogicalName = entityAttList.LogicalName;
                OrganizationRequest merge = new OrganizationRequest();
                merge.RequestName = "Merge";
                merge["Target"] = target;
                merge["UpdateContent"] = entityAttList;
                merge["SubordinateId"] = entityAttList.Id;
                // Parenting checks are turned off for every merge sent from here.
                merge["PerformParentingChecks"] = false;
                // The merge proxy is passed as async state so the callback ends the call on the
                // same instance.
                mergeService.BeginExecute(merge, DDRecordsMergeCallBack, mergeService);
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occurred while merging record, please try again Error: {0}", ex.Message));
                });
                ProgressBarVisibility = Visibility.Collapsed;

            }

        }

        /// <summary>
        /// Ends the merge request and reports any failure, and then always queues the next merge
        /// pass. The chain therefore continues after a failed merge as well.
        /// </summary>
        void DDRecordsMergeCallBack(IAsyncResult asynchResult)
        {

            try
            {
                IOrganizationService service = (IOrganizationService)asynchResult.AsyncState;
                service.EndExecute(asynchResult);
            }

            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occurred while merging record, please try again Error: {0}", ex.Message + "\nInner Exception" + (ex.InnerException != null ? ex.InnerException.ToString() : string.Empty)));
                });

            }
            Deployment.Current.Dispatcher.BeginInvoke(() => { MergeDuplicateRecords(); });

        }
        #endregion Methods for Merge fetch Records

        #region Methods for properties support

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Adds and removes handlers without locking. Each accessor builds a new combined delegate
        /// and swaps it in only if the field still holds the value it read, and otherwise retries
        /// with the newer value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref _propertyChanged, newHandler, comparand);
                }
                while ((object)handler != (object)comparand);
            }
            remove
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _propertyChanged, newHandler, comparand);
                }
                while ((object)handler != (object)comparand);
            }
        }

        /// <summary>Raises the PropertyChanged event for the named property.</summary>
        /// <param name="propertyName">The name of the changed property.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // Nothing is raised until a handler is attached.
            if (_propertyChanged == null)
                return;

            // raise property changed event on UI thread
            if (Deployment.Current.Dispatcher != null && !Deployment.Current.Dispatcher.CheckAccess())
            {
                // Off the UI thread, the event is queued to the dispatcher, because bound controls
                // must be updated on the UI thread. On the UI thread, it is raised at once.
                Deployment.Current.Dispatcher.BeginInvoke(() => _propertyChanged(this, new PropertyChangedEventArgs(propertyName)));
            }
            else
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #endregion Methods for properties support

        #region Supporting methods for Merge
        /// <summary>
        /// Unchecks and disables all four keys, then enables and checks each key whose attribute
        /// name appears anywhere in the fetch XML text. An empty string leaves all four off.
        /// </summary>
        void ChangeSyatemViewsValues(string strFetch)
        {

            IsEmailChecked = false;
            IsEmailEnabled = false;
            IsFirstNameChecked = false;
            IsFirstNameEnabled = false;
            IsLastNameChecked = false;
            IsLastNameEnabled = false;
            IsAccountNameEnabled = false;
            IsAccountNameChecked = false;

            string strParameter = string.Empty;

            if (strFetch.Contains(EntityHelper.fn_Email))
            {
                IsEmailEnabled = true;
                strParameter = strParameter + "Email,";
            }
            if (strFetch.Contains(EntityHelper.fn_First_Name))
            {
                IsFirstNameEnabled = true;
                strParameter = strParameter + "First,";
            }
            if (strFetch.Contains(EntityHelper.fn_Last_Name))
            {
                IsLastNameEnabled = true;
                strParameter = strParameter + "Last,";
            }
            // The account name must appear wrapped in single quotes, as an XML attribute value, to
            // count. The other three keys match any occurrence of their name.
            if (strFetch.Contains("'" + EntityHelper.fn_AccountName + "'"))
            {
                IsAccountNameEnabled = true;
                strParameter = strParameter + "Account,";
            }
            
            // Example: XML mentioning email and last name gives "Email,Last,", which splits into
            // "Email", "Last" and a trailing empty entry. The empty entry falls to the default
            // case, and only those two keys are checked.
            string[] parameterArray = strParameter.Split(',');
            for (int i = 0; i < parameterArray.Length; i++)
            {
                switch (parameterArray[i])
                {
                    case "Email":
                        IsEmailChecked = true;
                        break;
                    case "First":
                        IsFirstNameChecked = true;
                        break;
                    case "Last":
                        IsLastNameChecked = true;
                        break;
                    case "Account":
                        IsAccountNameChecked = true;
                        break;
                    default:
                        break;

                }
            }

        }

        /// <summary>
        /// Requests the entity's attribute metadata through a request whose name and parameter keys
        /// come from the string decoder. The values passed are the attribute filter, the lowercased
        /// entity name, an empty Guid and true. The progress bar stays on until the views load.
        /// </summary>
        private void RetrieveEntityMetadata(string entityName)
        {
            try
            {
                OrganizationRequest request = new OrganizationRequest();
                request.RequestName = StringResources.StringDecoder.DecodeString(2596);
                request[StringResources.StringDecoder.DecodeString(2625)] = EntityFilters.Attributes;
                request[StringResources.StringDecoder.DecodeString(2652)] = entityName.ToLower();
                request[StringResources.StringDecoder.DecodeString(2675)] = Guid.Empty;
                request[StringResources.StringDecoder.DecodeString(2696)] = true;
                if (service == null)
                {
                    service = ServiceUtility.GetSoapService();
                }
                ProgressBarVisibility = Visibility.Visible;
                service.BeginExecute(request, RetrieveEntityMetadataCallBack, service);
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occurred while retrieving entity metadata,please try again Error: {0}", ex.Message));
                });
                ProgressBarVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the first result as the entity's metadata and rebuilds allAttributesList from it.
        /// It then loads the views, so the attribute list is ready before any view's records can be
        /// fetched.
        /// </summary>
        void RetrieveEntityMetadataCallBack(IAsyncResult asyncResult)
        {
            try
            {
                OrganizationResponse response = ((IOrganizationService)asyncResult.AsyncState).EndExecute(asyncResult);
                EntityMetadata entityMetadata = (EntityMetadata)response.Results[0].Value;
                allAttributesList.Clear();

                foreach (AttributeMetadata attribute in entityMetadata.Attributes)
                {
                    // IsValidForUpdate is nullable, so attributes where it is null are left out as
                    // well as those where it is false.
                    if (attribute.IsValidForUpdate == true)
                    {
                        AttributeMetaInfo attributeInfo = new AttributeMetaInfo();
                        attributeInfo.attributename = attribute.LogicalName;
                        attributeInfo.attributetype = attribute.AttributeType;
                        allAttributesList.Add(attributeInfo);
                    }
                }

                // A null name makes getSelectedEntitySystemViews clear the views list and query
                // the entity named by SystemViewsHelper.
                getSelectedEntitySystemViews(null);
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(string.Format("Error occurred while retrieving entity metadata,please try again Error: {0}", ex.Message));
                });
                ProgressBarVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when the name is in the updatable attribute list with the lookup type.
        /// MergeDuplicateRecords uses this to rebuild lookup values as fresh references.
        /// </summary>
        bool CheckAttibuteMetaData(string strAttribute)
        {
            List<AttributeMetaInfo> aList;
            bool retVal = false;
            aList = allAttributesList.Where(e => e.attributename == strAttribute && e.attributetype == AttributeTypeCode.Lookup ).ToList();

            if (aList.Count > 0)
                retVal = true;

             return retVal;
        }

        /// <summary>
        /// Registration progress text is shown through the bound RegProgress property.
        /// </summary>
        public void RegistrationMessage(string message)
        {
            RegProgress = message;
        }

        /// <summary>
        /// A failed registration shows its message. A success only sets the flag that
        /// PowerPackLoaded checks on an expired config.
        /// </summary>
        public void RegistrationResponse(bool success, string message)
        {
            if (!success)
            {
                // alert user of failure
                ShowMessage(message);
            }
            else
            {
                // log registration for this power pack
                isRegistrationResponseSuccess = true;
            }
        }
        
        #endregion
        #endregion	// METHODS

    }
}
