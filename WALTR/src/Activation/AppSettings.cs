using System.Xml.Serialization;

namespace Activation
{
    /// <summary>
    /// The trial allowance per media type: how many items of each type a trial may still
    /// transfer. Kept in the program's settings file under its work folder.
    /// </summary>
    [XmlRoot("AppSettings")]
    public class AppSettings
    {
        #region Singleton Stuff

        /// <summary>
        /// Items of each type that a new trial may transfer.
        /// </summary>
        public const int TrialAllowance = 10;

        private const string SettingsFileName = "AppSettings.xml";

        private static AppSettings _current;

        public static AppSettings Current
        {
            get { return _current ?? (_current = SettingsFile.Load<AppSettings>(SettingsFileName)); }
        }

        #endregion

        #region Stored counts

        public int SongsLeft { get; set; } = TrialAllowance;
        public int MoviesLeft { get; set; } = TrialAllowance;
        public int MusicVideosLeft { get; set; } = TrialAllowance;
        public int PodCastsLeft { get; set; } = TrialAllowance;
        public int TvShowsLeft { get; set; } = TrialAllowance;

        #endregion

        public int MusicSongLeft()
        {
            return SongsLeft;
        }

        public int TvAndMoviesMoviesLeft()
        {
            return MoviesLeft;
        }

        public int MusicMusicVideoLeft()
        {
            return MusicVideosLeft;
        }

        public int PodcastsPodCastsLeft()
        {
            return PodCastsLeft;
        }

        public int TvAndMoviesTvShowsLeft()
        {
            return TvShowsLeft;
        }

        // Each AtLeastOne...Removed call stores what is left and tells whether any of that
        // allowance has been used.

        public bool AtLeastOneSongRemoved(int left)
        {
            SongsLeft = left;
            Save();
            return left < TrialAllowance;
        }

        public bool AtLeastOneMovieRemoved(int left)
        {
            MoviesLeft = left;
            Save();
            return left < TrialAllowance;
        }

        public bool AtLeastOneMusicVideoRemoved(int left)
        {
            MusicVideosLeft = left;
            Save();
            return left < TrialAllowance;
        }

        public bool AtLeastOnePodCastRemoved(int left)
        {
            PodCastsLeft = left;
            Save();
            return left < TrialAllowance;
        }

        public bool AtLeastOneTvShowRemoved(int left)
        {
            TvShowsLeft = left;
            Save();
            return left < TrialAllowance;
        }

        /// <summary>
        /// Whether any of the movie or the TV show allowance has been used.
        /// </summary>
        public bool AtLeastOneMovieTvRemoved()
        {
            return MoviesLeft < TrialAllowance || TvShowsLeft < TrialAllowance;
        }

        private void Save()
        {
            SettingsFile.Save(SettingsFileName, this);
        }
    }
}
