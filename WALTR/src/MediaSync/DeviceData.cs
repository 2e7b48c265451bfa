/*
 * Describes one device for XML persistence. It holds identity strings (UDID, name, model, model
 * number, color), an opaque wakeup token and two Wi-Fi flags. Each property maps straight to an
 * element of the same name, and the accessors do no validation or conversion.
 */
using System.Xml.Serialization;

namespace MediaSync
{
    [XmlRoot("DeviceData")]
    public class DeviceData
    {
        string udid;
        [XmlElement("UDID")]
        public string UDID
        {
            get { return udid; }
            set { udid = value; }
        }
        string deviceName;
        [XmlElement("DeviceName")]
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }
        string model;
        [XmlElement("Model")]
        public string Model
        {
            get { return model; }
            set { model = value; }
        }
        string modelNumber;
        [XmlElement("ModelNumber")]
        public string ModelNumber
        {
            get { return modelNumber; }
            set { modelNumber = value; }
        }
        string color;
        [XmlElement("Color")]
        public string Color
        {
            get { return color; }
            set { color = value; }
        }
        /// <summary>
        /// Null until assigned. XmlSerializer writes a byte array as base64 text and leaves the
        /// element out while it is null. The getter returns the stored array itself, so a caller's
        /// edits change this record.
        /// </summary>
        byte[] wakeupToken = null;
        [XmlElement("WakeupToken")]
        public byte[] WakeupToken
        {
            get { return wakeupToken; }
            set { wakeupToken = value; }
        }
        /// <summary>
        /// The two Wi-Fi flags are independent; nothing here stops AllowWifiConnectivity being true
        /// while IsWiFiConnectionSupported is false.
        /// </summary>
        bool allowWifiConnectivity = false;
        [XmlElement("AllowWifiConnectivity")]
        public bool AllowWifiConnectivity
        {
            get { return allowWifiConnectivity; }
            set { allowWifiConnectivity = value; }
        }
        bool isWiFiConnectionSupported = false;
        [XmlElement("IsWiFiConnectionSupported")]
        public bool IsWiFiConnectionSupported
        {
            get { return isWiFiConnectionSupported; }
            set { isWiFiConnectionSupported = value; }
        }
    }
}
