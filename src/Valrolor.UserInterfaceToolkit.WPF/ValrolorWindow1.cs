/*
 * A custom-chrome WPF window that wires its template's title-bar buttons, drag area and resize
 * thumbs to window actions and routed events. After the native handle exists it clips the window
 * to a GDI region and hooks the window procedure so maximizing fills only the monitor's work area.
 * It keeps a list of modeless child dialogs shown through ShowDialogWindow. Focus is steered to
 * the newest dialog, and all open dialogs close with the window. It also keeps a lazily created
 * collection of notifications that remove themselves shortly after closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Linq;
using Valrolor.UserInterfaceToolkit.WPF.Messages;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    /// <summary>
    /// Resizing and region clipping work on Width, Height, Left and Top in device-independent
    /// units, while the region and min/max handling work in device pixels.
    /// </summary>
    public class ValrolorWindow1 : Window
    {
        #region Win32 interop code

        /// <summary>
        /// Sequential layout keeps x then y as two native ints, so the struct can be marshalled as
        /// part of MINMAXINFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            internal POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
         
            internal int x;
            internal int y;
        }

        /// <summary>
        /// A class rather than a struct, so GetMonitorInfo receives it by reference and fills it in
        /// place; cbSize is preset to the marshalled size, which the API reads before writing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal class MONITORINFO
        {
            internal int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            internal RECT rcMonitor;
            internal RECT rcWork;
            internal int dwFlags = 0;
        }

        /// <summary>
        /// Width takes the absolute difference but Height does not: left 30, right 10 gives Width
        /// 20, while top 30, bottom 10 gives Height -20.
        /// </summary>
        internal struct RECT
        {
            internal int left;
            internal int top;
            internal int right;
            internal int bottom;

            internal static readonly RECT Empty;

            internal int Width
            {
                get { return Math.Abs(right - left); }
            }

            internal int Height
            {
                get { return bottom - top; }
            }

            internal RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            internal RECT(RECT rcSrc)
            {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }

            /// <summary>
            /// A zero-size or inverted rectangle counts as empty, e.g. left 10, right 10.
            /// </summary>
            internal bool IsEmpty
            {
                get { return left >= right || top >= bottom; }
            }

            /// <summary>
            /// Any non-RECT object, null included, compares unequal; otherwise all four edges must
            /// match.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RECT))
                    return false;


                return (this == (RECT)obj);
            }

            /// <summary>
            /// Summing the edges keeps equal rectangles at equal hashes, though different
            /// rectangles such as (0,0,1,2) and (2,1,0,0) also collide.
            /// </summary>
            public override int GetHashCode()
            {
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        /// <summary>
        /// Field order must match the native layout exactly, because WmGetMinMaxInfo copies this
        /// struct to and from the message's lParam.
        /// </summary>
        internal struct MINMAXINFO
        {
            internal POINT ptReserved;
            internal POINT ptMaxSize;
            internal POINT ptMaxPosition;
            internal POINT ptMinTrackSize;
            internal POINT ptMaxTrackSize;
        };

        /// <summary>
        /// The region functions below return GDI handles that the caller must release with
        /// DeleteObject unless ownership passes to the window through SetWindowRgn.
        /// </summary>
        [DllImport("gdi32", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CreateRectRgn(int inLeftRect, int inTopRect, int inRightRect, int inBottomRect);

        [DllImport("gdi32.dll", SetLastError = false)]
        internal static extern IntPtr CreateRoundRectRgn(int x1, int y1, int x2, int y2, int cx, int cy);

        [DllImport("gdi32", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CombineRgn(IntPtr inhrgnDest, IntPtr inhrgnSrc1, IntPtr inhrgnSrc2, int infnCombineMode);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// On success the window takes over the region handle, which is why updateWindowRegions
        /// does not delete the region it passes here.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        #endregion

        /// <summary>
        /// Stays zero until SourceInitialized, and updateWindowRegions does nothing while it is
        /// zero.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;

        /// <summary>
        /// Points the default style key at the ValrolorWindow type, so the window picks up that
        /// type's theme style and the template whose PART_ elements OnApplyTemplate looks for.
        /// </summary>
        static ValrolorWindow1()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValrolorWindow),
                new FrameworkPropertyMetadata(typeof(ValrolorWindow)));
        }

        /// <summary>
        /// Open dialogs in the order they were shown; the last entry is treated as the active one.
        /// Every access locks the list's SyncRoot.
        /// </summary>
        private readonly List<Window> _dialogWindows = new List<Window>();

        /// <summary>
        /// Only event wiring happens here, because the native handle and the template do not exist
        /// yet.
        /// </summary>
        public ValrolorWindow1()
        {
            // The window handle only exists once SourceInitialized fires, so the message hook and
            // the first region must wait for it.
            SourceInitialized += (sender, e) =>
            {
                _handle = new WindowInteropHelper(this).Handle;
                handleScreenSize();
                updateWindowRegions();
            };

            // Before the first layout ActualWidth and ActualHeight are 0, so ActualSize starts as
            // 0 by 0 until the first SizeChanged.
            ActualSize = new Size(ActualWidth, ActualHeight);

            // The region is rebuilt on every size change, so the clipped shape follows the new
            // size, including entering or leaving the maximized state.
            SizeChanged += (sender, args) =>
            {
                updateWindowRegions();
                ActualSize = new Size(ActualWidth, ActualHeight);
            };

            // While any dialog is open, activating the owner hands focus to the newest dialog, so
            // the owner cannot keep focus on top of it.
            Activated += (sender, args) =>
            {
                lock (((ICollection)_dialogWindows).SyncRoot)
                {
                    if (_dialogWindows.Count > 0)
                    {
                        _dialogWindows.Last().Focus();
                    }
                }
            };

            GotFocus += (sender, args) =>
            {
                lock (((ICollection)_dialogWindows).SyncRoot)
                {
                    if (_dialogWindows.Count > 0)
                    {
                        _dialogWindows.Last().Focus();
                    }
                }
            };

            // The list is copied under the lock and closed outside it. Each Close fires the
            // dialog's Closed handler, which removes it from _dialogWindows and takes the same
            // lock, so iterating the live list would modify it mid-loop.
            Closing += (sender, args) =>
            {
                // Close child windows
                List<Window> dialogWindows = new List<Window>();

                lock (((ICollection)_dialogWindows).SyncRoot)
                {
                    dialogWindows.AddRange(_dialogWindows.ToList());
                }

                foreach (var dialogWindow in dialogWindows)
                {
                    dialogWindow.Close();
                }
            };
        }

        /// <summary>
        /// Bubbling routed event raised by OnEmergencyButtonClick when the template's
        /// PART_EmergencyButton is clicked; the Help and About events below follow the same
        /// pattern.
        /// </summary>
        public static readonly RoutedEvent EmergencyButtonClickEvent = EventManager.RegisterRoutedEvent("EmergencyButtonClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ValrolorWindow));

        public event RoutedEventHandler EmergencyButtonClick
        {
            add { AddHandler(EmergencyButtonClickEvent, value); }
            remove { RemoveHandler(EmergencyButtonClickEvent, value); }
        }

        /// <summary>
        /// Virtual, so a subclass can react before or instead of raising the routed event on this
        /// window.
        /// </summary>
        protected virtual void OnEmergencyButtonClick()
        {
            RaiseEvent(new RoutedEventArgs(EmergencyButtonClickEvent));
        }

        public static readonly RoutedEvent HelpButtonClickEvent = EventManager.RegisterRoutedEvent("HelpButtonClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ValrolorWindow));

        public event RoutedEventHandler HelpButtonClick
        {
            add { AddHandler(HelpButtonClickEvent, value); }
            remove { RemoveHandler(HelpButtonClickEvent, value); }
        }

        protected virtual void OnHelpButtonClick()
        {
            RaiseEvent(new RoutedEventArgs(HelpButtonClickEvent));
        }

        public static readonly RoutedEvent AboutButtonClickEvent = EventManager.RegisterRoutedEvent("AboutButtonClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ValrolorWindow));

        public event RoutedEventHandler AboutButtonClick
        {
            add { AddHandler(AboutButtonClickEvent, value); }
            remove { RemoveHandler(AboutButtonClickEvent, value); }
        }

        protected virtual void OnAboutButtonClick()
        {
            RaiseEvent(new RoutedEventArgs(AboutButtonClickEvent));
        }

        /// <summary>
        /// Defaults to true, while the three Show...Button flags default to false, the tooltips to
        /// empty strings, and the commands and parameters to null.
        /// </summary>
        public static readonly DependencyProperty IsApplicationWindowProperty =
            DependencyProperty.Register("IsApplicationWindow", typeof(bool), typeof(ValrolorWindow),
            new UIPropertyMetadata(true));

        public bool IsApplicationWindow
        {
            get { return (bool)GetValue(IsApplicationWindowProperty); }
            set { SetValue(IsApplicationWindowProperty, value); }
        }

        public static readonly DependencyProperty ShowEmergencyButtonProperty =
            DependencyProperty.Register("ShowEmergencyButton", typeof(bool), typeof(ValrolorWindow),
            new UIPropertyMetadata(false));

        public bool ShowEmergencyButton
        {
            get { return (bool)GetValue(ShowEmergencyButtonProperty); }
            set { SetValue(ShowEmergencyButtonProperty, value); }
        }

        public static readonly DependencyProperty ShowHelpButtonProperty =
            DependencyProperty.Register("ShowHelpButton", typeof(bool), typeof(ValrolorWindow),
            new UIPropertyMetadata(false));

        public bool ShowHelpButton
        {
            get { return (bool)GetValue(ShowHelpButtonProperty); }
            set { SetValue(ShowHelpButtonProperty, value); }
        }

        public static readonly DependencyProperty ShowAboutButtonProperty =
            DependencyProperty.Register("ShowAboutButton", typeof(bool), typeof(ValrolorWindow),
            new UIPropertyMetadata(false));

        public bool ShowAboutButton
        {
            get { return (bool)GetValue(ShowAboutButtonProperty); }
            set { SetValue(ShowAboutButtonProperty, value); }
        }

        public static readonly DependencyProperty EmergencyButtonToolTipProperty =
            DependencyProperty.Register("EmergencyButtonToolTip", typeof(string), typeof(ValrolorWindow),
            new UIPropertyMetadata(string.Empty));

        public string EmergencyButtonToolTip
        {
            get { return (string)GetValue(EmergencyButtonToolTipProperty); }
            set { SetValue(EmergencyButtonToolTipProperty, value); }
        }

        public static readonly DependencyProperty HelpButtonToolTipProperty =
            DependencyProperty.Register("HelpButtonToolTip", typeof(string), typeof(ValrolorWindow),
            new UIPropertyMetadata(string.Empty));

        public string HelpButtonToolTip
        {
            get { return (string)GetValue(HelpButtonToolTipProperty); }
            set { SetValue(HelpButtonToolTipProperty, value); }
        }

        public static readonly DependencyProperty AboutButtonToolTipProperty =
            DependencyProperty.Register("AboutButtonToolTip", typeof(string), typeof(ValrolorWindow),
            new UIPropertyMetadata(string.Empty));

        public string AboutButtonToolTip
        {
            get { return (string)GetValue(AboutButtonToolTipProperty); }
            set { SetValue(AboutButtonToolTipProperty, value); }
        }

        public static readonly DependencyProperty EmergencyButtonCommandProperty =
            DependencyProperty.Register("EmergencyButtonCommand", typeof(ICommand), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public ICommand EmergencyButtonCommand
        {
            get { return (ICommand)GetValue(EmergencyButtonCommandProperty); }
            set { SetValue(EmergencyButtonCommandProperty, value); }
        }

        public static readonly DependencyProperty HelpButtonCommandProperty =
            DependencyProperty.Register("HelpButtonCommand", typeof(ICommand), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public ICommand HelpButtonCommand
        {
            get { return (ICommand)GetValue(HelpButtonCommandProperty); }
            set { SetValue(HelpButtonCommandProperty, value); }
        }

        public static readonly DependencyProperty AboutButtonCommandProperty =
            DependencyProperty.Register("AboutButtonCommand", typeof(ICommand), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public ICommand AboutButtonCommand
        {
            get { return (ICommand)GetValue(AboutButtonCommandProperty); }
            set { SetValue(AboutButtonCommandProperty, value); }
        }

        public static readonly DependencyProperty EmergencyButtonCommandParameterProperty =
            DependencyProperty.Register("EmergencyButtonCommandParameter", typeof(object), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public object EmergencyButtonCommandParameter
        {
            get { return (object)GetValue(EmergencyButtonCommandParameterProperty); }
            set { SetValue(EmergencyButtonCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty HelpButtonCommandParameterProperty =
            DependencyProperty.Register("HelpButtonCommandParameter", typeof(object), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public object HelpButtonCommandParameter
        {
            get { return (object)GetValue(HelpButtonCommandParameterProperty); }
            set { SetValue(HelpButtonCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty AboutButtonCommandParameterProperty =
            DependencyProperty.Register("AboutButtonCommandParameter", typeof(object), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public object AboutButtonCommandParameter
        {
            get { return (object)GetValue(AboutButtonCommandParameterProperty); }
            set { SetValue(AboutButtonCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty TopAreaContentProperty =
            DependencyProperty.Register("TopAreaContent", typeof(object), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public object TopAreaContent
        {
            get { return GetValue(TopAreaContentProperty); }
            set { SetValue(TopAreaContentProperty, value); }
        }

        public static readonly DependencyProperty BottomAreaContentProperty =
            DependencyProperty.Register("BottomAreaContent", typeof(object), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        public object BottomAreaContent
        {
            get { return GetValue(BottomAreaContentProperty); }
            set { SetValue(BottomAreaContentProperty, value); }
        }

        /// <summary>
        /// A single-value copy of ActualWidth and ActualHeight, refreshed in the SizeChanged
        /// handler.
        /// </summary>
        internal static readonly DependencyProperty ActualSizeProperty =
            DependencyProperty.Register("ActualSize", typeof(Size), typeof(ValrolorWindow),
            new UIPropertyMetadata(new Size()));

        internal Size ActualSize
        {
            get { return (Size)GetValue(ActualSizeProperty); }
            set { SetValue(ActualSizeProperty, value); }
        }

        /// <summary>
        /// Set by ShowDialogWindow and its Closed handler to whether any dialog is still open.
        /// </summary>
        internal static readonly DependencyProperty IsOverlayWindowActiveProperty =
            DependencyProperty.Register("IsOverlayWindowActive", typeof(bool), typeof(ValrolorWindow),
            new UIPropertyMetadata(false));

        internal bool IsOverlayWindowActive
        {
            get { return (bool)GetValue(IsOverlayWindowActiveProperty); }
            set { SetValue(IsOverlayWindowActiveProperty, value); }
        }

        /// <summary>
        /// Null until the first CreateNotification call creates the collection.
        /// </summary>
        internal static readonly DependencyProperty NotificationsProperty =
            DependencyProperty.Register("Notifications", typeof(ObservableCollection<Notification>), typeof(ValrolorWindow),
            new UIPropertyMetadata(null));

        internal ObservableCollection<Notification> Notifications
        {
            get { return (ObservableCollection<Notification>)GetValue(NotificationsProperty); }
            set { SetValue(NotificationsProperty, value); }
        }

        protected virtual int CornerRadius
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// Each part is looked up by name and cast with as, so a template may omit any part, or
        /// supply it with another type, and that behaviour is then left unwired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var windowDragMoveArea = Template.FindName("PART_WindowDragMoveAreaBorder", this) as Border;
            if (windowDragMoveArea != null)
            {
                windowDragMoveArea.MouseLeftButtonDown += (sender, args) =>
                                                         {
                                                             // A single click starts DragMove, which returns once
                                                             // the button is released. A double click toggles
                                                             // between maximized and normal, but only when
                                                             // ResizeMode allows resizing.
                                                             if (args.ClickCount == 1)
                                                             {
                                                                 DragMove();

                                                                 args.Handled = true;
                                                             }
                                                             else if (args.ClickCount == 2)
                                                             {
                                                                 if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
                                                                 {
                                                                     if (WindowState == WindowState.Maximized)
                                                                     {
                                                                         WindowState = WindowState.Normal;
                                                                     }
                                                                     else
                                                                     {
                                                                         WindowState = WindowState.Maximized;
                                                                     }
                                                                 }

                                                                 args.Handled = true;
                                                             }
                                                         };
            }

            var minimizeButton = Template.FindName("PART_MinimizeButton", this) as Button;
            if (minimizeButton != null)
            {
                minimizeButton.Click += (sender, args) =>
                {
                    WindowState = WindowState.Minimized;
                };
            }

            var normalizeButton = Template.FindName("PART_NormalizeButton", this) as Button;
            if (normalizeButton != null)
            {
                normalizeButton.Click += (sender, args) =>
                {
                    WindowState = WindowState.Normal;
                };
            }

            var maximizeButton = Template.FindName("PART_MaximizeButton", this) as Button;
            if (maximizeButton != null)
            {
                maximizeButton.Click += (sender, args) =>
                {
                    WindowState = WindowState.Maximized;
                };
            }

            var closeButton = Template.FindName("PART_CloseButton", this) as Button;
            if (closeButton != null)
            {
                closeButton.Click += (sender, args) =>
                {
                    Close();
                };
            }

            // Marking Click handled keeps it from bubbling further before the window raises its
            // own HelpButtonClick; the About and Emergency buttons below do the same.
            var helpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (helpButton != null)
            {
                helpButton.Click += (sender, args) =>
                {
                    args.Handled = true;

                    OnHelpButtonClick();
                };
            }

            var aboutButton = Template.FindName("PART_AboutButton", this) as Button;
            if (aboutButton != null)
            {
                aboutButton.Click += (sender, args) =>
                {
                    args.Handled = true;

                    OnAboutButtonClick();
                };
            }

            var emergencyButton = Template.FindName("PART_EmergencyButton", this) as Button;
            if (emergencyButton != null)
            {
                emergencyButton.Click += (sender, args) =>
                {
                    args.Handled = true;

                    OnEmergencyButtonClick();
                };
            }

            // The left and top thumbs also move the window's Left or Top, while the right and bottom
            // thumbs change only the size.
            var leftThumb = Template.FindName("PART_LeftThumb", this) as Thumb;
            if (leftThumb != null)
            {
                leftThumb.DragDelta += (sender, args) =>
                {
                    updateLeftWidth(args);
                };
            }

            var leftTopThumb = Template.FindName("PART_LeftTopThumb", this) as Thumb;
            if (leftTopThumb != null)
            {
                leftTopThumb.DragDelta += (sender, args) =>
                {
                    updateLeftWidth(args);
                    updateTopHeight(args);
                };
            }

            var topThumb = Template.FindName("PART_TopThumb", this) as Thumb;
            if (topThumb != null)
            {
                topThumb.DragDelta += (sender, args) =>
                {
                    updateTopHeight(args);
                };
            }

            var rightTopThumb = Template.FindName("PART_RightTopThumb", this) as Thumb;
            if (rightTopThumb != null)
            {
                rightTopThumb.DragDelta += (sender, args) =>
                {
                    updateRightWidth(args);
                    updateTopHeight(args);
                };
            }

            var rightThumb = Template.FindName("PART_RightThumb", this) as Thumb;
            if (rightThumb != null)
            {
                rightThumb.DragDelta += (sender, args) =>
                {
                    updateRightWidth(args);
                };
            }

            var rightBottomThumb = Template.FindName("PART_RightBottomThumb", this) as Thumb;
            if (rightBottomThumb != null)
            {
                rightBottomThumb.DragDelta += (sender, args) =>
                {
                    updateRightWidth(args);
                    updateBottomHeight(args);
                };
            }

            var bottomThumb = Template.FindName("PART_BottomThumb", this) as Thumb;
            if (bottomThumb != null)
            {
                bottomThumb.DragDelta += (sender, args) =>
                {
                    updateBottomHeight(args);
                };
            }

            var leftBottomThumb = Template.FindName("PART_LeftBottomThumb", this) as Thumb;
            if (leftBottomThumb != null)
            {
                leftBottomThumb.DragDelta += (sender, args) =>
                {
                    updateLeftWidth(args);
                    updateBottomHeight(args);
                };
            }

            // The resize grip reuses the right and bottom handlers, so it behaves like
            // PART_RightBottomThumb.
            var resizeRightBottomThumb = Template.FindName("PART_ResizeRightBottomThumb", this) as Thumb;
            if (resizeRightBottomThumb != null)
            {
                resizeRightBottomThumb.DragDelta += (sender, args) =>
                {
                    updateRightWidth(args);
                    updateBottomHeight(args);
                };
            }
        }

        /// <summary>
        /// Shows the dialog modelessly with Show, not ShowDialog. It is tracked in _dialogWindows
        /// before showing, so focus redirection and IsOverlayWindowActive apply from the start. The
        /// optional action runs after the dialog has closed and been removed, and it receives the
        /// closed window.
        /// </summary>
        public void ShowDialogWindow(Window dialogWindow, Action<Window> action = null)
        {
            lock (((ICollection)_dialogWindows).SyncRoot)
            {
                _dialogWindows.Add(dialogWindow);
                IsOverlayWindowActive = _dialogWindows.Count > 0;
            }

            // On close the dialog is removed and the overlay flag recomputed. Focus then goes to
            // the newest remaining dialog, or back to this window once none are left. If the same
            // window was shown twice, it sits in the list twice and each Closed handler removes
            // one entry.
            dialogWindow.Closed += (sender, args) =>
            {
                lock (((ICollection)_dialogWindows).SyncRoot)
                {
                    _dialogWindows.Remove(sender as Window);
                    IsOverlayWindowActive = _dialogWindows.Count > 0;
                }

                lock (((ICollection)_dialogWindows).SyncRoot)
                {
                    if (_dialogWindows.Count > 0)
                    {
                        _dialogWindows.Last().Focus();
                    }
                    else
                    {
                        Focus();
                    }
                }

                if (action != null)
                {
                    action(sender as Window);
                }
            };

            dialogWindow.Show();
        }

        /// <summary>
        /// Returns a notification that is already in Notifications. Its Closing handler waits 500
        /// ms on a background thread, then removes the notification in RunWorkerCompleted, which
        /// for a worker started on the UI thread runs back on that thread.
        /// </summary>
        public Notification CreateNotification(string message)
        {
            Notification notification = new Notification(message);

            notification.Closing += (sender, args) =>
            {
                if (Notifications.Contains(notification))
                {
                    using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += (s, a) =>
                        {
                            System.Threading.Thread.Sleep(500);
                        };
                        backgroundWorker.RunWorkerCompleted += (s, a) =>
                        {
                            Notifications.Remove(notification);
                        };
                        backgroundWorker.RunWorkerAsync();
                    }
                }
            };

            // The collection is created on first use, after the Closing handler is attached but
            // before the notification is added.
            if (Notifications == null)
            {
                Notifications = new ObservableCollection<Notification>();
            }

            Notifications.Add(notification);

            return notification;
        }

        /// <summary>
        /// Same as the overload above, plus a second worker that sleeps millisecondsTimeout and
        /// then calls Close on the notification from RunWorkerCompleted. Removal from Notifications
        /// is left to the Closing handler.
        /// </summary>
        public Notification CreateNotification(string message, int millisecondsTimeout)
        {
            Notification notification = new Notification(message);

            notification.Closing += (sender, args) =>
            {
                if (Notifications.Contains(notification))
                {
                    using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += (s, a) =>
                        {
                            System.Threading.Thread.Sleep(500);
                        };
                        backgroundWorker.RunWorkerCompleted += (s, a) =>
                        {
                            Notifications.Remove(notification);
                        };
                        backgroundWorker.RunWorkerAsync();
                    }
                }
            };

            // The timer starts before the notification is added. With a timeout of 3000, Close is
            // called about 3000 ms after this call returns.
            using (BackgroundWorker worker1 = new BackgroundWorker())
            {
                worker1.DoWork += (s, a) =>
                                    {
                                        System.Threading.Thread.Sleep(millisecondsTimeout);
                                    };
                worker1.RunWorkerCompleted += (s, a) =>
                                            {
                                                notification.Close();
                                            };
                worker1.RunWorkerAsync();
            }

            if (Notifications == null)
            {
                Notifications = new ObservableCollection<Notification>();
            }

            Notifications.Add(notification);

            return notification;
        }

        /// <summary>
        /// Gives a missing size a default and caps the size at the virtual screen. For example,
        /// Height 0 with MinHeight 300 becomes 480, and with MinHeight 600 it becomes 600. Height
        /// 2000 on a virtual screen 1080 high becomes 1080. An unset Width or Height is NaN, and
        /// since both comparisons are false for NaN, it is left unchanged.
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
        /// A window more than half past the right or bottom edge is pulled back so that edge lines
        /// up with the screen. For example, with screen height 1080, Height 400 and Top 900, 900 +
        /// 200 &gt; 1080, so Top becomes 680. A negative Top or Left is then raised to 0.
        /// </summary>
        public void MoveIntoView()
        {
            if (Top + Height / 2 > SystemParameters.VirtualScreenHeight)
            {
                Top = SystemParameters.VirtualScreenHeight - Height;
            }

            if (Left + Width / 2 > SystemParameters.VirtualScreenWidth)
            {
                Left = SystemParameters.VirtualScreenWidth - Width;
            }

            Top = Math.Max(Top, 0);
            Left = Math.Max(Left, 0);
        }

        #region Helpers

        /// <summary>
        /// Clips the native window to a GDI region sized from the current size. When maximized, the
        /// size is taken from the bounds of the screen holding the window.
        /// </summary>
        private void updateWindowRegions()
        {
            if (_handle != IntPtr.Zero)
            {
                int height = (int)Math.Round(ActualHeight);
                int width = (int)Math.Round(ActualWidth);

                if (WindowState == WindowState.Maximized)
                {
                    var monitor = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                    height = monitor.Bounds.Height;
                    width = monitor.Bounds.Width;
                }

                // TransformToDevice converts device-independent units to pixels. At a scale of
                // 1.5, a size of 800 becomes 1200.
                var presentationSource = PresentationSource.FromVisual(this);
                var xMultiplier = presentationSource.CompositionTarget.TransformToDevice.M11;
                var yMultiplier = presentationSource.CompositionTarget.TransformToDevice.M22;

                height = (int)Math.Round(height * xMultiplier);
                width = (int)Math.Round(width * yMultiplier);

                var wpfRegion = CreateRectRgn(0, 0, width, height);

                // In the normal state the region is assembled from two rounded-rectangle pieces
                // with 15 by 15 corner ellipses, combined with mode 2. When maximized, the plain
                // full rectangle is used.
                if (WindowState != WindowState.Maximized)
                {
                    var topRegion = CreateRectRgn(0, 0, width, height);
                    var topLeftRoundedRegion = CreateRoundRectRgn(2, 0, width + 1, 30, 15, 15);
                    var topRectRegion = CreateRectRgn(2, 7, width, height - 2);
                    CombineRgn(topRegion, topLeftRoundedRegion, topRectRegion, 2);

                    var bottomRegion = CreateRectRgn(0, 0, width, height);
                    var bottomLeftRoundedRegion = CreateRoundRectRgn(0, 2, width - 2, 32, 15, 15);
                    var bottomRectRegion = CreateRectRgn(0, 17, width - 2, height);
                    CombineRgn(bottomRegion, bottomLeftRoundedRegion, bottomRectRegion, 2);

                    CombineRgn(wpfRegion, topRegion, bottomRegion, 2);

                    // CombineRgn writes into its destination and leaves the source regions with
                    // the caller, so every intermediate region is deleted here. wpfRegion is kept
                    // because SetWindowRgn takes it.
                    DeleteObject(topRegion);
                    DeleteObject(topLeftRoundedRegion);
                    DeleteObject(topRectRegion);
                    DeleteObject(bottomRegion);
                    DeleteObject(bottomLeftRoundedRegion);
                    DeleteObject(bottomRectRegion);
                }

                SetWindowRgn(_handle, wpfRegion, true);
            }
        }

        /// <summary>
        /// A positive horizontal change shrinks the width, which never drops below MinWidth. The
        /// window's Left then moves by the actual change: width 500 dragged by -20 becomes 520
        /// and the offset falls by 20. With width 300, MinWidth 280 and a drag of +50, the width
        /// becomes 280 and the offset rises by only 20.
        /// </summary>
        private void updateLeftWidth(DragDeltaEventArgs args)
        {
            var prevWidth = Width;
            var newWidth = Math.Max(0, Width - args.HorizontalChange);
            if (newWidth < MinWidth)
            {
                newWidth = MinWidth;
            }

            var offsetX = Left;

            Width = Math.Max(0, newWidth);
            Left = offsetX - (newWidth - prevWidth);
        }

        /// <summary>
        /// Works like updateLeftWidth but vertically. Height 400 dragged by -30 becomes 430 and Top
        /// falls by 30. With MinHeight clamping, Top moves only by the change that was actually
        /// applied.
        /// </summary>
        private void updateTopHeight(DragDeltaEventArgs args)
        {
            var newHeight = Math.Max(0, Height - args.VerticalChange);
            var prevHeight = Height;
            if (newHeight < MinHeight)
            {
                newHeight = MinHeight;
            }

            Height = Math.Max(0, newHeight);

            var offsetY = Top;
            Top = offsetY - (newHeight - prevHeight);
        }

        /// <summary>
        /// The left edge stays put, so only Width changes. Width 500 dragged by +40 becomes 540. A
        /// drag of -300 with MinWidth 280 stops at 280.
        /// </summary>
        private void updateRightWidth(DragDeltaEventArgs args)
        {
            var newWidth = Math.Max(0, Width + args.HorizontalChange);
            if (newWidth < MinWidth)
            {
                newWidth = MinWidth;
            }

            Width = Math.Max(0, newWidth);
        }

        /// <summary>
        /// The top edge stays put. Height 400 dragged by +25 becomes 425, and the result never goes
        /// below MinHeight.
        /// </summary>
        private void updateBottomHeight(DragDeltaEventArgs args)
        {
            var newHeight = Math.Max(0, Height + args.VerticalChange);
            if (newHeight < MinHeight)
            {
                newHeight = MinHeight;
            }

            Height = Math.Max(0, newHeight);
        }

        /// <summary>
        /// Adds WindowProc as a hook on this window's HwndSource. Any exception is swallowed, so if
        /// hooking fails the window runs without the min/max adjustment.
        /// </summary>
        private void handleScreenSize()
        {
            try
            {
                HwndSource.FromHwnd(_handle).AddHook(new HwndSourceHook(WindowProc));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only message 0x0024 is handled, by WmGetMinMaxInfo. Setting handled stops further
        /// processing of that message, and every message returns 0.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }

        /// <summary>
        /// Reads MINMAXINFO from lParam, fills it from the nearest monitor, and writes it back.
        /// ptMaxPosition is the work area's offset from the monitor's origin. For a monitor at 0,0
        /// to 1920,1080 with a work area ending at 1040, the window maximizes at (0,0) with size
        /// 1920 by 1040. If no monitor is found, the struct is written back unchanged.
        /// </summary>
        private void WmGetMinMaxInfo(System.IntPtr hwnd, System.IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            System.IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != System.IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
                mmi.ptMaxTrackSize.x = mmi.ptMaxSize.x;
                mmi.ptMaxTrackSize.y = mmi.ptMaxSize.y;

                // ptMaxSize is then overwritten with the working area of the screen that holds
                // _handle, while ptMaxTrackSize keeps the size from the nearest monitor's work
                // area.
                var screen = System.Windows.Forms.Screen.FromHandle(_handle);
                mmi.ptMaxSize.x = Math.Abs(screen.WorkingArea.Right - screen.WorkingArea.Left);
                mmi.ptMaxSize.y = Math.Abs(screen.WorkingArea.Bottom - screen.WorkingArea.Top);
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        #endregion
    }
}
