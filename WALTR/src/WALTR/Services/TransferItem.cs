using AMDeviceLib.Media;

namespace WALTR
{
    /// <summary>
    /// One file of a transfer to a device.
    /// </summary>
    public class TransferItem
    {
        public TransferItem(MediaFile file)
        {
            File = file;
        }

        public MediaFile File { get; }
    }
}
