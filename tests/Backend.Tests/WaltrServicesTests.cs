/*
 * Runs a two-movie transfer through TransferHub under a free-trial licence with three days left,
 * with the hub's activation check pointed at an ActivationViewModel. It checks that only the first
 * movie gets through, that the finished event and the device tile report it, and that the
 * trial-limit notice fires and the transfer is counted. A second transfer with the allowance used
 * up passes nothing on. The hub's static event and check are set before the run and cleared in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activation;
using AMDeviceLib.Media;
using WALTR;
using WALTR.Enums;
using WALTR.Presenters;
using Xunit;

namespace Backend.Tests
{
    public class WaltrServicesTests
    {
        class Device : IAppleDevice
        {
            public TileState State { get; set; }
        }

        public WaltrServicesTests()
        {
            // Runs before every test in this class, since xUnit builds a new instance for each
            // test.
            TestPorts.UseTestWorkFolder();
        }

        static List<TransferItem> Movies(int count) =>
            Enumerable.Range(0, count).Select(i => new TransferItem(new MediaFile($"/films/film{i}.mp4", TracksSectionType.Movie))).ToList();

        [Fact]
        public void TrialTransferHandsOnAllowedItemsAndCountsThem()
        {
            ILicenseServices.Current.StoreLicenseInfo(new LicenseInfo { LicenseType = LicenseType.FreeTrial, ExpirationDate = DateTime.UtcNow.AddDays(3) });
            AppSettings.Current.AtLeastOneMovieRemoved(1);
            var activation = new ActivationViewModel();
            var trial = new TrialViewModel();
            // CheckActivation is static, so it must be reset in finally or later tests would still
            // use this view model's check.
            TransferHub.CheckActivation = activation.EnsureActivated;
            bool limitsExceeded = false;
            trial.TrialLimitationsExceeded += () => limitsExceeded = true;
            IList<TransferItem> finished = null;
            Action<IList<TransferItem>> onFinished = items => finished = items;
            TransferHub.TransferringFinished += onFinished;
            var device = new Device();
            List<TransferItem> movies = Movies(2);
            try
            {
                IList<TransferItem> transferred = TransferHub.Transfer(device, movies);

                // Of the two movies offered, only movies[0] is returned, and the same list
                // instance reaches the TransferringFinished handler.
                Assert.Equal(new[] { movies[0] }, transferred);
                Assert.Same(transferred, finished);
                Assert.Equal(TileState.Success, device.State);
                Assert.True(limitsExceeded);
                Assert.True(trial.IsTrial());
                trial.CountTransferredItems(finished);
                trial.Update();
                Assert.Equal(1, trial.TransferredCount);
                Assert.Equal(0, AppSettings.Current.TvAndMoviesMoviesLeft());
                // The expiry was set three days ahead, so the few moments that have passed since
                // then leave the remainder just under 3.0.
                Assert.InRange(trial.TimeLeft.TotalDays, 2.9, 3.0);

                // With the allowance used up nothing passes: the notice stays, and no transfer ends.
                finished = null;
                limitsExceeded = false;
                Assert.Empty(TransferHub.Transfer(device, Movies(1)));
                Assert.True(limitsExceeded);
                Assert.Null(finished);
                Assert.Equal(TileState.Normal, device.State);
            }
            finally
            {
                TransferHub.TransferringFinished -= onFinished;
                TransferHub.CheckActivation = null;
                ILicenseServices.Current.StoreLicenseInfo(null);
            }
        }
    }
}
