/*
 * Holds one classic device record for XML serialization. It has a numeric family ID plus name,
 * FireWire GUID and serial number strings, each mapped to an element of the same name, with no
 * checks in the accessors.
 */
using System.Xml.Serialization;

namespace MediaSync
{
    [XmlRoot("ClassicDeviceData")]
    public class ClassicDeviceData
    {
        /// <summary>
        /// Starts at 0, so a record read without a FamilyID element keeps 0.
        /// </summary>
        uint familyId = 0;
        [XmlElement("FamilyID")]
        public uint FamilyID
        {
            get { return familyId; }
            set { familyId = value; }
        }
        /// <summary>
        /// The string fields stay null when their element is absent, and XmlSerializer leaves null
        /// strings out when writing.
        /// </summary>
        string deviceName;
        [XmlElement("DeviceName")]
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }
        string fireWireGuid;
        [XmlElement("FireWireGUID")]
        public string FireWireGUID
        {
            get { return fireWireGuid; }
            set { fireWireGuid = value; }
        }
        string serialNumber;
        [XmlElement("SerialNumber")]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
    }
}
