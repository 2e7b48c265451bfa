/*
 * Supplies the Windows stable and beta update feed addresses and decides whether an offered
 * version should be installed, comparing it with the running assembly's version and with the
 * version the user skipped.
 */
using System;
using System.Reflection;
using Common.ApplicationTasks;

namespace MediaSync
{
    public class WindowsUpdateSource : UpdateSourceBase
    {
        public override string StableFeedUrl
        {
            get { return "https://updates.example/live/app-manager/v3/waltrpro/win/updates"; }
        }

        public override string BetaFeedUrl
        {
            get { return "https://updates.example/live/app-manager/v3/waltrpro/win/updates?status=beta"; }
        }

        public override Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// A version newer than the running one that the user has not skipped.
        /// </summary>
        public override bool IsUpdateAvailable(Version version)
        {
            return version > GetCurrentVersion() && version.ToString() != Activation.UpdateService.Current.SkippedVersion;
        }

    }
}
