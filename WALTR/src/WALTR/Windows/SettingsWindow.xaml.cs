/*
 * Handles the settings (about) window, kept as one shared instance through Current until it
 * closes. After load, the credits and acknowledgments texts are turned into byte streams on a
 * worker thread. They are then loaded as RTF into two rich text boxes back on the UI thread.
 * Hyperlinks in the credits box open through the operating system's handler for their URI.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace WALTR.Windows
{
	/// <inheritdoc cref="Window" />
	/// <summary>
	/// Represents Settings (About) window.
	/// </summary>
	public partial class SettingsWindow
	{
		/// <summary>
		/// Cleared when the window closes, so the next read of Current builds a new window.
		/// </summary>
		private static SettingsWindow _current;

		/// <summary>
		/// Gets the current instance of settings window.
		/// </summary>
		/// <value>
		/// The settings.
		/// </value>
		public static SettingsWindow Current => _current ?? ( _current = new SettingsWindow() );

		private SettingsWindow()
		{
			InitializeComponent();
			Owner = Application.Current.MainWindow;
			Closed += ( sender, args ) => _current = null;
			Loaded += OnLoaded;
			RtfBox.AddHandler( Hyperlink.RequestNavigateEvent,
				new RoutedEventHandler( HandleRequestNavigate ) );
		}

		private void OnLoaded( object sender, RoutedEventArgs e )

		{
			// The streams are built off the UI thread, but the boxes may only be filled on it, so
			// loading is queued at ContextIdle priority. Each stream is disposed as soon as its
			// box has read it.
			Task.Run( () =>
			{
				var msAbout = new MemoryStream( Encoding.Default.GetBytes( global::Activation.Resources.Credits ) );
				var msAcknowledgments = new MemoryStream( Encoding.Default.GetBytes( global::Activation.Resources.Acknowledgments ) );

				Dispatcher.BeginInvoke( DispatcherPriority.ContextIdle,
					new Action( delegate
					{
						RtfBox.Selection.Load( msAbout, DataFormats.Rtf );
						msAbout.Dispose();
						AcknowledgmentsBox.Selection.Load( msAcknowledgments, DataFormats.Rtf );
						msAcknowledgments.Dispose();
					} ) );
			} );
		}

		private void HandleRequestNavigate( object sender, RoutedEventArgs args )
		{
			var e = args as RequestNavigateEventArgs;
			if ( e != null )
			{
				// Starting a process with the URI string lets the shell open it with its
				// registered handler, such as a web browser.
				Process.Start( e.Uri.ToString() );
			}
		}

		private void OnClickMinimize( object sender, RoutedEventArgs e )
		{
			WindowState = WindowState.Minimized;
		}

		private void OnCloseClick( object sender, RoutedEventArgs e )
		{
			Close();
		}

		private void OnDragMoveWindow( object sender, MouseButtonEventArgs e )
		{
			DragMove();
		}

		private void OnKeyDown( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.System )
			{
				e.Handled = true;
			}

			// Escape is ignored until the window has loaded.
			if ( e.Key == Key.Escape && IsLoaded )
			{
				Close();
			}
		}
	}
}
