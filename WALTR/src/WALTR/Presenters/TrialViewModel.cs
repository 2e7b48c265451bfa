/*
 * Backs the trial dialog by binding the email, the GDPR consent flag and the trial figures, and by
 * passing trial events on to subscribers. A trial request can be sent only after consent is given,
 * and the activation command does nothing but raise ActivationWindowRequested. Update reads the
 * remaining allowance from AppSettings and the time left from the licence. CountTransferredItems
 * keeps a running total that callers feed after each transfer. A trial notice from
 * ActivationManager is passed on as TrialLimitationsExceeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Activation;
using WALTR.Windows;

namespace WALTR.Presenters
{
    /// <summary>
    /// The trial dialog, where a trial is requested with the user's email once the GDPR consent
    /// is given, and the trial's status: what is left of it and what was transferred.
    /// </summary>
    public class TrialViewModel : ObservableBase
    {
        public TrialViewModel()
        {
            // The command can run only while IsGdprAccepted is true, and SendRequest does not
            // check consent again.
            SendRequestCommand = new RelayCommand(x => SendRequest(), x => IsGdprAccepted);
            RequestActivationCommand = new RelayCommand(x => ActivationWindowRequested?.Invoke(), x => true);
            // The notice itself is dropped, so subscribers learn only that a limit was hit, not
            // which one.
            ActivationManager.Current.TrialNoticeRaised += notice => TrialLimitationsExceeded?.Invoke();
        }

        public Action<string> OpenWebpageRequested { get; set; }

        /// <summary>
        /// The user has a licence key to enter.
        /// </summary>
        public event Action ActivationWindowRequested;

        /// <summary>
        /// A transfer held items back because the trial allows no more of them.
        /// </summary>
        public event Action TrialLimitationsExceeded;

        #region Bindings

        public ICommand SendRequestCommand { get; }
        public ICommand RequestActivationCommand { get; }

        bool mIsGdprAccepted;
        public bool IsGdprAccepted
        {
            get { return mIsGdprAccepted; }
            set { mIsGdprAccepted = value; RaisePropertyChanged(nameof(IsGdprAccepted)); }
        }

        string mEmail;
        public string Email
        {
            get { return mEmail; }
            set { mEmail = value; RaisePropertyChanged(nameof(Email)); }
        }

        string mStatusMessage;
        public string StatusMessage
        {
            get { return mStatusMessage; }
            private set { mStatusMessage = value; RaisePropertyChanged(nameof(StatusMessage)); }
        }

        /// <summary>
        /// Items that the trial may still transfer, all types together.
        /// </summary>
        int mItemsLeft;
        public int ItemsLeft
        {
            get { return mItemsLeft; }
            private set { mItemsLeft = value; RaisePropertyChanged(nameof(ItemsLeft)); }
        }

        TimeSpan mTimeLeft;
        public TimeSpan TimeLeft
        {
            get { return mTimeLeft; }
            private set { mTimeLeft = value; RaisePropertyChanged(nameof(TimeLeft)); }
        }

        int mTransferredCount;
        public int TransferredCount
        {
            get { return mTransferredCount; }
            private set { mTransferredCount = value; RaisePropertyChanged(nameof(TransferredCount)); }
        }

        #endregion

        public void ShowActivationDialog()
        {
            TrialWindow.Current.Show();
            TrialWindow.Current.Activate();
        }

        internal bool IsTrial()
        {
            ActivationStates state = ActivationManager.Current.GetLicenseInfo().ActivationState;
            // An expired trial also counts as a trial here.
            return state == ActivationStates.Trial || state == ActivationStates.TrialExpired;
        }

        /// <summary>
        /// Reads what is left of the trial.
        /// </summary>
        internal void Update()
        {
            AppSettings allowance = AppSettings.Current;
            // Per-type limits are summed into one figure: 3 songs, 0 music videos, 2 movies, 1 TV
            // show and 4 podcasts give 10.
            ItemsLeft = allowance.MusicSongLeft() + allowance.MusicMusicVideoLeft() + allowance.TvAndMoviesMoviesLeft()
                + allowance.TvAndMoviesTvShowsLeft() + allowance.PodcastsPodCastsLeft();
            TimeLeft = ActivationManager.Current.GetLicenseInfo().TimeLeft;
        }

        internal void CountTransferredItems(IList<TransferItem> transferredItems)
        {
            // A null list adds 0, and nothing here resets the total, so it grows across transfers.
            TransferredCount += transferredItems?.Count ?? 0;
        }

        private async void SendRequest()
        {
            // This is a loose check: any non-blank text containing '@', such as "a@", gets
            // through.
            if (string.IsNullOrWhiteSpace(Email) || !Email.Contains("@"))
            {
                StatusMessage = "Please enter your email.";
                return;
            }

            StatusMessage = "Requesting the trial...";
            ActivationResult result = await ActivationManager.Current.AwaitActivationResult();
            // A null result means the request failed and leaves the failure text showing.
            if (result == null)
            {
                StatusMessage = "The trial could not be requested. Please try again later.";
                return;
            }

            // The status message is cleared only after the result has been applied.
            ActivationManager.Current.ApplyActivationResult(result);
            StatusMessage = null;
        }
    }
}
