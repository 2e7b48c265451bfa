/*
 * Fetches a drivers' archive to a temporary file, then extracts one setup program from it on a
 * background thread. DownloadDrivers streams DownloadUri into TempDriverName on the calling
 * thread. StartExtractingDrivers must come after it, since the extraction reads that file and
 * writes the entry named like LoadedDriverName. Failures of either step go through Fail to the
 * model's error holder and ExceptionOccurs.
 */
namespace DriversInstaller
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Threading;

    #endregion

    /// <summary>
    /// Downloads the drivers' setup archive into the cache folder and extracts the setup program
    /// from it. Failures are added to the context's errors and raised on ExceptionOccurs.
    /// </summary>
    public sealed class DriverInstallWorker
    {
        #region Core members

        private const int BufferSize = 81920;

        /// <summary>
        /// Source of every path and of the error holder; the worker never replaces it.
        /// </summary>
        private readonly InstallationContext m_Model;

        /// <summary>
        /// Set by the caller's thread and read by the extracting thread between chunks, hence
        /// volatile.
        /// </summary>
        private volatile bool m_CancelExtracting;

        #endregion

        #region Constructor

        public DriverInstallWorker(InstallationContext model)
        {
            this.m_Model = model;
        }

        #endregion

        #region Public API

        public Uri DownloadUri { get; set; }

        /// <summary>
        /// Downloads the archive from DownloadUri into the cache, reporting bytes received of all
        /// (all is 0 when the server does not tell). Returns false after raising ExceptionOccurs.
        /// </summary>
        public bool DownloadDrivers()
        {
            try
            {
                using (WebResponse response = WebRequest.Create(this.DownloadUri).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(this.m_Model.TempDriverName))
                {
                    // ContentLength is -1 when the server sends none, and the Max turns that into
                    // 0.
                    ulong all = (ulong)Math.Max(response.ContentLength, 0L);
                    ulong current = 0;
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        current += (ulong)read;
                        // Raised on the calling thread after each chunk with the running byte
                        // count, e.g. 81920, then 163840, out of all.
                        this.DownloadProgressChanged?.Invoke(current, all);
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // Other exception types pass through. A broken download leaves whatever was
                // already written in TempDriverName.
                this.Fail("The drivers could not be downloaded.", ex);
                return false;
            }
        }

        /// <summary>
        /// Extracts the setup program on a background thread, then cleans the cache folder and
        /// raises DownloadFinished. A cancel stops it and leaves no setup program behind.
        /// </summary>
        public void StartExtractingDrivers()
        {
            // Cleared before the thread starts, so a cancel from an earlier run doesn't stop this
            // one.
            this.m_CancelExtracting = false;
            new Thread(this.ExtractDrivers) { IsBackground = true }.Start();
        }

        public void CancelExtractingDrivers()
        {
            // Takes effect only before the next chunk is read; the thread then deletes the .part
            // file.
            this.m_CancelExtracting = true;
        }

        /// <summary>
        /// Deletes every file of the cache folder. Returns false when one could not be deleted.
        /// </summary>
        public bool DeleteFolderContent()
        {
            bool allDeleted = true;
            // Only files are deleted and subfolders stay; a file that can't be deleted doesn't
            // stop the others.
            foreach (string file in Directory.GetFiles(this.m_Model.DriversInstallCacheDir))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    allDeleted = false;
                }
            }
            return allDeleted;
        }

        #endregion

        #region Helpers

        private void ExtractDrivers()
        {
            // Matched by file name alone, ignoring case and the entry's folder; the first match
            // wins.
            string setupName = Path.GetFileName(this.m_Model.LoadedDriverName);
            // The setup program is written under this name and renamed only when complete, so a
            // cancel never leaves a partial LoadedDriverName.
            string partName = this.m_Model.LoadedDriverName + ".part";
            try
            {
                using (var archive = new ZipArchive(File.OpenRead(this.m_Model.TempDriverName)))
                {
                    ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => string.Equals(e.Name, setupName, StringComparison.OrdinalIgnoreCase));
                    if (entry == null)
                    {
                        throw new InvalidDataException("The drivers' archive holds no " + setupName + ".");
                    }

                    using (Stream input = entry.Open())
                    using (FileStream output = File.Create(partName))
                    {
                        var buffer = new byte[BufferSize];
                        int read;
                        while (!this.m_CancelExtracting && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                    }
                }

                // Checked after the using blocks have closed the .part file, so it can be deleted.
                // A cancel keeps the archive and raises no event.
                if (this.m_CancelExtracting)
                {
                    File.Delete(partName);
                    return;
                }

                // Throws an IOException, reported through Fail, when LoadedDriverName already
                // exists. The archive is deleted only once the move has succeeded.
                File.Move(partName, this.m_Model.LoadedDriverName);
                File.Delete(this.m_Model.TempDriverName);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                this.Fail("The drivers could not be extracted.", ex);
                return;
            }

            // Raised only after a full extraction, on the extracting thread.
            this.DownloadFinished?.Invoke(this, EventArgs.Empty);
        }

        private void Fail(string message, Exception exception)
        {
            this.m_Model.ErrorsHolder.Add(new Error(message));
            // Handlers get the whole error list so far, not only this error; both flags are always
            // false here.
            this.ExceptionOccurs?.Invoke(this.m_Model.ErrorsHolder.Errors, exception, false, false);
        }

        #endregion

        #region Events

        public event Action<List<Error>, Exception, bool, bool> ExceptionOccurs;

        public event Action<ulong, ulong> DownloadProgressChanged;

        public event EventHandler DownloadFinished;

        #endregion
    }
}
