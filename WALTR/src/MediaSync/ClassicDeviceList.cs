/*
 * Named list type for classic device records, used inside the classic collection document.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MediaSync
{
    [XmlRoot("ClassicDeviceList")]
    public class ClassicDeviceList : List<ClassicDeviceData>
    {
    }
}
