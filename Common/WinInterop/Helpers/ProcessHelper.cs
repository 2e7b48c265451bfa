using System;
using System.Diagnostics;

namespace Common.WinInterop.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Starts the process; false when it could not be started, with the error logged.
        /// </summary>
        public static bool SafeStartProcess(Process process)
        {
            try
            {
                return process.Start();
            }
            catch (Exception ex)
            {
                Common.Core.Logging.Logger.Log($"Unable to start {process.StartInfo.FileName}: {ex.Message}");
                return false;
            }
        }
    }
}
