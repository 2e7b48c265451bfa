/*
 * A view model that wraps an UpdateManager for the update window. It re-raises the manager's
 * outcomes as its own internal events and tracks a window state. A typical run is CheckForUpdates,
 * then UpdateAvailable, then StartDownload; progress flows into ProgressValue, a completed
 * download moves the state to Verifying, and the verification result raises CheckSucceeded or
 * CheckFailed.
 */
using System;
using System.Windows;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Enums = WALTR.Enums;

namespace Activation
{
    public sealed class UpdateWindowViewModel : ObservableBase
    {
        #region Events

        internal event Action NoUpdatesFound;

        private void OnNoUpdatesFound()
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot cause a null reference; the other three raisers follow the same pattern.
            Action handler = NoUpdatesFound;
            if (handler != null) handler();
        }

        internal event Action UpdateAvailable;

        private void OnUpdateAvailable()
        {
            Action handler = UpdateAvailable;
            if (handler != null) handler();
        }


        internal event Action CheckSucceeded;

        private void OnCheckSucceeded()
        {
            Action handler = CheckSucceeded;
            if (handler != null) handler();
        }


        internal event Action CheckFailed;

        private void OnCheckFailed()
        {
            Action handler = CheckFailed;
            if (handler != null) handler();
        }

        #endregion

        #region Variables

        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                RaisePropertyChanged("ProgressValue");
            }
        }

        private double _progressValue;
        private readonly UpdateManager _autoUpdater;
        private Enums.UpdateWindowState _updateWindowState;

        #endregion

        public UpdateWindowViewModel()
        {
            _autoUpdater = new UpdateManager("WALTRPRO", "Dratedex",
                new UpdateSettings(), new MediaSync.WindowsUpdateSource());
            _autoUpdater.NoUpdatesFound += HandleNoUpdatesFound;
            _autoUpdater.UpdateFound += HandleUpdateFound;
            _autoUpdater.DownloadProgressChanged += HandleDownloadProgressChanged;
            _autoUpdater.DownloadCompleted += HandleDownloadCompleted;
            _autoUpdater.VerificationCompleted += HandleVerificationCompleted;
            _autoUpdater.ErrorOccurred += HandleError;
        }

        internal void CheckForUpdates()
        {
            // A new check is refused only while downloading or verifying, so it cannot interrupt a
            // running download; every other state, including NoUpdates and ErrorOccurred, allows
            // another check.
            if (_updateWindowState == Enums.UpdateWindowState.Downloading ||
                _updateWindowState == Enums.UpdateWindowState.Verifying)
                return;
            _updateWindowState = Enums.UpdateWindowState.Checking;
            // Invoke runs synchronously on the UI thread, so the bar is back at zero before the
            // check starts.
            Application.Current.Dispatcher.Invoke(
                new Func<double>(ResetProgress)
                , System.Windows.Threading.DispatcherPriority.Normal);
            _autoUpdater.CheckForUpdates();
        }

        internal void StartDownload()
        {
            // The state is set before DownloadUpdate so that any CheckForUpdates call from then on
            // returns early.
            _updateWindowState = Enums.UpdateWindowState.Downloading;
            _autoUpdater.DownloadUpdate();
        }

        private void HandleNoUpdatesFound()
        {
            _updateWindowState = Enums.UpdateWindowState.NoUpdates;
            OnNoUpdatesFound();
        }

        private void HandleUpdateFound(UpdateInfo _)
        {
            _updateWindowState = Enums.UpdateWindowState.UpdateAvailableUl;
            OnUpdateAvailable();
        }

        private void HandleDownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            // ProgressValue is set through the UI dispatcher so that the property-changed
            // notification is raised on the UI thread.
            Application.Current.Dispatcher.Invoke(new Func<double>(delegate()
            {
                return ProgressValue = e.Progress;
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void HandleDownloadCompleted(object sender, EventArgs e)
        {
            // Staying in Verifying keeps CheckForUpdates blocked until HandleVerificationCompleted
            // reports a result.
            _updateWindowState = Enums.UpdateWindowState.Verifying;
        }

        private void HandleVerificationCompleted(bool success)
        {
            // On success only CheckSucceeded is raised and the state is left unchanged; only
            // failure switches to ErrorOccurred.
            if (success)
            {
                OnCheckSucceeded();
                return;
            }

            _updateWindowState = Enums.UpdateWindowState.ErrorOccurred;
            OnCheckFailed();
        }

        private void HandleError(Exception exception, ErrorDetails message)
        {
            // Like a failed verification, an error ends a check or download in progress.
            _updateWindowState = Enums.UpdateWindowState.ErrorOccurred;
            OnCheckFailed();
        }

        private double ResetProgress()
        {
            // The assignment's value, always 0, is returned so this method fits the Func<double>
            // passed to Dispatcher.Invoke.
            return ProgressValue = 0;
        }
    }
}
