/*
 * Binds the licence dialog to ActivationManager.Current and answers licence questions for the rest
 * of the program. The constructor subscribes to the manager's events, so status messages, licence
 * changes and activation results flow back into bound properties and ActivationChanged. Every
 * state query asks the manager again instead of caching. Calls from other threads reach the UI
 * through the application dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Activation;
using WALTR.Enums;
using WALTR.Windows;

namespace WALTR.Presenters
{
    /// <summary>
    /// The licence dialog and what the rest of the program asks about the licence.
    /// </summary>
    public class ActivationViewModel : ObservableBase
    {
        internal Action<string> navigationRequested;
        /// <summary>
        /// Invoked whenever the licence changes and is then lifetime or subscription activated.
        /// </summary>
        internal Action onLicenseValid;

        public ActivationViewModel()
        {
            // Both commands are always enabled; the outcome of an activation arrives later through
            // the manager's events below.
            ActivateCommand = new RelayCommand(x => ActivationManager.Current.ActivateLicenseKey(LicenseKey), x => true);
            CloseAutoupgradePopupCommand = new RelayCommand(x => InAppFlowState = InAppFlowState.None, x => true);

            ActivationManager.Current.StatusMessageRaised += error => StatusMessage = error.Message;
            ActivationManager.Current.ActivationStatusRaised += error => OnActivationChanged();
            ActivationManager.Current.LicenseChanged += (sender, e) =>
            {
                // onLicenseValid runs before the ActivationChanged handlers.
                if (IsLicenseActive())
                    onLicenseValid?.Invoke();
                OnActivationChanged();
            };
        }

        /// <summary>
        /// Raised on every change of the activation.
        /// </summary>
        public event Action ActivationChanged;

        private void OnActivationChanged()
        {
            // Copies the delegate so a handler removed on another thread can't leave it null
            // between the check and the call.
            var handler = ActivationChanged;
            if (handler != null)
                handler();
        }

        #region Bindings

        public ICommand ActivateCommand { get; }
        public ICommand CloseAutoupgradePopupCommand { get; }

        string mLicenseKey;
        public string LicenseKey
        {
            get { return mLicenseKey; }
            // Raises PropertyChanged even when the value doesn't change.
            set { mLicenseKey = value; RaisePropertyChanged(nameof(LicenseKey)); }
        }

        string mStatusMessage;
        public string StatusMessage
        {
            get { return mStatusMessage; }
            internal set { mStatusMessage = value; RaisePropertyChanged(nameof(StatusMessage)); }
        }

        InAppFlowState mInAppFlowState;
        public InAppFlowState InAppFlowState
        {
            get { return mInAppFlowState; }
            set
            {
                mInAppFlowState = value;
                RaisePropertyChanged(nameof(InAppFlowState));
                // IsAutoupgradePopupOpen is derived from this state, so its change is raised here
                // too.
                RaisePropertyChanged(nameof(IsAutoupgradePopupOpen));
            }
        }

        public bool IsAutoupgradePopupOpen => InAppFlowState != InAppFlowState.None;

        #endregion

        public void ShowActivationDialog()
        {
            var window = ActivateUniversalLicenseWindow.Current;
            // The shared window is bound to this view model every time it is shown.
            window.DataContext = this;
            window.Show();
            window.Activate();
        }

        /// <summary>
        /// True when files may be transferred: with a licence, or in a trial, whose limits the
        /// transfer applies. Otherwise the licence dialog is shown.
        /// </summary>
        internal bool EnsureActivated()
        {
            ActivationStates state = GetActivationStateValue();
            // Both Trial and TrialExpired pass. The manager's state is read twice here, once more
            // inside IsLicenseActive.
            if (IsLicenseActive() || state == ActivationStates.Trial || state == ActivationStates.TrialExpired)
                return true;

            // Queued on the dispatcher so the dialog opens on the UI thread for any caller; false
            // is returned without waiting for it.
            ShowActivationDialogOnDispatcher();
            return false;
        }

        private void ShowActivationDialogOnDispatcher()
        {
            Application.Current.Dispatcher.InvokeAsync(ShowActivationDialog);
        }

        internal bool IsLicenseActive()
        {
            ActivationStates state = GetActivationStateValue();
            return state == ActivationStates.LifetimeActivated || state == ActivationStates.SubscriptionActivated;
        }

        internal bool HasNoLicense()
        {
            return GetActivationStateValue() == ActivationStates.Null;
        }

        internal ActivationStates GetActivationStateValue()
        {
            return ActivationManager.Current.GetLicenseInfo().ActivationState;
        }

        /// <summary>
        /// Ends the in-app flow once no update can help: the popup then tells of a failed
        /// activation, or closes when the licence is active.
        /// </summary>
        internal void SetInAppFlowStateOnDispatcher()
        {
            // The state is worked out on the calling thread, and only its assignment is queued to
            // the UI thread.
            InAppFlowState state = IsLicenseActive() ? InAppFlowState.None : InAppFlowState.ActivationFailed;
            Application.Current.Dispatcher.InvokeAsync(() => InAppFlowState = state);
        }
    }
}
