/*
 * Lays out a controller panel by placing its two inner grids, TopLeftGrid and BottomRightGrid,
 * either side by side or stacked, depending on AvailableWidth. A layout pass runs when
 * AvailableWidth changes or when the attached SensorsContentUserControl reports a size change. The
 * callback for that property moves the SizeChanged subscription from the old sensors control to
 * the new one. Each pass sets the widths of MainGrid and this control, pins TopGrid to one fixed
 * height and caps TopGrid's width. TopGrid and LeftGrid must be set before a pass runs while the
 * control is visible, because both are dereferenced without a null check.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Sensors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für ControllerContentUserControl.xaml
    /// </summary>
    public partial class ControllerContentUserControl : UserControl
    {
        #region Attached Properties

        /// <summary>
        /// Dependency Property getting the available width
        /// </summary>
        public static readonly DependencyProperty AvailableWidthProperty = 
            DependencyProperty.Register(
            "AvailableWidth", 
            typeof(double), 
            typeof(ControllerContentUserControl), 
            new PropertyMetadata(0.0, OnAvailableWidthPropertyChanged));

        /// <summary>
        /// Available width
        /// </summary>
        public double AvailableWidth
        {
            get { return (double)GetValue(AvailableWidthProperty); }
            set { SetValue(AvailableWidthProperty, value); }
        }

        /// <summary>
        /// Top grid dependency property for usage in sensors header appearance
        /// </summary>
        public static readonly DependencyProperty TopGridProperty =
            DependencyProperty.Register(
            "TopGrid", 
            typeof(Grid), 
            typeof(ControllerContentUserControl));

        /// <summary>
        /// Top grid
        /// </summary>
        public Grid TopGrid
        {
            get { return (Grid)GetValue(TopGridProperty); }
            set { SetValue(TopGridProperty, value); }
        }

        /// <summary>
        /// Left grid dependency property for usage in sensors header appearance
        /// </summary>
        public static readonly DependencyProperty LeftGridProperty =
            DependencyProperty.Register(
            "LeftGrid",
            typeof(Grid),
            typeof(ControllerContentUserControl));

        /// <summary>
        /// Left grid
        /// </summary>
        public Grid LeftGrid
        {
            get { return (Grid)GetValue(LeftGridProperty); }
            set { SetValue(LeftGridProperty, value); }
        }

        /// <summary>
        /// Sensors content user control
        /// </summary>
        public static readonly DependencyProperty SensorsContentUserControlProperty = DependencyProperty.Register(
            "SensorsContentUserControl", 
            typeof(SensorsContentUserControl), 
            typeof(ControllerContentUserControl),
            new PropertyMetadata(
                null, 
                (s, a) =>
                {
                    // The old control is detached before the new one is attached, so only the
                    // current sensors control drives this control's layout.
                    ControllerContentUserControl? controlUserControl = s as ControllerContentUserControl;
                    if (controlUserControl != null)
                    {
                        SensorsContentUserControl? oldValue = a.OldValue as SensorsContentUserControl;
                        if (oldValue != null)
                        {
                            // Without this, a replaced sensors control would keep re-running this
                            // control's layout and keep a reference to it.
                            oldValue.SizeChanged -= controlUserControl.OnControlSizeChanged;
                        }

                        SensorsContentUserControl? newValue = a.NewValue as SensorsContentUserControl;
                        if (newValue != null)
                        {
                            // Assigning the control does not run a layout pass by itself; the
                            // first pass comes with the sensors control's next size change.
                            newValue.SizeChanged += controlUserControl.OnControlSizeChanged;
                        }
                    }
                }));

        /// <summary>
        /// Sensors content user control
        /// </summary>
        public SensorsContentUserControl SensorsContentUserControl
        {
            get { return (SensorsContentUserControl)GetValue(SensorsContentUserControlProperty); }
            set { SetValue(SensorsContentUserControlProperty, value); }
        }

        #endregion Attached Properties

        #region Standard controller methods

        /// <summary>
        /// Loads the XAML that defines MainGrid, TopLeftGrid and BottomRightGrid, which the layout
        /// pass reads.
        /// </summary>
        public ControllerContentUserControl()
        {
            InitializeComponent();
        }

        #endregion Standard controller methods

        #region Events handler

        /// <summary>
        /// Event generated when size of the control changed
        /// </summary>
        private void OnControlSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // A pass skipped here is not replayed when the control becomes visible; only the next
            // AvailableWidth change or sensors resize lays it out.
            if (!IsVisible)
            {
                return;
            }

            // Stacks the grids when both do not fit in one row: with TopLeft 300 and BottomRight
            // 250, a width of 500 stacks them, and 600 places them side by side.
            if (AvailableWidth < TopLeftGrid.ActualWidth + BottomRightGrid.ActualWidth)
            {
                // vertical layout
                Grid.SetColumn(TopLeftGrid, 0);
                // Both grids span all three columns, and BottomRight moves to row 1 under TopLeft.
                Grid.SetColumnSpan(TopLeftGrid, 3);
                Grid.SetColumn(BottomRightGrid, 0);
                Grid.SetColumnSpan(BottomRightGrid, 3);
                Grid.SetRow(BottomRightGrid, 1);

                // MainGrid is never narrower than the wider grid: with AvailableWidth 250 and
                // TopLeft 300, it becomes 300.
                MainGrid.Width = Math.Max(AvailableWidth, Math.Max(TopLeftGrid.ActualWidth, BottomRightGrid.ActualWidth));
                // Right-aligns BottomRight through its left margin, for example 500 − 250 = 250,
                // and falls back to zero so the margin never goes negative.
                if (AvailableWidth > BottomRightGrid.ActualWidth)
                {
                    BottomRightGrid.Margin = new Thickness(AvailableWidth - BottomRightGrid.ActualWidth, 0, 0, 0);
                }
                else
                {
                    BottomRightGrid.Margin = new Thickness(0);
                }

                // The stacked height is both grid heights plus TopLeft's bottom margin plus 20 of
                // padding; a taller sensors control wins in the next step.
                var height = TopLeftGrid.ActualHeight + BottomRightGrid.ActualHeight + TopLeftGrid.Margin.Bottom + 20;
                double sensorsHeight = SensorsContentUserControl != null
                    ? SensorsContentUserControl.ActualHeight + SensorsContentUserControl.Margin.Top
                    : 0;
                height = Math.Max(height, sensorsHeight);
                // Setting the minimum, maximum and actual height together fixes TopGrid at exactly
                // this height.
                TopGrid.MaxHeight = height;
                TopGrid.MinHeight = height;
                TopGrid.Height = height;
            }
            else
            {
                // horizontal layout
                Grid.SetColumn(TopLeftGrid, 0);
                // TopLeft stays in column 0 and BottomRight moves to column 2 of row 0, each
                // spanning one column.
                Grid.SetColumnSpan(TopLeftGrid, 1);
                Grid.SetColumn(BottomRightGrid, 2);
                Grid.SetColumnSpan(BottomRightGrid, 1);
                Grid.SetRow(BottomRightGrid, 0);

                MainGrid.Width = AvailableWidth;
                // Pushes BottomRight to the right edge, for example 600 − (300 + 250) = 50. This
                // branch only runs when the width covers both grids, so the margin is not
                // negative.
                BottomRightGrid.Margin = new Thickness(AvailableWidth - (TopLeftGrid.ActualWidth + BottomRightGrid.ActualWidth), 0, 0, 0);

                double sensorsHeight = SensorsContentUserControl != null
                    ? SensorsContentUserControl.ActualHeight + SensorsContentUserControl.Margin.Top
                    : 0;
                // Uses the tallest of the sensors control and the two grids, plus 20: with sensors
                // 180, TopLeft 120 and BottomRight 150, the height is 200.
                var height = Math.Max(sensorsHeight, Math.Max(TopLeftGrid.ActualHeight, BottomRightGrid.ActualHeight)) + 20;
                TopGrid.MaxHeight = height;
                TopGrid.MinHeight = height;
                TopGrid.Height = height;
            }

            // In the stacked case this width can exceed AvailableWidth, because MainGrid's width
            // was widened to fit the wider grid.
            Width = MainGrid.Width;

            // Caps TopGrid at this control's width plus the rendered width of LeftGrid.
            TopGrid.MaxWidth = Width + LeftGrid.ActualWidth;

        }


        /// <summary>
        /// Event generated when available width changed
        /// </summary>
        private static void OnAvailableWidthPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ControllerContentUserControl? controlConfigurationUserControl = sender as ControllerContentUserControl;
            // OnControlSizeChanged reads neither its sender nor its arguments, so passing null
            // arguments has no effect on the result. The 0.0 default raises no callback until
            // AvailableWidth is first set to another value.
            controlConfigurationUserControl?.OnControlSizeChanged(sender, null);
        }
        #endregion Events handler


    }
}
