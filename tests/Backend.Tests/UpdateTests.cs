/*
 * Runs UpdateManager against a StaticFileServer that serves a feed and an update file from a
 * temporary folder. FeedFolder lays out the feed and writes a fixed pseudo-random update whose
 * SHA-256, true or forced, the feed names; Manager points a new manager at the server. Each test
 * subscribes to events, calls CheckForUpdates and, when an update is found, DownloadUpdate, then
 * waits on signals that the events set, because the work ends on other threads.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Activation;
using MediaSync;
using Stubs.FileServer;
using Xunit;

namespace Backend.Tests
{
    public class UpdateTests
    {
        public UpdateTests()
        {
            TestPorts.UseTestWorkFolder();
        }

        /// <summary>
        /// A folder for the file server: the stable feed offering the version, and the update
        /// file that the feed names with the given SHA-256 (its true one when null).
        /// </summary>
        static string FeedFolder(string version, string sha256 = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The nested feed path under the server root, where the feed file is named updates.
            string feeds = Path.Combine(folder, "live", "app-manager", "v3", "waltrpro", "win");
            Directory.CreateDirectory(feeds);
            byte[] update = new byte[200000];
            // Seed 1 makes the 200,000 bytes the same on every run, so their hash is repeatable.
            new Random(1).NextBytes(update);
            File.WriteAllBytes(Path.Combine(folder, "new.exe"), update);
            using (var sha = SHA256.Create())
            {
                // BitConverter gives upper-case pairs joined by dashes; removing the dashes leaves
                // 64 hex characters.
                sha256 = sha256 ?? BitConverter.ToString(sha.ComputeHash(update)).Replace("-", "");
            }
            // DownloadUrl is relative to the server root, where new.exe was written.
            File.WriteAllText(Path.Combine(feeds, "updates"), $"<Update><Version>{version}</Version><Description>Notes</Description><DownloadUrl>/new.exe</DownloadUrl><Sha256>{sha256}</Sha256></Update>");
            return folder;
        }

        static UpdateManager Manager(StaticFileServer server)
        {
            return new UpdateManager("WALTRPRO", "Dratedex", new UpdateSettings { FeedAddress = server.Address }, new WindowsUpdateSource());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NewerVersionIsFoundDownloadedAndVerified(bool rightHash)
        {
            // The update is saved to this fixed temporary path. It is deleted first, so the
            // existence check at the end proves this run wrote it.
            string downloaded = Path.Combine(Path.GetTempPath(), "Dratedex", "WALTRPRO", "new.exe");
            File.Delete(downloaded);
            // A wrong hash is 64 zeros, the same length as a real one, so only verification can
            // reject it.
            using (var server = new StaticFileServer(FeedFolder("99.0.0", rightHash ? null : new string('0', 64)), TestPorts.Free()))
            {
                var manager = Manager(server);
                var found = new ManualResetEventSlim();
                var ended = new ManualResetEventSlim();
                string foundVersion = null;
                var progress = new ManualResetEventSlim();
                bool completed = false;
                bool? verified = null;
                manager.DownloadedNewUpdateInformation += info => { foundVersion = info.Version; found.Set(); };
                manager.DownloadProgressChanged += (sender, e) => progress.Set();
                manager.Completed += (sender, e) => completed = true;
                manager.VerificationCompleted += ok => { verified = ok; ended.Set(); };
                // OtherError sets both signals, so a failure ends the waits at once instead of
                // timing out.
                manager.OtherError += (ex, details) => { found.Set(); ended.Set(); };

                manager.CheckForUpdates();
                Assert.True(found.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal("99.0.0", foundVersion);

                manager.DownloadUpdate();
                Assert.True(ended.Wait(TimeSpan.FromSeconds(20)));
                // Progress is awaited separately. The file is saved even when the hash is wrong;
                // VerificationCompleted then reports false.
                Assert.True(progress.Wait(TimeSpan.FromSeconds(5)));
                Assert.True(completed);
                Assert.Equal(rightHash, verified);
                Assert.True(File.Exists(downloaded));
            }
        }

        [Fact]
        public void CurrentOrSkippedVersionIsNoUpdate()
        {
            // Both the running version and the skipped 99.0.0 must give NoUpdatesFound. The
            // skipped version is reset in finally, so other tests see 99.0.0 as new.
            string current = UpdateService.Current.GetCurrentVersion().ToString();
            UpdateService.Current.SetSkippedVersion(new Version(99, 0, 0));
            try
            {
                foreach (string offered in new[] { current, "99.0.0" })
                {
                    using (var server = new StaticFileServer(FeedFolder(offered), TestPorts.Free()))
                    {
                        var manager = Manager(server);
                        var ended = new ManualResetEventSlim();
                        bool noUpdate = false;
                        manager.NoUpdatesFound += () => { noUpdate = true; ended.Set(); };
                        manager.DownloadedNewUpdateInformation += info => ended.Set();
                        manager.OtherError += (ex, details) => ended.Set();

                        manager.CheckForUpdates();

                        Assert.True(ended.Wait(TimeSpan.FromSeconds(20)));
                        Assert.True(noUpdate, offered);
                    }
                }
            }
            finally
            {
                UpdateService.Current.SetSkippedVersion(null);
            }
        }

        [Fact]
        public void UnreachableFeedEndsInNoConnection()
        {
            // A free port with nothing listening, so the feed can't be reached.
            var manager = new UpdateManager("WALTRPRO", "Dratedex", new UpdateSettings { FeedAddress = $"http://127.0.0.1:{TestPorts.Free()}" }, new WindowsUpdateSource());
            var ended = new ManualResetEventSlim();
            ErrorDetails? error = null;
            manager.ErrorOccurred += (ex, details) => { error = details; ended.Set(); };
            // NoUpdatesFound also ends the wait, so a wrong outcome fails on the error check
            // rather than on a timeout.
            manager.NoUpdatesFound += ended.Set;

            manager.CheckForUpdates();

            Assert.True(ended.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(ErrorDetails.FailNoConnection, error);
        }
    }
}
