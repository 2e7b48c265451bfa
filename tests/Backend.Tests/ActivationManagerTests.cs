/*
 * Checks ActivationManager.Current against a licence service that refuses every key and
 * activation. The licence is set through ILicenseServices.Current.StoreLicenseInfo and the trial
 * allowances through AppSettings.Current. The tests cover key activation, how licence type and
 * expiry map to ActivationStates, which media items each licence lets through, activation link
 * parsing and the awaited requests. The manager and settings are shared, so the constructor resets
 * the stored licence and each test removes any handler it adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Activation;
using AMDeviceLib.Media;
using Xunit;

namespace Backend.Tests
{
    public class ActivationManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one.
        /// </summary>
        public ActivationManagerTests()
        {
            TestPorts.UseTestWorkFolder();
            // Null clears the stored licence, so the manager starts each test with an empty
            // LicenseInfo.
            ILicenseServices.Current.StoreLicenseInfo(null);
        }

        /// <summary>
        /// No hoursLeft gives no expiration date; a negative value puts it in the past, e.g. -5 is
        /// five hours ago.
        /// </summary>
        static void StoreLicense(LicenseType type, double? hoursLeft = null)
        {
            ILicenseServices.Current.StoreLicenseInfo(new LicenseInfo
            {
                LicenseType = type,
                ExpirationDate = hoursLeft.HasValue ? DateTime.UtcNow.AddHours(hoursLeft.Value) : (DateTime?)null
            });
        }

        /// <summary>
        /// The tests expect these calls to set how many items of each kind the trial still lets
        /// through.
        /// </summary>
        static void SetTrialLeft(int songs, int movies, int musicVideos, int podCasts, int tvShows)
        {
            AppSettings.Current.AtLeastOneSongRemoved(songs);
            AppSettings.Current.AtLeastOneMovieRemoved(movies);
            AppSettings.Current.AtLeastOneMusicVideoRemoved(musicVideos);
            AppSettings.Current.AtLeastOnePodCastRemoved(podCasts);
            AppSettings.Current.AtLeastOneTvShowRemoved(tvShows);
        }

        static MediaItem Item(TracksSectionType type) => new MediaItem { TrackType = type };

        [Fact]
        public void ActivateLicenseKeyIgnoresEmptyAndRefusesAnyKey()
        {
            var messages = new List<string>();
            Action<ShiningException> handler = e => messages.Add(e.Message);
            ActivationManager.Current.StatusMessageRaised += handler;
            try
            {
                ActivationManager.Current.ActivateLicenseKey("");
                Assert.Empty(messages);

                ActivationManager.Current.ActivateLicenseKey("WPRO-1234-5678-9ABC");
                // Any non-empty key gets exactly one message, since the sequence comparison fails
                // on extra ones.
                Assert.Equal(new[] { "Activation error. License key is not valid." }, messages);
                Assert.False(ActivationManager.Current.ValidateLicenseKey("WPRO-1234-5678-9ABC"));
            }
            finally
            {
                // Removed in finally because the manager outlives this test and would otherwise
                // collect messages from later ones.
                ActivationManager.Current.StatusMessageRaised -= handler;
            }
        }

        /// <summary>
        /// A subscription needs a future expiry, so a missing date counts as expired. A FreeTrial
        /// without a date is still a trial, and Lifetime ignores the date.
        /// </summary>
        [Theory]
        [InlineData(LicenseType.None, null, ActivationStates.Null)]
        [InlineData(LicenseType.FreeTrial, null, ActivationStates.Trial)]
        [InlineData(LicenseType.FreeTrial, 5.0, ActivationStates.Trial)]
        [InlineData(LicenseType.FreeTrial, -5.0, ActivationStates.TrialExpired)]
        [InlineData(LicenseType.Subscription, 5.0, ActivationStates.SubscriptionActivated)]
        [InlineData(LicenseType.Subscription, -5.0, ActivationStates.SubscriptionExpired)]
        [InlineData(LicenseType.Subscription, null, ActivationStates.SubscriptionExpired)]
        [InlineData(LicenseType.Lifetime, null, ActivationStates.LifetimeActivated)]
        public void GetLicenseInfoMapsTypeAndExpiryToState(LicenseType type, double? hoursLeft, ActivationStates expected)
        {
            StoreLicense(type, hoursLeft);

            LicenseInfo info = ActivationManager.Current.GetLicenseInfo();

            Assert.Equal(expected, info.ActivationState);
            if (expected == ActivationStates.Trial && hoursLeft.HasValue)
            {
                // Time passes between StoreLicense and the read, so five hours left reads as just
                // under 5.
                Assert.InRange(info.TimeLeft.TotalHours, 4.9, 5.0);
            }
        }

        [Fact]
        public void FilterTransferableItemsFollowsTheLicence()
        {
            var items = new[] { Item(TracksSectionType.Movie), Item(TracksSectionType.Podcast) };

            // With no licence stored, nothing passes.
            Assert.Empty(ActivationManager.Current.FilterTransferableItems(items));

            StoreLicense(LicenseType.Lifetime);
            // A lifetime licence passes every item, in its original order.
            Assert.Equal(items, ActivationManager.Current.FilterTransferableItems(items));
        }

        [Fact]
        public void FilterTransferableItemsInTrialCountsDownSharedAllowances()
        {
            StoreLicense(LicenseType.FreeTrial, 24);
            SetTrialLeft(songs: 3, movies: 2, musicVideos: 3, podCasts: 1, tvShows: 1);
            var targeted = new TargetedMediaItem { TrackType = TracksSectionType.Podcast, TargetApp = "com.example.player" };
            var items = new List<MediaItem>
            {
                Item(TracksSectionType.Podcast), Item(TracksSectionType.Podcast),
                Item(TracksSectionType.TVShow), Item(TracksSectionType.MusicVideo),
                Item(TracksSectionType.Movie), Item(TracksSectionType.MovieRental), Item(TracksSectionType.Movie),
                targeted
            };

            // Traced: with podcasts at 1, the first podcast passes and the second doesn't. The TV
            // show uses the one TV allowance, and the music video after it is refused although
            // three were set. Movie and MovieRental share the two movies, so the second Movie is
            // refused. The targeted podcast passes with podcasts already at 0.
            MediaItem[] passed = ActivationManager.Current.FilterTransferableItems(items);

            Assert.Equal(new[] { items[0], items[2], items[4], items[5], targeted }, passed);
            Assert.Equal(0, AppSettings.Current.PodcastsPodCastsLeft());
            Assert.Equal(0, AppSettings.Current.TvAndMoviesTvShowsLeft());
            Assert.Equal(0, AppSettings.Current.TvAndMoviesMoviesLeft());
            Assert.True(AppSettings.Current.AtLeastOneMovieTvRemoved());

            // With every allowance used up, only items for an app still pass.
            Assert.Equal(new MediaItem[] { targeted }, ActivationManager.Current.FilterTransferableItems(new[] { Item(TracksSectionType.Movie), targeted }));
        }

        [Fact]
        public void FilterTransferableItemsInExpiredTrialPassesOnlyTargetedItems()
        {
            StoreLicense(LicenseType.FreeTrial, -1);
            SetTrialLeft(5, 5, 5, 5, 5);
            var targeted = new TargetedMediaItem { TrackType = TracksSectionType.Movie, TargetApp = "com.example.player" };

            // In an expired trial the allowances stay at 5 and only items with a TargetApp pass;
            // the TargetedMediaItem without one is refused.
            Assert.Equal(new MediaItem[] { targeted }, ActivationManager.Current.FilterTransferableItems(new[] { Item(TracksSectionType.Movie), targeted, new TargetedMediaItem { TrackType = TracksSectionType.Movie } }));
            Assert.Equal(5, AppSettings.Current.TvAndMoviesMoviesLeft());
        }

        [Fact]
        public void ActivationLinksAreRecognisedAndTheirInputExtracted()
        {
            var manager = ActivationManager.Current;

            // The scheme is matched without regard to case, a trailing slash is dropped, and the
            // rest of the query, ampersand included, stays part of the input.
            Assert.True(manager.IsActivationLink("waltrpro://activate?Activation=abc123"));
            Assert.Equal("abc123", manager.ExtractActivationInput("WALTRPRO://activate?Activation=abc123/"));
            Assert.Equal("abc&x=1", manager.ExtractActivationInput("WALTRPRO://activate?Activation=abc&x=1"));

            // Another scheme, an empty Activation value and empty input are not links; null input
            // gives null.
            Assert.False(manager.IsActivationLink("https://activate?Activation=abc123"));
            Assert.Null(manager.ExtractActivationInput("https://activate?Activation=abc123"));
            Assert.False(manager.IsActivationLink("WALTRPRO://activate?Activation="));
            Assert.False(manager.IsActivationLink(""));
            Assert.Null(manager.ExtractActivationInput(null));
        }

        [Fact]
        public void ApplyActivationResultActsOnlyOnResultOne()
        {
            var refusals = new List<ShiningException>();
            Action<ShiningException> handler = refusals.Add;
            ActivationManager.Current.OfflineStatusChanged += handler;
            try
            {
                // Result 0, or Result 1 without ActivationInput, is ignored. Only Result 1 with
                // input goes on to offline activation, whose refusal arrives on
                // OfflineStatusChanged.
                ActivationManager.Current.ApplyActivationResult(new ActivationResult { Result = 0, ActivationInput = "abc" });
                ActivationManager.Current.ApplyActivationResult(new ActivationResult { Result = 1 });
                Assert.Empty(refusals);

                ActivationManager.Current.ApplyActivationResult(new ActivationResult { Result = 1, ActivationInput = "abc" });
                Assert.Single(refusals);
            }
            finally
            {
                ActivationManager.Current.OfflineStatusChanged -= handler;
            }
        }

        [Fact]
        public void AwaitedRequestsEndWithNullOnRefusal()
        {
            var activation = ActivationManager.Current.AwaitActivationResult();
            var status = ActivationManager.Current.AwaitStatusResult();

            // WaitAll returns false on timeout, so this fails if either task hangs. Both tasks end
            // with null because each request is refused.
            Assert.True(Task.WaitAll(new Task[] { activation, status }, TimeSpan.FromSeconds(10)));
            Assert.Null(activation.Result);
            Assert.Null(status.Result);
        }
    }
}
