/*
 * Hosts a templated content grid inside a separate PopupWindow that opens while Show is true and
 * the control is visible. Changes to Show and to IsVisible both lead into update, which lifts
 * PART_ContentHostGrid out of the template into a new window. When that window closes, update's
 * handler puts the grid back and resets Show to false. Size, position and StaysOpen are read from
 * and written to ApplicationSettings only when WindowId is non-empty. Popups nest: a popup opened
 * from inside another popup's window is owned by it and closed with it, and on losing focus it
 * asks its parent to close as well.
 */
using Valrolor.Common;
using Valrolor.Windows;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Displays a popup as a new window.
    /// </summary>
    public class PopupControl : ContentControl, IIdentifiable
    {

        #region Dependency properties
        /// <summary>
        /// Gets or sets a value indicating wheter the popup should be shown. <c>true</c> shows the popup, <c>false</c> or <c>null</c> closes the popup.
        /// </summary>
        public bool? Show
        {
            get { return (bool?)GetValue(ShowProperty); }
            set { SetValue(ShowProperty, value); }
        }
        /// <summary>
        /// ShowProperty
        /// </summary>
        public static readonly DependencyProperty ShowProperty = DependencyProperty.Register("Show", typeof(bool?), typeof(PopupControl), new PropertyMetadata(default(bool?), onShowChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the popup closes when it loses the focus.
        /// </summary>
        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }
        /// <summary>
        /// StaysOpenProperty
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(PopupControl), new PropertyMetadata(false, onStaysOpenChanged));

        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            // Null is turned into an empty string only through this wrapper; bindings and direct
            // SetValue calls bypass it.
            set { SetValue(TitleProperty, value ?? string.Empty); }
        }

        /// <summary>
        /// TitleProperty
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PopupControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Element relative to which the popup should be placed.
        /// </summary>
        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }
        /// <summary>
        /// PlacementTargetProperty
        /// </summary>
        public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(PopupControl));

        /// <summary>
        /// Gets or sets a value indicating whether the popup should store the coordinates of the popup window so that the poup can be opened at the last position.
        /// </summary>
        public bool StoreWindowPosition
        {
            get { return (bool)GetValue(StoreWindowPositionProperty); }
            set { SetValue(StoreWindowPositionProperty, value); }
        }
        /// <summary>
        /// StoreWindowPositionProperty
        /// </summary>
        public static readonly DependencyProperty StoreWindowPositionProperty = DependencyProperty.Register("StoreWindowPosition", typeof(bool), typeof(PopupControl), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the unique ID that is needed to store the window position.
        /// </summary>
        public string WindowId
        {
            get { return (string)GetValue(WindowIdProperty); }
            set { SetValue(WindowIdProperty, value); }
        }
        /// <summary>
        /// WindowIdPropertyProperty
        /// </summary>
        public static readonly DependencyProperty WindowIdProperty = DependencyProperty.Register("WindowId", typeof(string), typeof(PopupControl), new PropertyMetadata(null, onWindowIdChanged));

        /// <summary>
        /// Gets or sets the initial height of the popup window.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public double WindowHeight
        {
            get { return (double)GetValue(WindowHeightProperty); }
            set { SetValue(WindowHeightProperty, value); }
        }
        /// <summary>
        /// WindowHeightProperty
        /// </summary>
        public static readonly DependencyProperty WindowHeightProperty = DependencyProperty.Register("WindowHeight", typeof(double), typeof(PopupControl), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets the initial width of the popup window.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public double WindowWidth
        {
            get { return (double)GetValue(WindowWidthProperty); }
            set { SetValue(WindowWidthProperty, value); }
        }
        /// <summary>
        /// WindowWidthProperty
        /// </summary>
        public static readonly DependencyProperty WindowWidthProperty = DependencyProperty.Register("WindowWidth", typeof(double), typeof(PopupControl), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets a value indicating whether the popup window automatically adapts its height.
        /// </summary>
        public SizeToContent WindowSizeToContent
        {
            get { return (SizeToContent)GetValue(WindowSizeToContentProperty); }
            set { SetValue(WindowSizeToContentProperty, value); }
        }
        /// <summary>
        /// WindowSizeToContentPropertyProperty
        /// </summary>
        public static readonly DependencyProperty WindowSizeToContentProperty = DependencyProperty.Register("WindowSizeToContent", typeof(SizeToContent), typeof(PopupControl), new PropertyMetadata(SizeToContent.WidthAndHeight));

        /// <summary>
        /// Gets or sets the resize mode of the popup window.
        /// </summary>
        public ResizeMode WindowResizeMode
        {
            get { return (ResizeMode)GetValue(WindowResizeModeProperty); }
            set { SetValue(WindowResizeModeProperty, value); }
        }
        /// <summary>
        /// WindowResizeModeProperty
        /// </summary>
        public static readonly DependencyProperty WindowResizeModeProperty = DependencyProperty.Register("WindowResizeMode", typeof(ResizeMode), typeof(PopupControl), new PropertyMetadata(ResizeMode.NoResize));

        #endregion

        /// <summary>
        /// This static constructor overrides the default style key property for the <see cref = "PopupControl"/> element,
        /// which instructs WPF to find and apply a style for this control in Generic.xaml.
        /// </summary>
        static PopupControl()
        {
            // WPF assumes each control has a special dependency property (named DefaultStyleKeyProperty)
            // that associates it with a particular style in the Generic.xaml resource.
            // We need to override this because WPF doesn't know about this style, because we've created a completely new user control class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupControl), new FrameworkPropertyMetadata(typeof(PopupControl)));
        }

        public PopupControl()
        {
            // Visibility changes also drive update. Hiding the control closes the window after a
            // short delay, and showing it again reopens a popup that was closed that way while
            // StaysOpen was set.
            IsVisibleChanged += (s, a) => { update(); };
        }

        #region properties
        /// <summary>
        /// PopupWindow
        /// </summary>
        private PopupWindow PopupWindow { get; set; }

        /// <summary>
        /// CurrentWindowHeight
        /// </summary>
        private double CurrentWindowHeight
        {
            // With no WindowId the configured WindowHeight is used and nothing is stored; its
            // default is NaN, the WPF value for an unset size. Otherwise the stored value is read,
            // with WindowHeight as its default.
            get { return string.IsNullOrEmpty(WindowId) ? WindowHeight : ApplicationSettings.Get<PopupControl, double>(this, WindowHeight); }
            // Writes are dropped without a WindowId, so such a popup always starts from
            // WindowHeight; the width property below follows the same rule.
            set { if (!string.IsNullOrEmpty(WindowId)) { ApplicationSettings.Set<PopupControl, double>(this, value); } }
        }

        /// <summary>
        /// CurrentWindowWidth
        /// </summary>
        private double CurrentWindowWidth
        {
            get { return string.IsNullOrEmpty(WindowId) ? WindowWidth : ApplicationSettings.Get<PopupControl, double>(this, WindowWidth); }
            set { if (!string.IsNullOrEmpty(WindowId)) { ApplicationSettings.Set<PopupControl, double>(this, value); } }
        }

        /// <summary>
        /// CurrentWindowTop
        /// </summary>
        private double? CurrentWindowTop
        {
            // Top and Left have no configured fallback: null here makes calculatePopupWindowTop
            // and calculatePopupWindowLeft place the window next to PlacementTarget instead.
            get { return string.IsNullOrEmpty(WindowId) ? null : ApplicationSettings.Get<PopupControl, double?>(this, null); }
            set { if (!string.IsNullOrEmpty(WindowId)) { ApplicationSettings.Set<PopupControl, double?>(this, value); } }
        }

        /// <summary>
        /// CurrentWindowLeft
        /// </summary>
        private double? CurrentWindowLeft
        {
            get { return string.IsNullOrEmpty(WindowId) ? null : ApplicationSettings.Get<PopupControl, double?>(this, null); }
            set { if (!string.IsNullOrEmpty(WindowId)) { ApplicationSettings.Set<PopupControl, double?>(this, value); } }
        }

        /// <summary>
        /// InternalStaysOpen
        /// </summary>
        private bool InternalStaysOpen
        {
            // Stored StaysOpen; without a WindowId it reads false and stores nothing.
            get { return string.IsNullOrEmpty(WindowId) ? false : ApplicationSettings.Get<PopupControl, bool>(this, false); }
            set
            {
                if (!string.IsNullOrEmpty(WindowId)) { ApplicationSettings.Set<PopupControl, bool>(this, value); }
                // The comparison ends the round trip with onStaysOpenChanged: when that callback
                // passes in the current StaysOpen, no further set happens.
                if (value != StaysOpen) { StaysOpen = value; }
            }
        }

        #endregion properties

        /// <summary>
        /// IsClosedByInvisibility
        /// </summary>
        private bool IsClosedByInvisibility { get; set; }

        private static void onShowChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Any change of Show, including a change to null, re-evaluates the popup.
            if (sender is PopupControl) { ((PopupControl)sender).update(); }
        }

        private static void onStaysOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Stores each StaysOpen change, including the ones the window writes back through its
            // two-way binding.
            if (sender is PopupControl) { ((PopupControl)sender).InternalStaysOpen = ((PopupControl)sender).StaysOpen; }
        }

        private static void onWindowIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // When a WindowId is assigned, the stored StaysOpen is loaded into the control; an
            // empty id leaves StaysOpen as it is. The set re-enters onStaysOpenChanged, which only
            // writes the same value back.
            if (sender is PopupControl && !string.IsNullOrEmpty(((PopupControl)sender).WindowId)) { ((PopupControl)sender).StaysOpen = ((PopupControl)sender).InternalStaysOpen; }
        }

        /// <summary>
        /// Shows or hides the popup.
        /// </summary>
        private void update()
        {
            // Restores a StaysOpen popup that was closed because the control became invisible. The
            // flag is cleared before Show is set because setting Show calls update again through
            // onShowChanged. That nested call then opens the window instead of coming back here.
            if (IsVisible && IsClosedByInvisibility)
            {
                IsClosedByInvisibility = false;
                Show = true;
            }

            // A window is created once per opening; while PopupWindow is non-null, further calls
            // with Show true do nothing.
            if (Show == true && IsVisible)
            {
                if (PopupWindow == null)
                {
                    // Both template parts are required. If either is not found, nothing opens and
                    // Show stays true until a later update, such as one caused by a visibility
                    // change, finds them.
                    var mainGrid = Template.FindName("PART_MainGrid", this) as Grid;
                    var contentHostGrid = Template.FindName("PART_ContentHostGrid", this) as Grid;
                    
                    if (mainGrid == null || contentHostGrid == null) { return; }

                    PopupWindow = new PopupWindow();
                    // The DataContext is this control, which lets closePopupWindowIfPossible reach
                    // the parent control through a window's Owner.
                    PopupWindow.DataContext = this;
                    // When this control lies inside another popup's window, that window becomes
                    // the owner and lists this window as a child, so closing it closes this one
                    // too. Otherwise the window containing the control is the owner.
                    var mainWindow = ViewModelBase.FindParent<PopupWindow>(this);
                    PopupWindow.Owner = mainWindow ?? Window.GetWindow(this);
                    mainWindow?.ChildPopupWindows.Add(PopupWindow);
                    PopupWindow.SetBinding(Window.TitleProperty, new System.Windows.Data.Binding { Source = this, Path = new PropertyPath("Title") });
                    // Two-way, so toggling StaysOpen in the window updates this control and,
                    // through onStaysOpenChanged, the stored setting.
                    PopupWindow.SetBinding(PopupWindow.StaysOpenProperty, new System.Windows.Data.Binding { Source = this, Path = new PropertyPath("StaysOpen"), Mode = System.Windows.Data.BindingMode.TwoWay, });
                    // Without StoreWindowPosition the window's Height and Width are not set here.
                    if(StoreWindowPosition)
                    {
                        PopupWindow.Height = CurrentWindowHeight;
                        PopupWindow.Width = CurrentWindowWidth;
                    }
                    PopupWindow.SizeToContent = WindowSizeToContent;
                    PopupWindow.ResizeMode = WindowResizeMode;
                    PopupWindow.WindowState = WindowState.Normal;
                    PopupWindow.StaysOpen = StaysOpen;
                    // The grid must leave the template first, because a WPF element can have only
                    // one parent; the Closing handler moves it back.
                    mainGrid.Children.Remove(contentHostGrid);
                    PopupWindow.Content = contentHostGrid;
                    // Placed before the window is shown, so it appears at its final spot; the
                    // Loaded handler may still pull it back onto the screen.
                    PopupWindow.Top = calculatePopupWindowTop();
                    PopupWindow.Left = calculatePopupWindowLeft();

                    // Order matters here. Child popups close first, and size and position are
                    // saved while the window still has them. The grid then returns to the
                    // template, and PopupWindow is cleared before Show is set to false, so the
                    // update that this triggers finds no window and does not close it again.
                    PopupWindow.Closing += (s, a) =>
                    {
                        var mainPopupWindow = ViewModelBase.FindParent<PopupWindow>(this) ?? Window.GetWindow(this);
                        PopupWindow.ChildPopupWindows.ForEach(x => x.Close());
                        if (StoreWindowPosition)
                        {
                            CurrentWindowHeight = PopupWindow.ActualHeight;
                            CurrentWindowWidth = PopupWindow.ActualWidth;
                            CurrentWindowTop = PopupWindow.Top;
                            CurrentWindowLeft = PopupWindow.Left;
                        }
                        PopupWindow.Content = null;
                        mainGrid.Children.Add(contentHostGrid);
                        PopupWindow = null;
                        Show = false;
                        if (mainPopupWindow != null) { mainPopupWindow.Focus(); }
                    };

                    // Closing a context menu inside the window changes this count, which lets the
                    // window close if focus is already elsewhere.
                    PopupWindow.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "NumberOfOpenChildContextMenus") { closePopupWindowIfPossible(); }
                    };
                    // Losing keyboard focus closes a popup that StaysOpen does not pin.
                    PopupWindow.IsKeyboardFocusWithinChanged += (s, a) =>
                    {
                        closePopupWindowIfPossible();
                    };
                    PopupWindow.Loaded += (s, a) =>
                    {
                        //nach dem Laden die Position des PopupWindow korrigieren, falls das Fenster über den sichtbaren Bereich hinaus reicht
                        if (PopupWindow.Top + PopupWindow.ActualHeight > SystemParameters.VirtualScreenHeight - 30) 
                        {
                            // Example: Top 900 and ActualHeight 300 on a virtual screen 1080 high
                            // gives 1200 > 1050, so Top becomes 600 and the window flips above its
                            // anchor, clamped at 0. The horizontal check below has no 30-unit
                            // margin.
                            PopupWindow.Top = Math.Max(PopupWindow.Top - PopupWindow.ActualHeight, 0);
                        }
                        if (PopupWindow.Left + PopupWindow.ActualWidth > SystemParameters.VirtualScreenWidth)
                        {
                            PopupWindow.Left = Math.Max(PopupWindow.Left - PopupWindow.ActualWidth, 0);
                        }
                    };

                    // The worker only sleeps, so the window is shown about 100 ms later on the
                    // thread that started the worker. The null check skips showing if PopupWindow
                    // was cleared during the wait.
                    using (var wrk = new System.ComponentModel.BackgroundWorker())
                    {
                        wrk.DoWork += (s, a) =>
                        {
                            System.Threading.Thread.Sleep(100);
                        };

                        wrk.RunWorkerCompleted += (s, a) =>
                        {
                            PopupWindow?.Show();
                        };

                        wrk.RunWorkerAsync();
                    }
                }
            }
            else
            {
                // Closing an absent window does nothing; this is also the path taken by the update
                // that the Closing handler triggers.
                if (PopupWindow == null) { return; }
                if (IsVisible)
                {
                    // While the control is visible, closing is immediate and the popup is not
                    // marked for reopening.
                    IsClosedByInvisibility = false;
                    PopupWindow.Close();
                }
                else
                {
                    // When the control became invisible, closing waits about 100 ms and checks
                    // IsVisible again, so brief hides do not close the popup. Only an existing
                    // window pinned by StaysOpen is marked for reopening when the control shows
                    // again.
                    using (var wrk = new System.ComponentModel.BackgroundWorker())
                    {
                        wrk.DoWork += (s, a) =>
                        {
                            System.Threading.Thread.Sleep(100);
                        };

                        wrk.RunWorkerCompleted += (s, a) =>
                        {
                            if (!IsVisible)
                            {
                                IsClosedByInvisibility = StaysOpen && PopupWindow != null;
                                PopupWindow?.Close();
                            }
                        };

                        wrk.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the window only when it has no keyboard focus, is not pinned, has no loaded child
        /// popup and has no open context menu. The checks repeat after about 100 ms because focus
        /// may just be moving into a child window or menu.
        /// </summary>
        private void closePopupWindowIfPossible()
        {
            if (PopupWindow != null && !PopupWindow.IsKeyboardFocusWithin && !StaysOpen && !isChildPopupWindowOpened() && PopupWindow.NumberOfOpenChildContextMenus == 0)
            {
                using (var wrk1 = new System.ComponentModel.BackgroundWorker())
                {
                    wrk1.DoWork += (s1, a1) =>
                    {
                        System.Threading.Thread.Sleep(100);
                    };

                    wrk1.RunWorkerCompleted += (s1, a1) =>
                    {
                        if (PopupWindow == null || PopupWindow.IsKeyboardFocusWithin || StaysOpen || isChildPopupWindowOpened() || PopupWindow.NumberOfOpenChildContextMenus != 0) { return; }
                        // The parent is read before Show is set to false, because closing nulls
                        // PopupWindow. The parent popup then runs the same checks, so a chain of
                        // unpinned nested popups closes once focus has left all of them.
                        var parentPopupControl = PopupWindow?.Owner?.DataContext as PopupControl;
                        Show = false;
                        if (parentPopupControl == null) { return; }
                        parentPopupControl.closePopupWindowIfPossible();
                    };

                    wrk1.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// calculatePopupWindowTop
        /// </summary>
        /// <returns></returns>
        private double calculatePopupWindowTop()
        {
            // A stored position wins only with StoreWindowPosition. Otherwise the point's Y is 0
            // in target coordinates, so the result is the screen Y of the target's top edge, or of
            // this control's top edge when PlacementTarget is null.
            if (CurrentWindowTop.HasValue && StoreWindowPosition) { return CurrentWindowTop.Value; }
            var screenPosition = (PlacementTarget ?? this).PointToScreen(new Point(((PlacementTarget as FrameworkElement)?.ActualHeight).GetValueOrDefault(), 0));
            var matrixFromDevice = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice;
            if (!matrixFromDevice.HasValue) { return screenPosition.Y; }
            // PointToScreen gives device pixels, and dividing by the device scale yields the
            // device-independent units that Window.Top uses. Example: at scale 1.5 a screen Y of
            // 600 becomes 400. Without a presentation source, the pixel value is returned
            // unscaled.
            return screenPosition.Y / ((Size)matrixFromDevice.Value.Transform(new Vector(1, 1))).Height;
        }

        /// <summary>
        /// calculatePopupWindowLeft
        /// </summary>
        /// <returns></returns>
        private double calculatePopupWindowLeft()
        {
            if (CurrentWindowLeft.HasValue && StoreWindowPosition) { return CurrentWindowLeft.Value; }
            // The point's X is the target's ActualWidth, so by default the popup's left edge sits
            // at the target's right edge. A null target gives X 0 on this control.
            var screenPosition = (PlacementTarget ?? this).PointToScreen(new Point(((PlacementTarget as FrameworkElement)?.ActualWidth).GetValueOrDefault(), 0));
            var matrixFromDevice = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice;
            if (!matrixFromDevice.HasValue) { return screenPosition.X; }
            return screenPosition.X / ((Size)matrixFromDevice.Value.Transform(new Vector(1, 1))).Width;
        }
        
        private bool isChildPopupWindowOpened()
        {
            // Checks the windows this window owns, which include nested popups; a window counts
            // only once it is loaded.
            return PopupWindow.OwnedWindows.OfType<PopupWindow>().Any(x => x.IsLoaded);
        }

        #region IIdentifiable
        /// <summary>
        /// IIdentifiable.UniqueId
        /// </summary>
        string IIdentifiable.UniqueId
        {
            // Exposes WindowId as the identifier; it can be null or empty.
            get { return WindowId; }
        }
        #endregion IIdentifiable
    }
}
