/*
 * Stacks children top to bottom at full width and splits the height equally among children whose
 * measured width is nonzero, each getting at least its MinHeight. Children that measure zero width
 * get a zero-height slot.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ToolsPanel : Panel
    {
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            foreach (var child in InternalChildren.OfType<UIElement>())
            {
                child.Measure(availableSize);
            }


            // A first pass at full size decides which children count. For example, a height of 300
            // and three such children with MinHeight 80 gives each 100, while MinHeight 120 gives
            // each 120.
            var count = InternalChildren.OfType<UIElement>().Count(x => x.DesiredSize.Width > 0);
            foreach (var child in InternalChildren.OfType<UIElement>().Where(x => x.DesiredSize.Width > 0))
            {
                child.Measure(new Size(availableSize.Width, Math.Max(((FrameworkElement)child).MinHeight, availableSize.Height / count)));
            }

            foreach (var child in InternalChildren.OfType<UIElement>().Where(x => x.DesiredSize.Width == 0))
            {
                child.Measure(availableSize);
            }

            // Width is the widest child capped at the available width, or 0 with no children;
            // height always claims everything available.
            return new Size(Math.Min(availableSize.Width, InternalChildren.OfType<UIElement>().Select(x => x.DesiredSize.Width).DefaultIfEmpty(0).Max()), availableSize.Height);
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            Size panelDesiredSize = new Size();

            // When count is zero no child has width, so the division below is never evaluated.
            var count = InternalChildren.OfType<UIElement>().Count(x => x.DesiredSize.Width > 0);
            foreach (var child in InternalChildren.OfType<UIElement>())
            {
                double childDesiredWidth = child.DesiredSize.Width > 0 ? Math.Max(((FrameworkElement)child).MinHeight, finalSize.Height / count) : 0;
                child.Arrange(new Rect(0, panelDesiredSize.Height, finalSize.Width, childDesiredWidth));
                panelDesiredSize.Height += childDesiredWidth;
            }

            panelDesiredSize.Width = finalSize.Width;
            return panelDesiredSize;
        }

    }
}
