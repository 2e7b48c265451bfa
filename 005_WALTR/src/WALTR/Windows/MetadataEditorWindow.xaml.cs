using System.Windows;
using System.Windows.Input;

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

			// Escape closes only after loading, and only while the window itself (not a child
			// control) has keyboard focus.
			if ( e.Key != Key.Escape || !IsLoaded || !IsKeyboardFocused )
			{
				return;
			}

			Close();
		}
	}
}
