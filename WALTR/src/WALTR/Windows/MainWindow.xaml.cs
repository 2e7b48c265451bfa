/*
 * Passes main window events on to the MainViewModel found in DataContext. On load it asks the view
 * model to refresh its DPI. On activation it puts focus on the auto-upgrade control's button while
 * that popup is open. Escape dismisses whichever of two popups is open, and every handler does
 * nothing if DataContext is not a MainViewModel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WALTR.Presenters;

namespace WALTR.Windows
{
	/// <inheritdoc cref="Window" />
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <inheritdoc />
		public MainWindow()
		{
			InitializeComponent();
			Loaded += OnWindowLoaded;
			Activated += OnWindowActivated;
		}

		private void OnDragMoveWindow( object sender, MouseButtonEventArgs e )
		{
			// DragMove needs a mouse button held down, so a drag starts only on a press.
			if ( e.ButtonState == MouseButtonState.Pressed )
			{
				DragMove();
			}
		}

		private void OnClickMinimize( object sender, RoutedEventArgs e )
		{
			WindowState = WindowState.Minimized;
		}

		private void OnClickClose( object sender, RoutedEventArgs e )
		{
			Close();
			Application.Current.Shutdown();
		}

		private void OnWindowLoaded( object sender, RoutedEventArgs args )
		{
			var mainVm = DataContext as MainViewModel;

			mainVm?.RefreshVisualDpi();
		}

		private void OnWindowActivated( object sender, EventArgs args )
		{
			var mainVm = DataContext as MainViewModel;

			if ( mainVm != null && mainVm.ActivationVm.IsAutoupgradePopupOpen )
			{
				AutoupgradeControl.SetFocusOnButton();
			}
		}

		private void OnKeyDown( object sender, KeyEventArgs e )

		{
			// System keys such as Alt combinations are marked handled so they stop here instead of
			// routing further.
			if ( e.Key == Key.System )
			{
				e.Handled = true;
			}

			if ( e.Key == Key.Escape )
			{
				var mainVm = DataContext as MainViewModel;

				if ( mainVm != null )
				{
					// The alternative-apps popup wins when both are open, and one Escape press
					// dismisses only one popup.
					if ( AltAppsPopup.IsOpen )
					{
						mainVm.AlternativeAppsProvider.CloseAlternativeAppsPopupCommand.Execute( null );
					}
					else if ( FbwPopup.IsOpen )
					{
						mainVm.FbwPopupProvider.ContinueDefaultDropCommand.Execute( null );
					}
				}
			}
		}
	}
}
