/*
 * Presents a MediaFile's video metadata as bindable text for editing. PopulateFromBaseFile copies
 * the metadata in, turning numbers into text and name lists into ", "-joined strings, then calls
 * FetchArtwork. SaveToBaseFile parses the text back and writes it into the file's MetaData. Three
 * always-enabled commands change the artwork: open a dialog, load a dropped file path, or remove
 * it. Only IsTvSeries skips notification for an unchanged value; every other setter raises
 * PropertyChanged on each assignment.
 */
using System;
using System.Linq;
using System.Windows.Input;
using AMDeviceLib.Media;
using Common.Core.Logging;
using WALTR.VisualHelpers;
using Activation;
using System.IO;

namespace WALTR.Presenters;

public class VideoFileViewModel : FileViewModelBase
{
    #region Fields

        private bool _isTvSeries;
        private string _year;
        private string _descriptionLong;
        /// <summary>
        /// Starts empty rather than null. Populate leaves it empty when the matching metadata list
        /// is null, and Save then keeps the stored list.
        /// </summary>
        private string _starring = string.Empty;
        private string _genre;
        private string _director = string.Empty;
        private string _producers = string.Empty;
        private string _screenwriters = string.Empty;
        private string _seasonNumber;
        private string _episodeNumber;
        private string _seriesName;
        /// <summary>
        /// Read once in the constructor and never refreshed, so later metadata changes do not show
        /// here.
        /// </summary>
        private readonly bool _isPreferLandscapeArtwork;

    #endregion
        
    #region Constructors

        internal VideoFileViewModel( MediaFile file ) : base (file)
        {
            SelectArtworkCommand = new RelayCommand(
                _ => SelectArtworkDialog(), 
                _ => true );

            // The command parameter is a file path string, passed straight to DropArtwork.
            DropArtworkCommand = new RelayCommand<string>(
                DropArtwork,
                _ => true );

            RemoveArtworkCommand = new RelayCommand(
                _ => RemoveArtwork(),
                _ => true );

            // The base constructor runs first; file must be non-null because its MetaData is read
            // here.
            _isPreferLandscapeArtwork = file.MetaData.PreferLandscapeArtwork;
        }

    #endregion

    #region Properties

        public ICommand SelectArtworkCommand { get;  }
        public ICommand DropArtworkCommand { get;  }
        public ICommand RemoveArtworkCommand { get; }

        public bool IsTvSeries
        {
            get { return _isTvSeries; }
            set
            {
                // This is the one setter that returns early, so assigning the same value raises
                // nothing.
                if (_isTvSeries == value)
                    return;

                _isTvSeries = value;
                RaisePropertyChanged( "IsTvSeries" );
            }
        }

        public string Year
        {
            get => _year;
            set
            {
                // Raises even when the value is unchanged; the setters below do the same.
                _year = value;
                RaisePropertyChanged( "Year" );
            }
        }

        public string DescriptionLong
        {
            get => _descriptionLong;
            set
            {
                _descriptionLong = value;
                RaisePropertyChanged( "DescriptionLong" );
            }
        }

        public string Starring
        {
            get => _starring;
            set
            {
                _starring = value;
                RaisePropertyChanged( "Starring" );
            }
        }

        public string Genre
        {
            get => _genre;
            set
            {
                _genre = value;
                RaisePropertyChanged( "Genre" );
            }
        }

        public string Director
        {
            get => _director;
            set
            {
                _director = value;
                RaisePropertyChanged( "Director" );
            }
        }

        public string Producers
        {
            get => _producers;
            set
            {
                _producers = value;
                RaisePropertyChanged( "Producers" );
            }
        }

        public string Screenwriters
        {
            get => _screenwriters;
            set
            {
                _screenwriters = value;
                RaisePropertyChanged( "Screenwriters" );
            }
        }

        public string SeasonNumber
        {
            get => _seasonNumber;
            set
            {
                _seasonNumber = value;
                RaisePropertyChanged( "SeasonNumber" );
            }
        }

        public string EpisodeNumber
        {
            get => _episodeNumber;
            set
            {
                _episodeNumber = value;
                RaisePropertyChanged( "EpisodeNumber" );
            }
        }

        public string SeriesName
        {
            get => _seriesName;
            set
            {
                _seriesName = value;
                RaisePropertyChanged( "SeriesName" );
            }
        }

        public bool IsPreferLandscapeArtwork => _isPreferLandscapeArtwork;

    #endregion

    #region Methods

        /// <summary>
        /// A missing path returns silently. Read or decode exceptions are logged, not rethrown.
        /// </summary>
        private void DropArtwork(string file)
        {
            if (! File.Exists(file))
                return;

            try
            {
                // ArtworkBytes is set before decoding, so a decode exception leaves the new bytes
                // alongside the previous Artwork.
                ArtworkBytes = File.ReadAllBytes(file);
                Artwork = ImageHelper.GetBitmapSourceFromBytes(ArtworkBytes);
            }
            catch (Exception x)
            {
                Logger.Log($"Unable to read dropped artwork. {x.Message}");
            }
        }

        /// <summary>
        /// Clears the file's stored artwork at once. Save only writes non-empty bytes, so it could
        /// not clear it later.
        /// </summary>
        private void RemoveArtwork()
        {
            ArtworkBytes = null;
            Artwork = null;
            var video = BaseFile as MediaFile;
            if (video != null) video.MetaData.Artwork = null;
        }

        /// <summary>
        /// Properties are set only from values present. A zero Year, SeasonNumber or EpisodeSortId,
        /// or a null list, leaves the field as it was: null for the numbers, empty for the lists.
        /// </summary>
        protected override void PopulateFromBaseFile ()
        {
            if ( !(BaseFile is MediaFile video) )
                return;

            IsTvSeries = video.TrackType == TracksSectionType.TVShow;
            Title = video.MetaData.Title;

            // A Year of 0 is shown as no year, not as "0".
            if ( video.MetaData.Year > 0 )
                Year = video.MetaData.Year.ToString();
            DescriptionLong = video.MetaData.DescriptionLong;
            if ( video.MetaData.Cast != null )
                Starring = string.Join( ", ", video.MetaData.Cast );
            Genre = video.MetaData.Genre;
            if ( video.MetaData.Directors != null )
                Director = string.Join( ", ", video.MetaData.Directors );
            if ( video.MetaData.Producers != null )
                Producers = string.Join( ", ", video.MetaData.Producers );
            if ( video.MetaData.ScreenWriters != null )
                Screenwriters = string.Join( ", ", video.MetaData.ScreenWriters );

            if ( video.MetaData.SeasonNumber > 0 )
                SeasonNumber = video.MetaData.SeasonNumber.ToString();
            if ( video.MetaData.EpisodeSortId > 0 )
                EpisodeNumber = video.MetaData.EpisodeSortId.ToString();
            SeriesName = video.MetaData.SeriesName;

            FetchArtwork();
        }

        /// <summary>
        /// Returns without change when BaseFile is not a MediaFile. Artwork is written only when
        /// the bytes are non-empty.
        /// </summary>
        internal override void SaveToBaseFile ()
        {
            if ( !(BaseFile is MediaFile video) )
                return;

            // Image bytes
            if ( ArtworkBytes != null && ArtworkBytes.Length > 0 )
                video.MetaData.Artwork = ArtworkBytes;

            video.TrackType = IsTvSeries
                ? TracksSectionType.TVShow
                : TracksSectionType.Movie;
            // An empty or null Title falls back to the file's OutputName.
            video.MetaData.Title = !string.IsNullOrEmpty(Title)
                ? Title
                : video.OutputName;

            // Empty or unparseable text stores 0. For example, "abc" gives 0, which Populate then
            // shows as blank.
            video.MetaData.Year = long.TryParse(Year, out var year) ? year : 0;

            if ( ! string.IsNullOrEmpty( DescriptionLong ) )
            {
                // Text under 75 characters is kept whole. Longer text becomes its first 72
                // characters plus "...", 75 in total: 100 characters give 75. Empty text leaves
                // both stored descriptions unchanged.
                video.MetaData.Description = DescriptionLong.Length < 75
                    ? DescriptionLong
                    : DescriptionLong.Substring( 0, 72 ) + "...";

                video.MetaData.DescriptionLong = DescriptionLong;
            }

            // Empty cast text leaves the stored list as it is. Parts are trimmed, so "A, B" gives
            // "A" and "B". The same applies to directors, producers and screenwriters.
            if ( !string.IsNullOrEmpty( Starring ) )
                video.MetaData.Cast = Starring.Split( ',' ).Select( name => name.Trim() ).ToList();

            // Written unconditionally, so a null Genre overwrites the stored one.
            video.MetaData.Genre = Genre;

            if ( !string.IsNullOrEmpty( Director ) )
                video.MetaData.Directors = Director.Split( ',' ).Select( name => name.Trim() ).ToList();

            if ( !string.IsNullOrEmpty( Producers ) )
                video.MetaData.Producers = Producers.Split( ',' ).Select( name => name.Trim() ).ToList();

            if ( !string.IsNullOrEmpty( Screenwriters ) )
                video.MetaData.ScreenWriters = Screenwriters.Split( ',' ).Select( name => name.Trim() ).ToList();

            // Unparseable or empty text stores 1 here, unlike Year, which falls back to 0.
            video.MetaData.SeasonNumber = long.TryParse( SeasonNumber, out var seasonNumber ) ? seasonNumber : 1;

            // Unparseable text leaves EpisodeSortId alone. A changed number also resets
            // TrackNumber to 0; an equal one touches neither.
            if ( long.TryParse( EpisodeNumber, out var episodeNumber ) )
            {
                if ( video.MetaData.EpisodeSortId != episodeNumber )
                {
                    video.MetaData.EpisodeSortId = episodeNumber;
                    video.MetaData.TrackNumber = 0;
                }
            }

            // Stores string.Empty instead of null when no series name is given.
            video.MetaData.SeriesName = !string.IsNullOrEmpty( SeriesName )
                ? SeriesName
                : string.Empty;
        }

    #endregion
}
