using System.Windows;

namespace Power_Merge
{
    /// <summary>
    /// The Power Merge page's start: registers one WebContext for the application's lifetime, so
    /// WebContext.Current finds it, and shows the page.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            this.ApplicationLifetimeObjects.Add(new WebContext());
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
