using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Activation;
using AMDeviceLib.Media;
using Microsoft.Win32;
using WALTR.Enums;
using WALTR.Windows;

namespace WALTR.Presenters
{
    /// <summary>
    /// A device tile. Files chosen for it are shown in the "where my files go" popup before they
    /// are transferred; files that the device's apps can't play open the alternative-apps popup.
    /// </summary>
    public class TileIosDeviceViewModel : ObservableBase, IAppleDevice
    {
        private static readonly Dictionary<string, TracksSectionType> TrackTypes = new Dictionary<string, TracksSectionType>(StringComparer.OrdinalIgnoreCase)
        {
            { ".mp3", TracksSectionType.Song }, { ".m4a", TracksSectionType.Song }, { ".aac", TracksSectionType.Song }, { ".wav", TracksSectionType.Song },
            { ".m4b", TracksSectionType.Audiobook }, { ".m4r", TracksSectionType.Ringtone },
            { ".mp4", TracksSectionType.Movie }, { ".m4v", TracksSectionType.Movie }, { ".mov", TracksSectionType.Movie }
        };

        private readonly DeviceInfo mDeviceInfo;
        private List<TransferItem> mPendingItems = new List<TransferItem>();

        public TileIosDeviceViewModel(DeviceInfo deviceInfo)
        {
            mDeviceInfo = deviceInfo;
            ChooseFilesCommand = new RelayCommand(x => ChooseFiles(), x => true);
            ContinueDefaultDropCommand = new RelayCommand(x => ContinueDefaultDrop(), x => true);
            CloseAlternativeAppsPopupCommand = new RelayCommand(x => AlternativeAppsCloseRequested?.Invoke(), x => true);
            EditMetadataCommand = new RelayCommand<WhereMyFileViewModel>(x => EditMetadata(x), x => true);
        }

        #region Popup events

        public static event Action<TileIosDeviceViewModel> FbwPopupOpenRequested;
        public static event Action FbwPopupCloseRequested;
        public static event Action<TileIosDeviceViewModel> AlternativeAppsOpenRequested;
        public static event Action AlternativeAppsCloseRequested;

        #endregion

        #region Bindings

        public ICommand ChooseFilesCommand { get; }
        public ICommand ContinueDefaultDropCommand { get; }
        public ICommand CloseAlternativeAppsPopupCommand { get; }
        public ICommand EditMetadataCommand { get; }

        string mTitle;
        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; RaisePropertyChanged(nameof(Title)); }
        }

        string mCapacityString;
        public string CapacityString
        {
            get { return mCapacityString; }
            set { mCapacityString = value; RaisePropertyChanged(nameof(CapacityString)); }
        }

        ulong mFreeSpaceInBytes;
        public ulong FreeSpaceInBytes
        {
            get { return mFreeSpaceInBytes; }
            set { mFreeSpaceInBytes = value; RaisePropertyChanged(nameof(FreeSpaceInBytes)); }
        }

        TileState mState;
        public TileState State
        {
            get { return mState; }
            set { mState = value; RaisePropertyChanged(nameof(State)); }
        }

        ImageSource mIcon;
        public ImageSource Icon
        {
            get { return mIcon; }
            set { mIcon = value; RaisePropertyChanged(nameof(Icon)); }
        }

        /// <summary>
        /// The files waiting for the "where my files go" popup to be confirmed, in the order of
        /// the pending items.
        /// </summary>
        public WhereMyFileViewModel[] PendingFiles { get; private set; } = new WhereMyFileViewModel[0];

        /// <summary>
        /// The files that the device's apps can't play.
        /// </summary>
        public string[] UnsupportedFiles { get; private set; } = new string[0];

        #endregion

        private void ChooseFiles()
        {
            var dialog = new OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() != true)
                return;

            UnsupportedFiles = dialog.FileNames.Where(file => !TrackTypes.ContainsKey(Path.GetExtension(file))).ToArray();
            RaisePropertyChanged(nameof(UnsupportedFiles));
            mPendingItems = dialog.FileNames.Where(file => TrackTypes.ContainsKey(Path.GetExtension(file)))
                .Select(file => new TransferItem(new MediaFile(file, TrackTypes[Path.GetExtension(file)]))).ToList();
            PendingFiles = mPendingItems.Select(item => new WhereMyFileViewModel { MediaType = item.File.TrackType }).ToArray();
            RaisePropertyChanged(nameof(PendingFiles));

            if (UnsupportedFiles.Length > 0)
                AlternativeAppsOpenRequested?.Invoke(this);
            if (mPendingItems.Count > 0)
                FbwPopupOpenRequested?.Invoke(this);
        }

        /// <summary>
        /// Opens the metadata editor on a pending movie or TV show. What it saves is what the
        /// transfer then sees, its kind included.
        /// </summary>
        private void EditMetadata(WhereMyFileViewModel pending)
        {
            int index = Array.IndexOf(PendingFiles, pending);
            if (index < 0)
                return;

            MediaFile file = mPendingItems[index].File;
            // The popup would stay on top of the editor, so it is closed while the editor is open.
            FbwPopupCloseRequested?.Invoke();
            new MetadataEditorWindow { DataContext = new VideoFileViewModel(file) }.ShowDialog();
            pending.MediaType = file.TrackType;
            FbwPopupOpenRequested?.Invoke(this);
        }

        private void ContinueDefaultDrop()
        {
            FbwPopupCloseRequested?.Invoke();
            List<TransferItem> items = mPendingItems;
            mPendingItems = new List<TransferItem>();
            TransferHub.Transfer(this, items);
        }
    }
}
