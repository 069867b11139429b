/*
 * Arranges two child grids, TopLeftGrid and BottomRightGrid, either side by side or stacked,
 * depending on whether AvailableWidth fits both, and sizes the outer TopGrid to match. Layout is
 * recomputed when AvailableWidth changes and whenever the attached sensors control changes size.
 * TopGrid and LeftGrid are supplied from outside and read without a null check, so both need to be
 * set before a layout pass runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Sensors;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump;

/// <summary>
/// Interaction logic for ControllerContentUserControl.xaml
/// </summary>
public partial class ControllerContentUserControl
{
    public ControllerContentUserControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The default is 0. Any change reruns the layout, passing null event args because
    /// OnControlSizeChanged does not read them.
    /// </summary>
    public static readonly DependencyProperty AvailableWidthProperty = DependencyProperty.Register(nameof(AvailableWidth),
        typeof(double),
        typeof(ControllerContentUserControl),
        new PropertyMetadata(0.0, (s, _) => (s as ControllerContentUserControl)?.OnControlSizeChanged(s, null)));

    public static readonly DependencyProperty TopGridProperty = DependencyProperty.Register(nameof(TopGrid),
        typeof(Grid), typeof(ControllerContentUserControl), new PropertyMetadata(null));

    public static readonly DependencyProperty LeftGridProperty = DependencyProperty.Register(nameof(LeftGrid),
        typeof(Grid), typeof(ControllerContentUserControl), new PropertyMetadata(null));

    public SensorsContentUserControl SensorsContentUserControl
    {
        get => (SensorsContentUserControl)GetValue(SensorsContentUserControlProperty);
        set => SetValue(SensorsContentUserControlProperty, value);
    }

    /// <summary>
    /// Moves the SizeChanged subscription from the old sensors control to the new one, so only the
    /// current control triggers relayout.
    /// </summary>
    public static readonly DependencyProperty SensorsContentUserControlProperty =
        DependencyProperty.Register(
            nameof(SensorsContentUserControl), typeof(SensorsContentUserControl),
            typeof(ControllerContentUserControl),
            new PropertyMetadata(null, (s, a) =>
                {
                    if (s is ControllerContentUserControl c)
                    {
                        if (a.OldValue is SensorsContentUserControl oldSensorsControl) //remove event if exists
                        {
                            oldSensorsControl.SizeChanged -= c.OnControlSizeChanged;
                        }

                        if (a.NewValue is SensorsContentUserControl newSensorsControl) //add event
                        {
                            newSensorsControl.SizeChanged += c.OnControlSizeChanged;
                        }
                    }
                }
            ));

    public double AvailableWidth
    {
        get => (double)GetValue(AvailableWidthProperty);
        set => SetValue(AvailableWidthProperty, value);
    }

    public Grid TopGrid
    {
        get => (Grid)GetValue(TopGridProperty);
        set => SetValue(TopGridProperty, value);
    }

    public Grid LeftGrid
    {
        get => (Grid)GetValue(LeftGridProperty);
        set => SetValue(LeftGridProperty, value);
    }


    /// <summary>
    /// Stacks the grids when their combined actual widths exceed AvailableWidth, otherwise places
    /// them in columns 0 and 2. For example, with widths 300 and 250 and AvailableWidth 500, 550
    /// &gt; 500, so they stack. With AvailableWidth 700 they sit side by side, and a left margin of
    /// 700 - 550 = 150 pushes BottomRightGrid to the right edge.
    /// </summary>
    private void OnControlSizeChanged(object sender, SizeChangedEventArgs args)
    {
        // While hidden the layout is skipped. It runs again on the next width change or sensor
        // size change.
        if (IsVisible == false) return;
        if (AvailableWidth < TopLeftGrid.ActualWidth + BottomRightGrid.ActualWidth)
        {
            Grid.SetColumn(TopLeftGrid, 0);
            Grid.SetColumnSpan(TopLeftGrid, 3);
            Grid.SetColumn(BottomRightGrid, 0);
            Grid.SetColumnSpan(BottomRightGrid, 3);
            Grid.SetRow(BottomRightGrid, 1);
            // The width never drops below the wider child. In the 500/300/250 example it stays
            // 500.
            MainGrid.Width = Math.Max(AvailableWidth, Math.Max(TopLeftGrid.ActualWidth, BottomRightGrid.ActualWidth));

            // A left margin of 500 - 250 = 250 right-aligns the stacked lower grid. When the grid
            // is at least as wide as AvailableWidth, it stays flush left.
            if (AvailableWidth > BottomRightGrid.ActualWidth)
            {
                BottomRightGrid.Margin = new Thickness(AvailableWidth - BottomRightGrid.ActualWidth, 0, 0, 0);
            }
            else
                BottomRightGrid.Margin = new Thickness(0);

            // The stacked height is both grid heights plus TopLeftGrid's bottom margin plus 20
            // spacing. It is raised to the sensors control's height plus its top margin if that is
            // taller, with no extra 20 in that case.
            double h = TopLeftGrid.ActualHeight + BottomRightGrid.ActualHeight + TopLeftGrid.Margin.Bottom + 20;
            var sensHeight = SensorsContentUserControl != null
                ? SensorsContentUserControl.ActualHeight + SensorsContentUserControl.Margin.Top
                : 0;
            h = Math.Max(h, sensHeight);
            // Setting MaxHeight, MinHeight and Height together pins TopGrid to exactly h.
            TopGrid.MaxHeight = h;
            TopGrid.MinHeight = h;
            TopGrid.Height = h;
        }
        else
        {
            Grid.SetColumn(TopLeftGrid, 0);
            Grid.SetColumnSpan(TopLeftGrid, 1);
            Grid.SetColumn(BottomRightGrid, 2);
            Grid.SetColumnSpan(BottomRightGrid, 1);
            Grid.SetRow(BottomRightGrid, 0);
            MainGrid.Width = AvailableWidth;
            BottomRightGrid.Margin = new Thickness(
                AvailableWidth - (TopLeftGrid.ActualWidth + BottomRightGrid.ActualWidth), 0, 0, 0);
            // Side by side, the height is the tallest of the two grids and the sensors control
            // (with its top margin), plus 20.
            double h = Math.Max(
                SensorsContentUserControl != null
                    ? SensorsContentUserControl.ActualHeight + SensorsContentUserControl.Margin.Top
                    : 0,
                Math.Max(TopLeftGrid.ActualHeight,
                    BottomRightGrid.ActualHeight)) + 20;
            TopGrid.MaxHeight = h;
            TopGrid.MinHeight = h;
            TopGrid.Height = h;
        }

        // The control width follows MainGrid. TopGrid may also span LeftGrid's actual width.
        Width = MainGrid.Width;
        TopGrid.MaxWidth = Width + LeftGrid.ActualWidth;
    }
}
