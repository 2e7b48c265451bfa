namespace DriversInstaller
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using System.IO;

    using Common.UI.Themes;
    using Common.WinInterop.Helpers;
    using Common.WinInterop.ManagedProgram;
    using Common.WinInterop.SingleInstance;
    using Shared;
    using Common.Core.WCFHelpers;


    #endregion

    /// <summary>
    /// Only one copy runs at a time. Later copies are detected through the identifiers below.
    /// </summary>
    public sealed class Program
                : SingleInstanceProgramBase
    {
        // Entry point.
        [STAThread]
        public static int Main(string[] args)
        {
            // Instances detect each other over a socket.
            var program = new Program()
            {
                ImplementationUsed = SingleInstanceImplementation.Socket
            };

            return program.Run(args);
        }

        /// <summary>
        /// Fixed so that every copy of the program reports the same identity. Setting it throws.
        /// </summary>
        public override string ProgramId
        {
            get
            {
                return "CompatibilityManagerWindow";
            }
            set
            {
                throw new NotSupportedException("Can't set program Id.");
            }
        }

        /// <summary>
        /// Must be the same in every instance so that all of them wait on one semaphore. Setting it
        /// throws.
        /// </summary>
        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get
            {
                return "CompatibilityManagerWindowSemaphore";
            }
            set
            {
                throw new NotSupportedException("Can't set semaphore name.");
            }
        }

        // Gets or sets /restart command line argument.
        // Value is set to /restart by default.
        public override string ForceFirstInstanceCommandLineArgument
        {
            get
            {
                return "/restart";
            }
        }

        // Runs the command that should be performed by first instance of this application.
        // Parameters :
        //   - argsList : application command line arguments.
        // Returns : standard application exit code.
        public override int RunFirstInstance(List<string> argsList)
        {
            var application = new App();

            application.InitializeComponent();
            // The user's language replaces lang.xaml where the program has a dictionary for it.
            Localization.LanguageCore.SetLanguageByCode(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            application.Run();
            // Returns the standard success code whatever App.Run returned.
            return GetStandardSuccessExitCode();
        }

        // Runs the command that should be performed by second instance of this application.
        // Parameters :
        //   - argsList : application command line arguments.
        // Returns : standard application exit code.
        public override int RunSecondInstance(List<string> argsList)
        {
            // A second copy does nothing: it exits with success and forwards no arguments.
            return GetStandardSuccessExitCode();
        }

        // Callback method called when some external arguments are received :
        // Command line arguments can be sent to already running instance by other application instances using SendArgumentsToFirstInstance method.
        // Parameters :
        //   - args : arguments sent to running instance of this application.
        public override void OnExternalArgumentsArrived(string[] args)
        {
        }

        // Called by system when a single instance program is started with max allowed running instances reached !
        // It is called to retrieve WindowManagerWcfUri that should be used to send external (other) application instances arguments to first one.
        // Class needs to be serializable.
        // Parameters :
        //   - processId : external processId that needs to communicate with first application instance.
        // Returns : the Uri that will be used to open first single instance program WCF proxy.
        public override WCFUriBase GetSingleInstanceWcfUri(int processId)
        {
            // No WCF address is supplied, so arguments are never sent to the first instance.
            return null;
        }

        // Called by system in case of unhandled exception detected.
        // Parameters :
        //   - ex : unhandled exception object.
        // Returns :
        //     -true : if unhandled exception has been handled here (caller will ignore the exception).
        //     -false : if unhandled exception has not been handled here (caller will re-thrown the exception).
        public override bool OnUnhandledException(Exception ex)
        {
            // A crash report is written into the Crash folder under the work directory.
            var crashReportFolder = Path.Combine(AppPaths.WorkDirectoryPath, "Crash");
            if (!Directory.Exists(crashReportFolder))
            {
                Directory.CreateDirectory(crashReportFolder);
            }
            CrashFiles.CreateCrashReportFile(crashReportFolder, ex.ToString());

            // Reports every exception that gets here as handled, so the caller does not rethrow
            // it.
            return true;
        }
    }
}
