using Activation;

namespace WALTR.Presenters
{
    /// <summary>
    /// The tile of the folders on this computer that files are dropped from.
    /// </summary>
    public class LocalFolderModel : ObservableBase
    {
        bool mIsCompact;
        public bool IsCompact
        {
            get { return mIsCompact; }
            set { mIsCompact = value; RaisePropertyChanged(nameof(IsCompact)); }
        }
    }
}
