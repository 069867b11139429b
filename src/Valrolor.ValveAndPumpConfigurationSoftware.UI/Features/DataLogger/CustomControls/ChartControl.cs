/*
 * Draws the data logger plot as a WPF shape: a 10 by 10 grid, a thicker zero line at mid-height,
 * and then one line per channel list in ChartData, coloured from the four channel brushes. Each
 * dependency property change invalidates the visual, so OnRender runs again. Line widths and the
 * background choice come from the DataLoggerViewModel in DataContext, so outside the designer
 * nothing is drawn without it. Each render also refills _dataLoggerDataPoints with the points of
 * every channel. OnMouseMove searches that list to show a tooltip while the logger is not started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger.CustomControls;

/// <summary>
/// Custom user representation of the <see cref="DataLogger"/> plot.
/// </summary>
public class ChartControl : Shape
{
    #region Dependency Properties

    /// <see cref="ChartData"/>
    public static readonly DependencyProperty ChartDataProperty = DependencyProperty.Register(
        nameof(ChartData),
        typeof(List<List<DataLoggerDataPoint>>),
        typeof(ChartControl),
        new PropertyMetadata(
            null,
            (s, a) =>
            {
                (s as ChartControl)!.InvalidateVisual();
            }));

    /// <see cref="ColorChannel1"/>
    public static readonly DependencyProperty ColorChannel1Property = DependencyProperty.Register(
        nameof(ColorChannel1),
        typeof(Brush),
        typeof(ChartControl),
        new PropertyMetadata(
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE41C1A")),
            (s, a) =>
            {
                (s as ChartControl)!.InvalidateVisual();
            }));

    /// <see cref="ColorChannel2"/>
    public static readonly DependencyProperty ColorChannel2Property = DependencyProperty.Register(
        nameof(ColorChannel2),
        typeof(Brush),
        typeof(ChartControl),
        new PropertyMetadata(
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF4DAF4A")),
            (s, a) =>
            {
                (s as ChartControl)!.InvalidateVisual();
            }));

    /// <see cref="ColorChannel3"/>
    public static readonly DependencyProperty ColorChannel3Property = DependencyProperty.Register(
        nameof(ColorChannel3),
        typeof(Brush),
        typeof(ChartControl),
        new PropertyMetadata(
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFA500")),
            (s, a) =>
            {
                (s as ChartControl)!.InvalidateVisual();
            }));

    /// <see cref="ColorChannel4"/>
    public static readonly DependencyProperty ColorChannel4Property = DependencyProperty.Register(
        nameof(ColorChannel4),
        typeof(Brush),
        typeof(ChartControl),
        new PropertyMetadata(
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF3778EB")),
            (s, a) =>
            {
                (s as ChartControl)!.InvalidateVisual();
            }));

    #endregion

    /// <summary>
    /// Defines the data points of the <see cref="DataLogger"/> plot.
    /// </summary>
    public List<List<DataLoggerDataPoint>> ChartData
    {
        // The change callback runs only when a different list instance is set, so changing the
        // current list in place does not trigger a redraw by itself.
        get => (List<List<DataLoggerDataPoint>>)GetValue(ChartDataProperty);
        set => SetValue(ChartDataProperty, value);
    }

    /// <summary>
    /// Defines the color of the first channel of the <see cref="DataLogger"/>.
    /// </summary>
    public Brush ColorChannel1
    {
        get => (Brush)GetValue(ColorChannel1Property);
        set => SetValue(ColorChannel1Property, value);
    }

    /// <summary>
    /// Defines the color of the second channel of the <see cref="DataLogger"/>.
    /// </summary>
    public Brush ColorChannel2
    {
        get => (Brush)GetValue(ColorChannel2Property);
        set => SetValue(ColorChannel2Property, value);
    }

    /// <summary>
    /// Defines the color of the third channel of the <see cref="DataLogger"/>.
    /// </summary>
    public Brush ColorChannel3
    {
        get => (Brush)GetValue(ColorChannel3Property);
        set => SetValue(ColorChannel3Property, value);
    }

    /// <summary>
    /// Defines the color of the forth channel of the <see cref="DataLogger"/>.
    /// </summary>
    public Brush ColorChannel4
    {
        get => (Brush)GetValue(ColorChannel4Property);
        set => SetValue(ColorChannel4Property, value);
    }

    /// <summary>
    /// All data points of the charted channel lines
    /// </summary>
    private readonly List<DataLoggerDataPoint> _dataLoggerDataPoints = [];

    /// <summary>
    /// The constructor to configure the custom control settings.
    /// </summary>
    public ChartControl()
    {
        // Clipping keeps lines from being drawn outside the control. Aliased edges together with
        // pixel snapping keep the 1 px grid lines crisp instead of blurred across two pixels.
        ClipToBounds = true;
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
    }

    /// <see cref="Shape.DefiningGeometry"/>
    protected override Geometry DefiningGeometry => new RectangleGeometry(new Rect(new Point(0, 0), new Point(Width, Height)));

    /// <summary>
    /// The associated <see cref="DataLoggerViewModel"/> of the custom control.
    /// </summary>
    private DataLoggerViewModel? ViewModel => DataContext as DataLoggerViewModel;

    /// <see cref="FrameworkElement.OnRender"/>
    protected override void OnRender(DrawingContext drawingContext)
    {
        // The designer has no view model, so it gets only the base shape rendering.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            base.OnRender(drawingContext);
            return;
        }

        // This returns before the point list is cleared, so a hidden control keeps the hover
        // points from its last render.
        if (IsVisible == false || ViewModel == null)
        {
            return;
        }

        // Cleared on each render so that tooltip lookups only see points from the lines drawn now.
        _dataLoggerDataPoints.Clear();

        Brush axisPen = new SolidColorBrush(Color.FromRgb(161, 161, 162));
        if (axisPen.CanFreeze)
        {
            axisPen.Freeze();
        }

        Pen lineAxis = new Pen(axisPen, 1);
        if (lineAxis.CanFreeze)
        {
            lineAxis.Freeze();
        }

        // i runs from 0 to 10 inclusive, which gives 11 horizontal and 11 vertical lines, edges
        // included, and so 10 cells each way. With ActualHeight 200, the horizontal lines fall at
        // y = 0, 20, …, 200.
        for (int i = 0; i <= 10; i++)
        {
            StreamGeometry streamGeometry = new();
            using (StreamGeometryContext context = streamGeometry.Open())
            {
                if (SnapsToDevicePixels)
                {
                    // Rounding places each line on a whole pixel. With a height of 205 and i = 3,
                    // 61.5 rounds to 62, because Math.Round rounds halves to even by default.
                    context.BeginFigure(new Point(0, Math.Round(i * ActualHeight / 10)), false, false); // X-Axis
                    context.LineTo(new Point(Math.Round(ActualWidth), Math.Round(i * ActualHeight / 10)), true, false);

                    context.BeginFigure(new Point(Math.Round(i * ActualWidth / 10), 0), false, false); // Y-Axis
                    context.LineTo(new Point(Math.Round(i * ActualWidth / 10), Math.Round(ActualHeight)), true, false);
                }
                else
                {
                    context.BeginFigure(new Point(0, i * ActualHeight / 10), false, false); // X-Axis
                    context.LineTo(new Point(ActualWidth, i * ActualHeight / 10), true, false);

                    context.BeginFigure(new Point(i * ActualWidth / 10, 0), false, false); // Y-Axis
                    context.LineTo(new Point(i * ActualWidth / 10, ActualHeight), true, false);
                }
            }
            drawingContext.DrawGeometry(null, lineAxis, streamGeometry);
        }

        // The zero line contrasts with the chosen background: black on a white background,
        // otherwise white. It is drawn 3 px wide.
        Brush zeroLinePen = (ViewModel.ShowWhiteBackground ? Brushes.Black : Brushes.White);
        if (zeroLinePen.CanFreeze)
        {
            zeroLinePen.Freeze();
        }

        Pen linezZero = new Pen(zeroLinePen, 3);
        if (linezZero.CanFreeze)
        {
            linezZero.Freeze();
        }

        // Zero Line
        var zeroLineGeometry = new StreamGeometry();
        using (StreamGeometryContext context = zeroLineGeometry.Open())
        {
            if (SnapsToDevicePixels)
            {
                // 5 × ActualHeight / 10 is the same y as grid line i = 5, so the thick zero line
                // lies exactly over the middle grid line.
                context.BeginFigure(new Point(0, Math.Round(5 * ActualHeight / 10)), false, false); // X-Axis
                context.LineTo(new Point(Math.Round(ActualWidth), Math.Round(5 * ActualHeight / 10)), true, false);
            }
            else
            {
                context.BeginFigure(new Point(0, 5 * ActualHeight / 10), false, false); // X-Axis
                context.LineTo(new Point(ActualWidth, 5 * ActualHeight / 10), true, false);
            }
        }
        drawingContext.DrawGeometry(null, linezZero, zeroLineGeometry);

        // Channel Lines
        if (ChartData != null)
        {
            // The brushes are pushed in the order 4, 3, 2, 1, so Pop returns ColorChannel1 first.
            // The nth channel list gets ColorChannel n, and any fifth or later list is drawn
            // white.
            var channelColors = new Stack<Brush>(new List<Brush> { ColorChannel4, ColorChannel3, ColorChannel2, ColorChannel1 });
            foreach (var data in ChartData)
            {
                var values = data.ToList();
    
                // The colour is popped before the empty check, so an empty channel still uses up
                // its colour and the following channels keep their own colours.
                axisPen = channelColors.Count > 0 ? channelColors.Pop() : Brushes.White;
                if (values.Count == 0)
                {
                    continue;
                }

                if (axisPen.CanFreeze == true)
                {
                    axisPen.Freeze();
                }

                var mousePosition = Mouse.GetPosition(this);
                // A channel counts as under the mouse when any of its points lies within 6 px of
                // the pointer on both axes, which is a square test. The mouse position is read
                // only when a render runs.
                var isMouseOver = values.Any(x => Math.Abs(x.ChartPoint.X - mousePosition.X) < 6 && Math.Abs(x.ChartPoint.Y - mousePosition.Y) < 6);

                lineAxis = new Pen(
                    axisPen,
                    isMouseOver
                        ? ViewModel.LineWidthMouseOver
                        : ViewModel.LineWidth);
                if (lineAxis.CanFreeze)
                {
                    lineAxis.Freeze();
                }

                StreamGeometry streamGeometry = new();

                using (StreamGeometryContext context = streamGeometry.Open())
                {
                    // Every point of the channel goes into the hover list, whether it is valid or
                    // not.
                    _dataLoggerDataPoints.AddRange(values);

                    // A null entry marks an invalid sample and splits the line into separate
                    // figures.
                    List<Point?> points = [];
                    foreach (var item in values)
                    {
                        if (item.IsValid == true)
                        {
                            if (SnapsToDevicePixels)
                            {
                                points.Add(new Point(Math.Round(item.ChartPoint.X), Math.Round(item.ChartPoint.Y)));
                            }
                            else
                            {
                                points.Add(item.ChartPoint);
                            }
                        }
                        else
                        {
                            points.Add(null);
                        }
                    }

                    // Leading nulls are removed so that the list starts with a drawable point.
                    points = [.. points.SkipWhile(x => x == null)];
                    Point? previousPoint = null;
                    // Trace for A, B, invalid, C, D: a figure starts at A and runs to B, the null
                    // clears previousPoint, and a new figure starts at C and runs to D. No segment
                    // is drawn across the gap.
                    foreach (var item in points)
                    {
                        if (item == null)
                        {
                            previousPoint = null;
                        }
                        else
                        {
                            if (!previousPoint.HasValue)
                            {
                                // The LineTo below goes to the same point, so an isolated valid
                                // sample becomes a zero-length segment.
                                context.BeginFigure(item.Value, false, false);
                            }

                            context.LineTo(item.Value, true, false);
                            previousPoint = item;
                        }
                    }
                }
                drawingContext.DrawGeometry(null, lineAxis, streamGeometry);
            }
        }
    }

    /// <see cref="UIElement.OnMouseMove"/>
    protected override void OnMouseMove(MouseEventArgs args)
    {
        base.OnMouseMove(args);
        // Tooltips are only updated while the data logger is not started.
        if (ViewModel != null && ViewModel.DeviceModel.DataLogger.IsStarted == false)
        {
            var mousePosition = Mouse.GetPosition(this);

            // Takes the first matching point in channel order, using the same 6 px square test as
            // the render highlight.
            var dataPoint = _dataLoggerDataPoints.FirstOrDefault(x => Math.Abs(x.ChartPoint.X - mousePosition.X) < 6 && Math.Abs(x.ChartPoint.Y - mousePosition.Y) < 6);
            // The tooltip shows the raw DataPoint values with two decimals, not the screen
            // ChartPoint. It is cleared when no point is near.
            ToolTip = dataPoint != null ? $"{dataPoint.ChannelName} ({dataPoint.DataPoint.X:F2}/{dataPoint.DataPoint.Y:F2})" : null;
        }
    }
}
