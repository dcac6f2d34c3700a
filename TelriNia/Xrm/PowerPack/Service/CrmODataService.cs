using System;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack.Service
{
    /// <summary>
    /// Synchronous calls to the Web API of the organization that the page belongs to (the page's address
    /// up to /WebResources/), through the page's XMLHttpRequest. Each returns a script object with status
    /// (the HTTP status as text), responseText and success.
    /// </summary>
    public static class CrmODataService
    {
        /// <summary>GET of every record of the entity.</summary>
        public static ScriptObject RetrieveMultipleSync(string entityName)
        {
            return Send("GET", entityName + "s", null);
        }

        /// <summary>PATCH of one record with the JSON's attributes.</summary>
        public static ScriptObject UpdateSync(string id, string entityName, string json)
        {
            return Send("PATCH", entityName + "s(" + id + ")", json);
        }

        private static ScriptObject Send(string method, string path, string json)
        {
            string page = HtmlPage.Document.DocumentUri.AbsoluteUri;
            string organization = page.Substring(0, page.IndexOf("/WebResources/", StringComparison.OrdinalIgnoreCase));
            ScriptObject request = HtmlPage.Window.CreateInstance("XMLHttpRequest");
            request.Invoke("open", method, organization + "/api/data/v8.0/" + path, false);
            request.Invoke("setRequestHeader", "Accept", "application/json");
            request.Invoke("setRequestHeader", "Content-Type", "application/json; charset=utf-8");
            request.Invoke("setRequestHeader", "OData-Version", "4.0");
            request.Invoke("send", json);
            double status = (double)request.GetProperty("status");
            ScriptObject result = HtmlPage.Window.CreateInstance("Object");
            result.SetProperty("status", status.ToString());
            result.SetProperty("responseText", request.GetProperty("responseText"));
            result.SetProperty("success", status >= 200 && status < 300);
            return result;
        }
    }
}
