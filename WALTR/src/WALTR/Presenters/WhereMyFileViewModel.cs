/*
 * Holds a bundle id, a media type and an app icon for binding. The icon is either given as an
 * ImageSource at construction or built later from bytes by RefreshAppIcon. That method decodes the
 * bytes, freezes the image and assigns it on the application's dispatcher. The parameterless
 * constructor and the ImageSource constructor leave the stored bytes null, so the parameterless
 * RefreshAppIcon then does nothing.
 */
using System.Windows;
using System.Windows.Media;
using Common.Core.Logging;
using WALTR.VisualHelpers;
using AMDeviceLib.Media;
using Activation;

namespace WALTR.Presenters;

public class WhereMyFileViewModel : ObservableBase
{
    private TracksSectionType _mediaType;
    
    private ImageSource _appIcon;

    private readonly string _bundleId;
    private readonly byte[] _appIconBytes;

    internal WhereMyFileViewModel() { }

    internal WhereMyFileViewModel(string bundleId, byte[] appIconBytes)
    {
        _bundleId = bundleId; _appIconBytes = appIconBytes;
    }

    internal WhereMyFileViewModel(string bundleId, ImageSource appIcon)
    {
        _bundleId = bundleId; AppIcon = appIcon;
    }

    public TracksSectionType MediaType
    {
        get => _mediaType;
        set
        {
            _mediaType = value;
            RaisePropertyChanged("MediaType");
        }
    }

    public ImageSource AppIcon
    {
        get => _appIcon;
        // Private, so the icon changes only through the constructors or RefreshAppIcon.
        private set
        {
            _appIcon = value; 
            RaisePropertyChanged("AppIcon");
        }
    }

    internal string BundleId => _bundleId;
    internal byte[] AppIconBytes => _appIconBytes;

    /// <summary>
    /// Loads the app icon
    /// </summary>
    internal void RefreshAppIcon()
    {
        if (AppIconBytes == null || AppIconBytes.Length == 0)
            return;

        // A frozen image can be read from any thread, which lets a decode off the UI thread be
        // handed over. A null or non-ImageSource result leaves AppIcon unchanged.
        var source = ImageHelper.GetBitmapSourceFromBytes(AppIconBytes)?.GetAsFrozen();
        if (source is not ImageSource imageSource) return;

        // Invoke blocks the caller until the assignment has run on the dispatcher thread.
        Application.Current.Dispatcher.Invoke(() => AppIcon = imageSource, System.Windows.Threading.DispatcherPriority.Normal);
    }

    /// <summary>
    /// Loads icon from bytes
    /// </summary>
    internal void RefreshAppIcon(byte[] appIcon)
    {
        // Same steps as above, but for the given bytes; the stored bytes are neither used nor
        // replaced.
        if (appIcon == null || appIcon.Length == 0)
            return;

        var source = ImageHelper.GetBitmapSourceFromBytes(appIcon)?.GetAsFrozen();
        if (source is not ImageSource imageSource) return;

        Application.Current.Dispatcher.Invoke(() => AppIcon = imageSource, System.Windows.Threading.DispatcherPriority.Normal);
    }
}
