using System;
using System.IO;
using System.Threading;
using Activation;
using MediaSync;
using Stubs.FileServer;
using Xunit;

namespace Backend.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// The program's update source, noting the version that it is asked about.
        /// </summary>
        class NotingSource : WindowsUpdateSource
        {
            public Version Asked;

            public override bool IsUpdateAvailable(Version version)
            {
                this.Asked = version;
                return base.IsUpdateAvailable(version);
            }
        }

        static string FeedFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string feeds = Path.Combine(folder, "live", "app-manager", "v3", "waltrpro", "win");
            Directory.CreateDirectory(feeds);
            File.WriteAllText(Path.Combine(feeds, "updates"), "<Update><Version>9.1.0</Version><Description>Stable notes</Description></Update>");
            File.WriteAllText(Path.Combine(feeds, "updates_status=beta"), "<Update><Version>9.2.0</Version><Description>Beta notes</Description></Update>");
            return folder;
        }

        [Theory]
        [InlineData(false, "9.1.0")]
        [InlineData(true, "9.2.0")]
        public void CheckAgainstFeedReadsVersionAndEndsInNoUpdate(bool beta, string feedVersion)
        {
            using (var server = new StaticFileServer(FeedFolder(), TestPorts.Free()))
            {
                var source = new NotingSource();
                var manager = new UpdateManager("WALTRPRO", "Dratedex", new UpdateSettings { FeedAddress = server.Address, IsUpdateShiningBranch = beta }, source);
                var ended = new ManualResetEventSlim();
                bool started = false, noUpdate = false, found = false;
                bool? externalCall = null;
                manager.UpdateDownloadStarted += () => started = true;
                manager.NoUpdatesFound += () => noUpdate = true;
                manager.DownloadedNewUpdateInformation += info => { found = true; ended.Set(); };
                manager.NoUpdateAvailable += external => { externalCall = external; ended.Set(); };
                manager.OtherError += (ex, details) => ended.Set();

                manager.CheckForUpdates();

                Assert.True(ended.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(started);
                Assert.Equal(Version.Parse(feedVersion), source.Asked);
                Assert.True(noUpdate);
                Assert.False(externalCall);
                Assert.False(found);
            }
        }

        [Fact]
        public void UnreachableFeedEndsInNoConnection()
        {
            var manager = new UpdateManager("WALTRPRO", "Dratedex", new UpdateSettings { FeedAddress = $"http://127.0.0.1:{TestPorts.Free()}" }, new WindowsUpdateSource());
            var ended = new ManualResetEventSlim();
            ErrorDetails? error = null;
            manager.ErrorOccurred += (ex, details) => { error = details; ended.Set(); };
            manager.NoUpdatesFound += ended.Set;

            manager.CheckForUpdates();

            Assert.True(ended.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(ErrorDetails.FailNoConnection, error);
        }

        [Fact]
        public void UpdateServiceKeepsStateAcrossReload()
        {
            TestPorts.UseTestWorkFolder();
            var service = UpdateService.Current;
            service.SetLaunchCount(service.GetLaunchCount() + 3);
            service.SetSkippedVersion(new Version(9, 1, 0));
            service.SetUserExperiencedWelcome(true);
            service.SaveSettings();

            UpdateService reloaded = UpdateService.Load();

            Assert.Equal(service.GetLaunchCount(), reloaded.GetLaunchCount());
            Assert.Equal("9.1.0", reloaded.SkippedVersion);
            Assert.True(reloaded.HasUserExperiencedWelcome());
        }
    }
}
