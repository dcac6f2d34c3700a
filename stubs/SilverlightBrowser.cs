// Stand-in for the Silverlight plug-in's bridge to its host page (System.Windows.Browser), part of a host
// that does not run on this machine: only what the built code calls. The page's address comes from the
// setting POWERPACK_PAGE_URL (a page on this machine when unset), and its XMLHttpRequest hands each
// request, in process, to the CRM stand-in's REST endpoint.
using System;
using System.Collections.Generic;
using TelriNia.Xrm.OrganizationService;

namespace System.Windows.Browser
{
    public class ScriptObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object GetProperty(string name)
        {
            object value;
            _properties.TryGetValue(name, out value);
            return value;
        }

        public void SetProperty(string name, object value)
        {
            _properties[name] = value;
        }

        public virtual object Invoke(string name, params object[] args)
        {
            throw new InvalidOperationException("The script object has no method '" + name + "'.");
        }
    }

    public static class HtmlPage
    {
        private static readonly HtmlDocument _document = new HtmlDocument();
        private static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlDocument Document
        {
            get { return _document; }
        }

        public static HtmlWindow Window
        {
            get { return _window; }
        }
    }

    public class HtmlDocument : ScriptObject
    {
        public Uri DocumentUri
        {
            get { return new Uri(Environment.GetEnvironmentVariable("POWERPACK_PAGE_URL") ?? "http://localhost/PowerPack/WebResources/new_powermerge.html"); }
        }
    }

    public class HtmlWindow : ScriptObject
    {
        public ScriptObject CreateInstance(string typeName, params object[] args)
        {
            if (typeName == "XMLHttpRequest")
                return new XmlHttpRequest();
            if (typeName == "Object")
                return new ScriptObject();
            throw new InvalidOperationException("The page cannot create a '" + typeName + "'.");
        }
    }

    internal class XmlHttpRequest : ScriptObject
    {
        private string _method;
        private string _url;

        public override object Invoke(string name, params object[] args)
        {
            switch (name)
            {
                case "open":
                    _method = (string)args[0];
                    _url = (string)args[1];
                    return null;
                case "setRequestHeader":
                    return null;
                case "send":
                    string response;
                    int status = Organization.Current.Rest(_method, _url, (string)args[0], out response);
                    SetProperty("status", (double)status);
                    SetProperty("responseText", response);
                    return null;
                default:
                    return base.Invoke(name, args);
            }
        }
    }
}
