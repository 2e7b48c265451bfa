namespace DriversInstaller
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    #endregion

    /// <summary>
    /// Runs the extracted setup program and tells the window how it goes. Failures are added to
    /// the context's errors and raised on ExceptionOccurs.
    /// </summary>
    public sealed class InstallationUiBridge
    {
        #region Core members

        private const string SetupArguments = "/quiet /norestart";

        private readonly InstallationContext m_Model;

        #endregion

        #region Constructor

        public InstallationUiBridge(InstallationContext model)
        {
            this.m_Model = model;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Runs the setup program on a background thread and waits for it to end.
        /// </summary>
        public void StartSoftwrImmediately()
        {
            new Thread(this.RunSetup) { IsBackground = true }.Start();
        }

        #endregion

        #region Helpers

        private void RunSetup()
        {
            string command = "\"" + this.m_Model.LoadedDriverName + "\" " + SetupArguments;
            try
            {
                this.MsIinstallinStarted?.Invoke(command);
                using (Process setup = Process.Start(new ProcessStartInfo(this.m_Model.LoadedDriverName, SetupArguments) { UseShellExecute = true }))
                {
                    setup.WaitForExit();
                    if (setup.ExitCode != 0)
                    {
                        throw new InvalidOperationException("The setup program ended with code " + setup.ExitCode + ".");
                    }
                }
                this.MsIinstallinFinished?.Invoke(command);
            }
            catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException || ex is IOException)
            {
                this.m_Model.ErrorsHolder.Add(new Error("The drivers could not be installed."));
                this.ExceptionOccurs?.Invoke(this.m_Model.ErrorsHolder.Errors, ex, false, false);
                return;
            }

            // Tells whether the setup program stays in the cache for a later run.
            this.DriversInstallationProcessFinished?.Invoke(File.Exists(this.m_Model.LoadedDriverName));
        }

        #endregion

        #region Events

        public event Action<List<Error>, Exception, bool, bool> ExceptionOccurs;

        public event Action<string> MsIinstallinStarted;
        public event Action<string> MsIinstallinFinished;

        public event Action<bool> DriversInstallationProcessFinished;

        public event Action<bool> DriversExtractingFinished;

        public event EventHandler DriversExtractingStarted;

        #endregion
    }
}
