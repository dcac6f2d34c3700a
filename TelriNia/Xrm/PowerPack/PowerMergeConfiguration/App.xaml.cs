using System.Windows;

namespace TelriNia.Xrm.PowerPack.PowerMergeConfiguration
{
    /// <summary>
    /// The configuration page's start: shows the page.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
