/*
 * Named list type for device records, used as the Devices collection.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MediaSync
{
    [XmlRoot("DeviceList")]
    public class DeviceList : List<DeviceData>
    {
    }
}
