using System;
using System.IO;
using Common.WinInterop.ManagedProgram;

namespace WALTR
{
    /// <summary>
    /// The analytics session of this installation.
    /// </summary>
    public class CurrentSession
    {
        private const string SessionFileName = "session.id";

        public static CurrentSession Current { get; } = new CurrentSession();

        /// <summary>
        /// The analytics id kept in the work folder, null while there is none.
        /// </summary>
        public Guid? GetCurrentMixpanelId()
        {
            string path = Path.Combine(AppPaths.WorkDirectoryPath, SessionFileName);
            Guid id;
            return File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out id) ? id : (Guid?) null;
        }
    }
}
