using System;
using Activation;

namespace WALTR.Presenters
{
    /// <summary>
    /// The settings (about) window's model.
    /// </summary>
    public class SettingsViewModel : ObservableBase
    {
        public Action<string> OpenWebsiteRequested { get; set; }
    }
}
