using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Activation;
using Common.WinInterop.Helpers;
using WALTR.Windows;

namespace WALTR.Presenters
{
    /// <summary>
    /// Without Apple Mobile Device Support no device can be reached: the program then offers the
    /// drivers installer (DriversInstaller.exe, installed beside it).
    /// </summary>
    public class DriverInstallerViewModel : ObservableBase
    {
        public DriverInstallerViewModel()
        {
            InstallDriversCommand = new RelayCommand(x => InstallDrivers(), x => true);
        }

        public ICommand InstallDriversCommand { get; }

        /// <summary>
        /// Shows the drivers window when the drivers are not installed.
        /// </summary>
        internal void CheckForFailedDriverInstallation()
        {
            if (ItunesInfoService.Current.GetItunesInfo().MobileDeviceSupportVersion != null)
                return;

            Application.Current.Dispatcher.Invoke(() => new DriverInstallerWindow { DataContext = this }.Show());
        }

        private void InstallDrivers()
        {
            string installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriversInstaller.exe");
            ProcessHelper.SafeStartProcess(new Process { StartInfo = new ProcessStartInfo(installer) });
        }
    }
}
