/*
 * A Window subclass that exposes its chrome options as dependency properties and keeps track of
 * the secondary windows it opens. The static constructor points WPF at a style keyed by this type,
 * and the public properties (button flags, tooltips, commands, parameters, top and bottom content)
 * are thin wrappers that styles, bindings and callers can set. ShowDialogWindow shares the
 * _dialogWindows list with the Closed handlers it attaches, keeping IsOverlayWindowActive in step
 * with that list. SizeToFit and MoveIntoView separately clamp size and position against the
 * virtual screen; MoveIntoView reads Height and Width, so size changes belong before it.
 */
namespace Valrolor.UserInterfaceToolkit.WPF
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Valrolor.UserInterfaceToolkit.WPF.Messages;

    public class ValrolorWindow : Window
    {
        /// <summary>
        /// Each public property below only calls GetValue or SetValue on one of these
        /// registrations. Defaults: IsApplicationWindow true, the three Show flags false, tooltips
        /// empty strings, and commands, parameters and area content null, since default(ICommand)
        /// is null.
        /// </summary>
        public static readonly DependencyProperty IsApplicationWindowProperty
            = DependencyProperty.Register("IsApplicationWindow", typeof(bool), typeof(ValrolorWindow), new UIPropertyMetadata(true));

        public static readonly DependencyProperty ShowEmergencyButtonProperty
            = DependencyProperty.Register("ShowEmergencyButton", typeof(bool), typeof(ValrolorWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowHelpButtonProperty
            = DependencyProperty.Register("ShowHelpButton", typeof(bool), typeof(ValrolorWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowAboutButtonProperty
            = DependencyProperty.Register("ShowAboutButton", typeof(bool), typeof(ValrolorWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty EmergencyButtonToolTipProperty
            = DependencyProperty.Register("EmergencyButtonToolTip", typeof(string), typeof(ValrolorWindow), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty HelpButtonToolTipProperty
            = DependencyProperty.Register("HelpButtonToolTip", typeof(string), typeof(ValrolorWindow), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty AboutButtonToolTipProperty
            = DependencyProperty.Register("AboutButtonToolTip", typeof(string), typeof(ValrolorWindow), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty EmergencyButtonCommandProperty
            = DependencyProperty.Register("EmergencyButtonCommand", typeof(ICommand), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty HelpButtonCommandProperty
            = DependencyProperty.Register("HelpButtonCommand", typeof(ICommand), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty AboutButtonCommandProperty
            = DependencyProperty.Register("AboutButtonCommand", typeof(ICommand), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty EmergencyButtonCommandParameterProperty
            = DependencyProperty.Register("EmergencyButtonCommandParameter", typeof(object), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty HelpButtonCommandParameterProperty
            = DependencyProperty.Register("HelpButtonCommandParameter", typeof(object), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty AboutButtonCommandParameterProperty
            = DependencyProperty.Register("AboutButtonCommandParameter", typeof(object), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty TopAreaContentProperty
            = DependencyProperty.Register("TopAreaContent", typeof(object), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty BottomAreaContentProperty
            = DependencyProperty.Register("BottomAreaContent", typeof(object), typeof(ValrolorWindow), new UIPropertyMetadata(default(ICommand)));

        /// <summary>
        /// ActualSize starts as an empty Size of 0 by 0, and no code in this class writes it.
        /// </summary>
        internal static readonly DependencyProperty ActualSizeProperty =
            DependencyProperty.Register(
                "ActualSize",
                typeof(Size),
                typeof(ValrolorWindow),
                new UIPropertyMetadata(new Size()));

        /// <summary>
        /// True while at least one window opened through ShowDialogWindow is still open; it is
        /// recomputed from the list count on every add and every close.
        /// </summary>
        internal static readonly DependencyProperty IsOverlayWindowActiveProperty =
            DependencyProperty.Register(
                "IsOverlayWindowActive",
                typeof(bool),
                typeof(ValrolorWindow),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to null and this class never creates a collection, so a collection must be
        /// assigned before items can be added through this property.
        /// </summary>
        internal static readonly DependencyProperty NotificationsProperty =
            DependencyProperty.Register(
                "Notifications",
                typeof(ObservableCollection<Notification>),
                typeof(ValrolorWindow),
                new UIPropertyMetadata(default(ObservableCollection<Notification>)));

        /// <summary>
        /// Holds dialogs in the order they were opened, so the last entry is the most recent; every
        /// read and write goes through a lock on its SyncRoot.
        /// </summary>
        private readonly List<Window> _dialogWindows = new List<Window>();

        static ValrolorWindow()
        {
            // Makes WPF look up the theme style keyed by ValrolorWindow instead of the one for
            // Window; without it the window gets the plain Window template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
        typeof(ValrolorWindow), new FrameworkPropertyMetadata(typeof(ValrolorWindow)));
        }

        public bool IsApplicationWindow
        {
            get
            {
                return (bool)GetValue(IsApplicationWindowProperty);
            }

            set
            {
                SetValue(IsApplicationWindowProperty, value);
            }
        }

        public bool ShowEmergencyButton
        {
            get
            {
                return (bool)GetValue(ShowEmergencyButtonProperty);
            }

            set
            {
                SetValue(ShowEmergencyButtonProperty, value);
            }
        }

        public bool ShowHelpButton
        {
            get
            {
                return (bool)GetValue(ShowHelpButtonProperty);
            }

            set
            {
                SetValue(ShowHelpButtonProperty, value);
            }
        }

        public bool ShowAboutButton
        {
            get
            {
                return (bool)GetValue(ShowAboutButtonProperty);
            }

            set
            {
                SetValue(ShowAboutButtonProperty, value);
            }
        }

        public string EmergencyButtonToolTip
        {
            get
            {
                return (string)GetValue(EmergencyButtonToolTipProperty);
            }

            set
            {
                SetValue(EmergencyButtonToolTipProperty, value);
            }
        }

        public string HelpButtonToolTip
        {
            get
            {
                return (string)GetValue(HelpButtonToolTipProperty);
            }

            set
            {
                SetValue(HelpButtonToolTipProperty, value);
            }
        }

        public string AboutButtonToolTip
        {
            get
            {
                return (string)GetValue(AboutButtonToolTipProperty);
            }

            set
            {
                SetValue(AboutButtonToolTipProperty, value);
            }
        }

        public ICommand EmergencyButtonCommand
        {
            get
            {
                return (ICommand)GetValue(EmergencyButtonCommandProperty);
            }

            set
            {
                SetValue(EmergencyButtonCommandProperty, value);
            }
        }

        public ICommand HelpButtonCommand
        {
            get
            {
                return (ICommand)GetValue(HelpButtonCommandProperty);
            }

            set
            {
                SetValue(HelpButtonCommandProperty, value);
            }
        }

        public ICommand AboutButtonCommand
        {
            get
            {
                return (ICommand)GetValue(AboutButtonCommandProperty);
            }

            set
            {
                SetValue(AboutButtonCommandProperty, value);
            }
        }

        public object EmergencyButtonCommandParameter
        {
            get
            {
                return GetValue(EmergencyButtonCommandParameterProperty);
            }

            set
            {
                SetValue(EmergencyButtonCommandParameterProperty, value);
            }
        }

        public object HelpButtonCommandParameter
        {
            get
            {
                return GetValue(HelpButtonCommandParameterProperty);
            }

            set
            {
                SetValue(HelpButtonCommandParameterProperty, value);
            }
        }

        public object AboutButtonCommandParameter
        {
            get
            {
                return GetValue(AboutButtonCommandParameterProperty);
            }

            set
            {
                SetValue(AboutButtonCommandParameterProperty, value);
            }
        }

        public object TopAreaContent
        {
            get
            {
                return GetValue(TopAreaContentProperty);
            }

            set
            {
                SetValue(TopAreaContentProperty, value);
            }
        }

        public object BottomAreaContent
        {
            get
            {
                return GetValue(BottomAreaContentProperty);
            }

            set
            {
                SetValue(BottomAreaContentProperty, value);
            }
        }

        internal Size ActualSize
        {
            get
            {
                return (Size)GetValue(ActualSizeProperty);
            }

            set
            {
                SetValue(ActualSizeProperty, value);
            }
        }

        internal bool IsOverlayWindowActive
        {
            get
            {
                return (bool)GetValue(IsOverlayWindowActiveProperty);
            }

            set
            {
                SetValue(IsOverlayWindowActiveProperty, value);
            }
        }

        internal ObservableCollection<Notification> Notifications
        {
            get
            {
                return (ObservableCollection<Notification>)GetValue(NotificationsProperty);
            }

            set
            {
                SetValue(NotificationsProperty, value);
            }
        }

        protected virtual int CornerRadius => 8;

        /// <summary>
        /// Opens dialogWindow non-modally and records it until it closes. On close the window
        /// leaves the list, the overlay flag is recomputed, focus goes to the newest remaining
        /// dialog or back to this window, and then action runs with the closed window. Example:
        /// open A, then B; closing B leaves [A], the flag stays true and A gets focus; closing A
        /// empties the list, sets the flag false and focuses this window.
        /// </summary>
        public void ShowDialogWindow(Window dialogWindow, Action<Window> action = null)
        {
            // The lock serialises list access, but the SetValue calls inside still need this
            // window's dispatcher thread.
            lock (((ICollection)_dialogWindows).SyncRoot)
            {
                _dialogWindows.Add(dialogWindow);
                // Right after an Add the count is at least 1, so this always sets true here.
                IsOverlayWindowActive = _dialogWindows.Count > 0;
            }

            // Each call attaches its own handler, so passing the same window twice stores it twice
            // and each of its two close handlers removes one copy.
            dialogWindow.Closed += (sender, args) =>
            {
                lock (((ICollection)_dialogWindows).SyncRoot)
                {
                    // If the sender is not in the list, Remove returns false and nothing changes.
                    _dialogWindows.Remove(sender as Window);
                    IsOverlayWindowActive = _dialogWindows.Count > 0;
                }

                // To prevent the window of the main window from going into the background.
                lock (((ICollection)_dialogWindows).SyncRoot)
                {
                    if (_dialogWindows.Count > 0)
                    {
                        // Last() is the most recently opened dialog that is still open.
                        _dialogWindows.Last().Focus();
                    }
                    else
                    {
                        Focus();
                    }
                }

                // Runs only after the list, flag and focus are updated; a null action is skipped.
                action?.Invoke(sender as Window);
            };

            // Show returns at once without waiting for the dialog; the Closed handler above does
            // the rest later.
            dialogWindow.Show();
        }

        /// <summary>
        /// Replaces a non-positive size with a default and caps it at the virtual screen. Example:
        /// Height 0 with MinHeight 300 gives 480, with MinHeight 600 gives 600; a Height of 2000 on
        /// a 1080-high virtual screen becomes 1080. An unset Height or Width is NaN, which fails
        /// both comparisons and is left as is.
        /// </summary>
        public void SizeToFit()
        {
            if (Height <= 0)
            {
                Height = Math.Max(MinHeight, 480);
            }

            // Runs after the default step, so even the default from MinHeight is capped to the
            // screen.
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
        /// Pulls a window back only when its centre lies past the right or bottom edge, then keeps
        /// Top and Left non-negative. Example: virtual screen height 1080, Height 400, Top 900
        /// gives a centre at 1100, so Top becomes 680; with Top 800 the centre is at 1000 and Top
        /// stays, leaving part of the window below the edge.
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

            // Clamping last also handles a window larger than the screen, where the steps above
            // would give a negative Top or Left.
            Top = Math.Max(Top, 0);
            Left = Math.Max(Left, 0);
        }
    }
}
