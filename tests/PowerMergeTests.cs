using System;
using System.Linq;
using System.Windows;
using Power_Merge.ViewModels;
using TelriNia.Xrm.OrganizationService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PowerMergeTests
    {
        [Fact]
        public void ChoosingAViewFillsTotalRecords()
        {
            Organization.Current = Organization.Load(System.Xml.Linq.XElement.Load("organization.xml"));
            MainViewModel page = new MainViewModel();
            page.SelectedEntityName = "contact";
            Deployment.Current.Dispatcher.WaitIdle();
            page.getSelectedEntitySystemViews(null);
            Deployment.Current.Dispatcher.WaitIdle();
            Console.WriteLine(string.Join(",", page.SystemViewsRecords.Select(v => v.Name)));
            page.SelectedSystemView = page.SystemViewsRecords.First(v => v.Name == "Active Contacts");
            Deployment.Current.Dispatcher.WaitIdle();
            Assert.Equal("6", page.TotalRecords);
        }
    }
}
