/*
 * Handles a single-instance update window whose height follows the update state. State and
 * IsSpoilerExpanded are dependency properties bound to same-named properties of the DataContext.
 * Their change callbacks rerun one shared storyboard that eases Height and Top together, so the
 * window grows or shrinks around its vertical centre. The storyboard is built in OnLoaded, so
 * changes that arrive before load are skipped.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WALTR.Enums;

namespace WALTR.Windows
{
	/// <inheritdoc cref="Window" />
	/// <summary>
	/// Interaction logic for UpdateWindow.xaml
	/// </summary>
	public partial class UpdateWindow
	{
		/// <summary>
		/// Defaults to Checking, which has no case in GetHeightForState and so gets the fallback
		/// height of 160.
		/// </summary>
		public static readonly DependencyProperty StateProperty =
			DependencyProperty.Register( "State", typeof( UpdateWindowState
				), typeof( UpdateWindow ),
				new PropertyMetadata( UpdateWindowState.Checking,
					WindowStateChanged ) );

		public static readonly DependencyProperty IsSpoilerExpandedProperty =
			DependencyProperty.Register( "IsSpoilerExpanded", typeof( bool
				), typeof( UpdateWindow ),
				new PropertyMetadata( false,
					IsSpoilerExpandedChanged ) );
		private static UpdateWindow _current;
		private readonly TimeSpan _duration;
		/// <summary>
		/// BackEase with amplitude 0.3 overshoots the target slightly before settling, and both
		/// animations share this easing.
		/// </summary>
		private readonly IEasingFunction _easing;
		/// <summary>
		/// Children[0] animates Height and Children[1] animates Top; Animate and the Completed
		/// handler both depend on that order.
		/// </summary>
		private Storyboard _storyboard;

		/// <summary>
		/// Gets the current instance of Update window.
		/// </summary>
		/// <value>
		/// The update window.
		/// </value>
		public static UpdateWindow Current => _current ?? ( _current = new UpdateWindow() );

		private UpdateWindow()
		{
			InitializeComponent();
			Loaded += OnLoaded;
			Owner = Application.Current.MainWindow;
			WindowStyle = WindowStyle.SingleBorderWindow;
			Closed += ( sender, args ) => _current = null;
			_duration = TimeSpan.FromMilliseconds( 400 );
			_easing = new BackEase { Amplitude = 0.3 };
			// These bindings have no source, so they read from the window's DataContext.
			BindingOperations.SetBinding( this, StateProperty,
				new Binding( "State" ) );
			BindingOperations.SetBinding( this, IsSpoilerExpandedProperty,
				new Binding( "IsSpoilerExpanded" ) );
		}

		public UpdateWindowState State
		{
			get
			{
				return (UpdateWindowState)GetValue( StateProperty );
			}
			set
			{
				SetValue( StateProperty, value );
			}
		}

		public static void WindowStateChanged( DependencyObject obj,
			DependencyPropertyChangedEventArgs args )
		{
			var window = obj as UpdateWindow;
			if ( window != null )
			{
				// Before load the storyboard does not exist yet, and OnLoaded then sizes the
				// window from the current state directly.
				if ( window.IsLoaded )
				{
					window.Animate();
				}
			}
		}

		public bool IsSpoilerExpanded
		{
			get
			{
				return (bool)GetValue( IsSpoilerExpandedProperty );
			}
			set
			{
				SetValue( IsSpoilerExpandedProperty, value );
			}
		}

		private static void IsSpoilerExpandedChanged( DependencyObject obj,
			DependencyPropertyChangedEventArgs args )
		{
			var window = obj as UpdateWindow;
			if ( window != null )
			{
				if ( window.IsLoaded )
				{
					// The spoiler changes the height only in the UpdateAvailable state, so in any
					// other state the change is not animated.
					if ( window.State == UpdateWindowState.UpdateAvailable )
					{
						window.Animate();
					}
				}
			}
		}

		private void OnLoaded( object sender, RoutedEventArgs e )

		{
			Height = GetHeightForState();
			// The window starts at the height for the current state, centred vertically on its
			// owner.
			Top = Owner.Top + ( ( Owner.Height - Height ) / 2 );
			_storyboard = new Storyboard { FillBehavior = FillBehavior.Stop };
			// The animations stop at their end, so the values they reached are kept as the window's own.
			_storyboard.Completed += ( s, args ) =>
			{
				Height = ( (DoubleAnimation)_storyboard.Children[ 0 ] ).To.Value;
				Top = ( (DoubleAnimation)_storyboard.Children[ 1 ] ).To.Value;
			};
			// Height was just set to this same value, so the first run keeps the size; later
			// Animate calls change the To targets.
			var height = GetHeightForState();
			var animHeight = new DoubleAnimation( height, _duration )
			{
				EasingFunction = _easing
			};
			Storyboard.SetTarget( animHeight, this );
			Storyboard.SetTargetProperty( animHeight, new PropertyPath( "Height" ) );
			_storyboard.Children.Add( animHeight );

			// Top moves up by half the growth to keep the centre fixed: growing from 180 to 280
			// with Top at 300 gives a target Top of 250.
			var animTop = new DoubleAnimation( Top - ( ( height - Height ) / 2 ), _duration )
			{
				EasingFunction = _easing
			};
			Storyboard.SetTarget( animTop, this );
			Storyboard.SetTargetProperty( animTop, new PropertyPath( "Top" ) );
			_storyboard.Children.Add( animTop );
			_storyboard.Begin();
		}

		private void Animate()
		{
			var height = GetHeightForState();
			var animHeight = _storyboard.Children[ 0 ] as DoubleAnimation;
			if ( animHeight != null )
			{
				animHeight.To = height;
			}

			var animTop = _storyboard.Children[ 1 ] as DoubleAnimation;
			if ( animTop != null )
			{
				animTop.To = Top - ( ( height - Height ) / 2 );
			}

			// Begin replaces any run still in progress, starting from the values currently shown.
			_storyboard.Begin();
		}

		private double GetHeightForState()
		{
			switch ( State )
			{
				case UpdateWindowState.UpdateAvailable:
					// Expanding the spoiler adds 100 to the UpdateAvailable height; any state not
					// listed here, such as Checking, gets 160.
					return IsSpoilerExpanded ? 280 : 180;
				case UpdateWindowState.UpdateAvailableUl:
					return 330;
				case UpdateWindowState.UpdateAvailableUlAlreadyUl:
					return 340;
				case UpdateWindowState.ErrorOccurred:
					return 200;
			}
			return 160;
		}

		private void OnClickMinimize( object sender, RoutedEventArgs e )
		{
			WindowState = WindowState.Minimized;
		}

		private void OnDragMoveWindow( object sender, MouseButtonEventArgs e )
		{
			DragMove();
		}
	}
}
