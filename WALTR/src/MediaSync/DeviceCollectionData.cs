/*
 * Root XML document holding the device list, written as a Devices element with one child per
 * record.
 */
using System.Xml.Serialization;

namespace MediaSync
{
    [XmlRoot("DeviceCollectionData")]
    public class DeviceCollectionData
    {
        DeviceList devices;
        [XmlArray("Devices")]
        public DeviceList Devices
        {
            get { return devices; }
            set { devices = value; }
        }
    }
}
