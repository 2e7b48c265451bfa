/*
 * Handles the trial window, shared through Current until it closes. Pasting into the email field
 * or pressing Return in a field sends the trial request, but only once the view model reports GDPR
 * consent as accepted. The request command is queued on the dispatcher rather than run inside the
 * paste or key handler.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WALTR.Presenters;

namespace WALTR.Windows
{
	/// <inheritdoc cref="Window" />
	/// <summary>
	/// Interaction logic for TrialWindow.xaml
	/// </summary>
	public partial class TrialWindow
	{
		private static TrialWindow _current;

		/// <summary>
		/// Gets the current instance of trial window.
		/// </summary>
		/// <value>
		/// The trial window.
		/// </value>
		public static TrialWindow Current => _current ?? ( _current = new TrialWindow() );

		/// <inheritdoc />
		/// <summary>
		/// Creates new trial instance.
		/// </summary>
		public TrialWindow()
		{
			InitializeComponent();

			Owner = Application.Current.MainWindow;

			// Clearing the shared instance lets Current create a new window after this one closes.
			Closed += ( sender, args ) => _current = null;

			DataObject.AddPastingHandler( FieldEmail, OnPaste );

			FieldEmail.Focus();
		}

		private void OnPaste( object sender, DataObjectPastingEventArgs e )
		{
			var trialVm = DataContext as TrialViewModel;

			if ( trialVm != null && trialVm.IsGdprAccepted )
			{
				// The paste handler runs before the pasted text is inserted, so the command is
				// deferred until the paste has finished.
				Application.Current.Dispatcher.InvokeAsync(
					() => { trialVm.SendRequestCommand.Execute( null ); } );
			}
		}

		private void OnFieldKeyDown( object sender, KeyEventArgs e )
		{
			if ( e.Key != Key.Return ) return;
			var trialVm = DataContext as TrialViewModel;

			if ( trialVm != null && trialVm.IsGdprAccepted )
			{
				// Return triggers the same deferred request as a paste, with the same consent
				// check.
				Application.Current.Dispatcher.InvokeAsync(
					() => { trialVm.SendRequestCommand.Execute( null ); } );
			}
		}

		private void OnCloseClick( object sender, RoutedEventArgs e )
		{
			Close();
		}

		private void OnDragMoveWindow( object sender, MouseButtonEventArgs e )
		{
			DragMove();
		}
	}
}
