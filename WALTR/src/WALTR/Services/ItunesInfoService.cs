using System;
using System.Linq;
using App.Media;
using Microsoft.Win32;

namespace WALTR
{
    /// <summary>
    /// Reads which versions of iTunes, Apple Mobile Device Support and Bonjour are installed, from
    /// where Windows records them: the uninstall entries of installed programs, and the package
    /// list for iTunes installed from the Store.
    /// </summary>
    public sealed class ItunesInfoService
    {
        private const string StorePackagesKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
        private const string StorePackagePrefix = "AppleInc.iTunes_";

        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        public static ItunesInfoService Current { get; } = new ItunesInfoService();

        public ItunesVersionInfo GetItunesInfo()
        {
            Version storeVersion = FindStoreVersion(out _);
            return new ItunesVersionInfo(
                storeVersion ?? FindInstalledVersion("iTunes"),
                FindInstalledVersion("Apple Mobile Device Support"),
                FindInstalledVersion("Bonjour"),
                storeVersion != null);
        }

        /// <summary>
        /// The folder of iTunes installed from the Store, null when it is not.
        /// </summary>
        internal string GetStorePackageFolder()
        {
            FindStoreVersion(out string packageFolder);
            return packageFolder;
        }

        /// <summary>
        /// The version in the name of the Store's iTunes package, such as
        /// AppleInc.iTunes_12.13.1.3_x64__nzyj5cx40ttqa; null when there is none.
        /// </summary>
        private static Version FindStoreVersion(out string packageFolder)
        {
            packageFolder = null;
            using (RegistryKey packages = Registry.CurrentUser.OpenSubKey(StorePackagesKey))
            {
                string package = packages?.GetSubKeyNames().FirstOrDefault(name => name.StartsWith(StorePackagePrefix, StringComparison.OrdinalIgnoreCase));
                if (package == null)
                    return null;

                using (RegistryKey packageKey = packages.OpenSubKey(package))
                    packageFolder = packageKey?.GetValue("PackageRootFolder") as string;
                Version.TryParse(package.Substring(StorePackagePrefix.Length).Split('_')[0], out Version version);
                return version;
            }
        }

        /// <summary>
        /// The DisplayVersion of the installed program whose DisplayName is the name; null when
        /// there is none.
        /// </summary>
        private static Version FindInstalledVersion(string displayName)
        {
            foreach (string uninstallKey in UninstallKeys)
            {
                using (RegistryKey programs = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    if (programs == null)
                        continue;

                    foreach (string program in programs.GetSubKeyNames())
                    {
                        using (RegistryKey entry = programs.OpenSubKey(program))
                        {
                            if (string.Equals(entry?.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase)
                                && Version.TryParse(entry.GetValue("DisplayVersion") as string, out Version version))
                                return version;
                        }
                    }
                }
            }
            return null;
        }
    }
}
