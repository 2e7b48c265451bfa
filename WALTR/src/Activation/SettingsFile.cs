using System;
using System.IO;
using System.Xml.Serialization;
using Common.WinInterop.ManagedProgram;

namespace Activation
{
    /// <summary>
    /// An XML settings file in the program's work folder.
    /// </summary>
    internal static class SettingsFile
    {
        /// <summary>
        /// The settings as last saved; new settings when there is no file or it can't be read.
        /// </summary>
        internal static T Load<T>(string fileName) where T : new()
        {
            try
            {
                using (var stream = File.OpenRead(Path.Combine(AppPaths.WorkDirectoryPath, fileName)))
                {
                    return (T) new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return new T();
            }
        }

        internal static void Save<T>(string fileName, T settings)
        {
            Directory.CreateDirectory(AppPaths.WorkDirectoryPath);
            using (var stream = File.Create(Path.Combine(AppPaths.WorkDirectoryPath, fileName)))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, settings);
            }
        }
    }
}
