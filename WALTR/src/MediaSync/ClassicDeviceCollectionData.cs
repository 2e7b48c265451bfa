/*
 * Root XML document for classic devices; the serializer writes the list as a ClassicDevices
 * element, one child per record.
 */
using System.Xml.Serialization;

namespace MediaSync
{
    [XmlRoot("ClassicDeviceCollectionData")]
    public class ClassicDeviceCollectionData
    {
        ClassicDeviceList classicDevices;
        [XmlArray("ClassicDevices")]
        public ClassicDeviceList ClassicDevices
        {
            get { return classicDevices; }
            set { classicDevices = value; }
        }
    }
}
