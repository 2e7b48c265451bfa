/*
 * Starts the desktop application through a single-instance base class. Main chooses the WCF-based
 * mode and attaches a file logger, then hands these overrides to the base class's Run. The first
 * instance builds and runs the WPF application, while a second instance only returns a success
 * code. Arguments from later launches go to ExternalArguments. Unhandled exceptions are logged,
 * sent to analytics, written to a crash file and passed to a separate crash reporter process.
 */
using Common.Core.Logging;
using Common.WinInterop.ManagedProgram;
using Common.WinInterop.SingleInstance;
using System;
using System.Collections.Generic;
using Common.Core.WCFHelpers;
using System.IO;
using Common.WinInterop.Helpers;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using WALTR;
using Common.WinInterop.Logging;

namespace MediaSync
{
    public class SingleInstanceLauncher : SingleInstanceProgramBase
    {
        public SingleInstanceLauncher()
        {
        }

        [STAThread]
        public static int Main(string[] args)
        {
            // The implementation is set in the initializer so it is already in place when Run is
            // called.
            var launcher = new SingleInstanceLauncher {
                ImplementationUsed = SingleInstanceImplementation.WcfRemotingBased
            };
            // CreateLogger returns null when the logs folder can't be made or the file can't be
            // opened, so the launcher may run with no file logger.
            launcher.CurrentLogger = CreateLogger();
            return launcher.Run(args);
        }

        public override string ProgramId
        {
            // These identifiers are fixed, and the setters throw so nothing can replace them at
            // run time.
            get { return "WALTRPRO"; }
            set { throw new NotSupportedException("Can't set program Id."); }
        }

        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get { return @"WaltrProSemaphore"; }
            set { throw new NotSupportedException("Can't set semaphore name."); }
        }

        public override string ForceFirstInstanceCommandLineArgument => "/restart";

        public override int RunFirstInstance(List<string> argsList)
        {
            var application = new WALTR.App();
            // InitializeComponent loads the application's XAML resources, so it has to run before
            // Run starts the message loop.
            application.InitializeComponent();
            return application.Run();
        }

        public override void OnExternalArgumentsArrived(string[] args)
        {
            // Arguments from a later launch are stored here for the running application to pick
            // up.
            ExternalArguments.SetArgs(args);
        }

        public override int RunSecondInstance(List<string> argsList)
        {
            // A second instance opens no window and just reports success.
            return GetStandardSuccessExitCode();
        }

        public override WCFUriBase GetSingleInstanceWcfUri(int processId)
        {
            // The endpoint is keyed by process id, so process 4120 gets the endpoint built from
            // the string "4120".
            return SingleInstanceEndpoints.Create(processId.ToString());
        }

        public override bool OnUnhandledException(Exception ex)
        {
            Logger.Log($"An unhandled exception:\n\n{ex.Message}\n\n{ex.InnerException?.Message}\n\n==================================");

            // The analytics event is skipped when there is no client id or it converts to an empty
            // string.
            string clientId = CurrentSession.Current.GetCurrentMixpanelId()?.ToString();

            if (!string.IsNullOrEmpty(clientId))
            {
                GoogleAnalytics.MeasurementProtocol.Measurements.IMeasurement exceptionMeasurement =
                    new GoogleAnalytics.MeasurementProtocol.Measurements.Exceptions(ex.Message + " \n" + ex.StackTrace, true, "WALTR PRO", clientId);

                WALTR.App.CurrentApp.LogEvents(exceptionMeasurement);
            }

            string crashReportFolder = Path.Combine(AppPaths.WorkDirectoryPath, "Crash");
            if (!Directory.Exists(crashReportFolder))
            {
                Directory.CreateDirectory(crashReportFolder);
            }

            var reportLocation = CrashFiles.CreateCrashReportFile(crashReportFolder, ex.Message);

            // A null or empty path means no report file was written, so false is returned without
            // starting the reporter.
            if (string.IsNullOrEmpty(reportLocation))
            {
                return false;
            }

            string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string logsFolder = Path.Combine(AppPaths.WorkDirectoryPath, "Logs");
            // The logs location is passed only when the folder exists; otherwise the argument is
            // left out.
            string logsParameter = Directory.Exists(logsFolder) ? $"/LogsLocation \"{logsFolder}\"" : string.Empty;
            string crashReportUrl = "https://api.dratedex.com/live/app-manager/v3/WPW/win/helper/crash";

            Process crashReporter = new Process();
            crashReporter.StartInfo = new ProcessStartInfo("CrashReporter.exe",
                $"/ApplicationIdentifier \"WPW\" /ApplicationTitle \"WALTR PRO\" /ApplicationVersion \"{appVersion}\" /Language \"en\" /ErrorLocation \"{reportLocation}\" /ApiUrl \"{crashReportUrl}\" {logsParameter}");
            // The result is the opposite of whether the reporter started: false once it runs, true
            // if it could not be started.
            return !ProcessHelper.SafeStartProcess(crashReporter);
        }

        /// <summary>
        /// Any failure along the way yields null rather than an exception.
        /// </summary>
        private static ILogger CreateLogger()
        {
            LoggerToTextFile loggerToTextFile;

            try
            {
                DirectoryInfo logsDirectory = AppPaths.CreateChildDirectoryIfNotExists("Logs", true);

                if (logsDirectory != null)
                {
                    // This stays 0 when no numbered log exists, so the first file written is
                    // log1.log.
                    long logFileIndex = 0L;
                    try
                    {
                        string[] existingLogs = Directory.GetFiles(logsDirectory.FullName, "log*.log");
                        var existingLogsIndexes = new Dictionary<long, string>(existingLogs.Length);
                        // A regular expression to check file name validity and get its index
                        Regex reName = new Regex("log([0-9]+).log", RegexOptions.IgnoreCase);

                        for (int i = 0; i < existingLogs.Length; i++)
                        {
                            var log = existingLogs[i];
                            var match = reName.Match(log);
                            if (match.Success)
                            {
                                try
                                {
                                    // A number too large for a long makes Parse throw, and that
                                    // file is then skipped.
                                    long logFileIndexCandidate = long.Parse(match.Groups[1].Value);
                                    existingLogsIndexes[logFileIndexCandidate] = log;
                                    if (logFileIndexCandidate > logFileIndex)
                                    {
                                        logFileIndex = logFileIndexCandidate;
                                    }
                                }
                                catch
                                {
                                    // Ignore
                                }
                            }
                        }

                        foreach (var existingLog in existingLogsIndexes)
                        {
                            // This keeps the four highest indexes. With log1 to log6 the highest
                            // is 6, so log1 and log2 (index 2 or lower) are deleted, log3 to log6
                            // stay, and the new file is log7.log.
                            if (existingLog.Key <= logFileIndex - 4)
                            {
                                try
                                {
                                    File.Delete(existingLog.Value);
                                }
                                catch
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Ignore
                    }

                    // The index is one above the highest found, so each launch writes to a new
                    // file.
                    loggerToTextFile = new LoggerToTextFile(Path.Combine(logsDirectory.FullName, $"log{logFileIndex + 1}.log"));
                    loggerToTextFile.Open();
                }
                else
                {
                    loggerToTextFile = null;
                }
            }
            catch
            {
                loggerToTextFile = null;
            }

            return loggerToTextFile;
        }
    }
}
