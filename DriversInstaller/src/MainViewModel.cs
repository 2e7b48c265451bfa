/*
 * A single model, built when the type is first used, binds the installer's window to one
 * DriversInstallationManager. The constructor turns the manager's events into changes of State,
 * Progress and ErrorText, and each change raises PropertyChanged. CheckStatus starts the manager's
 * work on a thread-pool task, so these handlers may run off the UI thread. State moves from
 * Downloading through MsiInstallStarted and MsiInstallFinished to InstallationFinished, or to an
 * error state.
 */
namespace DriversInstaller
{
    #region Usings

    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Threading.Tasks;

    #endregion

    /// <summary>
    /// The one model behind the installer's window.
    /// </summary>
    public sealed class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Current hands out this one object, so every binding sees the same state.
        /// </summary>
        private static readonly MainViewModel current = new MainViewModel();

        private Enums.State state = Enums.State.Normal;
        private double progress;
        private string errorText;

        private MainViewModel()
        {
            this.ItunesInstallationManager = new DriversInstallationManager("DriversInstaller");
            this.ItunesInstallationManager.DownloadProgressChanged += (current, all) =>
                {
                    this.State = Enums.State.Downloading;
                    // When the total is zero or unknown, Progress keeps its last value instead of
                    // dividing by zero.
                    if (all > 0)
                    {
                        // For example, 512 of 2048 bytes gives 512 * 100.0 / 2048 = 25.0 percent.
                        // The lambda's current is the count, not the static field.
                        this.Progress = current * 100.0 / all;
                    }
                };
            this.ItunesInstallationManager.MsIinstallinStarted += command => this.State = Enums.State.MsiInstallStarted;
            this.ItunesInstallationManager.MsIinstallinFinished += command => this.State = Enums.State.MsiInstallFinished;
            this.ItunesInstallationManager.DriversInstallationProcessFinished += setupKept => this.State = Enums.State.InstallationFinished;
            // The handler shows the last error in the list, so whatever raises this must add its
            // error first; an empty list would throw here.
            this.ItunesInstallationManager.ExceptionOccurs += (errors, exception, silence, actionFromReset) =>
                {
                    // The setup program's failure comes after its start; every other one belongs
                    // to the download and its extraction.
                    this.ErrorText = errors[errors.Count - 1].Message;
                    // The choice reads State before it is overwritten, so it depends on
                    // MsiInstallStarted still being set when the setup fails.
                    this.State = this.State == Enums.State.MsiInstallStarted ? Enums.State.ErrorInstallation : Enums.State.ErrorDownload;
                };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static MainViewModel Current
        {
            get
            {
                return current;
            }
        }

        public DriversInstallationManager ItunesInstallationManager { get; }

        public Enums.State State
        {
            get
            {
                return this.state;
            }
            private set
            {
                this.state = value;
                this.OnPropertyChanged(nameof(this.State));
            }
        }

        /// <summary>
        /// The download's progress in percent.
        /// </summary>
        public double Progress
        {
            get
            {
                return this.progress;
            }
            private set
            {
                this.progress = value;
                this.OnPropertyChanged(nameof(this.Progress));
            }
        }

        public string ErrorText
        {
            get
            {
                return this.errorText;
            }
            private set
            {
                this.errorText = value;
                this.OnPropertyChanged(nameof(this.ErrorText));
            }
        }

        /// <summary>
        /// Starts the installation, off the UI thread, with the setup address from the program's
        /// setting DriversSetupUri.
        /// </summary>
        public void CheckStatus()
        {
            // A missing DriversSetupUri setting makes this constructor throw on the calling
            // thread, before any task starts.
            var setupUri = new Uri(ConfigurationManager.AppSettings["DriversSetupUri"]);
            Task.Run(() => this.ItunesInstallationManager.StartDriverInstallationProcess(setupUri));
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
