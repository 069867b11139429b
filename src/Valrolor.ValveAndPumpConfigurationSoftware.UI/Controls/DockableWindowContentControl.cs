/*
 * Hosts content that can either stay docked inside the control's own template or float in a
 * separate owned ContentWindow. The Show and Dock flags, the control's visibility and template
 * application all lead into update. When the control is shown, undocked and visible, update moves
 * the template's content host grid out of the main grid into a new window; otherwise it closes
 * that window. Closing puts the grid back and writes Show and Dock to match, unless the main
 * window is hidden or the close came from update itself. When WindowId is set, the floating
 * window's size and position are read from and written to ApplicationSettings.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class DockableWindowContentControl : HeaderedContentControl, Valrolor.Common.IIdentifiable
    {
        public static readonly DependencyProperty ShowProperty;
        public static readonly DependencyProperty ShowAlwaysProperty;
        public static readonly DependencyProperty DockProperty;
        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty WindowIdProperty;
        public static readonly DependencyProperty WindowHeightProperty;
        public static readonly DependencyProperty WindowWidthProperty;
        public static readonly DependencyProperty WindowSizeToContentProperty;
        public static readonly DependencyProperty WindowResizeModeProperty;
        public static readonly DependencyProperty ShowConfigurationButtonProperty;
        public static readonly DependencyProperty ConfigurationButtonCommandProperty;

        static DockableWindowContentControl()
        {
            // Show and Dock are nullable, and only Show == true together with Dock == false floats
            // the content. A null on either one therefore acts like the docked or hidden case.
            ShowProperty = DependencyProperty.Register(
                name: nameof(Show),
                propertyType: typeof(bool?),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: onShowChanged));

            // When true, a close of the floating window that reaches the Closing handler's flag
            // updates docks the content instead of hiding it.
            ShowAlwaysProperty = DependencyProperty.Register(
                name: nameof(ShowAlways),
                propertyType: typeof(bool),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: false));

            DockProperty = DependencyProperty.Register(
                name: nameof(Dock),
                propertyType: typeof(bool?),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: onDockChanged));

            TitleProperty = DependencyProperty.Register(
                name: nameof(Title),
                propertyType: typeof(string),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: string.Empty));

            // Turns the stored window geometry on or off: a null or empty id disables both reading
            // and writing through ApplicationSettings. It is also the id this control exposes as
            // IIdentifiable.
            WindowIdProperty = DependencyProperty.Register(
                name: nameof(WindowId),
                propertyType: typeof(string),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: null));

            // NaN means no explicit size. This value is the starting height when no WindowId is
            // set, and it is passed to ApplicationSettings.Get when one is set.
            WindowHeightProperty = DependencyProperty.Register(
                name: nameof(WindowHeight),
                propertyType: typeof(double),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(defaultValue: double.NaN));

            WindowWidthProperty = DependencyProperty.Register(
                name: nameof(WindowWidth),
                propertyType: typeof(double),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(defaultValue: double.NaN));

            // Copied to the floating window only when the window is created, so later changes do
            // not reach a window that is already open; the same holds for WindowResizeMode.
            WindowSizeToContentProperty = DependencyProperty.Register(
                name: nameof(WindowSizeToContent),
                propertyType: typeof(SizeToContent),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(defaultValue: SizeToContent.Manual));

            WindowResizeModeProperty = DependencyProperty.Register(
                name: nameof(WindowResizeMode),
                propertyType: typeof(ResizeMode),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(defaultValue: ResizeMode.CanResize));

            ShowConfigurationButtonProperty = DependencyProperty.Register(
                name: nameof(ShowConfigurationButton),
                propertyType: typeof(bool),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(defaultValue: false));

            ConfigurationButtonCommandProperty = DependencyProperty.Register(
                name: nameof(ConfigurationButtonCommand),
                propertyType: typeof(ICommand),
                ownerType: typeof(DockableWindowContentControl),
                typeMetadata: new PropertyMetadata(defaultValue: null));

            DefaultStyleKeyProperty.OverrideMetadata(
                forType: typeof(DockableWindowContentControl),
                typeMetadata: new FrameworkPropertyMetadata(typeof(DockableWindowContentControl)));
        }

        #region Public constructors

        /// <summary>
        /// Visibility changes rerun update, so hiding the control closes its floating window and
        /// showing it again can open a new one.
        /// </summary>
        public DockableWindowContentControl()
        {
            IsVisibleChanged += (s, a) => update();
        }

        #endregion

        #region Public Properties

        public bool? Show
        {
            get => (bool?)GetValue(ShowProperty);
            set => SetValue(ShowProperty, value);
        }

        public bool ShowAlways
        {
            get => (bool)GetValue(ShowAlwaysProperty);
            set => SetValue(ShowAlwaysProperty, value);
        }

        public bool? Dock
        {
            get => (bool?)GetValue(DockProperty);
            set => SetValue(DockProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            // Null is stored as an empty string when set through this property. The floating
            // window's title is bound to this value.
            set => SetValue(TitleProperty, value ?? string.Empty);
        }

        public string WindowId
        {
            get => (string)GetValue(WindowIdProperty);
            set => SetValue(WindowIdProperty, value);
        }

        /// <summary>
        /// LengthConverter lets XAML give the size with units, or as Auto, which becomes NaN.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double WindowHeight
        {
            get => (double)GetValue(WindowHeightProperty);
            set => SetValue(WindowHeightProperty, value);
        }

        [TypeConverter(typeof(LengthConverter))]
        public double WindowWidth
        {
            get => (double)GetValue(WindowWidthProperty);
            set => SetValue(WindowWidthProperty, value);
        }

        public SizeToContent WindowSizeToContent
        {
            get => (SizeToContent)GetValue(WindowSizeToContentProperty);
            set => SetValue(WindowSizeToContentProperty, value);
        }

        public ResizeMode WindowResizeMode
        {
            get => (ResizeMode)GetValue(WindowResizeModeProperty);
            set => SetValue(WindowResizeModeProperty, value);
        }

        public bool ShowConfigurationButton
        {
            get { return (bool)GetValue(ShowConfigurationButtonProperty); }
            set { SetValue(ShowConfigurationButtonProperty, value); }
        }

        public ICommand ConfigurationButtonCommand
        {
            get { return (ICommand)GetValue(ConfigurationButtonCommandProperty); }
            set { SetValue(ConfigurationButtonCommandProperty, value); }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// The open floating window, or null while docked or hidden. update uses null to decide
        /// whether a window must be created or closed.
        /// </summary>
        private ContentWindow FloatingWindow { get; set; }

        /// <summary>
        /// Without a WindowId, the getter returns WindowHeight and the setter does nothing. With
        /// one, both go through ApplicationSettings, passing this control, and the getter passes
        /// WindowHeight as the second argument.
        /// </summary>
        private double CurrentWindowHeight
        {
            get =>
                string.IsNullOrEmpty(WindowId) ?
                    WindowHeight :
                    Valrolor.Common.ApplicationSettings.Get<DockableWindowContentControl, double>(
                        this,
                        WindowHeight);

            set
            {
                if (!string.IsNullOrEmpty(WindowId))
                {
                    Valrolor.Common.ApplicationSettings.Set<DockableWindowContentControl, double>(
                        this,
                        value);
                }
            }
        }

        private double CurrentWindowWidth
        {
            get =>
                string.IsNullOrEmpty(WindowId) ?
                    WindowWidth :
                    Valrolor.Common.ApplicationSettings.Get<DockableWindowContentControl, double>(
                        this,
                        WindowWidth);

            set
            {
                if (!string.IsNullOrEmpty(WindowId))
                {
                    Valrolor.Common.ApplicationSettings.Set<DockableWindowContentControl, double>(
                        this,
                        value);
                }
            }
        }

        /// <summary>
        /// Returns null without a WindowId. update sets the window's Top only when a value comes
        /// back, and otherwise leaves its placement as it is.
        /// </summary>
        private double? CurrentWindowTop
        {
            get =>
                string.IsNullOrEmpty(WindowId) ?
                    null as Nullable<double> :
                    Valrolor.Common.ApplicationSettings.Get<DockableWindowContentControl, double?>(
                        this,
                        null as Nullable<double>);

            set
            {
                if (!string.IsNullOrEmpty(WindowId))
                {
                    Valrolor.Common.ApplicationSettings.Set<DockableWindowContentControl, double?>(
                        this,
                        value);
                }
            }
        }

        private double? CurrentWindowLeft
        {
            get =>
                string.IsNullOrEmpty(WindowId) ?
                    null as Nullable<double> :
                    Valrolor.Common.ApplicationSettings.Get<DockableWindowContentControl, double?>(
                        this,
                        null as Nullable<double>);

            set
            {
                if (!string.IsNullOrEmpty(WindowId))
                {
                    Valrolor.Common.ApplicationSettings.Set<DockableWindowContentControl, double?>(
                        this,
                        value);
                }
            }
        }

        /// <summary>
        /// Set only around the Close call in update, so the Closing handler skips writing Show and
        /// Dock for closes that update itself starts.
        /// </summary>
        private bool DoNotUpdateShowDuringClose { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// update looks up the template parts, so an earlier call may have returned early while
        /// they were missing. Retrying once a template is applied lets a visible control float as
        /// soon as the parts exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (IsVisible) update();
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Both flag callbacks simply rerun update; the type check guards the cast.
        /// </summary>
        private static void onShowChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is DockableWindowContentControl)
                (sender as DockableWindowContentControl).update();
        }

        private static void onDockChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is DockableWindowContentControl)
                (sender as DockableWindowContentControl).update();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a window only when none exists, and closes one only when one exists. Example:
        /// with Show true, Dock false and the control visible, the content floats. Setting Dock to
        /// true afterwards takes the else branch and closes the window, and its Closing handler
        /// puts the grid back into the main grid.
        /// </summary>
        private void update()
        {
            // In the designer nothing is ever floated or closed.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (Show == true && Dock == false && IsVisible)
            {
                if (FloatingWindow == null)
                {
                    // Get reference to main grid and content host grid.

                    if (!(Template?.FindName("PART_MainGrid", this) is Grid mainGrid) ||
                        !(Template?.FindName("PART_ContentHostGrid", this) is Grid contentHostGrid)) return;

                    // Create floating window.

                    FloatingWindow = new ContentWindow();
                    // The window's bindings resolve against this control, and Owner ties the
                    // window to the one that hosts the control.
                    FloatingWindow.DataContext = this;
                    FloatingWindow.Owner = Window.GetWindow(this);
                    FloatingWindow.IsApplicationWindow = false;
                    FloatingWindow.SetBinding(
                        Window.TitleProperty,
                        new Binding(nameof(Title)) { Source = this });
                    // Size comes from stored values when WindowId is set, and otherwise from
                    // WindowHeight and WindowWidth.
                    FloatingWindow.Height = CurrentWindowHeight;
                    FloatingWindow.Width = CurrentWindowWidth;
                    FloatingWindow.SizeToContent = WindowSizeToContent;
                    FloatingWindow.ResizeMode = WindowResizeMode;
                    FloatingWindow.WindowState = WindowState.Normal;

                    if (CurrentWindowTop is double top) FloatingWindow.Top = top;
                    if (CurrentWindowLeft is double left) FloatingWindow.Left = left;

                    FloatingWindow.SizeToFit();
                    FloatingWindow.MoveIntoView();

                    // Switch content host grid from main grid to floating window.

                    mainGrid.Children.Remove(contentHostGrid);
                    // The grid was removed from the main grid first because a WPF element can only
                    // have one parent. The Closing handler reverses this move.
                    FloatingWindow.Content = contentHostGrid;

                    // Attach to window events.

                    FloatingWindow.StateChanged += (s, a) =>
                    {
                        // On maximizing, the actual size is stored when it is positive, and the
                        // position when it is not negative.
                        if (FloatingWindow.WindowState == WindowState.Maximized)
                        {
                            if (FloatingWindow.ActualHeight > 0) CurrentWindowHeight = FloatingWindow.ActualHeight;
                            if (FloatingWindow.ActualWidth > 0) CurrentWindowWidth = FloatingWindow.ActualWidth;
                            if (FloatingWindow.Top >= 0) CurrentWindowTop = FloatingWindow.Top;
                            if (FloatingWindow.Left >= 0) CurrentWindowLeft = FloatingWindow.Left;
                        }

                        if (FloatingWindow.WindowState == WindowState.Normal)
                        {
                            FloatingWindow.SizeToFit();
                            FloatingWindow.MoveIntoView();
                        }
                    };

                    // Attach to closing event.

                    FloatingWindow.Closing += (s, a) =>
                    {
                        // Geometry is stored only from the normal state, so a window closed while
                        // maximized or minimized keeps the last stored values.
                        if (FloatingWindow.WindowState == WindowState.Normal)
                        {
                            CurrentWindowHeight = FloatingWindow.ActualHeight;
                            CurrentWindowWidth = FloatingWindow.ActualWidth;
                            CurrentWindowTop = FloatingWindow.Top;
                            CurrentWindowLeft = FloatingWindow.Left;
                        }
                        // The grid goes back into the main grid on every close, before any early
                        // return. Clearing FloatingWindow lets the next update build a new window.
                        FloatingWindow.Content = null;
                        mainGrid.Children.Add(contentHostGrid);
                        FloatingWindow = null;

                        // A hidden main window, or a close started by update, leaves Show and Dock
                        // unchanged. Otherwise the flags are rewritten to match the closed window.
                        if (!App.CurrentApp.MainWindow.IsVisible || DoNotUpdateShowDuringClose) return;

                        // Show is already true here, so setting it fires no callback; the Dock
                        // change reruns update, which finds no window left to close. In the other
                        // branch, setting Show to false likewise reruns update with nothing to do.
                        if (ShowAlways)
                        {
                            Show = true;
                            Dock = true;
                        }
                        else
                        {
                            Show = false;
                        }
                    };

                    // Show with a small delay to fix windows drawing problems on certain virtual machines.

                    using (var delayShowWorker = new BackgroundWorker())
                    {
                        // The 100 ms sleep runs on a worker thread, and RunWorkerCompleted shows
                        // the window back on the UI thread. The null check skips showing if the
                        // window was closed during the wait.
                        delayShowWorker.DoWork += (s, a) => Thread.Sleep(100);
                        delayShowWorker.RunWorkerCompleted += (s, a) => FloatingWindow?.Show();
                        delayShowWorker.RunWorkerAsync();
                    }
                }
            }
            else
            {
                if (FloatingWindow != null)
                {
                    /*
                     * Prevent Hide being called due to closing of this window when closing
                     * the application while this window is being shown in a detached window.
                     */
                    DoNotUpdateShowDuringClose = true;
                    FloatingWindow.Close();
                    // Cleared right after Close, so that later closes update Show and Dock again.
                    DoNotUpdateShowDuringClose = false;
                }
            }
        }

        #endregion

        #region Implicit IIdentifiable Implementation

        /// <summary>
        /// Implemented explicitly, so UniqueId is reachable only through an IIdentifiable
        /// reference; it returns WindowId, which may be null.
        /// </summary>
        string Valrolor.Common.IIdentifiable.UniqueId => WindowId;

        #endregion
    }

}
