/*
 * Runs SingleInstanceLauncher through Run and its overridable hooks, with two launchers in one
 * process playing the first instance and a later instance; the first runs on its own thread.
 * WaitingLauncher replaces the window with a wait that ends when arguments reach it, so a test can
 * watch a second instance hand its arguments over and return. Other tests cover activation links
 * reaching ActivationManager, the /restart argument, exceptions thrown by the first instance, and
 * numbered log files, which are reached through the private CreateLogger by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Activation;
using Common.Core.Logging;
using Common.Core.WCFHelpers;
using Common.WinInterop.SingleInstance;
using MediaSync;
using Xunit;

namespace Backend.Tests
{
    public class SingleInstanceLauncherTests
    {
        /// <summary>
        /// Every test runs in the test work folder, and the logger test builds its Logs directory
        /// inside it.
        /// </summary>
        readonly string workFolder = TestPorts.UseTestWorkFolder();

        /// <summary>
        /// The launcher as the first instance, with its window replaced by a wait for arguments.
        /// </summary>
        class WaitingLauncher : SingleInstanceLauncher
        {
            public readonly ManualResetEventSlim Running = new ManualResetEventSlim();
            public readonly ManualResetEventSlim ArgumentsArrived = new ManualResetEventSlim();

            public override int RunFirstInstance(List<string> argsList)
            {
                this.Running.Set();
                // Blocks until arguments arrive or 20 seconds pass, then returns 7, an exit code
                // the tests use to recognise this path.
                this.ArgumentsArrived.Wait(TimeSpan.FromSeconds(20));
                return 7;
            }

            public override void OnExternalArgumentsArrived(string[] args)
            {
                // The base handling runs first, so ExternalArguments is already filled when the
                // waiting test wakes.
                base.OnExternalArgumentsArrived(args);
                this.ArgumentsArrived.Set();
            }
        }

        /// <summary>
        /// Invokes the launcher's non-public static CreateLogger by reflection, with no arguments.
        /// </summary>
        static ILogger CreateLogger() =>
            (ILogger)typeof(SingleInstanceLauncher).GetMethod("CreateLogger", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

        [Theory]
        [InlineData(SingleInstanceImplementation.WcfRemotingBased)]
        [InlineData(SingleInstanceImplementation.Socket)]
        public void SecondInstanceHandsItsArgumentsToTheFirst(SingleInstanceImplementation implementation)
        {
            // Clears arguments left by earlier tests, so the check below sees only what the second
            // instance sent.
            ExternalArguments.SetArgs(null);
            var first = new WaitingLauncher { ImplementationUsed = implementation };
            int firstExitCode = -1;
            // Run blocks inside RunFirstInstance, so the first instance needs its own thread.
            // Running signals when it has reached that point.
            var firstThread = new Thread(() => firstExitCode = first.Run(new string[0]));
            firstThread.Start();
            Assert.True(first.Running.Wait(TimeSpan.FromSeconds(20)));

            var second = new SingleInstanceLauncher { ImplementationUsed = implementation };
            // The second Run passes both arguments over the chosen channel to the first instance
            // and returns 0 without running a window of its own.
            int secondExitCode = second.Run(new[] { "WALTRPRO://open?Activation=abc", "second arg" });

            Assert.Equal(0, secondExitCode);
            Assert.True(first.ArgumentsArrived.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { "WALTRPRO://open?Activation=abc", "second arg" }, ExternalArguments.Args);
            // Join comes only after the arguments have arrived, since their arrival is what lets
            // the first instance return 7.
            firstThread.Join();
            Assert.Equal(7, firstExitCode);
        }

        [Fact]
        public void ArrivingActivationLinkReachesTheLicenceService()
        {
            var refusals = new List<ShiningException>();
            Action<ShiningException> handler = refusals.Add;
            ActivationManager.Current.OfflineStatusChanged += handler;
            try
            {
                var launcher = new SingleInstanceLauncher();
                // A /restart argument and an https link raise no refusal. Only the link with the
                // app's own scheme reaches ActivationManager, which reports through
                // OfflineStatusChanged that the licence can't be checked.
                launcher.OnExternalArgumentsArrived(new[] { "/restart", "https://activate?Activation=abc" });
                Assert.Empty(refusals);

                launcher.OnExternalArgumentsArrived(new[] { "WALTRPRO://activate?Activation=abc" });
                Assert.Contains("licence can't be checked", Assert.Single(refusals).Message);
            }
            finally
            {
                ActivationManager.Current.OfflineStatusChanged -= handler;
            }
        }

        [Fact]
        public void RestartArgumentRunsAsFirstInstance()
        {
            // While a first instance is running on the socket channel, a launcher given /restart
            // must still run as a first instance and return 7, rather than passing its arguments
            // on.
            var running = new WaitingLauncher { ImplementationUsed = SingleInstanceImplementation.Socket };
            var runningThread = new Thread(() => running.Run(new string[0]));
            runningThread.Start();
            Assert.True(running.Running.Wait(TimeSpan.FromSeconds(20)));

            var restarted = new WaitingLauncher { ImplementationUsed = SingleInstanceImplementation.Socket };
            // Set in advance so that its RunFirstInstance returns at once.
            restarted.ArgumentsArrived.Set();
            Assert.Equal(7, restarted.Run(new[] { "/restart" }));

            // Releases the still-running first instance so its thread can end.
            running.ArgumentsArrived.Set();
            runningThread.Join();
        }

        /// <summary>
        /// The launcher's own OnUnhandledException reaches the WPF App, which Mono can't load: it is
        /// checked by reading. This one records what Run hands it.
        /// </summary>
        class FailingLauncher : SingleInstanceLauncher
        {
            public bool Handles;
            public readonly List<Exception> Unhandled = new List<Exception>();

            public override int RunFirstInstance(List<string> argsList) => throw new InvalidOperationException("disk on fire");

            public override bool OnUnhandledException(Exception ex)
            {
                this.Unhandled.Add(ex);
                return this.Handles;
            }
        }

        [Fact]
        public void ExceptionInFirstInstanceGoesToOnUnhandledException()
        {
            var handling = new FailingLauncher { Handles = true, ImplementationUsed = SingleInstanceImplementation.Socket };
            // When the hook returns true, Run swallows the exception and returns 1. When the hook
            // returns false, Run calls it once and then rethrows.
            Assert.Equal(1, handling.Run(new string[0]));
            Assert.Equal("disk on fire", Assert.Single(handling.Unhandled).Message);

            var notHandling = new FailingLauncher { Handles = false, ImplementationUsed = SingleInstanceImplementation.Socket };
            Assert.Throws<InvalidOperationException>(() => notHandling.Run(new string[0]));
            Assert.Single(notHandling.Unhandled);
        }

        [Fact]
        public void CreateLoggerOpensNextNumberedFileAndKeepsFourOlder()
        {
            string logs = Path.Combine(this.workFolder, "Logs");
            if (Directory.Exists(logs))
            {
                Directory.Delete(logs, true);
            }
            Directory.CreateDirectory(logs);
            // log3 to log7 already exist, so the new file is log8 and the four newest older files,
            // log4 to log7, are kept. log3 is deleted, and logX, which has no number, is left
            // alone.
            for (int i = 3; i <= 7; i++)
            {
                File.WriteAllText(Path.Combine(logs, $"log{i}.log"), "old");
            }
            File.WriteAllText(Path.Combine(logs, "logX.log"), "not numbered");

            // Installed as Logger.Current so that Logger.Log writes through the new logger.
            Logger.Current = CreateLogger();
            Logger.Log("the program's own line");

            Assert.Equal(new[] { "log4.log", "log5.log", "log6.log", "log7.log", "log8.log", "logX.log" },
                Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Contains("the program's own line", TestPorts.ReadShared(Path.Combine(logs, "log8.log")));
        }
    }
}
