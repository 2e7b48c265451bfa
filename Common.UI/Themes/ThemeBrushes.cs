using System.Windows.Media;

namespace Common.UI.Themes
{
    /// <summary>
    /// The brushes of the programs' look.
    /// </summary>
    public static class ThemeBrushes
    {
        public static readonly Brush WindowBackground = Brushes.White;
    }
}
