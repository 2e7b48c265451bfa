/*
 * Event data holding one download progress value, fixed by the constructor.
 */
using System;

namespace Activation
{
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(double progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Percent downloaded, 0 to 100.
        /// </summary>
        public double Progress { get; }
    }
}
