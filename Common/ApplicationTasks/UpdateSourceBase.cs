using System;

namespace Common.ApplicationTasks
{
    /// <summary>
    /// Where a program's updates come from, and which versions it takes.
    /// </summary>
    public abstract class UpdateSourceBase
    {
        public abstract string StableFeedUrl { get; }

        public abstract string BetaFeedUrl { get; }

        public abstract Version GetCurrentVersion();

        /// <summary>
        /// Whether the version that a feed offers is an update to take.
        /// </summary>
        public abstract bool IsUpdateAvailable(Version version);
    }
}
