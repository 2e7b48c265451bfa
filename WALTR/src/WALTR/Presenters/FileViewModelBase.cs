using System.IO;
using System.Windows.Media;
using Activation;
using AMDeviceLib.Media;
using Microsoft.Win32;
using WALTR.VisualHelpers;

namespace WALTR.Presenters
{
    /// <summary>
    /// Edits the tags of one file before it is transferred: a derived class loads them in
    /// PopulateFromBaseFile and writes them back in SaveToBaseFile.
    /// </summary>
    public abstract class FileViewModelBase : ObservableBase
    {
        private string _title;
        private ImageSource _artwork;

        internal FileViewModelBase(MediaFile file)
        {
            BaseFile = file;
            PopulateFromBaseFile();
        }

        internal MediaItem BaseFile { get; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public ImageSource Artwork
        {
            get => _artwork;
            set
            {
                _artwork = value;
                RaisePropertyChanged("Artwork");
            }
        }

        /// <summary>
        /// The bytes of the artwork shown, written to the file by SaveToBaseFile.
        /// </summary>
        internal byte[] ArtworkBytes { get; set; }

        protected abstract void PopulateFromBaseFile();

        internal abstract void SaveToBaseFile();

        /// <summary>
        /// Shows the artwork that the file holds.
        /// </summary>
        protected void FetchArtwork()
        {
            ArtworkBytes = (BaseFile as MediaFile)?.MetaData.Artwork;
            Artwork = ImageHelper.GetBitmapSourceFromBytes(ArtworkBytes);
        }

        /// <summary>
        /// Lets the user pick a picture file as the artwork.
        /// </summary>
        protected void SelectArtworkDialog()
        {
            var dialog = new OpenFileDialog { Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp" };
            if (dialog.ShowDialog() != true)
                return;

            ArtworkBytes = File.ReadAllBytes(dialog.FileName);
            Artwork = ImageHelper.GetBitmapSourceFromBytes(ArtworkBytes);
        }
    }
}
