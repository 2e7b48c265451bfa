using System.Windows;
using Common.UI.Helpers;
using Common.UI.Themes;

namespace Common.UI.Controls
{
    /// <summary>
    /// A window in the programs' look that is dragged by any free part of it.
    /// </summary>
    public class AdvancedWindow : Window
    {
        public AdvancedWindow()
        {
            this.Background = ThemeBrushes.WindowBackground;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.MouseLeftButtonDown += (sender, e) => WindowHelper.DragMoveWhilePressed(this, e);
        }
    }
}
