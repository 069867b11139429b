/*
 * Draws a 2-pixel rectangle over the adorned element's render bounds to mark it as a drop target.
 * The border is yellow-green when IsActiveDropTarget is true and orange when it is false. Nothing
 * is drawn when it is null or the element is hidden.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class DragDropAdorner : Adorner
    {
        private bool? _isActiveDropTarget;

        public DragDropAdorner(UIElement element) : base(element)
        {
            IsActiveDropTarget = null;
        }

        public bool? IsActiveDropTarget
        {
            get => _isActiveDropTarget;
            set
            {
                // Only a real change invalidates, so assigning the same value again causes no
                // redraw.
                if (value != _isActiveDropTarget)
                {
                    _isActiveDropTarget = value;
                    InvalidateVisual();
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (AdornedElement.IsVisible)
            {
                if (IsActiveDropTarget != null)
                {
                    Size size = AdornedElement.RenderSize;
                    Pen p = new Pen((IsActiveDropTarget.Value) ? Brushes.YellowGreen : Brushes.Orange, 2);
                    drawingContext.DrawRectangle(null, p, new Rect(0, 0, size.Width, size.Height));
                }
            }
        }
    }
}
