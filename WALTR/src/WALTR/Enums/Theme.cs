/*
 * Two themes: Light, with value 0, and Dark, with value 1.
 */
namespace WALTR.Enums
{
    public enum Theme
    {
        Light,
        Dark
    }
}
