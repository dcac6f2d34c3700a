// The host's part on this machine: loads an organization into the CRM stand-in, creates each page's view
// model as that page does when it loads, lets the UI thread finish, and prints what each page then shows
// (the message boxes print as they are shown).
using System;
using System.Windows;
using System.Xml.Linq;
using Power_Merge.ViewModels;
using TelriNia.Xrm.OrganizationService;
using TelriNia.Xrm.PowerPack.PowerMergeConfiguration;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Organization.Current = Organization.Load(XElement.Load(args.Length > 0 ? args[0] : "stubs/organization.xml"));
            MainViewModel powerMerge = new MainViewModel();
            PowerMergeConfigurationViewModel configuration = new PowerMergeConfigurationViewModel();
            configuration.RetrieveRegistration();
            Deployment.Current.Dispatcher.WaitIdle();
            Console.WriteLine("Power Merge: Expired = {0}; Message = {1}", powerMerge.Expired, powerMerge.Message);
            Console.WriteLine("Configuration: {0}; Progress = {1}", configuration.Status, configuration.Progress);
        }
    }
}
