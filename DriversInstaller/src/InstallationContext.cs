namespace DriversInstaller
{
    /// <summary>
    /// What the download worker and the installation bridge share about one driver setup.
    /// </summary>
    public sealed class InstallationContext
    {
        public ErrorCollector ErrorsHolder { get; set; }

        public string CompanyName { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// The folder that the setup archive is downloaded and extracted into.
        /// </summary>
        public string DriversInstallCacheDir { get; set; }

        /// <summary>
        /// The downloaded setup archive.
        /// </summary>
        public string TempDriverName { get; set; }

        /// <summary>
        /// The setup program extracted from the archive.
        /// </summary>
        public string LoadedDriverName { get; set; }
    }
}
