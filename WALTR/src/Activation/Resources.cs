using System.Resources;

namespace Activation
{
    /// <summary>
    /// The texts kept in Resources.resx: the about window's credits and acknowledgments, as RTF.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager Manager = new ResourceManager("Activation.Resources", typeof(Resources).Assembly);

        internal static string Credits => Manager.GetString("Credits");

        internal static string Acknowledgments => Manager.GetString("Acknowledgments");
    }
}
