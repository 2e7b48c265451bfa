using System;
using System.IO;
using System.Reflection;

namespace Common.WinInterop.ManagedProgram
{
    /// <summary>
    /// Folders of the running program.
    /// </summary>
    public static class AppPaths
    {
        private static string workDirectoryPath;

        /// <summary>
        /// The program's work folder: a folder named after the program under the user's local
        /// application data, unless set.
        /// </summary>
        public static string WorkDirectoryPath
        {
            get
            {
                if (workDirectoryPath == null)
                {
                    string programName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
                    workDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), programName);
                }
                return workDirectoryPath;
            }
            set { workDirectoryPath = value; }
        }

        /// <summary>
        /// The child folder of the work folder, created with the work folder where missing. When it
        /// can't be created, null is returned if nullOnFailure is set, otherwise the error is thrown.
        /// </summary>
        public static DirectoryInfo CreateChildDirectoryIfNotExists(string name, bool nullOnFailure)
        {
            try
            {
                return Directory.CreateDirectory(Path.Combine(WorkDirectoryPath, name));
            }
            catch (Exception) when (nullOnFailure)
            {
                return null;
            }
        }
    }
}
