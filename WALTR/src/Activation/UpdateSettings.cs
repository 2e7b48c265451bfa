using System.Configuration;

namespace Activation
{
    /// <summary>
    /// How updates are checked, from the program's settings (appSettings in WALTR.exe.config).
    /// </summary>
    public class UpdateSettings
    {
        /// <summary>
        /// True to read the beta feed rather than the stable one (setting UpdateShiningBranch).
        /// </summary>
        public bool IsUpdateShiningBranch { get; set; } = ConfigurationManager.AppSettings["UpdateShiningBranch"] == "true";

        /// <summary>
        /// A server that the feed is read from in place of the update source's own, such as
        /// http://127.0.0.1:8790 (setting UpdateFeedAddress); empty for the source's own.
        /// </summary>
        public string FeedAddress { get; set; } = ConfigurationManager.AppSettings["UpdateFeedAddress"];
    }
}
