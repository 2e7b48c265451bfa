/*
 * Main window that binds to the shared MainViewModel.Current. On load it activates itself and asks
 * the view model to check status. On closing it asks for confirmation only while installation work
 * is in progress: Yes cancels that work and lets the window close, No keeps the window open.
 */
namespace DriversInstaller
{
    #region Imports

    using System.Windows;
    using Common.UI.Controls;
    using Common.UI.Helpers;

    using Common.Animations;

    #endregion Imports

    public sealed partial class MainWindow : AdvancedWindow
    {
        #region Constructors

        // Creates a new instance.
        public MainWindow()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current;

            Loaded += (sender, args) =>
                {
                    this.Activate();

                    MainViewModel.Current.CheckStatus();
                    
                };

            Closing += (o, eventArgs) =>
                {
                    if (!MainViewModel.Current.ItunesInstallationManager.NeedShowAsterisk())
                    {
                        return;
                    }
                    // The prompt text comes from the localization dictionary under the
                    // PopupCancelConfirmation key.
                    if (MessageBox.Show(Localization.LanguageCore.GetLocalizedString("PopupCancelConfirmation"),
                                        string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        MainViewModel.Current.ItunesInstallationManager.ForceCancel();
                    }
                    else
                    {
                        // Setting Cancel stops the close, so the install keeps running.
                        eventArgs.Cancel = true;
                    }
                };

        }

        #endregion Constructors
    }
}
