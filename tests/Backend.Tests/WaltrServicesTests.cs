using System;
using System.Collections.Generic;
using System.Linq;
using Activation;
using AMDeviceLib.Media;
using Microsoft.Win32;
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

                Assert.Equal(new[] { movies[0] }, transferred);
                Assert.Same(transferred, finished);
                Assert.Equal(TileState.Success, device.State);
                Assert.True(limitsExceeded);
                Assert.True(trial.IsTrial());
                trial.CountTransferredItems(finished);
                trial.Update();
                Assert.Equal(1, trial.TransferredCount);
                Assert.Equal(0, AppSettings.Current.TvAndMoviesMoviesLeft());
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

        [Fact]
        public void TransferStopsWhenActivationCheckFails()
        {
            TransferHub.CheckActivation = () => false;
            bool finished = false;
            Action<IList<TransferItem>> onFinished = items => finished = true;
            TransferHub.TransferringFinished += onFinished;
            var device = new Device { State = TileState.Normal };
            try
            {
                Assert.Empty(TransferHub.Transfer(device, Movies(1)));
                Assert.False(finished);
                Assert.Equal(TileState.Normal, device.State);
            }
            finally
            {
                TransferHub.TransferringFinished -= onFinished;
                TransferHub.CheckActivation = null;
            }
        }

        [Fact]
        public void ActivationViewModelAnswersFromTheLicence()
        {
            var activation = new ActivationViewModel();
            try
            {
                ILicenseServices.Current.StoreLicenseInfo(new LicenseInfo { LicenseType = LicenseType.Lifetime });
                Assert.True(activation.IsLicenseActive());
                Assert.False(activation.HasNoLicense());
                Assert.True(activation.EnsureActivated());

                ILicenseServices.Current.StoreLicenseInfo(null);
                Assert.False(activation.IsLicenseActive());
                Assert.True(activation.HasNoLicense());
                Assert.Equal(ActivationStates.Null, activation.GetActivationStateValue());
            }
            finally
            {
                ILicenseServices.Current.StoreLicenseInfo(null);
            }
        }

        [Fact]
        public void UtmMarkerGoesBeforeFragmentWithTheRightSeparator()
        {
            Assert.Equal("https://example.com/buy?utm_source=waltrpro_win&utm_medium=app&utm_content=trialexpired",
                UrlBuilder.AddUtmMarker("https://example.com/buy", ActivationStates.TrialExpired));
            Assert.Equal("https://example.com/buy?plan=1&utm_source=waltrpro_win&utm_medium=app&utm_content=null#pricing",
                UrlBuilder.AddUtmMarker("https://example.com/buy?plan=1#pricing", ActivationStates.Null));
        }

        [Fact]
        public void ItunesInfoReadsInstalledAndStoreVersions()
        {
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            const string packages = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
            string entry = uninstall + @"\BackendTests" + Guid.NewGuid().ToString("N");
            string package = packages + @"\AppleInc.iTunes_12.13.1.3_x64__test" + Guid.NewGuid().ToString("N");
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(entry))
                {
                    key.SetValue("DisplayName", "Apple Mobile Device Support");
                    key.SetValue("DisplayVersion", "17.0.0.5");
                }
                var installed = ItunesInfoService.Current.GetItunesInfo();
                Assert.Equal(new Version(17, 0, 0, 5), installed.MobileDeviceSupportVersion);
                Assert.False(installed.ItunesInstalledFromStore);

                Registry.CurrentUser.CreateSubKey(package).Dispose();
                var fromStore = ItunesInfoService.Current.GetItunesInfo();
                Assert.Equal(new Version(12, 13, 1, 3), fromStore.ItunesVersion);
                Assert.True(fromStore.ItunesInstalledFromStore);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(entry, false);
                Registry.CurrentUser.DeleteSubKeyTree(package, false);
            }
        }
    }
}
