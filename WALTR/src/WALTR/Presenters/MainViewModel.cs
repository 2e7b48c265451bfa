/*
 * The app's main screen state lives here as one lazily created instance, reached through Current.
 * The constructor sets up commands, child view-models and event handlers for activation, trial,
 * transfer and tile popups, and each of these ends by changing State or a popup provider. Startup
 * runs through RefreshVisualDpi, which starts LoadDataToModels on a thread-pool thread. That
 * method and the event handlers send UI-facing changes through Application.Current.Dispatcher.
 * Several steps save flags through UpdateService.Current, and LoadDataToModels reads them on later
 * launches to pick the start screen and decide whether to show the popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Activation;
using WALTR.Enums;
using WALTR.VisualHelpers;

namespace WALTR.Presenters
{
    public class MainViewModel : ObservableBase
    {
        #region Constructor and singletone providing

        private static MainViewModel mCurrent;
        /// <summary>
        /// Built on the first read of Current and reused after that. The constructor reads
        /// Application.Current, so that first read needs a running WPF Application.
        /// </summary>
        public static MainViewModel Current => mCurrent ?? (mCurrent = new MainViewModel());
        
        private MainViewModel()
        {
            // Some workaround to force windows to format strings in 0.0 format. Example: {1}: {2:P}
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");

            // LoadDataToModels reads IsAppClosing after the driver check and stops there if the
            // app is already exiting.
            Application.Current.Exit += (sender, e) => IsAppClosing = true;

            //Commands
            ChangeStateCommand = new RelayCommand<MainAreaState>(x => State = x, x => true);
            SkipWelcomeFlowCommand = new RelayCommand(x => ActivateOrGoToStart(), x => State == MainAreaState.Welcome);
            WelcomeGotItCommand = new RelayCommand(x => DisplayTilesOrActivate(), x => State == MainAreaState.WhatsNew);
            OpenWebPageCommand = new RelayCommand<string>(x => OpenWebpage(x), x => true);
            StartTrialCommand = new RelayCommand(x => StartTrial(), x => State == MainAreaState.Activate);
            LimitReachedContinueCommand = new RelayCommand(x => RemoveSuccessOrDisplayTiles(), x => true);
            // Add is enabled while fewer than four devices are listed, and Debug_Connect checks
            // the same limit again (Count > 3).
            AddCommand = new RelayCommand(x => Debug_Connect(), x => Devices.Count < 4);
            RemoveSelectedCommand = new RelayCommand<TileIosDeviceViewModel>(x => RemoveSelectedDevice(x), x => true);
            DownloadAlttunesCommand = new RelayCommand<string>(x => DownloadAlttunes(x), x => true);
            CloseAlttunesPopupCommand = new RelayCommand(x => CloseAlttunesPopup(), x => true);

            LocalFolder = new LocalFolderModel();

            AvailableTileStates = new[]
            {
                TileState.Normal,
                TileState.Preparing,
                TileState.Acr,
                TileState.Transferring,
                TileState.TransferringPaused,
                TileState.Success,
                TileState.Error,
                TileState.OutOfMemory,
                TileState.Untrusted,
                TileState.Locked
            };
            // Going through the setter raises change notification and pushes the state onto any
            // devices already listed, unless it equals the current field value.
            SelectedTileState = AvailableTileStates[0];

            DriverInstallerVm = new DriverInstallerViewModel();
            // The child view-models get OpenWebpage as their link callback, so every link they
            // open gets the same UTM tagging and error logging.
            SettingsVm = new SettingsViewModel {OpenWebsiteRequested = OpenWebpage};
            UpdateVm = new UpdateViewModel {StatusCallback = OpenWebpage};
            
            // A Lazy with no factory uses UpdateWindowViewModel's parameterless constructor, and
            // nothing builds it until Value is first read in UpdateTrialIfActivationFailed.
            InAppUpdateVmLazy = new Lazy<UpdateWindowViewModel>();

            ActivationVm = new ActivationViewModel {navigationRequested = OpenWebpage, onLicenseValid = HandleLicenseValid};
            // Each ActivationChanged event starts a new in-app update check.
            ActivationVm.ActivationChanged += UpdateTrialIfActivationFailed;

            TrialVm = new TrialViewModel {OpenWebpageRequested = OpenWebpage};

            // InvokeAsync queues the dialog on the UI thread whatever thread raised the event, and
            // the raiser does not wait for it to open.
            TrialVm.ActivationWindowRequested += () => Application.Current.Dispatcher.InvokeAsync(() => ActivationVm.ShowActivationDialog());
            TrialVm.TrialLimitationsExceeded += HandleTrialLimitsReached;

            // An activation link's answer is shown like a typed key's, in the licence dialog.
            ActivationManager.Current.OfflineStatusChanged += error => Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ActivationVm.StatusMessage = error.Message;
                ActivationVm.ShowActivationDialog();
            });

            // Transfer code asks ActivationVm about activation through this delegate, and finished
            // transfers come back to HandleTransferringFinished for trial counting.
            TransferHub.CheckActivation = ActivationVm.EnsureActivated;
            TransferHub.TransferringFinished += HandleTransferringFinished;

            // These are static events, so every tile instance reports its popup requests to this
            // one object, which records the requesting tile as the popup's provider.
            TileIosDeviceViewModel.FbwPopupOpenRequested += TileDeviceViewModelOnFbwPopupOpenRequested;
            TileIosDeviceViewModel.FbwPopupCloseRequested += TileIosDeviceViewModelOnFbwPopupCloseRequested;

            TileIosDeviceViewModel.AlternativeAppsOpenRequested += TileIosDeviceViewModelOnAlternativeAppsOpenRequested;
            TileIosDeviceViewModel.AlternativeAppsCloseRequested += TileDeviceViewModelOnAlternativeAppsCloseRequested;
        }
        #endregion

        #region Commands

        public ICommand ChangeStateCommand { get; }
        public ICommand SkipWelcomeFlowCommand { get; }
        public ICommand WelcomeGotItCommand { get; }
        public ICommand OpenWebPageCommand { get; }
        public ICommand StartTrialCommand { get; }
        public ICommand LimitReachedContinueCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand RemoveSelectedCommand { get; }
        public ICommand DownloadAlttunesCommand { get; }
        public ICommand CloseAlttunesPopupCommand { get; }

        #endregion
        #region Bindings

        /// <summary>
        /// The theme is read from ThemeCore on every get, and notification is raised only when
        /// ChangeCurrentTheme returns true.
        /// </summary>
        public bool IsDarkTheme
        {
            get { return ThemeCore.CurrentTheme == Theme.Dark; }
            set { if (ThemeCore.ChangeCurrentTheme(value ? Theme.Dark : Theme.Light)) RaisePropertyChanged("IsDarkTheme"); }
        }

        public LocalFolderModel LocalFolder { get; }

        ItunesLibrary mItunes;
        public ItunesLibrary Itunes
        {
            get { return mItunes; }
            set
            {
                mItunes = value;
                RaisePropertyChanged("Itunes");
                // Having a library switches the local folder panel to compact mode, and setting
                // null switches it back.
                LocalFolder.IsCompact = mItunes != null;
            }
        }

        /// <summary>
        /// This is DeviceManager's own collection, not a copy, so adding or removing here changes
        /// the manager's list.
        /// </summary>
        public ObservableCollection<IAppleDevice> Devices => DeviceManager.Current.AppleDevices;

        TileIosDeviceViewModel mAlternativeAppsProvider;
        public TileIosDeviceViewModel AlternativeAppsProvider
        {
            get { return mAlternativeAppsProvider; }
            set { mAlternativeAppsProvider = value; RaisePropertyChanged(nameof(AlternativeAppsProvider)); }
        }

        TileIosDeviceViewModel mFbwPopupProvider;
        public TileIosDeviceViewModel FbwPopupProvider
        {
            get { return mFbwPopupProvider; }
            set { mFbwPopupProvider = value; RaisePropertyChanged(nameof(FbwPopupProvider)); }
        }

        public TileState[] AvailableTileStates { get; }

        TileState mSelectedTileState;
        public TileState SelectedTileState
        {
            get { return mSelectedTileState; }
            set
            {
                if (mSelectedTileState == value)
                    return;
                mSelectedTileState = value;
                RaisePropertyChanged("SelectedTileState");

                // Every listed device gets the selected state, real or added by Debug_Connect,
                // each time the selection changes.
                foreach (var device in Devices)
                    device.State = mSelectedTileState;
            }
        }

        MainAreaState mState;
        public MainAreaState State
        {
            get { return mState; }
            set
            {
                if (mState == value)
                    return;
                mState = value;
                RaisePropertyChanged("State");
            }
        }

        bool mIsAlttunesPopupOpen;
        public bool IsAlttunesPopupOpen
        {
            get { return mIsAlttunesPopupOpen; }
            // Only this class sets it: the delayed timer in LoadDataToModels opens it, and
            // DownloadAlttunes or CloseAlttunesPopup close it.
            private set
            {
                if (mIsAlttunesPopupOpen == value)
                    return;
                mIsAlttunesPopupOpen = value; RaisePropertyChanged(nameof(IsAlttunesPopupOpen));
            }
        }

        public DriverInstallerViewModel DriverInstallerVm { get; }
        public SettingsViewModel SettingsVm { get; }
        public UpdateViewModel UpdateVm { get; }

        public Lazy<UpdateWindowViewModel> InAppUpdateVmLazy { get; }

        public ActivationViewModel ActivationVm { get; }

        public TrialViewModel TrialVm { get; }

        #endregion
        #region Commands' methods

        internal bool IsAppClosing { get; private set; } = false;

        /// <summary>
        /// VisualHelper's DPI value, which Debug_Connect also uses to scale images, is refreshed
        /// before loading starts. From there every UI change in LoadDataToModels has to go through
        /// the dispatcher.
        /// </summary>
        internal void RefreshVisualDpi()
        {
            VisualHelper.UpdateVisualDpi(Application.Current?.MainWindow);
            Task.Run(() => LoadDataToModels());
        }

        /// <summary>
        /// Always goes to Normal and saves the welcome-seen flag, so later launches skip the
        /// Welcome screen.
        /// </summary>
        void ActivateOrGoToStart()
        {
            State = MainAreaState.Normal;
            UpdateService.Current.SetUserExperiencedWelcome(true);
            UpdateService.Current.SaveSettings();
        }

        /// <summary>
        /// With an active licence the welcome is marked seen and the tiles show. Otherwise the
        /// Activate screen shows and the flag stays unset, unless StartTrial then saves it.
        /// </summary>
        void DisplayTilesOrActivate()
        {
            if (ActivationVm.IsLicenseActive())
            {
                State = MainAreaState.Normal;
                UpdateService.Current.SetUserExperiencedWelcome(true);
                UpdateService.Current.SaveSettings();
            }
            else
            {
                State = MainAreaState.Activate;
            }
        }

        /// <summary>
        /// The welcome flag is saved in both cases, but the trial dialog is queued only when
        /// ActivationVm reports no licence at all.
        /// </summary>
        void StartTrial()
        {
            State = MainAreaState.Normal;
            UpdateService.Current.SetUserExperiencedWelcome(true);
            UpdateService.Current.SaveSettings();
            if (ActivationVm.HasNoLicense())
                Application.Current.Dispatcher.InvokeAsync(() => TrialVm.ShowActivationDialog());
        }

        /// <summary>
        /// Only tiles in Success go back to Normal; tiles in error or still transferring keep their
        /// state.
        /// </summary>
        void RemoveSuccessOrDisplayTiles()
        {
            foreach (var device in Devices.Where(x => x.State == TileState.Success))
                device.State = TileState.Normal;
            State = MainAreaState.Normal;
        }

        /// <summary>
        /// SetDeviceRemoved(true) is saved, and LoadDataToModels checks it, so once the download
        /// link is used the popup is not scheduled on later launches. Closing the popup without
        /// downloading leaves the flag unset.
        /// </summary>
        void DownloadAlttunes(string url)
        {
            OpenWebpage(url);
            IsAlttunesPopupOpen = false;
            UpdateService.Current.SetDeviceRemoved(true);
            UpdateService.Current.SaveSettings();
        }

        void CloseAlttunesPopup()
        {
            IsAlttunesPopupOpen = false;
        }

        /// <summary>
        /// Only the activation-related screens fall back to Normal. A licence that becomes valid
        /// during Welcome or WhatsNew leaves State unchanged, and the change is queued to run on
        /// the UI thread.
        /// </summary>
        void HandleLicenseValid()
        {
            if (State == MainAreaState.Activate || State == MainAreaState.TrialStatus || State == MainAreaState.LimitReached)
                Application.Current.Dispatcher.InvokeAsync(() => State = MainAreaState.Normal);
        }

        /// <summary>
        /// The first read of Value creates the update window model. Results arrive through three
        /// handlers: no update or a failed check hands control back to the activation flow, and an
        /// available update starts its download.
        /// </summary>
        void UpdateTrialIfActivationFailed()
        {
            // Removed first, so that each handler is subscribed once however often this runs.
            InAppUpdateVmLazy.Value.NoUpdatesFound -= HandleNoUpdatesFound;
            InAppUpdateVmLazy.Value.UpdateAvailable -= HandleUpdateAvailable;
            InAppUpdateVmLazy.Value.CheckFailed -= HandleUpdateCheckFailed;
            InAppUpdateVmLazy.Value.NoUpdatesFound += HandleNoUpdatesFound;
            InAppUpdateVmLazy.Value.UpdateAvailable += HandleUpdateAvailable;
            InAppUpdateVmLazy.Value.CheckFailed += HandleUpdateCheckFailed;
            InAppUpdateVmLazy.Value.CheckForUpdates();
        }

        #region Debug stuff

        private void Debug_Connect()
        {
            if (Devices.Count > 3)
                return;

            // The tile has no DeviceInfo and fixed text. Free space is 1 to 6 whole gigabytes
            // because Random.Next's upper bound is exclusive: if Next returns 3, FreeSpaceInBytes
            // is 3,000,000,000.
            var item = new TileIosDeviceViewModel((DeviceInfo)null)
            {
                Title = "Debug device",
                CapacityString = "256 Gb",
                FreeSpaceInBytes = 1000000000ul * (ulong)new Random().Next(1, 7),
                State = mSelectedTileState
            };

            Devices.Add(item);

            Task.Run(() =>
            {
                var path = new Uri(@"pack://application:,,,/Images/iphone_mockup.png", UriKind.Absolute);
                // The icon is decoded at 118 device-independent pixels scaled by screen DPI: at
                // 144 DPI the coefficient is 1.5 and the height is 177.
                var scaleCoefficient = VisualHelper.DpiX / 96d;
                var height = (int)Math.Round(118 * scaleCoefficient);
                var image = new System.Windows.Media.Imaging.BitmapImage();

                image.BeginInit();
                image.UriSource = path;
                image.DecodePixelHeight = height;
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.EndInit();
                // The image is frozen so one built on a pool thread can be used on the UI thread,
                // because an unfrozen BitmapImage belongs to the thread that made it.
                var frozenImage = image.GetAsFrozen() as System.Windows.Media.ImageSource;

                if (frozenImage != null)
                    Application.Current.Dispatcher.Invoke(() => item.Icon = frozenImage, DispatcherPriority.Normal);
            });
        }

        #endregion

        void RemoveSelectedDevice(TileIosDeviceViewModel device)
        {
            // A null device or one that is not in the list is ignored.
            if (device != null && Devices.Contains(device))
                Devices.Remove(device);
        }

        void TileDeviceViewModelOnFbwPopupOpenRequested(TileIosDeviceViewModel provider)
        {
            // A null provider is ignored when opening, while a close request always clears the
            // provider whichever tile sent it.
            if (provider != null)
                Application.Current.Dispatcher.InvokeAsync(() => FbwPopupProvider = provider);
        }

        void TileIosDeviceViewModelOnFbwPopupCloseRequested()
        {
            Application.Current.Dispatcher.InvokeAsync(() => FbwPopupProvider = null);
        }

        void TileIosDeviceViewModelOnAlternativeAppsOpenRequested(TileIosDeviceViewModel provider)
        {
            if (provider != null)
                Application.Current.Dispatcher.InvokeAsync(() => AlternativeAppsProvider = provider);
        }

        void TileDeviceViewModelOnAlternativeAppsCloseRequested()
        {
            Application.Current.Dispatcher.InvokeAsync(() => AlternativeAppsProvider = null);
        }

        #endregion

        #region Support methods

        void HandleTrialLimitsReached()
        {
            State = MainAreaState.LimitReached;
        }

        /// <summary>
        /// Null or empty links are dropped. Otherwise the link is tagged through UrlBuilder with
        /// the current activation state and passed to Process.Start, and any exception is logged
        /// instead of thrown so the calling command carries on.
        /// </summary>
        void OpenWebpage(string url)
        {
            if (String.IsNullOrEmpty(url))
                return;

            try
            {
                System.Diagnostics.Process.Start(UrlBuilder.AddUtmMarker(url, ActivationVm.GetActivationStateValue()));
            }
            catch (Exception ex)
            {
                Common.Core.Logging.Logger.Log("Unable to open webpage: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the pool thread started by RefreshVisualDpi, in this order: driver check, exit
        /// check, launch count, start screen, version record, iTunes detection, update retry, then
        /// the delayed popup.
        /// </summary>
        void LoadDataToModels()
        {
            DriverInstallerVm.CheckForFailedDriverInstallation();

            if (IsAppClosing)
                return;

            DeviceManager.Current.LaunchUWPService();

            var launchCount = UpdateService.Current.GetLaunchCount();
            // The count is incremented before saving: if GetLaunchCount returns 4, 5 is stored.
            UpdateService.Current.SetLaunchCount(++launchCount);
            UpdateService.Current.SaveSettings();

            MainAreaState stateToSet = UpdateService.Current.HasUserExperiencedWelcome()
                ? MainAreaState.Normal
                : MainAreaState.Welcome;

            // Invoke, unlike InvokeAsync, makes the worker wait until the start screen has been
            // set before it goes on.
            Application.Current.Dispatcher.Invoke(() => State = stateToSet, DispatcherPriority.Normal);

            if (Version.TryParse(App.GetVersion(), out Version currentVersion))
            {
                if (currentVersion != null)
                {
                    UpdateService.Current.SetLastLaunchedVersion(currentVersion);
                    UpdateService.Current.SaveSettings();
                }
            }

            // The library is created only when iTunes info reports a version, and on the UI
            // thread, because setting Itunes raises notification and updates LocalFolder.
            if (ItunesInfoService.Current.GetItunesInfo().ItunesVersion != null)
                Application.Current.Dispatcher.Invoke(() => Itunes = new ItunesLibrary(), DispatcherPriority.Normal);

            UpdateService.Current.SetAppStarted(true);
            UpdateService.Current.SaveSettings();

            // The update check is retried only when an earlier extensions update was saved as
            // failed.
            if (UpdateService.Current.HasExtensionsUpdateFailed())
                UpdateVm.CheckForUpdates(false);

            if (!UpdateService.Current.IsDeviceRemoved())
                Task.Delay(4000).ContinueWith(x => Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => IsAlttunesPopupOpen = true)));
        }

        #endregion

        /// <summary>
        /// Non-trial users see no change. For trial users the trial is refreshed and the items
        /// counted, and after a one-second await Invoke shows TrialStatus on the UI thread, since
        /// the code after the await may run elsewhere.
        /// </summary>
        private async void HandleTransferringFinished(IList<TransferItem> transferredItems)
        {
            if (!TrialVm.IsTrial())
                return;
            TrialVm.Update();
            TrialVm.CountTransferredItems(transferredItems);
            await Task.Delay(1000);
            Application.Current.Dispatcher.Invoke(() => State = MainAreaState.TrialStatus, DispatcherPriority.Normal);
        }

        private void HandleNoUpdatesFound()
        {
            ActivationVm.SetInAppFlowStateOnDispatcher();
        }

        private void HandleUpdateAvailable()
        {
            // The activation flow is marked as downloading the app update before the download is
            // started.
            ActivationVm.InAppFlowState = InAppFlowState.AppUpdateDownloading;
            InAppUpdateVmLazy.Value.StartDownload();
        }

        private void HandleUpdateCheckFailed()
        {
            ActivationVm.SetInAppFlowStateOnDispatcher();
        }
    }
}
