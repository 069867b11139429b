/*
 * Extends the WPF Window into a custom-chromed window whose template binds to the dependency
 * properties registered here: minimize, maximize, restore and close commands, top and bottom
 * content slots, and optional emergency, help and about buttons. When RememberPosition is on and
 * WindowId is set, Closing saves the size and position through ApplicationSettings and Loaded
 * reads them back, then SizeToFit and MoveIntoView clamp the result to the virtual screen.
 * ShowDialogWindow tracks non-modal child windows in a locked list and raises
 * IsOverlayWindowActive while any are open, giving focus back when each one closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Valrolor.Common;

namespace Valrolor.Windows
{
	/// <summary>
	/// Implements IIdentifiable so ApplicationSettings can be given the window itself, with
	/// WindowId as its identity.
	/// </summary>
	public class ValrolorWindow : Window, IIdentifiable
	{
		#region Dependency Properties

		/// <summary>
		/// The default value is one DelegateCommand built once in the metadata, so every instance
		/// shares it unless it is replaced. The handlers act on the window passed as the command
		/// parameter, so the template must bind that parameter to the window.
		/// </summary>
		public static readonly DependencyProperty MinimizeWindowCommandProperty =
			DependencyProperty.Register(nameof(MinimizeWindowCommand), typeof(DelegateCommand<ValrolorWindow>),
				typeof(ValrolorWindow), new PropertyMetadata(new DelegateCommand<ValrolorWindow>(MinimizeWindow_CanExecute,
					MinimizeWindow_Execute)));

		/// <summary>
		/// Enabled only for resizable windows that are not already maximized; see
		/// MaximizeWindow_CanExecute.
		/// </summary>
		public static readonly DependencyProperty MaximizeWindowCommandProperty =
			DependencyProperty.Register(nameof(MaximizeWindowCommand), typeof(DelegateCommand<ValrolorWindow>),
				typeof(ValrolorWindow), new PropertyMetadata(new DelegateCommand<ValrolorWindow>(MaximizeWindow_CanExecute,
					MaximizeWindow_Execute)));

		/// <summary>
		/// Restores the window to the normal state; enabled from minimized or maximized, see
		/// NormalizeWindow_CanExecute.
		/// </summary>
		public static readonly DependencyProperty NormalizeWindowCommandProperty =
			DependencyProperty.Register(nameof(NormalizeWindowCommand), typeof(DelegateCommand<ValrolorWindow>),
				typeof(ValrolorWindow), new PropertyMetadata(new DelegateCommand<ValrolorWindow>(NormalizeWindow_CanExecute,
					NormalizeWindow_Execute)));

		/// <summary>
		/// Closes whatever window arrives as the parameter; it is disabled only when that parameter
		/// is null.
		/// </summary>
		public static readonly DependencyProperty CloseWindowCommandProperty =
			DependencyProperty.Register(nameof(CloseWindowCommand), typeof(DelegateCommand<ValrolorWindow>),
				typeof(ValrolorWindow), new PropertyMetadata(new DelegateCommand<ValrolorWindow>(CloseWindow_CanExecute,
					CloseWindow_Execute)));

		/// <summary>
		/// Defaults to true; nothing in this class reads it, so its effect depends entirely on the
		/// template.
		/// </summary>
		public static readonly DependencyProperty IsApplicationWindowProperty =
			DependencyProperty.Register(nameof(IsApplicationWindow), typeof(bool), typeof(ValrolorWindow),
				new UIPropertyMetadata(true));

		/// <summary>
		/// Optional content slot, null by default, for the template to place above the main
		/// content.
		/// </summary>
		public static readonly DependencyProperty TopAreaContentProperty =
			DependencyProperty.Register(nameof(TopAreaContent), typeof(object), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		public static readonly DependencyProperty BottomAreaContentProperty =
			DependencyProperty.Register(nameof(BottomAreaContent), typeof(object), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		/// <summary>
		/// The emergency, help and about buttons each use the same four properties: a visibility
		/// flag defaulting to false, a tooltip defaulting to empty, a command and a command
		/// parameter both defaulting to null.
		/// </summary>
		public static readonly DependencyProperty ShowEmergencyButtonProperty =
			DependencyProperty.Register(nameof(ShowEmergencyButton), typeof(bool), typeof(ValrolorWindow),
				new UIPropertyMetadata(false));

		public static readonly DependencyProperty EmergencyButtonToolTipProperty =
			DependencyProperty.Register(nameof(EmergencyButtonToolTip), typeof(string), typeof(ValrolorWindow),
				new UIPropertyMetadata(string.Empty));

		public static readonly DependencyProperty EmergencyButtonCommandProperty =
			DependencyProperty.Register(nameof(EmergencyButtonCommand), typeof(ICommand), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		public static readonly DependencyProperty EmergencyButtonCommandParameterProperty =
			DependencyProperty.Register(nameof(EmergencyButtonCommandParameter), typeof(object), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		public static readonly DependencyProperty ShowHelpButtonProperty =
			DependencyProperty.Register(nameof(ShowHelpButton), typeof(bool), typeof(ValrolorWindow),
				new UIPropertyMetadata(false));

		public static readonly DependencyProperty HelpButtonToolTipProperty =
			DependencyProperty.Register(nameof(HelpButtonToolTip), typeof(string), typeof(ValrolorWindow),
				new UIPropertyMetadata(string.Empty));

		public static readonly DependencyProperty HelpButtonCommandProperty =
			DependencyProperty.Register(nameof(HelpButtonCommand), typeof(ICommand), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		public static readonly DependencyProperty HelpButtonCommandParameterProperty =
			DependencyProperty.Register(nameof(HelpButtonCommandParameter), typeof(object), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		public static readonly DependencyProperty ShowAboutButtonProperty =
			DependencyProperty.Register(nameof(ShowAboutButton), typeof(bool), typeof(ValrolorWindow),
				new UIPropertyMetadata(false));

		public static readonly DependencyProperty AboutButtonToolTipProperty =
			DependencyProperty.Register(nameof(AboutButtonToolTip), typeof(string), typeof(ValrolorWindow),
				new UIPropertyMetadata(string.Empty));

		public static readonly DependencyProperty AboutButtonCommandProperty =
			DependencyProperty.Register(nameof(AboutButtonCommand), typeof(ICommand), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		public static readonly DependencyProperty AboutButtonCommandParameterProperty =
			DependencyProperty.Register(nameof(AboutButtonCommandParameter), typeof(object), typeof(ValrolorWindow),
				new UIPropertyMetadata(null));

		/// <summary>
		/// <para>Name: IsOverlayWindowActive</para>
		/// <para>Type: <see cref="bool"/></para>
		/// </summary>
		internal static readonly DependencyProperty IsOverlayWindowActiveProperty =
			DependencyProperty.Register(nameof(IsOverlayWindowActive), typeof(bool), typeof(ValrolorWindow),
				new UIPropertyMetadata(false));

		/// <summary>
		/// <para>Name: RememberPosition</para>
		/// <para>Type: <see cref="bool"/></para>
		/// </summary>
		public static readonly DependencyProperty RememberPositionProperty =
			DependencyProperty.Register(nameof(RememberPosition), typeof(bool), typeof(ValrolorWindow),
				new UIPropertyMetadata(false));

		/// <summary>
		/// <para>Name: WindowId</para>
		/// <para>Type: <see cref="string"/></para>
		/// </summary>
		public static readonly DependencyProperty WindowIdProperty =
			DependencyProperty.Register(nameof(WindowId), typeof(string), typeof(ValrolorWindow),
				new PropertyMetadata(default(string)));

		#endregion

		static ValrolorWindow()
		{
			// Makes WPF look for a default style keyed by ValrolorWindow instead of using the
			// plain Window style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ValrolorWindow),
				new FrameworkPropertyMetadata(typeof(ValrolorWindow)));
		}

		/// <summary>
		/// Open dialogs in the order they were shown, so Last() is the most recent one still open.
		/// </summary>
		private readonly List<Window> _dialogWindows = new();
		private readonly object _dialogWindowsLock = new();

		public ValrolorWindow()
		{
			// Settings are read on Loaded rather than in the constructor so that values set in
			// XAML (RememberPosition, WindowId, MinWidth) are already in place.
			Loaded += ValrolorWindow_Loaded;
			Closing += ValrolorWindow_Closing;

			// WindowState has no Changed event of its own, so a DependencyPropertyDescriptor
			// value-changed callback watches it.
			var windowStateDescriptor = DependencyPropertyDescriptor.FromProperty(WindowStateProperty, typeof(ValrolorWindow));
			EventHandler windowStateChanged =
					(s, a) =>
					{
						// When a window is maximized, there's an infuriating bug that allows the mouse to be
						// used to move the hidden title bar downward slightly, revealing the title.
						// Here we just "reset" the title bar visibility to prevent this.
						if (WindowState == WindowState.Maximized &&
						    WindowStyle == WindowStyle.None)
						{
							// Switching to a bordered style and straight back makes WPF recompute
							// the non-client area, which hides the title bar again.
							WindowStyle = WindowStyle.SingleBorderWindow;
							WindowStyle = WindowStyle.None;
						}
					};
			// AddValueChanged holds a reference to this window, so the handler is removed on
			// Closed to keep the window from outliving its use.
			windowStateDescriptor.AddValueChanged(this, windowStateChanged);
			Closed += (s, a) => windowStateDescriptor.RemoveValueChanged(this, windowStateChanged);
		}

		/// <summary>
		/// Stores ActualWidth and ActualHeight (the rendered size), not Width and Height, which may
		/// still be NaN when the window is sized to its content.
		/// </summary>
		private void ValrolorWindow_Closing(object sender, CancelEventArgs e)
		{
			if (RememberPosition && !string.IsNullOrEmpty(WindowId))
			{
				CurrentWindowWidth = ActualWidth;
				CurrentWindowHeight = ActualHeight;
				CurrentWindowTop = Top;
				CurrentWindowLeft = Left;
			}
		}

		/// <summary>
		/// Width and Height are assigned unconditionally, but Top and Left only when a stored value
		/// exists, so a window saved without a position keeps its startup location.
		/// </summary>
		private void ValrolorWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (RememberPosition && !string.IsNullOrEmpty(WindowId))
			{
				Width = CurrentWindowWidth;
				Height = CurrentWindowHeight;
				if (CurrentWindowTop.HasValue)
				{
					Top = CurrentWindowTop.Value;
				}

				if (CurrentWindowLeft.HasValue)
				{
					Left = CurrentWindowLeft.Value;
				}

				// The order matters. SizeToFit first caps the size, because MoveIntoView uses
				// Width and Height to pull the window back onto the screen.
				SizeToFit();
				MoveIntoView();
			}
		}

		#region Window command handlers

		public DelegateCommand<ValrolorWindow> MinimizeWindowCommand
		{
			get => (DelegateCommand<ValrolorWindow>)GetValue(MinimizeWindowCommandProperty);
			set => SetValue(MinimizeWindowCommandProperty, value);
		}

		/// <summary>
		/// Enabled for every resize mode except NoResize, including CanMinimize.
		/// </summary>
		private static bool MinimizeWindow_CanExecute(ValrolorWindow window)
		{
			if (window == null)
			{
				return false;
			}

			return window.ResizeMode != ResizeMode.NoResize;
		}

		/// <summary>
		/// Precondition: window is non-null, which the matching CanExecute ensures when the command
		/// is invoked through WPF.
		/// </summary>
		private static void MinimizeWindow_Execute(ValrolorWindow window)
		{
			window.WindowState = WindowState.Minimized;
		}

		public DelegateCommand<ValrolorWindow> MaximizeWindowCommand
		{
			get => (DelegateCommand<ValrolorWindow>)GetValue(MaximizeWindowCommandProperty);
			set => SetValue(MaximizeWindowCommandProperty, value);
		}

		/// <summary>
		/// Requires CanResize or CanResizeWithGrip; CanMinimize and NoResize both disable it, as
		/// does being maximized already.
		/// </summary>
		private static bool MaximizeWindow_CanExecute(ValrolorWindow window)
		{
			if (window == null)
			{
				return false;
			}

			return (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip) &&
			       window.WindowState != WindowState.Maximized;
		}

		private static void MaximizeWindow_Execute(ValrolorWindow window)
		{
			window.WindowState = WindowState.Maximized;
		}

		public DelegateCommand<ValrolorWindow> NormalizeWindowCommand
		{
			get => (DelegateCommand<ValrolorWindow>)GetValue(NormalizeWindowCommandProperty);
			set => SetValue(NormalizeWindowCommandProperty, value);
		}

		/// <summary>
		/// Enabled when the window is resizable and is either minimized or maximized, so restore
		/// and maximize are never enabled together.
		/// </summary>
		private static bool NormalizeWindow_CanExecute(ValrolorWindow window)
		{
			if (window == null)
			{
				return false;
			}

			return (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip) &&
			       window.WindowState != WindowState.Normal;
		}

		private static void NormalizeWindow_Execute(ValrolorWindow window)
		{
			window.WindowState = WindowState.Normal;
		}

		public DelegateCommand<ValrolorWindow> CloseWindowCommand
		{
			get => (DelegateCommand<ValrolorWindow>)GetValue(CloseWindowCommandProperty);
			set => SetValue(CloseWindowCommandProperty, value);
		}

		private static bool CloseWindow_CanExecute(ValrolorWindow window)
		{
			if (window == null)
			{
				return false;
			}

			return true;
		}

		private static void CloseWindow_Execute(ValrolorWindow window)
		{
			window.Close();
		}

		public bool IsApplicationWindow
		{
			get => (bool)GetValue(IsApplicationWindowProperty);
			set => SetValue(IsApplicationWindowProperty, value);
		}

		public object TopAreaContent
		{
			get => GetValue(TopAreaContentProperty);
			set => SetValue(TopAreaContentProperty, value);
		}

		public object BottomAreaContent
		{
			get => GetValue(BottomAreaContentProperty);
			set => SetValue(BottomAreaContentProperty, value);
		}

		public bool ShowEmergencyButton
		{
			get => (bool)GetValue(ShowEmergencyButtonProperty);
			set => SetValue(ShowEmergencyButtonProperty, value);
		}

		public string EmergencyButtonToolTip
		{
			get => (string)GetValue(EmergencyButtonToolTipProperty);
			set => SetValue(EmergencyButtonToolTipProperty, value);
		}

		public ICommand EmergencyButtonCommand
		{
			get => (ICommand)GetValue(EmergencyButtonCommandProperty);
			set => SetValue(EmergencyButtonCommandProperty, value);
		}

		public object EmergencyButtonCommandParameter
		{
			get => GetValue(EmergencyButtonCommandParameterProperty);
			set => SetValue(EmergencyButtonCommandParameterProperty, value);
		}

		public bool ShowHelpButton
		{
			get => (bool)GetValue(ShowHelpButtonProperty);
			set => SetValue(ShowHelpButtonProperty, value);
		}

		public string HelpButtonToolTip
		{
			get => (string)GetValue(HelpButtonToolTipProperty);
			set => SetValue(HelpButtonToolTipProperty, value);
		}

		public ICommand HelpButtonCommand
		{
			get => (ICommand)GetValue(HelpButtonCommandProperty);
			set => SetValue(HelpButtonCommandProperty, value);
		}

		public object HelpButtonCommandParameter
		{
			get => GetValue(HelpButtonCommandParameterProperty);
			set => SetValue(HelpButtonCommandParameterProperty, value);
		}

		public bool ShowAboutButton
		{
			get => (bool)GetValue(ShowAboutButtonProperty);
			set => SetValue(ShowAboutButtonProperty, value);
		}

		public string AboutButtonToolTip
		{
			get => (string)GetValue(AboutButtonToolTipProperty);
			set => SetValue(AboutButtonToolTipProperty, value);
		}

		public ICommand AboutButtonCommand
		{
			get => (ICommand)GetValue(AboutButtonCommandProperty);
			set => SetValue(AboutButtonCommandProperty, value);
		}

		public object AboutButtonCommandParameter
		{
			get => GetValue(AboutButtonCommandParameterProperty);
			set => SetValue(AboutButtonCommandParameterProperty, value);
		}

		/// <summary>
		/// Internal. Set only by ShowDialogWindow so the template can dim or block the window while
		/// a child dialog is open.
		/// </summary>
		internal bool IsOverlayWindowActive
		{
			get => (bool)GetValue(IsOverlayWindowActiveProperty);
			set => SetValue(IsOverlayWindowActiveProperty, value);
		}

		/// <summary>
		/// <para>Name: RememberPosition</para>
		/// <para>Type: <see cref="bool"/></para>
		/// </summary>
		public bool RememberPosition
		{
			get => (bool)GetValue(RememberPositionProperty);
			set => SetValue(RememberPositionProperty, value);
		}

		/// <summary>
		/// <para>Name: WindowId</para>
		/// <para>Type: <see cref="string"/></para>
		/// </summary>
		public string WindowId
		{
			get => (string)GetValue(WindowIdProperty);
			set => SetValue(WindowIdProperty, value);
		}
		#endregion

		/// <summary>
		/// Without a WindowId there is nothing to key a stored value on, so the current rendered
		/// height is returned and writes are dropped. Otherwise reads and writes go through
		/// ApplicationSettings for this window, with ActualHeight passed to Get as its second
		/// argument.
		/// </summary>
		private double CurrentWindowHeight
		{
			get
			{
				if (string.IsNullOrEmpty(WindowId))
				{
					return ActualHeight;
				}

				return ApplicationSettings.Get<ValrolorWindow, double>(this, ActualHeight);
			}
			set
			{
				if (!string.IsNullOrEmpty(WindowId))
				{
					ApplicationSettings.Set<ValrolorWindow, double>(this, value);
				}
			}
		}

		/// <summary>
		/// Same pattern as CurrentWindowHeight, but for the width, passing ActualWidth to Get.
		/// </summary>
		private double CurrentWindowWidth
		{
			get
			{
				if (string.IsNullOrEmpty(WindowId))
				{
					return ActualWidth;
				}

				return ApplicationSettings.Get<ValrolorWindow, double>(this, ActualWidth);
			}
			set
			{
				if (!string.IsNullOrEmpty(WindowId))
				{
					ApplicationSettings.Set<ValrolorWindow, double>(this, value);
				}
			}
		}

		/// <summary>
		/// Nullable, so a missing position can be told apart from a stored position of 0. Loaded
		/// applies Top only when a value comes back.
		/// </summary>
		private double? CurrentWindowTop
		{
			get
			{
				if (string.IsNullOrEmpty(WindowId))
				{
					return null;
				}

				return ApplicationSettings.Get<ValrolorWindow, double?>(this, null);
			}
			set
			{
				if (!string.IsNullOrEmpty(WindowId))
				{
					ApplicationSettings.Set<ValrolorWindow, double?>(this, value);
				}
			}
		}

		private double? CurrentWindowLeft
		{
			get
			{
				if (string.IsNullOrEmpty(WindowId))
				{
					return null;
				}

				return ApplicationSettings.Get<ValrolorWindow, double?>(this, null);
			}
			set
			{
				if (!string.IsNullOrEmpty(WindowId))
				{
					ApplicationSettings.Set<ValrolorWindow, double?>(this, value);
				}
			}
		}

		/// <summary>
		/// Two windows with the same WindowId report the same UniqueId.
		/// </summary>
		string IIdentifiable.UniqueId => WindowId;

		/// <summary>
		/// Shows dialogWindow without blocking (Show, not ShowDialog) and records it before
		/// showing, so IsOverlayWindowActive is already true when the dialog appears. The optional
		/// action runs after the dialog closes and receives the closed window.
		/// </summary>
		protected internal void ShowDialogWindow(Window dialogWindow, Action<Window> action = null)
		{
			lock (_dialogWindowsLock)
			{
				_dialogWindows.Add(dialogWindow);
				IsOverlayWindowActive = _dialogWindows.Count > 0;
			}

			dialogWindow.Closed += (sender, args) =>
			{
				lock (_dialogWindowsLock)
				{
					// Removes the closing dialog and recomputes the flag. For example, with two
					// dialogs open, closing one leaves a count of 1, so the overlay stays active.
					_dialogWindows.Remove(sender as Window);
					IsOverlayWindowActive = _dialogWindows.Count > 0;
				}

				lock (_dialogWindowsLock)
				{
					// Focus goes to the most recently shown dialog still open, or back to this
					// window once none remain.
					if (_dialogWindows.Count > 0)
					{
						_dialogWindows.Last().Focus();
					}
					else
					{
						Focus();
					}
				}

				// Runs after the list update and focus change, so the callback sees the overlay
				// state without the closed dialog.
				action?.Invoke(sender as Window);
			};

			dialogWindow.Show();
		}

		/// <summary>
		/// A non-positive height becomes the larger of MinHeight and 480. For example, MinHeight
		/// 300 gives 480, and MinHeight 600 gives 600. Any size larger than the virtual screen is
		/// capped to it. The same rules apply to the width, with 640 in place of 480.
		/// </summary>
		public void SizeToFit()
		{
			if (Height <= 0)
			{
				Height = Math.Max(MinHeight, 480);
			}

			if (Height > SystemParameters.VirtualScreenHeight)
			{
				Height = SystemParameters.VirtualScreenHeight;
			}

			if (Width <= 0)
			{
				Width = Math.Max(MinWidth, 640);
			}

			if (Width > SystemParameters.VirtualScreenWidth)
			{
				Width = SystemParameters.VirtualScreenWidth;
			}
		}

		/// <summary>
		/// A window is moved back when more than half of it lies past the right or bottom edge of
		/// the virtual screen. For example, with a virtual width of 1920, Width 800 and Left 1600,
		/// 1600 + 400 = 2000 &gt; 1920, so Left becomes 1120.
		/// </summary>
		public void MoveIntoView()
		{
			if (Top + (Height / 2) > SystemParameters.VirtualScreenHeight)
			{
				Top = SystemParameters.VirtualScreenHeight - Height;
			}

			if (Left + (Width / 2) > SystemParameters.VirtualScreenWidth)
			{
				Left = SystemParameters.VirtualScreenWidth - Width;
			}

			// Finally pins negative coordinates to 0, which also undoes a negative result from the
			// lines above when the window is larger than the screen.
			Top = Math.Max(Top, 0);
			Left = Math.Max(Left, 0);
		}
	}
}
