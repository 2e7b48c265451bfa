using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Activation
{
    /// <summary>
    /// The program's persisted state: update checks, launches and first-run flags. Kept in one
    /// settings file under the program's work folder; changes are kept once SaveSettings runs.
    /// </summary>
    [XmlRoot("UpdateService")]
    public class UpdateService
    {
        #region Singleton Stuff

        private const string SettingsFileName = "UpdateService.xml";

        private static UpdateService _current;

        public static UpdateService Current
        {
            get { return _current ?? (_current = Load()); }
        }

        #endregion

        #region Stored values

        public DateTime? LastUpdateSearchDate { get; set; }
        public string SkippedVersion { get; set; }
        public string LastLaunchedVersion { get; set; }
        public int LaunchCount { get; set; }
        public bool UserExperiencedWelcome { get; set; }
        public bool DeviceRemoved { get; set; }
        public bool AppStarted { get; set; }
        public bool ExtensionsUpdateFailed { get; set; }

        #endregion

        public DateTime? GetLastUpdateSearchDate()
        {
            return LastUpdateSearchDate;
        }

        /// <summary>
        /// Notes the time of an update check; false when it was already noted.
        /// </summary>
        public bool SetSearchDone(DateTime when)
        {
            bool changed = LastUpdateSearchDate != when;
            LastUpdateSearchDate = when;
            return changed;
        }

        public void SetSkippedVersion(Version version)
        {
            SkippedVersion = version?.ToString();
        }

        /// <summary>
        /// The version of the running program.
        /// </summary>
        public Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public void SetLastLaunchedVersion(Version version)
        {
            LastLaunchedVersion = version?.ToString();
        }

        public int GetLaunchCount()
        {
            return LaunchCount;
        }

        public void SetLaunchCount(int count)
        {
            LaunchCount = count;
        }

        public bool HasUserExperiencedWelcome()
        {
            return UserExperiencedWelcome;
        }

        public void SetUserExperiencedWelcome(bool experienced)
        {
            UserExperiencedWelcome = experienced;
        }

        public bool IsDeviceRemoved()
        {
            return DeviceRemoved;
        }

        public void SetDeviceRemoved(bool removed)
        {
            DeviceRemoved = removed;
        }

        public void SetAppStarted(bool started)
        {
            AppStarted = started;
        }

        public bool HasExtensionsUpdateFailed()
        {
            return ExtensionsUpdateFailed;
        }

        public void SaveSettings()
        {
            SettingsFile.Save(SettingsFileName, this);
        }

        /// <summary>
        /// The settings file as last saved; a new state when there is none or it can't be read.
        /// </summary>
        internal static UpdateService Load()
        {
            return SettingsFile.Load<UpdateService>(SettingsFileName);
        }
    }
}
