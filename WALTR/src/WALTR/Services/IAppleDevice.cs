using WALTR.Enums;

namespace WALTR
{
    /// <summary>
    /// A device that the main window shows as a tile.
    /// </summary>
    public interface IAppleDevice
    {
        TileState State { get; set; }
    }
}
