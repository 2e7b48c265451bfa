namespace DriversInstaller
{
    #region Usings

    using System;
    using System.Configuration;
    using System.Threading.Tasks;

    #endregion

    /// <summary>
    /// The one model behind the installer's window.
    /// </summary>
    public sealed class MainViewModel
    {
        private static readonly MainViewModel current = new MainViewModel();

        private MainViewModel()
        {
            this.ItunesInstallationManager = new DriversInstallationManager("DriversInstaller");
        }

        public static MainViewModel Current
        {
            get
            {
                return current;
            }
        }

        public DriversInstallationManager ItunesInstallationManager { get; }

        /// <summary>
        /// Starts the installation, off the UI thread, with the setup address from the program's
        /// setting DriversSetupUri.
        /// </summary>
        public void CheckStatus()
        {
            var setupUri = new Uri(ConfigurationManager.AppSettings["DriversSetupUri"]);
            Task.Run(() => this.ItunesInstallationManager.StartDriverInstallationProcess(setupUri));
        }
    }
}
