using System;
using System.Windows;
using TelriNia.Licensing;
using TelriNia.Xrm.OrganizationService;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// Starts a power pack: reads its key record from CRM, asks the licence server, and hands the verdict
    /// back on the UI thread. A refusal leaves the pack expired.
    /// </summary>
    public class PowerPackLoader
    {
        public void Load(IPowerPack pack)
        {
            Ask(pack.PowerPackCode, pack.ConfigKey, true, "CheckLicence", (success, message) =>
            {
                pack.PowerPackConfig = new PowerPackConfig { Expired = !success };
                pack.PowerPackLoaded(success, message);
            });
        }

        /// <summary>
        /// Asks the licence and registration server for the request, with the key read from CRM when readKey
        /// is set, and calls answer on the UI thread. A failed read answers with its error.
        /// </summary>
        internal static void Ask(string powerPackCode, ConfigurationEntity config, bool readKey, string request, Action<bool, string> answer)
        {
            if (!readKey)
            {
                Reply(powerPackCode, request, config.POValueValue, null, answer);
                return;
            }
            QueryExpression query = new QueryExpression { EntityName = config.EntityName, ColumnSet = new ColumnSet { Columns = { config.POValue } } };
            query.Criteria.Conditions.Add(new ConditionExpression { AttributeName = config.POName, Operator = ConditionOperator.Equal, Values = { config.PONameValue } });
            IOrganizationService service = ServiceUtility.GetSoapService();
            service.BeginRetrieveMultiple(query, result =>
            {
                string key = config.POValueValue;
                Exception error = null;
                try
                {
                    foreach (Entity record in service.EndRetrieveMultiple(result).Entities)
                        key = record.GetAttributeValue<string>(config.POValue) ?? key;
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                Reply(powerPackCode, request, key, error, answer);
            }, service);
        }

        private static void Reply(string powerPackCode, string request, string key, Exception error, Action<bool, string> answer)
        {
            string message = error == null ? null : ServiceUtility.ConvertToString(error);
            bool success = error == null && LicenceServer.Ask(powerPackCode, request, key, out message);
            Deployment.Current.Dispatcher.BeginInvoke(() => answer(success, message));
        }
    }
}
