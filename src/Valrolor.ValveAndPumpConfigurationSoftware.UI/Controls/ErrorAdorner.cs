using Valrolor.Common;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Adorner to handle the error fields.
    /// </summary>
    public class ErrorAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorAdorner" /> class.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="errorMessage">The error message.</param>
        public ErrorAdorner(UIElement element, LocalizedString? errorMessage = null)
            :base(element)
        {
            // The message is stored before any early return, so OnRender always has it, whichever
            // control gets notified.
            ErrorMessage = errorMessage;

            // The element may be a ContentPresenter that wraps the control. Only its first visual
            // child is checked, and a presenter with no children yet notifies nobody.
            ContentPresenter presenter = element as ContentPresenter;
            if (presenter != null)
            {
                if (VisualTreeHelper.GetChildrenCount(presenter) > 0)
                {
                    ValueNotationControl control = VisualTreeHelper.GetChild(presenter, 0) as ValueNotationControl;
                    if (control != null)
                    {
                        control.OnErrorAdornerShown();
                        return;
                    }
                }
            }
            else
            {
                // An element that is neither a ContentPresenter nor a ValueNotationControl still
                // gets the frame, but nobody is notified.
                ValueNotationControl valueNotationControl = element as ValueNotationControl;
                if (valueNotationControl != null)
                {
                    valueNotationControl.OnErrorAdornerShown();
                }
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public LocalizedString? ErrorMessage { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not used directly when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing coordinates are relative to the adorned element, so (0, 0) is its top left
            // corner.
            Size adornedElementSize = AdornedElement.RenderSize;

            Pen boarderPen = new Pen(System.Windows.Media.Brushes.Red, 1);
            SolidColorBrush fontColorBrush = new SolidColorBrush(System.Windows.Media.Colors.LightGray);

            // Draw the red border around the element.
            drawingContext.DrawRectangle(null, boarderPen, new Rect(0, 0, adornedElementSize.Width, adornedElementSize.Height));

            // Information text brush & pen.
            FormattedText formattedText = new FormattedText(ErrorMessage.HasValue ? ErrorMessage.ToString() : string.Empty,
                 System.Threading.Thread.CurrentThread.CurrentCulture,
                 FlowDirection.LeftToRight,
                 new Typeface(new FontFamily("Verdana"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                 10, System.Windows.Media.Brushes.Red, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // The message box is at least 150 wide, and the text keeps 4 free on each side.
            // Example: an element 100 wide gives a box 150 wide, and the text wraps at 142.
            formattedText.MaxTextWidth = Math.Max(150, adornedElementSize.Width) - 8;

            // The message box sits directly under the element and is the text height plus 4 tall,
            // with 2 above and 2 below the text. This is why the text is drawn at (4, height + 2).
            drawingContext.DrawRectangle(fontColorBrush, boarderPen, new Rect(0, adornedElementSize.Height, Math.Max(150, adornedElementSize.Width), formattedText.Height + 4));
            drawingContext.DrawText(formattedText, new Point(4, adornedElementSize.Height + 2));
        }

        #endregion Methods
    }
}
