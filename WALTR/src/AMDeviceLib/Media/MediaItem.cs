namespace AMDeviceLib.Media
{
    /// <summary>
    /// An item to transfer to the device.
    /// </summary>
    public class MediaItem
    {
        public TracksSectionType TrackType { get; set; }
    }

    /// <summary>
    /// An item meant for one app on the device rather than for its media library.
    /// </summary>
    public class TargetedMediaItem : MediaItem
    {
        /// <summary>
        /// The app that receives the item, null for the media library.
        /// </summary>
        public string TargetApp { get; set; }
    }
}
