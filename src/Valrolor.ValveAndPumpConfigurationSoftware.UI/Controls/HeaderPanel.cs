/*
 * Lays out its children side by side in one row across the available width. Measuring runs twice:
 * first with the full available size to learn each child's natural width, then with the width
 * calcChildWidths assigns. Children are ranked by desired height. The lowest may shrink when the
 * row overflows, and the highest takes any spare width. Arrange places the children left to right
 * in that height order, not in child order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class HeaderPanel : Panel
    {
        #region Methods

        protected override Size MeasureOverride(Size availableSize)
        {
            var desiredSize = new Size();

            // This first pass gives the natural widths that calcChildWidths needs.
            foreach (var child in InternalChildren.OfType<UIElement>())
            {
                child.Measure(availableSize);
            }

            var m = calcChildWidths(availableSize);

            foreach (var child in InternalChildren.OfType<UIElement>())
            {
                child.Measure(new Size(m[child], availableSize.Height));
                desiredSize.Height = Math.Max(child.DesiredSize.Height, desiredSize.Height);
                desiredSize.Width += child.DesiredSize.Width;
            }

            // The result is capped to the available size.
            desiredSize.Height = Math.Min(availableSize.Height, desiredSize.Height);
            desiredSize.Width = Math.Min(availableSize.Width, desiredSize.Width);

            return desiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var l = new Size();

            var desiredChildren = InternalChildren.OfType<UIElement>().OrderBy(x => x.DesiredSize.Height).ToList();

            foreach (var child in desiredChildren)
            {
                // The last child stretches over the remaining width but never below its desired
                // width, so the row can end wider than finalSize.
                var finalWidth = desiredChildren.IndexOf(child) == desiredChildren.Count - 1 ? Math.Max(child.DesiredSize.Width, finalSize.Width - l.Width) : child.DesiredSize.Width;

                child.Arrange(new Rect(l.Width, 0, finalWidth, finalSize.Height));
                l.Width += finalWidth;
            }

            l.Height = finalSize.Height;
            return l;
        }

        private Dictionary<UIElement, double> calcChildWidths(Size size)
        {
            var desiredChildren = InternalChildren.OfType<UIElement>().OrderBy(x => x.DesiredSize.Height).ToList();

            var widths = new Dictionary<UIElement, double>();

            var totalDesiredWidth = InternalChildren.OfType<UIElement>().Aggregate(0.0, (a, b) => a + b.DesiredSize.Width);

            foreach (var child in desiredChildren)
            {
                if (desiredChildren.IndexOf(child) == 0)
                {
                    // A single child gets the full width. On overflow, the first child in height
                    // order absorbs the whole excess but keeps at least 40: widths 100, 50 and 80
                    // in 200 give it max(40, 100 − 30) = 70.
                    var newWidth = InternalChildren.OfType<UIElement>().Count() == 1 ? size.Width :
                                   totalDesiredWidth <= size.Width ? child.DesiredSize.Width : Math.Max(40, child.DesiredSize.Width - (totalDesiredWidth - size.Width));

                    widths.Add(child, newWidth);
                }
                else if (desiredChildren.IndexOf(child) == desiredChildren.Count - 1)
                {
                    // Spare width goes to the last child in height order: widths 100, 50 and 80 in
                    // 300 give it 80 + 70 = 150.
                    var newWidth = totalDesiredWidth <= size.Width ? child.DesiredSize.Width + (size.Width - totalDesiredWidth) : child.DesiredSize.Width;

                    widths.Add(child, newWidth);
                }
                else
                {
                    widths.Add(child, child.DesiredSize.Width);
                }
            }

            return widths;
        }

        #endregion Methods
    }
}
