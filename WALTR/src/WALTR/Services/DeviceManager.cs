using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using Common.WinInterop.Helpers;

namespace WALTR
{
    /// <summary>
    /// The devices that the main window shows.
    /// </summary>
    public sealed class DeviceManager
    {
        public static DeviceManager Current { get; } = new DeviceManager();

        public ObservableCollection<IAppleDevice> AppleDevices { get; } = new ObservableCollection<IAppleDevice>();

        /// <summary>
        /// iTunes installed from the Store serves devices through the device process of its
        /// package, which runs only while the package is in use: this starts it. Nothing is done
        /// for iTunes installed by Apple's installer, whose device service always runs.
        /// </summary>
        public void LaunchUWPService()
        {
            string packageFolder = ItunesInfoService.Current.GetStorePackageFolder();
            if (packageFolder == null)
                return;

            var deviceProcess = new Process { StartInfo = new ProcessStartInfo(Path.Combine(packageFolder, "AMDS", "AppleMobileDeviceProcess.exe")) };
            ProcessHelper.SafeStartProcess(deviceProcess);
        }
    }
}
