/*
 * Handles the events of a dialog owned by the application's main window: minimizing it, dragging
 * it with the mouse, and closing it, which shuts down the whole application.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace WALTR.Windows
{
	/// <inheritdoc cref="Window" />
	/// <summary>
	/// Interaction logic for DriverInstallerWindow.xaml
	/// </summary>
	public partial class DriverInstallerWindow
	{
		/// <inheritdoc />
		/// <summary>
		/// Creates new DriverInstaller instance.
		/// </summary>
		public DriverInstallerWindow()
		{
			InitializeComponent();

			Owner = Application.Current.MainWindow;
		}

		private void OnClickMinimize( object sender, RoutedEventArgs e )
		{
			WindowState = WindowState.Minimized;
		}

		private void OnCloseClick( object sender, RoutedEventArgs e )
		{
			// Closing this dialog ends the application, not just the window, and the shutdown is
			// run synchronously on the application dispatcher at normal priority.
			Application.Current.Dispatcher.Invoke( () =>
			{
				Application.Current.Shutdown();
			}, DispatcherPriority.Normal );
		}

		private void OnDragMoveWindow( object sender, MouseButtonEventArgs e )
		{
			DragMove();
		}
	}
}
