using System.IO;
using MediaSync;

namespace AMDeviceLib.Media
{
    /// <summary>
    /// A file on this computer to transfer to the device, with the tags to write with it.
    /// </summary>
    public class MediaFile : TargetedMediaItem
    {
        public MediaFile(string sourcePath, TracksSectionType trackType)
        {
            SourcePath = sourcePath;
            TrackType = trackType;
            MetaData = new TrackMetadata { Title = Path.GetFileNameWithoutExtension(sourcePath) };
        }

        public string SourcePath { get; }

        /// <summary>
        /// The name that the file takes on the device.
        /// </summary>
        public string OutputName
        {
            get { return Path.GetFileNameWithoutExtension(SourcePath); }
        }

        internal TrackMetadata MetaData { get; }
    }
}
