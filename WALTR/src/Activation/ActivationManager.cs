using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AMDeviceLib.Media;
using Common.Core.WCFHelpers;
using WALTR.Enums;

namespace Activation
{
    /// <summary>
    /// The ActivationManager defines one instance activated app.
    /// </summary>
    public class ActivationManager
    {
        #region Singleton Stuff

        private const string CommonPrefix = "WALTRPRO://";

        /// <summary>
        /// Created eagerly during type initialization, so the constructor's subscriptions are made
        /// exactly once, before any caller can reach Current.
        /// </summary>
        private static readonly ActivationManager _activationManager = new ActivationManager();

        /// <summary>
        /// Hooks license status updates and incoming program arguments, so activation links passed
        /// to the process are applied without an explicit call.
        /// </summary>
        private ActivationManager()
        {
            // ReSharper disable once AssignmentInConstructor
            ((ILicenseCore) ILicenseServices.Current).StatusUpdated += LicenseCore_OnStatusUpdated;
            // Each argument batch is scanned by ApplyActivationLinks; only arguments that pass
            // IsActivationLink are acted on.
            ExternalArguments.ArgsArrived += ApplyActivationLinks;
        }

        /// <summary>
        /// Gets the one instance activated app.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public static ActivationManager Current
        {
            get { return _activationManager; }
        }

        #region singleton tasks

        /// <summary>
        /// Add and remove go directly to the offline activator, so a handler must be removed with
        /// the same delegate instance on that same service.
        /// </summary>
        public event EventHandler OfflineChanged
        {
            add { IOfflineActivator.Current.OfflineChanged += value; }
            remove { IOfflineActivator.Current.OfflineChanged -= value; }
        }

        public event Action<ShiningException> OfflineStatusChanged
        {
            add { IOfflineActivator.Current.OfflineStatusChanged += value; }
            remove { IOfflineActivator.Current.OfflineStatusChanged -= value; }
        }

        public event Action<ShiningException> RemoteStatusChanged
        {
            add { IRemoteActivator.Current.RemoteStatusChanged += value; }
            remove { IRemoteActivator.Current.RemoteStatusChanged -= value; }
        }

        public event Action<ActivationResult> RemoteActivationCompleted
        {
            add { IRemoteActivator.Current.RemoteActivationCompleted += value; }
            remove { IRemoteActivator.Current.RemoteActivationCompleted -= value; }
        }

        public event EventHandler OnlineChanged
        {
            add { IOnlineActivator.Current.OnlineChanged += value; }
            remove { IOnlineActivator.Current.OnlineChanged -= value; }
        }

        public event Action<ShiningException> OnlineStatusChanged
        {
            add { IOnlineActivator.Current.OnlineStatusChanged += value; }
            remove { IOnlineActivator.Current.OnlineStatusChanged -= value; }
        }

        /// <summary>
        /// One subscription attaches the handler to both the online activator and the license core,
        /// so a subscriber is notified by whichever of the two raises the event.
        /// </summary>
        public event EventHandler LicenseChanged
        {
            add
            {
                IOnlineActivator.Current.LicenseChanged += value;
                ((ILicenseCore) ILicenseServices.Current).LicenseChanged += value;
            }
            remove
            {
                IOnlineActivator.Current.LicenseChanged -= value;
                ((ILicenseCore) ILicenseServices.Current).LicenseChanged -= value;
            }
        }

        /// <summary>
        /// Same dual subscription as LicenseChanged: the handler hears status errors from the
        /// online activator and from the license core.
        /// </summary>
        public event Action<ShiningException> LicenseStatusChanged
        {
            add
            {
                IOnlineActivator.Current.LicenseStatusChanged += value;
                ((ILicenseCore) ILicenseServices.Current).LicenseStatusChanged += value;
            }
            remove
            {
                IOnlineActivator.Current.LicenseStatusChanged -= value;
                ((ILicenseCore) ILicenseServices.Current).LicenseStatusChanged -= value;
            }
        }

        public event EventHandler CoreChanged
        {
            add { ((ILicenseCore) ILicenseServices.Current).CoreChanged += value; }
            remove { ((ILicenseCore) ILicenseServices.Current).CoreChanged -= value; }
        }

        #endregion

        #region root events

        /// <summary>
        /// Unlike the pass-through events above, these three are raised by this class itself,
        /// through the private On...Local helpers.
        /// </summary>
        public event Action<ShiningException> StatusMessageRaised;
        public event Action<ShiningException> ActivationStatusRaised;
        public event Action<TrialNotice> TrialNoticeRaised;

        #endregion

        #endregion

        /// <summary>
        /// Fire-and-forget variant of AwaitActivationResult; the result is awaited and then
        /// discarded.
        /// </summary>
        public async void RefreshActivation()
        {
            await AwaitActivationResult();
        }

        /// <summary>
        /// Turns the remote activator's two callbacks into one task: whichever event fires first
        /// completes it, and TrySetResult makes later firings no-ops. A status error yields a null
        /// result rather than a faulted task, so callers must check for null.
        /// </summary>
        public Task<ActivationResult> AwaitActivationResult()
        {
            var tcs = new TaskCompletionSource<ActivationResult>();
            // Handlers are attached before the request is sent, so a reply that arrives
            // synchronously is not missed.
            IRemoteActivator.Current.RemoteStatusChanged += licenseError => tcs.TrySetResult(null);
            IRemoteActivator.Current.RemoteActivationCompleted += responseBody => tcs.TrySetResult(responseBody);

            IRemoteActivator.Current.RequestActivation();
            return tcs.Task;
        }

        public async void RefreshStatus()
        {
            await AwaitStatusResult();
        }

        /// <summary>
        /// Same pattern as AwaitActivationResult for the license status request: StatusFailed
        /// completes the task with null, StatusReceived with the response.
        /// </summary>
        public Task<ProductActivationResult> AwaitStatusResult()
        {
            var tcs = new TaskCompletionSource<ProductActivationResult>();
            ILicenseServices.Current.StatusFailed += licenseError => tcs.TrySetResult(null);
            ILicenseServices.Current.StatusReceived += responseBody => tcs.TrySetResult(responseBody);

            ILicenseServices.Current.RequestStatus();
            return tcs.Task;
        }

        /// <summary>
        /// Errors the license core does not report as license errors are ignored. For the rest,
        /// state is refreshed before ActivationStatusRaised fires, so listeners that read the
        /// license state see the updated value.
        /// </summary>
        private void LicenseCore_OnStatusUpdated(ShiningException error)
        {
            if (!((ILicenseCore) ILicenseServices.Current).CheckLicenseError(error)) return;

            ((ILicenseCore) ILicenseServices.Current).UpdateLicenseState();
            OnActivationStatusRaisedLocal(error);
        }

        /// <summary>
        /// Copying the delegate to a local keeps the null check and the call working on the same
        /// handler list, even if a subscriber is removed in between.
        /// </summary>
        private void OnActivationStatusRaisedLocal(ShiningException error)
        {
            var handler = ActivationStatusRaised;
            if (handler != null)
                handler(error);
        }

        /// <summary>
        /// Prefers the license services' record and falls back to the online activator when that
        /// record is null or has the default LicenseType. ActivationState, and for unexpired dated
        /// licenses TimeLeft, are then derived from the type and expiration date. Example: a
        /// FreeTrial expiring 3 days from now becomes Trial with TimeLeft of about 3 days; one that
        /// expired yesterday becomes TrialExpired and keeps its old TimeLeft.
        /// </summary>
        public LicenseInfo GetLicenseInfo(bool updateFromTmp = true)
        {
            LicenseInfo aState = ILicenseServices.Current.ReadLicenseInfo(updateFromTmp);
            if (aState == null || aState.LicenseType == default(LicenseType))
            {
                aState = IOnlineActivator.Current.ReadLicenseInfo(updateFromTmp);
            }

            switch (aState.LicenseType)
            {
                case LicenseType.FreeTrial:
                    if (aState.ExpirationDate != null)
                    {
                        DateTime expirationDate = (DateTime) aState.ExpirationDate;
                        TimeSpan date;
                        bool expired = CheckDateForExpiration(expirationDate, out date);
                        if (expired)
                        {
                            aState.ActivationState = ActivationStates.TrialExpired;
                        }
                        else
                        {
                            aState.ActivationState = ActivationStates.Trial;
                            aState.TimeLeft = date;
                        }
                    }
                    else
                    {
                        // A trial without an expiration date counts as an open trial, whereas a
                        // subscription without a date is treated as expired.
                        aState.ActivationState = ActivationStates.Trial;
                    }

                    break;

                case LicenseType.Subscription:
                    if (aState.ExpirationDate != null)
                    {
                        DateTime expirationDate = (DateTime) aState.ExpirationDate;
                        TimeSpan date;
                        bool expired = CheckDateForExpiration(expirationDate, out date);
                        if (expired)
                        {
                            aState.ActivationState = ActivationStates.SubscriptionExpired;
                        }
                        else
                        {
                            aState.ActivationState = ActivationStates.SubscriptionActivated;
                            aState.TimeLeft = date;
                        }
                    }
                    else
                    {
                        aState.ActivationState = ActivationStates.SubscriptionExpired;
                    }

                    break;

                case LicenseType.Lifetime:
                    aState.ActivationState = ActivationStates.LifetimeActivated;
                    break;

                case LicenseType.None:
                    aState.ActivationState = ActivationStates.Null;
                    break;
            }

            return aState;
        }

        /// <summary>
        /// Expiration is compared against UtcNow on raw ticks, so expirationDate is effectively
        /// read as UTC. The out span is set in every case and is negative once the date has passed;
        /// the method returns true only when expirationDate is strictly earlier than now.
        /// </summary>
        private bool CheckDateForExpiration(DateTime expirationDate, out TimeSpan resultTimeSpan )
        {
            DateTime timeNow = DateTime.UtcNow;

            resultTimeSpan = expirationDate.Subtract(timeNow);

            return DateTime.Compare(expirationDate, timeNow) < 0;
        }

        public bool ValidateLicenseKey(string key)
        {
            return LicenseKeyAuthority.ValidateLicenseKey(key);
        }

        public void SaveLicenseKey(string key)
        {
            IOnlineActivator.Current.StoreLicenseKey(key);
        }

        private void OnTrialNoticeRaisedLocal(TrialNotice notice)
        {
            var handler = TrialNoticeRaised;
            if (handler != null)
                handler(notice);
        }

        /// <summary>
        /// Forwards a trial notice only while the license is in Trial or TrialExpired; for any
        /// other state, or when no license info is returned, the notice is dropped.
        /// </summary>
        internal void NotifyTrialStatus(TrialNotice notice)
        {
            LicenseInfo licenseInfo = ActivationManager.Current.GetLicenseInfo();
            if (licenseInfo == null) return;

            ActivationStates activationState = licenseInfo.ActivationState;

            if (activationState == ActivationStates.Trial ||
                activationState == ActivationStates.TrialExpired)
                OnTrialNoticeRaisedLocal(notice);
        }

        /// <summary>
        /// Activated licenses get every item, trial states get the subset chosen by GetTrialTracks,
        /// and all other known states get an empty array. A state not listed here throws. A null
        /// license record also yields an empty array.
        /// </summary>
        internal MediaItem[] FilterTransferableItems(IList<MediaItem> items)
        {
            List<MediaItem> tracksAvailable = new List<MediaItem>();
            LicenseInfo activationState = ActivationManager.Current.GetLicenseInfo();

            if (activationState == null) return tracksAvailable.ToArray();


            switch (activationState.ActivationState)
            {
                case ActivationStates.LifetimeActivated:
                case ActivationStates.SubscriptionActivated:
                    tracksAvailable.AddRange(items);
                    return tracksAvailable.ToArray();

                case ActivationStates.Trial:
                case ActivationStates.TrialExpired:
                    IList<MediaItem> trialTracks;
                    if (ActivationManager.Current.GetTrialTracks(items, out trialTracks))
                        tracksAvailable.AddRange(trialTracks);

                    return tracksAvailable.ToArray();

                case ActivationStates.Null:
                case ActivationStates.SubscriptionExpired:
                case ActivationStates.SubscriptionReseted:
                case ActivationStates.SubscriptionDeactivated:
                case ActivationStates.ConnectionRequireVerification:
                case ActivationStates.NotCompatibleVersion:
                    return tracksAvailable.ToArray();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Chooses which items a trial may transfer and returns false when none qualify, except for
        /// null input, which returns true with an empty list. Items targeted at an app pass in
        /// every trial state without using quota. Other items pass only while the trial is not
        /// expired, and only while their type's counter, read from AppSettings, is above zero.
        /// </summary>
        private bool GetTrialTracks(IList<MediaItem> trackModels, out IList<MediaItem> trialTracks)
        {
            trialTracks = new List<MediaItem>();

            if (trackModels == null)
                return true; //no tracks before filter by type, return true

            bool atLeastOneTrackRemoved;
            Int32 songsLeft = AppSettings.Current.MusicSongLeft();
            Int32 moviesLeft = AppSettings.Current.TvAndMoviesMoviesLeft();
            Int32 musicVideosLeft = AppSettings.Current.MusicMusicVideoLeft();
            Int32 podCastsLeft = AppSettings.Current.PodcastsPodCastsLeft();
            Int32 tvShowsLeft = AppSettings.Current.TvAndMoviesTvShowsLeft();

            // Re-reads the license without updating from the temporary store; this decides whether
            // quota-limited items can pass at all.
            LicenseInfo activationState = ActivationManager.Current.GetLicenseInfo(false);
            foreach (var trackModel in trackModels)
            {
                TargetedMediaItem macroModel = trackModel as TargetedMediaItem;
                if (macroModel != null)
                {
                    if (macroModel.TargetApp != null)
                    {
                        trialTracks.Add(trackModel);
                        continue;
                    }
                }

                // In TrialExpired only app-targeted items get through; every other item falls
                // through this block and is skipped.
                if (activationState.ActivationState != ActivationStates.TrialExpired)
                {
                    // Each accepted item decrements a local copy of its counter. Example: with
                    // podCastsLeft at 2 and three podcasts in the list, the first two are added
                    // and the third is skipped. Types with no case here are never added.
                    switch (trackModel.TrackType)
                    {
                        case TracksSectionType.Podcast:
                            if (podCastsLeft <= 0) continue;

                            trialTracks.Add(trackModel);
                            podCastsLeft--;
                            continue;

                        case TracksSectionType.TVShow:
                        case TracksSectionType.MusicVideo:
                            if (tvShowsLeft <= 0) continue;

                            trialTracks.Add(trackModel);
                            tvShowsLeft--;
                            continue;

                        case TracksSectionType.Movie:
                        case TracksSectionType.MovieRental:
                            if (moviesLeft <= 0) continue;

                            trialTracks.Add(trackModel);
                            moviesLeft--;
                            continue;

                        case TracksSectionType.Song:
                            if (musicVideosLeft <= 0) continue;

                            trialTracks.Add(trackModel);
                            musicVideosLeft--;
                            continue;

                        case TracksSectionType.Audiobook:
                        case TracksSectionType.Ringtone:
                            if (songsLeft <= 0) continue;

                            trialTracks.Add(trackModel);
                            songsLeft--;
                            continue;
                    }
                }
            }

            // The counters left after filtering are handed back to AppSettings only when at least
            // one item was accepted.
            bool hasTrialTracks = trialTracks.Any();
            if (hasTrialTracks)
            {
                atLeastOneTrackRemoved = AppSettings.Current.AtLeastOneSongRemoved(songsLeft);
                atLeastOneTrackRemoved |= AppSettings.Current.AtLeastOneMovieRemoved(moviesLeft);
                atLeastOneTrackRemoved |= AppSettings.Current.AtLeastOneMusicVideoRemoved(musicVideosLeft);
                atLeastOneTrackRemoved |= AppSettings.Current.AtLeastOnePodCastRemoved(podCastsLeft);
                atLeastOneTrackRemoved |= AppSettings.Current.AtLeastOneTvShowRemoved(tvShowsLeft);
                atLeastOneTrackRemoved |= AppSettings.Current.AtLeastOneMovieTvRemoved();
            }
            else
                return false;

            return true;
        }

        private void OnStatusMessageRaisedLocal(ShiningException license)
        {
            var statusMessageHandler = StatusMessageRaised;
            if (statusMessageHandler == null) return;

            statusMessageHandler(license);
        }

        /// <summary>
        /// Key checks run in a fixed order, and the first one that matches wins: the offline
        /// activator first (shown as a newer-version message), then the license services'
        /// validator, then LicenseKeyChecker for online activation. Null or empty input is ignored
        /// silently.
        /// </summary>
        public void ActivateLicenseKey(string licenseStatus)
        {
            if (string.IsNullOrEmpty(licenseStatus)) return;

            if (IOfflineActivator.Current.CheckLicenseKey(licenseStatus))
            {
                OnStatusMessageRaisedLocal(new ShiningException("Your Universal License requires a newer version of WALTR PRO. Please download and activate the latest version from our website."));
            }
            else if (((IKeyValidator) ILicenseServices.Current).CheckLicenseKey(licenseStatus))
            {
                ((ILicenseCore) ILicenseServices.Current).ActivateLicense(licenseStatus);
            }
            else if (LicenseKeyChecker.CheckLicenseKey(licenseStatus))
            {
                IOnlineActivator.Current.ActivateLicense(licenseStatus, null);
            }
            else
            {
                OnStatusMessageRaisedLocal(new ShiningException("Activation error. License key is not valid."));
            }
        }

        /// <summary>
        /// Acts only on a result whose Result is 1 and whose ActivationInput is present; anything
        /// else returns without raising an event.
        /// </summary>
        public void ApplyActivationResult(ActivationResult body)
        {
            if (body == null || body.Result != 1 || body.ActivationInput == null) return;

            IOfflineActivator.Current.ActivateLicense(body.ActivationInput);
        }

        /// <summary>
        /// Applies each activation link among the program's arguments; other arguments are
        /// ignored.
        /// </summary>
        private void ApplyActivationLinks(string[] args)
        {
            foreach (string arg in args.Where(IsActivationLink))
                ApplyActivationResult(new ActivationResult { Result = 1, ActivationInput = ExtractActivationInput(arg) });
        }

        /// <summary>
        /// Needs the case-insensitive prefix plus a case-sensitive "Activation=" followed by at
        /// least one non-whitespace character somewhere in the string.
        /// </summary>
        public bool IsActivationLink(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;

            if (url.Length == 0 || !url.StartsWith(CommonPrefix, StringComparison.OrdinalIgnoreCase)) return false;

            return Regex.Match(url, @"Activation=(?<inputData>\S+)").Success;
        }

        public string ExtractActivationInput(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;

            if (url.Length == 0 || !url.StartsWith(CommonPrefix, StringComparison.OrdinalIgnoreCase)) return null;

            char[] charsToTrim = {'/', '\\'};
            url = url.TrimEnd(charsToTrim);

            Match urlMatch = Regex.Match(url, @"Activation=(?<inputData>\S+)");

            if (!urlMatch.Success) return null;

            string activation = urlMatch.Groups["inputData"].ToString();

            return string.IsNullOrEmpty(activation) ? null : activation;
        }

        private static bool IsBase64String(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            if (s.Length%4 != 0) return false;
            if (s.Contains(" ") || s.Contains("\t") || s.Contains("\r") || s.Contains("\n")) return false;

            try
            {
                var bytes = Convert.FromBase64String(s);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
