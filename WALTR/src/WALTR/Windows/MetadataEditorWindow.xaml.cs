/*
 * Handles a metadata editor dialog owned by the main window. It closes on Escape, passes a dropped
 * file to the video view model's artwork command, and on save writes the edits back to the base
 * file before closing.
 */
using System.Windows;
using System.Windows.Input;
using WALTR.Presenters;

namespace WALTR.Windows
{
	/// <inheritdoc cref="Window" />
	/// <summary>
	/// Interaction logic for MetadataEditorWindow.xaml
	/// </summary>
	public partial class MetadataEditorWindow
	{
		/// <inheritdoc />
		/// <summary>
		/// Creates new Metadata editor instance.
		/// </summary>
		public MetadataEditorWindow()
		{
			InitializeComponent();

			Owner = Application.Current.MainWindow;
		}

		private void OnKeyDown( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.System )
			{
				e.Handled = true;
			}

			// Escape closes the window only once it is loaded and the window itself, not a child
			// control, has keyboard focus.
			if ( e.Key != Key.Escape || !IsLoaded || !IsKeyboardFocused )
			{
				return;
			}

			Close();
		}

		private void OnDropArtwork( object sender, DragEventArgs e )
		{
			var files = e.Data.GetData( DataFormats.FileDrop ) as string[];
			// Only the first dropped path is used, and any extra files are ignored.
			if ( files != null && files.Length > 0 )
			{
				( DataContext as VideoFileViewModel )?.DropArtworkCommand.Execute( files[0] );
			}
		}

		private void OnClickSave( object sender, RoutedEventArgs e )
		{
			( DataContext as FileViewModelBase )?.SaveToBaseFile();
			Close();
		}
	}
}
