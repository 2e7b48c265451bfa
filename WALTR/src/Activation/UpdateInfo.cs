using System.Xml.Serialization;

namespace Activation
{
    /// <summary>
    /// What an update feed offers. The element names are the feed's format.
    /// </summary>
    [XmlRoot("Update")]
    public class UpdateInfo
    {
        [XmlElement("Version")]
        public string Version { get; set; }

        /// <summary>
        /// The update notes.
        /// </summary>
        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("DownloadUrl")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// SHA-256 of the downloaded file, in hex.
        /// </summary>
        [XmlElement("Sha256")]
        public string Sha256 { get; set; }
    }
}
