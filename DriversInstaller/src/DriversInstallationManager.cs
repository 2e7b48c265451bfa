/// <summary>
/// Driver installation manager used for deploying of all Apple Mobile Devices drivers
/// </summary>
namespace DriversInstaller
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Resources;
    using Common.WinInterop.Synchronization;
    using Shared;

    #endregion

    /// <summary>
    /// Drives one driver install through a download/extract worker and a UI bridge that share one
    /// InstallationContext. It passes their events on to its own subscribers and tracks progress in
    /// a Choice state: Second while extracting, Third while installing, Fourth after an error or
    /// when the process finishes.
    /// </summary>
    public sealed class DriversInstallationManager : IDriverManager
    {
        #region Static and Const

        #endregion

        #region Core members

        /// <summary>
        /// Created once in the constructor and handed to both helpers. The cache paths are filled
        /// in afterwards, so they are set on this same context object.
        /// </summary>
        private readonly InstallationContext m_Model;
        private readonly DriverInstallWorker m_DriversDownloadHelper;
        private readonly InstallationUiBridge driversInstallationHelper;

        /// <summary>
        /// Read by NeedShowAsterisk and ForceCancel to decide whether work is in progress. Event
        /// handlers and ChangeState move it forward.
        /// </summary>
        private Choice state;

        #endregion

        #region Constructor

        /// <summary>
        /// When productName is null or empty, the body is skipped. All fields then stay null and no
        /// helper events are wired.
        /// </summary>
        public DriversInstallationManager(string productName, string companyName = "Dratedex")
        {
            if (!String.IsNullOrEmpty(productName))
            {
                this.m_Model = new InstallationContext()
                    {
                        ErrorsHolder = new ErrorCollector(),
                        CompanyName = companyName,
                        ProductName = productName
                    };

                this.m_DriversDownloadHelper = new DriverInstallWorker(this.m_Model);
                // Progress values (current, all) are forwarded unchanged.
                this.m_DriversDownloadHelper.DownloadProgressChanged += (current, all) =>
                        {
                            if (this.DownloadProgressChanged != null)
                            {
                                this.DownloadProgressChanged(current, all);
                            }
                        };

                // Any worker error moves the state to Fourth, so NeedShowAsterisk turns false and
                // closing the window no longer asks for confirmation.
                this.m_DriversDownloadHelper.ExceptionOccurs += (errors, exception, silence, actionFromReset) =>
                        {
                            this.state = Choice.Fourth;
                            if (this.ExceptionOccurs != null)
                            {
                                this.ExceptionOccurs(errors, exception, silence, actionFromReset);
                            }
                        };

                // A completed download goes through Download_DownloadFinished, which moves on to
                // installation.
                this.m_DriversDownloadHelper.DownloadFinished += this.Download_DownloadFinished;

                this.driversInstallationHelper = new InstallationUiBridge(this.m_Model);
                this.driversInstallationHelper.ExceptionOccurs += (errors, exception, silence, actionFromReset) =>
                    {
                        this.state = Choice.Fourth;
                        if (this.ExceptionOccurs != null)
                        {
                            this.ExceptionOccurs(errors, exception, silence, actionFromReset);
                        }
                    };

                this.driversInstallationHelper.MsIinstallinStarted += (commandStr) =>
                    {
                        if (this.MsIinstallinStarted != null)
                        {
                            this.MsIinstallinStarted(commandStr);
                        }
                    };

                this.driversInstallationHelper.MsIinstallinFinished += (commandStr) =>
                    {
                        if (this.MsIinstallinFinished != null)
                        {
                            this.MsIinstallinFinished(commandStr);
                        }
                    };

                // Installation has ended, so the state moves to Fourth before subscribers get the
                // result.
                this.driversInstallationHelper.DriversInstallationProcessFinished += (downloadExists) =>
                    {
                        this.ChangeState(Choice.Fourth);
                        if (this.DriversInstallationProcessFinished != null)
                        {
                            this.DriversInstallationProcessFinished(downloadExists);
                        }
                    };

                this.driversInstallationHelper.DriversExtractingFinished += (extractingSuccess) =>
                    {
                        if (this.DriversExtractingFinished != null)
                        {
                            this.DriversExtractingFinished(extractingSuccess);
                        }
                    };

                this.driversInstallationHelper.DriversExtractingStarted += (sender, e) =>
                    {
                        if (this.DriversExtractingStarted != null)
                        {
                            this.DriversExtractingStarted(sender, e);
                        }
                    };

                #region Initialize app directories

                // The cache folder is CommonApplicationData\companyName\productName\DriversCache.
                // For example, with the default company and product "X" it is
                // <CommonApplicationData>\Dratedex\X\DriversCache. The empty catch swallows any
                // failure here and leaves these paths unset.
                try
                {
                    string commonAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    this.m_Model.DriversInstallCacheDir = Path.Combine(commonAppFolder,
                                                                       Path.Combine(
                                                                           Path.Combine(this.m_Model.CompanyName,
                                                                                        this.m_Model.ProductName),
                                                                           "DriversCache"));

                    if (!Directory.Exists(this.m_Model.DriversInstallCacheDir))
                    {
                        Directory.CreateDirectory(this.m_Model.DriversInstallCacheDir);
                    }

                    // Both names live inside the cache folder. StartDriverInstallationProcess
                    // checks whether LoadedDriverName exists to decide if the download can be
                    // skipped.
                    this.m_Model.TempDriverName = Path.Combine(this.m_Model.DriversInstallCacheDir, "DriverTemp");
                    this.m_Model.LoadedDriverName = Path.Combine(this.m_Model.DriversInstallCacheDir,
                                                      "iTunesSetup.exe");
                }
                catch (Exception)
                {
                }
                #endregion
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Returns true only in Second or Third, when extraction or installation is running. It
        /// waits at most 1000 ms for the write lock. If that times out, the switch still runs
        /// without the lock, and the finally block only releases a lock that is actually held.
        /// </summary>
        public bool NeedShowAsterisk()
        {
            this.m_ReaderWriterLockSlim.TryEnterWriteLock(1000);
            try
            {
                switch (this.state)
                {
                    case Choice.First:
                        return false;
                    case Choice.Second:
                        return true;
                    case Choice.Third:
                        return true;
                    case Choice.Fourth:
                        return false;
                    default:
                        return false;
                }
            }
            finally
            {
                if (this.m_ReaderWriterLockSlim.IsWriteLockHeld)
                {
                    this.m_ReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Only the Second (extracting) state has anything to stop, and it asks the worker to
        /// cancel extraction. Every other state is a no-op.
        /// </summary>
        public void ForceCancel()
        {
            this.m_ReaderWriterLockSlim.TryEnterWriteLock(1000);
            try
            {
                switch (this.state)
                {
                    case Choice.First:
                        break;
                    case Choice.Second:
                        this.m_DriversDownloadHelper.CancelExtractingDrivers();

                        break;
                    case Choice.Third:
                        break;
                    case Choice.Fourth:
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                if (this.m_ReaderWriterLockSlim.IsWriteLockHeld)
                {
                    this.m_ReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Unlike the 1000 ms attempts in the public methods, this waits for the write lock as long
        /// as needed.
        /// </summary>
        private void ChangeState(Choice newState)
        {
            this.m_ReaderWriterLockSlim.EnterWriteLock();
            try
            {
                this.state = newState;
            }
            finally
            {
                if (this.m_ReaderWriterLockSlim.IsWriteLockHeld)
                {
                    this.m_ReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// The URI must be set on the worker before DownloadDrivers is called.
        /// </summary>
        public void StartDriverInstallationProcess(Uri uri)
        {
            this.m_DriversDownloadHelper.DownloadUri = uri;

            var cacheDirectory = new DirectoryInfo(this.m_Model.DriversInstallCacheDir);

            // One file may stay in the cache, such as a previously downloaded installer. More than
            // one file triggers a full clear. For example, iTunesSetup.exe plus DriverTemp makes 2
            // files, so the cache is cleared.
            if (cacheDirectory.GetFiles().Length > 1)
            {
                this.m_DriversDownloadHelper.DeleteFolderContent();
            }

            // If the installer is still present after the clearing step, the download is skipped
            // and installation starts in the Third state.
            if (File.Exists(this.m_Model.LoadedDriverName))
            {
                this.ChangeState(Choice.Third);
                driversInstallationHelper.StartSoftwrImmediately();
            }
            else
            {
                // Extraction starts, with the state set to Second, only when DownloadDrivers
                // returns true. On false, the state and events are left unchanged here.
                if (this.m_DriversDownloadHelper.DownloadDrivers())
                {
                    this.ChangeState(Choice.Second);
                    this.m_DriversDownloadHelper.StartExtractingDrivers();
                }
            }

        }

        #endregion

        #region Helpers

        /// <summary>
        /// This is the same transition as the cached-installer path in
        /// StartDriverInstallationProcess: go to Third, then start the installer.
        /// </summary>
        private void Download_DownloadFinished(object sender, EventArgs e)
        {
            this.ChangeState(Choice.Third);
            driversInstallationHelper.StartSoftwrImmediately();

        }

        # endregion

        #region Events

        /// <summary>
        /// The arguments are forwarded from either helper in their original order: error list,
        /// exception, silence flag, actionFromReset.
        /// </summary>
        public event Action<List<Error>, Exception, bool, bool> ExceptionOccurs;

        public event Action<ulong, ulong> DownloadProgressChanged;

        public event EventHandler DownloadCanceled;

        public event Action<string> MsIinstallinStarted;
        public event Action<string> MsIinstallinFinished;

        public event Action<bool> DriversInstallationProcessFinished;

        public event Action<bool> DriversExtractingFinished;

        public event EventHandler DriversExtractingStarted;

        #endregion

        #region Data

        // Drivers state syncronizer
        private readonly ReaderWriterLockSlim m_ReaderWriterLockSlim = new ReaderWriterLockSlim();

        #endregion
    }
}
