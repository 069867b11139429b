/*
 * Lays its children out either side by side in one row or stacked in one column, and chooses the
 * mode from the AvailableWidth property rather than from the measure constraint. Measure and
 * arrange each recompute the same threshold: the larger of 600 and the sum of the children's
 * desired widths. Row mode is used only when AvailableWidth reaches it, so both passes agree while
 * the desired sizes stay the same. Changing AvailableWidth invalidates measure, and in the
 * designer both passes fall back to normal StackPanel layout.
 */
using System.Linq;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ControllerPanel : StackPanel
    {
        /// <summary>
        /// Defaults to 0, which is below the 600 minimum threshold, so until it is set the panel
        /// always stacks its children.
        /// </summary>
        public static readonly DependencyProperty AvailableWidthProperty = DependencyProperty.Register("AvailableWidth", typeof(Double), typeof(ControllerPanel), new PropertyMetadata(0.0, onAvailableWidthChanged));

        public Double AvailableWidth
        {
            get { return (Double)GetValue(AvailableWidthProperty); }
            set { SetValue(AvailableWidthProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return base.MeasureOverride(availableSize);
            }

            // Every child is measured with the full constraint first, because the arithmetic below
            // reads DesiredSize, which is only meaningful after Measure.
            foreach (var child in InternalChildren.OfType<UIElement>())
            {
                child.Measure(availableSize);
            }

            // Example: children 200 and 250 wide and 100 and 80 tall sum to 450 wide, so the
            // threshold is 600. With AvailableWidth 500 the panel stacks and asks for max(500,
            // 250) = 500 by 100 + 80 = 180. With 700 it uses a row and asks for 450 by 100.
            // DefaultIfEmpty keeps Max from throwing when there are no children.
            var requiredWidth = Math.Max(600, InternalChildren.OfType<UIElement>().Aggregate(0.0, (a, b) => a + b.DesiredSize.Width));
            var totalWidth = AvailableWidth < requiredWidth
                             ? Math.Max(AvailableWidth, InternalChildren.OfType<UIElement>().Select(x => x.DesiredSize.Width).DefaultIfEmpty(0.0).Max())
                             : InternalChildren.OfType<UIElement>().Aggregate(0.0, (a, b) => a + b.DesiredSize.Width);
            var totalHeight = AvailableWidth >= requiredWidth
                              ? InternalChildren.OfType<UIElement>().Select(x => x.DesiredSize.Height).DefaultIfEmpty(0.0).Max()
                              : InternalChildren.OfType<UIElement>().Aggregate(0.0, (a, b) => a + b.DesiredSize.Height);
            // The request is clamped to the constraint, so an infinite constraint passes the
            // computed size through unchanged.
            var result = new Size(Math.Min(totalWidth, availableSize.Width), Math.Min(totalHeight, availableSize.Height));

            return result;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return base.ArrangeOverride(finalSize);
            }

            var position = new Size();
            var requiredWidth = Math.Max(600, InternalChildren.OfType<UIElement>().Aggregate(0.0, (a, b) => a + b.DesiredSize.Width));

            if (AvailableWidth >= requiredWidth)
            {
                foreach (var child in InternalChildren.OfType<UIElement>())
                {
                    // In row mode, children keep their desired widths from left to right. The last
                    // child is stretched to fill whatever width remains in finalSize, but never
                    // below its own desired width.
                    var width = child == InternalChildren.OfType<UIElement>().Last()
                                ? Math.Max(finalSize.Width - position.Width, child.DesiredSize.Width)
                                : child.DesiredSize.Width;

                    child.Arrange(new Rect(position.Width, 0, width, child.DesiredSize.Height));
                    position.Width += width;
                }

                position.Height = finalSize.Height;
            }
            else
            {
                foreach (var child in InternalChildren.OfType<UIElement>())
                {
                    // In stacked mode, every child except the last spans AvailableWidth (or its
                    // own width if wider) from x = 0. The last child keeps its desired width and
                    // is right-aligned: with AvailableWidth 500 and a last child 250 wide, x = 500
                    // - 250 = 250.
                    var width = child == InternalChildren.OfType<UIElement>().Last()
                                ? child.DesiredSize.Width
                                : Math.Max(AvailableWidth, child.DesiredSize.Width);
                    var height = child.DesiredSize.Height;
                    // Each slot is as tall as the tallest child, while the next row starts below
                    // this child's own desired height.
                    child.Arrange(new Rect(Math.Max(AvailableWidth, child.DesiredSize.Width) - width, position.Height, width, Math.Max(height, InternalChildren.OfType<UIElement>().Max(x => x.DesiredSize.Height))));
                    position.Height += child.DesiredSize.Height;
                }

                position.Width = finalSize.Width;
            }

            return finalSize;
        }

        private static void onAvailableWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The type check keeps the cast from throwing. Invalidating measure is enough because
            // WPF arranges again after a new measure.
            if (sender is ControllerPanel)
            {
                ((ControllerPanel)sender).InvalidateMeasure();
            }
        }
    }
}
