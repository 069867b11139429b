/*
 * A WPF shape that draws a connector of up to three straight segments between docking points on
 * two elements, in the coordinates of a ConnectionLineCanvas. The constructor stores both ends and
 * computes the points. It subscribes to LayoutUpdated and IsVisibleChanged on both elements, so
 * layout changes flow through updatePoints and getDockPoint into the point setters. Those setters
 * call InvalidateVisual only when a value really changes, which leads to OnRender drawing the
 * segments again. Group names from both ends are merged and registered with MouseGroupService so
 * the line acts as a trigger element.
 */
using Valrolor.Windows.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valrolor.Windows.ConnectionLines
{
    public class ConnectionLine : Shape
    {
        #region Fields

        /// <summary>
        /// All four points start at the origin, so the first updatePoints call invalidates the
        /// visual only for points that end up away from (0,0).
        /// </summary>
        private Point _startPoint = new Point(0, 0);
        private Point _intermediatePoint1 = new Point(0, 0);
        private Point _intermediatePoint2 = new Point(0, 0);
        private Point _endPoint = new Point(0, 0);

        #endregion

        #region Construction

        static ConnectionLine()
        {
            // Points the default style lookup at this type, so a theme style keyed on
            // ConnectionLine applies to it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionLine), new FrameworkPropertyMetadata(typeof(ConnectionLine)));
        }

        /// <summary>
        /// Both elements must be non-null, because the constructor attaches handlers to them and
        /// computes their docking points straight away.
        /// </summary>
        public ConnectionLine(
            ConnectionLineCanvas connectionLineCanvas,
            FrameworkElement startElement, DependencyProperty startProperty, int? startOffset, String startGroupNames,
            FrameworkElement endElement, DependencyProperty endProperty, int? endOffset, String endGroupNames)
        {
            // This must be assigned before updatePoints runs, because getDockPoint translates
            // element positions into this canvas.
            ConnectionLineCanvas = connectionLineCanvas;

            StartElement = startElement;
            EndElement = endElement;
            StartProperty = startProperty;
            EndProperty = endProperty;
            StartOffset = startOffset;
            EndOffset = endOffset;

            updatePoints();

            // The handlers are removed while the line is unloaded and attached again when it is
            // loaded, so a line taken off its canvas no longer follows the elements. On loading the
            // points are computed again, since layout passes while unloaded were not followed.
            attachElementHandlers();
            Loaded += (s, a) =>
            {
                attachElementHandlers();
                updatePoints();
            };
            Unloaded += (s, a) => detachElementHandlers();
            // Merges the two group lists with the end names first: start "a" and end "b" give
            // "b,a". If only one side is given, that side is used. If both are null, nothing is
            // registered with MouseGroupService.
            String groupNames = null;
            if (startGroupNames != null || endGroupNames != null)
            {
                if (startGroupNames == null)
                    groupNames = endGroupNames;
                else if (endGroupNames == null)
                    groupNames = startGroupNames;
                else
                    groupNames = endGroupNames + "," + startGroupNames;
            }
            if (groupNames != null)
            {
                MouseGroupService.SetGroupNames(this, groupNames);
                MouseGroupService.SetIsTriggerElement(this, true);
            }
        }

        #endregion

        #region Properties

        internal FrameworkElement StartElement { get; private set; }
        internal FrameworkElement EndElement { get; private set; }
        internal DependencyProperty StartProperty { get; private set; }
        internal DependencyProperty EndProperty { get; private set; }
        internal int? StartOffset { get; private set; }
        internal int? EndOffset { get; private set; }

        internal Point StartPoint
        {
            get
            {
                return _startPoint;
            }
            private set
            {
                // Assigning an equal point does nothing, so repeated layout passes that do not
                // move an element cause no extra redraws. The other three point setters follow the
                // same rule.
                if (Math.Abs(_startPoint.X - value.X) > 0 || Math.Abs(_startPoint.Y - value.Y) > 0)
                {
                    _startPoint = value;
                    InvalidateVisual();
                }
            }
        }

        internal Point IntermediatePoint1
        {
            get
            {
                return _intermediatePoint1;
            }
            private set
            {
                if (Math.Abs(_intermediatePoint1.X - value.X) > 0 || Math.Abs(_intermediatePoint1.Y - value.Y) > 0)
                {
                    _intermediatePoint1 = value;
                    InvalidateVisual();
                }
            }
        }

        internal Point IntermediatePoint2
        {
            get
            {
                return _intermediatePoint2;
            }
            private set
            {
                if (Math.Abs(_intermediatePoint2.X - value.X) > 0 || Math.Abs(_intermediatePoint2.Y - value.Y) > 0)
                {
                    _intermediatePoint2 = value;
                    InvalidateVisual();
                }
            }
        }

        internal Point EndPoint
        {
            get
            {
                return _endPoint;
            }
            private set
            {
                if (Math.Abs(_endPoint.X - value.X) > 0 || Math.Abs(_endPoint.Y - value.Y) > 0)
                {
                    _endPoint = value;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// The geometry is only the rectangle spanned by the start and end points, not the drawn
        /// path; the drawn path comes from OnRender.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                return new RectangleGeometry(new Rect(StartPoint, EndPoint));
            }
        }

        private ConnectionLineCanvas ConnectionLineCanvas { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Every layout pass of either element recomputes the points. Because the setters ignore
        /// unchanged values, a pass in which nothing moved leads to no further invalidation.
        /// </summary>
        private void onElementLayoutUpdated(object sender, EventArgs e)
        {
            updatePoints();
        }

        /// <summary>
        /// A visibility change moves no point, so only a redraw is needed; OnRender decides from
        /// IsVisible whether anything is drawn.
        /// </summary>
        private void onElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }

        private void attachElementHandlers()
        {
            // Detaching first makes this method safe to call twice, once from the constructor and
            // again from Loaded, without subscribing each handler twice.
            detachElementHandlers();
            StartElement.LayoutUpdated += onElementLayoutUpdated;
            EndElement.LayoutUpdated += onElementLayoutUpdated;
            StartElement.IsVisibleChanged += onElementIsVisibleChanged;
            EndElement.IsVisibleChanged += onElementIsVisibleChanged;
        }

        private void detachElementHandlers()
        {
            StartElement.LayoutUpdated -= onElementLayoutUpdated;
            EndElement.LayoutUpdated -= onElementLayoutUpdated;
            StartElement.IsVisibleChanged -= onElementIsVisibleChanged;
            EndElement.IsVisibleChanged -= onElementIsVisibleChanged;
        }
        
        protected override void OnRender(DrawingContext drawingContext)
        {
            // If either end is hidden, the whole line is left undrawn, even though its points are
            // still kept up to date.
            if (StartElement.IsVisible == false || EndElement.IsVisible == false)
                return;

            var pen = new Pen(Stroke, StrokeThickness);
            pen.DashStyle = new DashStyle(StrokeDashArray, StrokeDashOffset);
            pen.DashCap = StrokeDashCap;
            pen.EndLineCap = StrokeEndLineCap;
            pen.LineJoin = StrokeLineJoin;
            pen.MiterLimit = StrokeMiterLimit;
            pen.StartLineCap = StrokeStartLineCap;

            // This transparent pen is two units wider than the stroke and is drawn under each
            // segment. Transparent brushes still take hit tests, so the mouse can hit the line in
            // a band slightly wider than what is visible.
            var markerPen = new Pen(Brushes.Transparent, StrokeThickness + 2);

            var rect = new Rect(StartPoint, EndPoint);
            // Guidelines sit on the edges of the start–end rectangle, shifted by half the pen
            // width, to help the stroke align with pixels.
            var inflateBy = (pen.Thickness / 2);
            var guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(rect.Left + inflateBy);
            guidelines.GuidelinesX.Add(rect.Right + inflateBy);
            guidelines.GuidelinesY.Add(rect.Top + inflateBy);
            guidelines.GuidelinesY.Add(rect.Bottom + inflateBy);
            drawingContext.PushGuidelineSet(guidelines);

            // Works on copies so the rounding below never changes the stored points that the
            // setters compare against.
            var startPoint = new Point(StartPoint.X, StartPoint.Y);
            var intermediatePoint1 = new Point(IntermediatePoint1.X, IntermediatePoint1.Y);
            var intermediatePoint2 = new Point(IntermediatePoint2.X, IntermediatePoint2.Y);
            var endPoint = new Point(EndPoint.X, EndPoint.Y);
            snapsToDevicePixels(ref startPoint);
            snapsToDevicePixels(ref intermediatePoint1);
            snapsToDevicePixels(ref intermediatePoint2);
            snapsToDevicePixels(ref endPoint);

            // Segments of zero length are skipped. For example, start (0,10) and end (100,10) with
            // no offsets give intermediates at (50,10) and (50,10), so only the first and last
            // segments are drawn.
            if (Math.Abs(startPoint.X - intermediatePoint1.X) > 0 ||
                Math.Abs(startPoint.Y - intermediatePoint1.Y) > 0)
            {
                drawingContext.DrawLine(markerPen, startPoint, intermediatePoint1);
                drawingContext.DrawLine(pen, startPoint, intermediatePoint1);
            }

            if (Math.Abs(intermediatePoint1.X - intermediatePoint2.X) > 0 ||
                Math.Abs(intermediatePoint1.Y - intermediatePoint2.Y) > 0)
            {
                drawingContext.DrawLine(markerPen, intermediatePoint1, intermediatePoint2);
                drawingContext.DrawLine(pen, intermediatePoint1, intermediatePoint2);
            }

            if (Math.Abs(intermediatePoint2.X - endPoint.X) > 0 ||
                Math.Abs(intermediatePoint2.Y - endPoint.Y) > 0)
            {
                drawingContext.DrawLine(markerPen, intermediatePoint2, endPoint);
                drawingContext.DrawLine(pen, intermediatePoint2, endPoint);
            }
        }

        /// <summary>
        /// Computes the docking points first, then derives the two bend points from which edges the
        /// ends dock on. If neither end docks on a side edge or on a top/bottom edge, for example
        /// with a center dock, the intermediates stay equal to the ends, and a single straight,
        /// possibly diagonal, segment results.
        /// </summary>
        private void updatePoints()
        {
            StartPoint = getDockPoint(StartElement, StartProperty);
            EndPoint = getDockPoint(EndElement, EndProperty);
            var intermediatePoint1 = StartPoint;
            var intermediatePoint2 = EndPoint;
            if ((StartProperty == ConnectionLineCanvas.LeftConnectionIdProperty ||
                StartProperty == ConnectionLineCanvas.RightConnectionIdProperty) &&
                (EndProperty == ConnectionLineCanvas.LeftConnectionIdProperty ||
                EndProperty == ConnectionLineCanvas.RightConnectionIdProperty))
            {
                // Both ends dock on left/right edges, so the bend is a vertical run at a shared X.
                // With only a start offset, X moves that far toward the end but never past it:
                // start 100, end 300, offset 20 gives 120. An end offset alone is measured back
                // from the end in the same way. Otherwise the gap is split by weight, with a
                // missing offset counting as 1: offsets 1 and 3 over 0→200 give 0 + 200·1/4 = 50,
                // and no offsets give the midpoint.
                if (StartOffset != null && EndOffset == null)
                    intermediatePoint1.X = StartPoint.X <= EndPoint.X ? Math.Min(EndPoint.X, StartPoint.X + StartOffset.Value) : Math.Max(EndPoint.X, StartPoint.X - StartOffset.Value);
                else if (StartOffset == null && EndOffset != null)
                    intermediatePoint1.X = StartPoint.X <= EndPoint.X ? Math.Max(StartPoint.X, EndPoint.X - EndOffset.Value) : Math.Min(StartPoint.X, EndPoint.X + EndOffset.Value);
                else
                    intermediatePoint1.X = intermediatePoint1.X + ((EndPoint.X - StartPoint.X) * (StartOffset ?? 1) / (Math.Abs(StartOffset ?? 1) + Math.Abs(EndOffset ?? 1)));
                // Sharing X makes the middle segment vertical, joining two horizontal segments.
                intermediatePoint2.X = intermediatePoint1.X;
            }
            else if ((StartProperty == ConnectionLineCanvas.TopConnectionIdProperty ||
                StartProperty == ConnectionLineCanvas.BottomConnectionIdProperty) &&
                (EndProperty == ConnectionLineCanvas.TopConnectionIdProperty ||
                EndProperty == ConnectionLineCanvas.BottomConnectionIdProperty))
            {
                // The same three rules as the side-to-side case, applied to Y, so that the middle
                // segment is horizontal.
                if (StartOffset != null && EndOffset == null)
                    intermediatePoint1.Y = StartPoint.Y <= EndPoint.Y ? Math.Min(EndPoint.Y, StartPoint.Y + StartOffset.Value) : Math.Max(EndPoint.Y, StartPoint.Y - StartOffset.Value);
                else if (StartOffset == null && EndOffset != null)
                    intermediatePoint1.Y = StartPoint.Y <= EndPoint.Y ? Math.Max(StartPoint.Y, EndPoint.Y - EndOffset.Value) : Math.Min(StartPoint.Y, EndPoint.Y + EndOffset.Value);
                else
                    intermediatePoint1.Y = intermediatePoint1.Y + ((EndPoint.Y - StartPoint.Y) * (StartOffset ?? 1) / (Math.Abs(StartOffset ?? 1) + Math.Abs(EndOffset ?? 1)));
                intermediatePoint2.Y = intermediatePoint1.Y;
            }
            else if ((StartProperty == ConnectionLineCanvas.LeftConnectionIdProperty ||
                StartProperty == ConnectionLineCanvas.RightConnectionIdProperty) &&
                (EndProperty == ConnectionLineCanvas.TopConnectionIdProperty ||
                EndProperty == ConnectionLineCanvas.BottomConnectionIdProperty))
                intermediatePoint1.X = EndPoint.X;
            else if ((StartProperty == ConnectionLineCanvas.TopConnectionIdProperty ||
                StartProperty == ConnectionLineCanvas.BottomConnectionIdProperty) &&
                (EndProperty == ConnectionLineCanvas.LeftConnectionIdProperty ||
                EndProperty == ConnectionLineCanvas.RightConnectionIdProperty))
                intermediatePoint1.Y = EndPoint.Y;
            IntermediatePoint1 = intermediatePoint1;
            IntermediatePoint2 = intermediatePoint2;
        }

        /// <summary>
        /// Rounds only when SnapsToDevicePixels is set. Docking points are already whole numbers,
        /// so this mainly affects fractional bend points coming from the weighted split.
        /// </summary>
        private void snapsToDevicePixels(ref Point point)
        {
            if (SnapsToDevicePixels)
            {
                point.X = Math.Round(point.X, 0);
                point.Y = Math.Round(point.Y, 0);
            }
        }

        /// <summary>
        /// Translates the element's top-left corner into canvas coordinates, then moves it to the
        /// middle of the requested edge, or to the center. Any other property leaves the top-left
        /// corner. Example: an element at (40,60) sized 100×30 docked Right gives (140,75).
        /// </summary>
        private Point getDockPoint(FrameworkElement frameworkElement, DependencyProperty dependencyProperty)
        {
            var point = frameworkElement.TranslatePoint(new Point(), ConnectionLineCanvas);
            if (dependencyProperty == ConnectionLineCanvas.LeftConnectionIdProperty)
                point.Y += frameworkElement.ActualHeight / 2;
            else if (dependencyProperty == ConnectionLineCanvas.TopConnectionIdProperty)
                point.X += frameworkElement.ActualWidth / 2;
            else if (dependencyProperty == ConnectionLineCanvas.RightConnectionIdProperty)
            {
                point.X += frameworkElement.ActualWidth;
                point.Y += frameworkElement.ActualHeight / 2;
            }
            else if (dependencyProperty == ConnectionLineCanvas.BottomConnectionIdProperty)
            {
                point.X += frameworkElement.ActualWidth / 2;
                point.Y += frameworkElement.ActualHeight;
            }
            else if (dependencyProperty == ConnectionLineCanvas.CenterConnectionIdProperty)
            {
                point.X += frameworkElement.ActualWidth / 2;
                point.Y += frameworkElement.ActualHeight / 2;
            }
            // Docking points are rounded to whole units whether or not SnapsToDevicePixels is set.
            point.X = Math.Round(point.X);
            point.Y = Math.Round(point.Y);
            return point;
        }
        #endregion
    }
}
