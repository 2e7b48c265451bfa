using System.Windows;
using System.Windows.Media;

namespace WALTR.VisualHelpers
{
    /// <summary>
    /// The screen's dots per inch, as the main window last saw them.
    /// </summary>
    public static class VisualHelper
    {
        public static double DpiX { get; private set; } = 96d;

        /// <summary>
        /// Reads the horizontal DPI of the screen that the visual is on. Nothing changes while the
        /// visual is not shown.
        /// </summary>
        public static void UpdateVisualDpi(Visual visual)
        {
            if (visual == null)
                return;

            var source = PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget != null)
                DpiX = 96d * source.CompositionTarget.TransformToDevice.M11;
        }
    }
}
