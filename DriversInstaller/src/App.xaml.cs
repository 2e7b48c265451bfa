namespace DriversInstaller
{
    using System.Windows;

    /// <summary>
    /// The installer's WPF application: it opens the main window.
    /// </summary>
    public partial class App : Application
    {
    }
}
