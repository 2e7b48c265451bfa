/*
 * Backs the update window: it offers commands and bindable properties, drives an update manager
 * and turns the manager's events into window state. CheckForUpdates and SetState first reset the
 * display data when the window isn't loaded, then ask the manager to check unless an update is
 * already offered or in progress. The manager's handlers fill in the version, notes, progress and
 * error text, and most of them make their changes through the application dispatcher. The
 * _errorState field, set before a check, chooses which state a non-shining-branch update shows.
 * The search date and any skipped version are stored through UpdateService.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WALTR.Enums;
using WALTR.VisualHelpers;
using WALTR.Windows;

namespace Activation
{
    public class UpdateViewModel : ObservableBase
    {
        public UpdateViewModel()
        {
            // CheckForUpdatesCommand passes true so the window is shown. Every command's
            // CanExecute returns true, so no button is ever disabled by its command.
            CheckForUpdatesCommand = new RelayCommand(x => CheckForUpdates(true), x => true);
            StartUpdateCommand = new RelayCommand(x => DownloadUpdate(), x => true);
            CancelUpdateCommand = new RelayCommand(x => CancelUpdate(), x => true);
            SkipVersionCommand = new RelayCommand(x => SkipVersion(), x => true);
            // The command parameter goes straight to StatusCallback, and nothing happens if no
            // callback has been assigned.
            OpenDownloadPageCommand = new RelayCommand<string>(x => StatusCallback?.Invoke(x), x => true);

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            AppVersion = version.ToString(version.Build > 0 ? 3 : 2);
            // When no search date has been recorded, the null-conditional leaves the string null.
            LastUpdateCheckString = UpdateService.Current.GetLastUpdateSearchDate()?.ToString("F");

            // Field initializers run before the constructor body, so updateConfig is already
            // created when it is passed here.
            updateHandler = new UpdateManager("WALTRPRO", "Dratedex", updateConfig, new MediaSync.WindowsUpdateSource());
        
            // UpdateDownloadStarted is handled by OnUpdateCheckStarted, which moves the window to
            // DownloadingUpdateInfo.
            updateHandler.UpdateDownloadStarted += OnUpdateCheckStarted;
            updateHandler.DownloadedNewUpdateInformation += OnDownloadedNewUpdateInformation;
            updateHandler.DownloadProgressChanged += OnDownloadProgressChanged;
            updateHandler.Completed += OnDownloadCompleted;
            updateHandler.NoUpdateAvailable += OnNoUpdateAvailable;
            updateHandler.OtherError += OnOtherError;
        }

        private readonly UpdateManager updateHandler;
        /// <summary>
        /// Only OpenDownloadPageCommand invokes this callback, and it is assigned from outside the
        /// class.
        /// </summary>
        internal Action<string> StatusCallback;
        public ICommand CheckForUpdatesCommand { get; }
        public ICommand StartUpdateCommand { get; }
        public ICommand CancelUpdateCommand { get; }
        public ICommand SkipVersionCommand { get; }
        public ICommand OpenDownloadPageCommand { get; }

        public string AvailableVersion
        {
            get => _availableVersion;
            set {
                _availableVersion = value;
                RaisePropertyChanged("AvailableVersion");
            }
        }
        private string _availableVersion;

        public double ProgressValue
        {
            set
            {
                _progress = value;
                RaisePropertyChanged("ProgressValue");
            }
            get => _progress;
        }
        private double _progress;

        public bool IsSpoilerExpanded
        {
            get => _isSpoilerExpanded;
            set
            {
                // The equality guard skips the change notification when the value is the same. The
                // plain string properties raise it on every set.
                if (IsSpoilerExpanded == value)
                    return;

                _isSpoilerExpanded = value;
                RaisePropertyChanged("IsSpoilerExpanded");
            }
        }
        private bool _isSpoilerExpanded;

        public string WhatsNewText //Update notes
        {
            get => _whatsNewText;
            set
            {
                _whatsNewText = value;
                RaisePropertyChanged("WhatsNewText");
            }
        }
        private string _whatsNewText;

        public string ErrorText
        {
            get => _errorText;
            set
            {
                _errorText = value;
                RaisePropertyChanged("ErrorText");
            }
        }
        private string _errorText;

        public UpdateWindowState State
        {
            get => _state;
            set
            {
                if (_state == value)
                    return;

                _state = value;
                RaisePropertyChanged("State");
            }
        }

        public string AppVersion
        {
            get => _appversion;
            private set
            {
                _appversion = value;
                RaisePropertyChanged("AppVersion");
            }
        }
        public string LastUpdateCheckString
        {
            get => _lastUpdateCheckString;
            private set
            {
                _lastUpdateCheckString = value;
                RaisePropertyChanged("LastUpdateCheckString");
            }
        }

        private UpdateWindowState _state;
        private string _appversion;
        private string _lastUpdateCheckString;

        private readonly UpdateSettings updateConfig = new UpdateSettings();
        /// <summary>
        /// This holds the state requested through SetState. Checking means no override, and
        /// OnDownloadedNewUpdateInformation reads it.
        /// </summary>
        private UpdateWindowState _errorState;

        /// <summary>
        /// Starts downloading the available update.
        /// </summary>
        private void DownloadUpdate()
        {
            // State is set to Downloading before DoUpdate, so the guard in CheckForUpdates and
            // SetState blocks a new check while the download runs.
            State = UpdateWindowState.Downloading;
            updateHandler.DoUpdate();
        }

        private void CancelUpdate()
        {
            // The download is cancelled before the window closes. SkipVersion also uses this
            // method as its last step.
            updateHandler.CancelUpdateDownload();
            UpdateWindow.Current.Close();
        }
 
        private void SkipVersion()
        {
            // Only a version string that parses is stored. For example, "1.2.3" is saved as the
            // skipped version and the window then closes, while "beta" returns silently and the
            // window stays open.
            if (string.IsNullOrEmpty(AvailableVersion))
                return;

            if (!Version.TryParse(AvailableVersion, out var availableVersion))
                return;

            UpdateService.Current.SetSkippedVersion(availableVersion);
            UpdateService.Current.SaveSettings();

            CancelUpdate();
        }

        public void CheckForUpdates(bool showWindow = false)
        {
            // The fields are reset only when the window isn't loaded, so an open window keeps the
            // content it shows. Show is called only when showWindow is true.
            void UpdateDisplayData() {
                if (!UpdateWindow.Current.IsLoaded)
                {
                    ProgressValue = 0;
                    IsSpoilerExpanded = false;

                    ErrorText = WhatsNewText = AvailableVersion = null;
                    State = UpdateWindowState.Checking;
                }

                if (showWindow)
                    UpdateWindow.Current.Show();
            }

            // Resetting to Checking makes the next update information use the default state choice
            // instead of one left by an earlier SetState.
            _errorState = UpdateWindowState.Checking; 
            // Dispatcher.Invoke is synchronous, so the reset is done before the State check below
            // reads it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)UpdateDisplayData);
            // When an update is already offered or being downloaded or verified, no new check
            // starts, although the window may still have been shown.
            if(State == UpdateWindowState.UpdateAvailable || State == UpdateWindowState.UpdateAvailableUl 
                || State == UpdateWindowState.Downloading || State == UpdateWindowState.Verifying)
                return;

            updateHandler.CheckForUpdates();
        }

        /// <summary>
        /// This works like CheckForUpdates but stores the given state for
        /// OnDownloadedNewUpdateInformation and never shows the window. It also skips the check
        /// when the state is UpdateAvailableUlAlreadyUl.
        /// </summary>
        public void SetState(UpdateWindowState errorState)
        {
            _errorState = errorState;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (!UpdateWindow.Current.IsLoaded)
                {
                    ProgressValue = 0;
                    IsSpoilerExpanded = false;

                    ErrorText = WhatsNewText = AvailableVersion = null;
                    State = UpdateWindowState.Checking;
                }
            }));
            if (State == UpdateWindowState.UpdateAvailable || State == UpdateWindowState.UpdateAvailableUl
                || State == UpdateWindowState.UpdateAvailableUlAlreadyUl || State == UpdateWindowState.Downloading || State == UpdateWindowState.Verifying)
                return;

            updateHandler.CheckForUpdates();
        }

        private void OnUpdateCheckStarted()
        {
            // The same timestamp goes to the saved settings and to the displayed string, so the
            // two match.
            var now = DateTime.Now;
            UpdateService.Current.SetSearchDone(now);
            UpdateService.Current.SaveSettings();

            LastUpdateCheckString = now.ToString("F");

            Application.Current.Dispatcher.Invoke(() =>
            {
                // The lambda returns the assigned value, so the Func overload of Invoke is used.
                return State = UpdateWindowState.DownloadingUpdateInfo;
            }, DispatcherPriority.Normal);
        }
        private void OnDownloadedNewUpdateInformation(UpdateInfo updateInfo)
        {
            var now = DateTime.Now;
            UpdateService.Current.SetSearchDone(now);
            UpdateService.Current.SaveSettings();

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => {
                // During a check with the window not loaded, an update whose version equals
                // UpdateService's current version is ignored. A version that doesn't parse still
                // goes through.
                if (!UpdateWindow.Current.IsLoaded)
                {
                    if (Version.TryParse(updateInfo.Version, out var availableVersion))
                        if (availableVersion == UpdateService.Current.GetCurrentVersion())
                            return;
                }

                LastUpdateCheckString = now.ToString("F");
                AvailableVersion = updateInfo.Version;
                WhatsNewText = updateInfo.Description.Trim();

                // On the shining branch the state is always UpdateAvailable. Otherwise Checking
                // maps to UpdateAvailableUl, and any other stored state is used as it stands, so
                // SetState(UpdateAvailableUlAlreadyUl) ends up showing that state.
                if (updateConfig.IsUpdateShiningBranch)
                    State = UpdateWindowState.UpdateAvailable;
                else
                    State = (_errorState == UpdateWindowState.Checking) ? UpdateWindowState.UpdateAvailableUl : _errorState;

                // The window is shown every time the handler gets past the early return.
                UpdateWindow.Current.Show();
            }));
        }
        private void OnDownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            // The progress value is copied unchanged, so its range is whatever the manager
            // reports.
            Application.Current.Dispatcher.Invoke(() => ProgressValue = e.Progress, DispatcherPriority.Normal);
        }
        private void OnDownloadCompleted(object sender, EventArgs e)
        {
            // Completed is set without checking the current state.
            Application.Current.Dispatcher.Invoke(() => State = UpdateWindowState.Completed, DispatcherPriority.Normal);
        }

        private void OnNoUpdateAvailable(bool externalCall)
        {
            // When externalCall is true, the window simply closes. When it is false, the window
            // switches to the error state and shows the message.
            if (externalCall)
            {
                Application.Current.Dispatcher.Invoke(() => UpdateWindow.Current.Close(), DispatcherPriority.Normal);
                return;
            }
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => {
                State = UpdateWindowState.ErrorOccurred;
                ErrorText = "Error occurred: The latest update certificate could not be verified.";
            }));
        }
        private void OnOtherError(Exception ex, ErrorDetails errorCode)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                State = UpdateWindowState.ErrorOccurred;
                // Each known error code gets its own message, and any other code falls to the
                // generic text.
                switch (errorCode)
                {
                    case ErrorDetails.FailNoConnection:
                        ErrorText =
                            "The WALTR PRO software update server could not be contacted.";
                        break;
                    case ErrorDetails.FailDownloadError:
                        ErrorText = "The download encountered an unexpected error.";
                        break;
                    default:
                        ErrorText = "The update can't be completed because an unexpected error occurred.";
                        break;
                }
            }));
        }
    }
}
