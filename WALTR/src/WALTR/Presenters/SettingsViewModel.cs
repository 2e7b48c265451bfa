/*
 * Shows the shared SettingsWindow.Current and brings it to the front through ShowSettingsCommand,
 * which is always enabled.
 */
using System;
using System.Windows.Input;
using Activation;
using WALTR.Windows;

namespace WALTR.Presenters
{
    /// <summary>
    /// The settings (about) window's model.
    /// </summary>
    public class SettingsViewModel : ObservableBase
    {
        public SettingsViewModel()
        {
            ShowSettingsCommand = new RelayCommand(x => ShowSettings(), x => true);
        }

        public Action<string> OpenWebsiteRequested { get; set; }

        public ICommand ShowSettingsCommand { get; }

        private void ShowSettings()
        {
            var window = SettingsWindow.Current;
            window.Show();
            window.Activate();
        }
    }
}
