/*
 * Runs DriversInstallationManager end to end against a local StaticFileServer and the manager's
 * real per-product cache folder under common application data. The constructor subscribes to the
 * manager's events: it records install commands, errors and the finish flag, and both the finish
 * event and the error event set one shared ended signal that the tests wait on. A test either
 * copies a setup file into the cache, so no download is asked for, or serves a zip through
 * ServeArchive and lets the manager download, extract and install it. Dispose stops the server and
 * removes the product folder that sits above the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Threading;
using DriversInstaller;
using DriversInstaller.Enums;
using Stubs.FileServer;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// DriversInstallationManager as MainViewModel uses it: one manager per product, started
    /// with the setup address and watched through its events.
    /// </summary>
    public sealed class DriversInstallationManagerTests : IDisposable
    {
        /// <summary>
        /// A new name for each test instance gives every test its own cache folder, because xUnit
        /// builds a new class instance for each test.
        /// </summary>
        readonly string productName = "DriversTest" + Guid.NewGuid().ToString("N");
        readonly string serverFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly DriversInstallationManager manager;
        readonly StaticFileServer server;
        /// <summary>
        /// Set by either the finish event or the error event, so one wait covers both outcomes.
        /// Afterwards, errors and finishedWithSetupKept tell which outcome happened.
        /// </summary>
        readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        readonly List<string> installCommands = new List<string>();
        readonly List<Error> errors = new List<Error>();
        /// <summary>
        /// Stays null unless DriversInstallationProcessFinished fired. The failed-setup test relies
        /// on this null to show that the finish event never came.
        /// </summary>
        bool? finishedWithSetupKept;
        bool confirmWhileInstalling;

        public DriversInstallationManagerTests()
        {
            this.manager = new DriversInstallationManager(this.productName);
            this.manager.MsIinstallinStarted += command =>
            {
                this.installCommands.Add(command);
                // Captured inside the handler because the value must be read while the install
                // runs. By the time the test checks it, the process has ended and NeedShowAsterisk
                // is false again.
                this.confirmWhileInstalling = this.manager.NeedShowAsterisk();
            };
            this.manager.DriversInstallationProcessFinished += kept => { this.finishedWithSetupKept = kept; this.ended.Set(); };
            this.manager.ExceptionOccurs += (list, exception, silence, fromReset) => { this.errors.AddRange(list); this.ended.Set(); };
            // Created before the server is built, so ServeArchive has a served folder to write
            // into.
            Directory.CreateDirectory(this.serverFolder);
            this.server = new StaticFileServer(this.serverFolder, TestPorts.Free());
        }

        public void Dispose()
        {
            this.server.Dispose();
            // Deletes the product folder, which is one level above DriversCache, so the cache and
            // everything beside it go together.
            Directory.Delete(Path.GetDirectoryName(this.CacheFolder), true);
        }

        string CacheFolder => CacheFolderOf(this.productName);

        /// <summary>
        /// CommonApplicationData, then a fixed vendor folder, then the product name, then
        /// DriversCache. The tests expect the manager to use exactly this layout.
        /// </summary>
        static string CacheFolderOf(string product) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dratedex", product, "DriversCache");

        /// <summary>
        /// The single setup file name that the manager looks for, both in the cache and inside the
        /// archive. An archive that holds only another name fails extraction, as a later test
        /// shows.
        /// </summary>
        string CachedSetup => Path.Combine(this.CacheFolder, "iTunesSetup.exe");

        /// <summary>
        /// The location of the Stubs.DriverSetup.Program assembly, which is copied or zipped under
        /// the setup name so the manager has a real program to run. The failed-setup test steers
        /// that program's exit code through DRIVER_SETUP_EXIT_CODE.
        /// </summary>
        static string SetupStandIn => typeof(Stubs.DriverSetup.Program).Assembly.Location;

        Uri ServeArchive(Action<ZipArchive> fill)
        {
            // File.Create replaces any earlier zip of the same name. Disposing the archive before
            // returning writes out the finished file, so the server hands out a complete zip.
            using (var archive = new ZipArchive(File.Create(Path.Combine(this.serverFolder, "DriversSetup.zip")), ZipArchiveMode.Create))
            {
                fill(archive);
            }
            return new Uri(this.server.Address + "DriversSetup.zip");
        }

        [Fact]
        public void CachedSetupRunsAtOnceAndEndsFinished()
        {
            // With the setup already cached, the manager never requests the URL below; that name
            // is not present in the served folder.
            File.Copy(SetupStandIn, this.CachedSetup);

            this.manager.StartDriverInstallationProcess(new Uri(this.server.Address + "never-asked.zip"));

            Assert.True(this.ended.Wait(TimeSpan.FromSeconds(30)));
            Assert.Empty(this.errors);
            // The cached file is run quoted, with /quiet /norestart, exactly once.
            Assert.Equal(new[] { $"\"{this.CachedSetup}\" /quiet /norestart" }, this.installCommands);
            Assert.True(this.confirmWhileInstalling);
            // The finish event passes true here, and NeedShowAsterisk drops back to false once the
            // process is over.
            Assert.True(this.finishedWithSetupKept);
            Assert.False(this.manager.NeedShowAsterisk());
        }

        [Fact]
        public void DownloadedArchiveIsExtractedInstalledAndCleanedUp()
        {
            Uri archive = this.ServeArchive(zip => zip.CreateEntryFromFile(SetupStandIn, "iTunesSetup.exe"));
            var progress = new List<Tuple<ulong, ulong>>();
            this.manager.DownloadProgressChanged += (current, all) => progress.Add(Tuple.Create(current, all));

            this.manager.StartDriverInstallationProcess(archive);

            Assert.True(this.ended.Wait(TimeSpan.FromSeconds(30)));
            Assert.Empty(this.errors);
            Assert.NotEmpty(progress);
            // The last progress report must carry the full zip length as both the current and the
            // total byte counts.
            Assert.Equal((ulong)new FileInfo(Path.Combine(this.serverFolder, "DriversSetup.zip")).Length, progress[progress.Count - 1].Item1);
            Assert.Equal(progress[progress.Count - 1].Item1, progress[progress.Count - 1].Item2);
            Assert.Single(this.installCommands);
            // After the install, the cache holds only the setup file; the downloaded archive and
            // any temporary files are gone.
            Assert.Equal(new[] { this.CachedSetup }, Directory.GetFiles(this.CacheFolder));
            Assert.False(this.manager.NeedShowAsterisk());
        }

        [Fact]
        public void LeftoversInTheCacheAreCleanedBeforeTheDownload()
        {
            // Two leftovers are planted: a setup file that is only text, and a DriverTemp file.
            // The manager must not run that setup; it must clear both and download again.
            File.WriteAllText(this.CachedSetup, "a broken setup");
            File.WriteAllText(Path.Combine(this.CacheFolder, "DriverTemp"), "a broken download");
            Uri archive = this.ServeArchive(zip => zip.CreateEntryFromFile(SetupStandIn, "iTunesSetup.exe"));
            bool downloaded = false;
            this.manager.DownloadProgressChanged += (current, all) => downloaded = true;

            this.manager.StartDriverInstallationProcess(archive);

            Assert.True(this.ended.Wait(TimeSpan.FromSeconds(30)));
            Assert.Empty(this.errors);
            // A download event proves the archive was fetched rather than the planted setup being
            // run. The file check that follows proves DriverTemp was removed.
            Assert.True(downloaded);
            Assert.Equal(new[] { this.CachedSetup }, Directory.GetFiles(this.CacheFolder));
        }

        [Fact]
        public void FailedSetupRaisesErrorAndLeavesClosingUnconfirmed()
        {
            File.Copy(SetupStandIn, this.CachedSetup);
            // A non-zero exit code for the setup program, set on this process's environment so the
            // child process inherits it. It is cleared in finally so other tests get a normal
            // exit.
            Environment.SetEnvironmentVariable("DRIVER_SETUP_EXIT_CODE", "3");
            try
            {
                this.manager.StartDriverInstallationProcess(new Uri(this.server.Address + "never-asked.zip"));

                Assert.True(this.ended.Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DRIVER_SETUP_EXIT_CODE", null);
            }
            Assert.Single(this.installCommands);
            Assert.Equal("The drivers could not be installed.", Assert.Single(this.errors).Message);
            // A failed install raises only the error event, so finishedWithSetupKept stays null.
            Assert.Null(this.finishedWithSetupKept);
            Assert.False(this.manager.NeedShowAsterisk());
        }

        [Fact]
        public void ArchiveWithoutSetupRaisesExtractionError()
        {
            // The archive holds the program under another name, so extraction finds no setup and
            // nothing is installed.
            Uri archive = this.ServeArchive(zip => zip.CreateEntryFromFile(SetupStandIn, "readme.exe"));

            this.manager.StartDriverInstallationProcess(archive);

            Assert.True(this.ended.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal("The drivers could not be extracted.", Assert.Single(this.errors).Message);
            Assert.Empty(this.installCommands);
            Assert.False(this.manager.NeedShowAsterisk());
        }

        [Fact]
        public void ForceCancelStopsExtraction()
        {
            // A single entry of 256 blocks of 1 << 20 = 1,048,576 zero bytes, 256 MiB in all.
            // Zeros deflate to a small zip, so the download is quick while extraction takes long
            // enough to be cancelled partway.
            Uri archive = this.ServeArchive(zip =>
            {
                using (Stream entry = zip.CreateEntry("iTunesSetup.exe", CompressionLevel.Optimal).Open())
                {
                    var block = new byte[1 << 20];
                    for (int i = 0; i < 256; i++)
                    {
                        entry.Write(block, 0, block.Length);
                    }
                }
            });

            this.manager.StartDriverInstallationProcess(archive);
            // The download and extraction go on after Start returns, and NeedShowAsterisk is
            // already true by then.
            Assert.True(this.manager.NeedShowAsterisk());
            this.manager.ForceCancel();

            // After ForceCancel, neither the finish event nor the error event fires within three
            // seconds, and no setup file is written or run.
            Assert.False(this.ended.Wait(TimeSpan.FromSeconds(3)));
            Assert.False(File.Exists(this.CachedSetup));
            Assert.Empty(this.installCommands);
        }

        [Fact]
        public void FailedDownloadRaisesErrorAndLeavesClosingUnconfirmed()
        {
            // missing.zip is not in the served folder, so the download fails.
            this.manager.StartDriverInstallationProcess(new Uri(this.server.Address + "missing.zip"));

            // Checked with IsSet rather than Wait, because the download error is raised before
            // StartDriverInstallationProcess returns.
            Assert.True(this.ended.IsSet);
            Assert.Equal("The drivers could not be downloaded.", Assert.Single(this.errors).Message);
            Assert.Empty(this.installCommands);
            Assert.False(this.manager.NeedShowAsterisk());
        }

        [Fact]
        public void WindowModelShowsTheFailedDownloadThenTheFinishedInstallation()
        {
            // Uses the app's shared MainViewModel and its manager, whose cache sits under the
            // DriversInstaller product folder. That folder is emptied first and deleted at the
            // end, so this test starts and leaves clean.
            MainViewModel model = MainViewModel.Current;
            string cache = CacheFolderOf("DriversInstaller");
            foreach (string file in Directory.GetFiles(cache))
            {
                File.Delete(file);
            }
            var finished = new ManualResetEventSlim();
            // Sets finished on any property change once State reaches InstallationFinished, so it
            // does not matter which property changes last.
            PropertyChangedEventHandler watch = (sender, args) =>
            {
                if (model.State == State.InstallationFinished)
                {
                    finished.Set();
                }
            };
            model.PropertyChanged += watch;
            try
            {
                // A freshly picked free port with no server behind it, so the download fails and
                // the model already shows the download error when Start returns.
                model.ItunesInstallationManager.StartDriverInstallationProcess(new Uri($"http://127.0.0.1:{TestPorts.Free()}/DriversSetup.zip"));

                Assert.Equal(State.ErrorDownload, model.State);
                Assert.Equal("The drivers could not be downloaded.", model.ErrorText);

                // The same manager is started again after the failure, now with a served archive,
                // and the model must go on to the finished state.
                model.ItunesInstallationManager.StartDriverInstallationProcess(this.ServeArchive(zip => zip.CreateEntryFromFile(SetupStandIn, "iTunesSetup.exe")));

                Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(100, model.Progress);
            }
            finally
            {
                model.PropertyChanged -= watch;
                Directory.Delete(Path.GetDirectoryName(cache), true);
            }
        }
    }
}
