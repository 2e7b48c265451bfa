using System.Windows;
using System.Windows.Input;

namespace Common.UI.Helpers
{
    public static class WindowHelper
    {
        /// <summary>
        /// Drags the window while the left button that started it is held; DragMove throws once it
        /// is released.
        /// </summary>
        public static void DragMoveWhilePressed(Window window, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                window.DragMove();
            }
        }
    }
}
