/*
 * Code-behind for the configuration page. It creates the view model, binds the main grid to it and
 * starts loading the registration. It then passes button clicks to the view model and reloads the
 * setup values whenever the Settings tab is chosen.
 */
using System.Windows;
using System.Windows.Controls;
using TelriNia.Prirator.CRM.UserControls;

namespace TelriNia.Xrm.PowerPack.PowerMergeConfiguration
{
    public partial class MainPage : UserControl
    {
        PowerMergeConfigurationViewModel _vm;
        public MainPage()
        {
            this.InitializeComponent();
            _vm = new PowerMergeConfigurationViewModel();
            // The DataContext is set before loading starts, so the bindings pick up the changes
            // that the load reports.
            this.MainGrid.DataContext = _vm;
            _vm.RetrieveRegistration();
        }

        private void buttonSubmit_Click(object sender, RoutedEventArgs e)
        {
            _vm.Submit();
        }

        private void buttonUnsubscribe_Click(object sender, RoutedEventArgs e)
        {
            _vm.Unsubscribe();
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tc = (TabControl)sender;
            TabItem ti = (TabItem)tc.SelectedItem;
            // The tab is matched by its header text. Every visit reloads the list, and the reload
            // replaces any edits that were not saved.
            if (ti.Header.ToString() == "Settings")
            {
                _vm.RetrieveSetup();
            }
        }

        private void buttonSaveProperties_Click(object sender, RoutedEventArgs e)
        {
            _vm.SaveSetup();
        }

    }
}
