using System;
using System.Linq;
using System.Windows;
using WALTR.Enums;

namespace WALTR.VisualHelpers
{
    /// <summary>
    /// Switches the program between its light and dark theme: the brushes of each are in
    /// src/WALTR/Themes, merged into the application's resources.
    /// </summary>
    public static class ThemeCore
    {
        private const string ThemesFolder = "/src/WALTR/Themes/";

        public static Theme CurrentTheme { get; private set; } = Theme.Light;

        /// <summary>
        /// False when the theme is already the current one.
        /// </summary>
        public static bool ChangeCurrentTheme(Theme theme)
        {
            if (theme == CurrentTheme)
                return false;

            var resources = Application.Current.Resources.MergedDictionaries;
            var oldTheme = resources.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.StartsWith(ThemesFolder));
            if (oldTheme != null)
                resources.Remove(oldTheme);
            resources.Add(new ResourceDictionary { Source = new Uri(ThemesFolder + theme + ".xaml", UriKind.Relative) });

            CurrentTheme = theme;
            return true;
        }
    }
}
