namespace WALTR
{
    /// <summary>
    /// What the device layer reports of a connected device. The device layer is out of this
    /// build, so no device is ever reported: the tiles come from the debug add command.
    /// </summary>
    public class DeviceInfo
    {
    }
}
