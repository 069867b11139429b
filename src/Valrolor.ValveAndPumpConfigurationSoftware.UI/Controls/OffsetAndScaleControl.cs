/*
 * Lets the user drag two handles on a plotted line to edit an offset and a factor device
 * parameter, then writes the result to the device. Pressing the left button on the template's
 * PART_DragOffset or PART_DragFactor path marks that drag active and saves the parameter's start
 * value. Each mouse move with the button held maps the pointer back into parameter units and sets
 * the value live. Releasing the button writes the changed parameter through its DeviceShell. A
 * right click, or a move or enter without the left button held, puts the saved value back. The
 * pixel mapping here inverts the one in the path converters, so the two must change together.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public partial class OffsetAndScaleControl : Control
    {
        #region Fields

        /// <summary>
        /// True from a mouse-down on the offset handle until the drag is committed or cancelled;
        /// while it is set, mouse moves rewrite OffsetParameter.Value.
        /// </summary>
        private bool _isDragOffsetActive;

        private bool _isDragFactorActive;

        /// <summary>
        /// Offset value at drag start, which cancelMovement puts back; the factor field below does
        /// the same for the factor.
        /// </summary>
        private long _dragOffsetStartValue;

        private long _dragFactorStartValue;

        private Path _dragOffset;

        private Path _dragFactor;

        /// <summary>
        /// Template part whose size bounds the pointer position and whose origin is the origin of
        /// the pixel mapping; drags only start when it was found.
        /// </summary>
        private Grid _canvas;

        #endregion

        #region Properties

        public static readonly DependencyProperty OffsetParameterProperty =
            DependencyProperty.Register(
            name: "OffsetParameter",
            propertyType: typeof(IntegerDeviceParameter),
            ownerType: typeof(OffsetAndScaleControl),
            typeMetadata: new PropertyMetadata(null));

        public IntegerDeviceParameter? OffsetParameter
        {
            get { return (IntegerDeviceParameter?)GetValue(OffsetParameterProperty); }
            set { SetValue(OffsetParameterProperty, value); }
        }

        public static readonly DependencyProperty FactorParameterProperty =
            DependencyProperty.Register(
                name: "FactorParameter",
                propertyType: typeof(IntegerDeviceParameter),
                ownerType: typeof(OffsetAndScaleControl),
                typeMetadata: new PropertyMetadata(null));

        public IntegerDeviceParameter? FactorParameter
        {
            get { return (IntegerDeviceParameter?)GetValue(FactorParameterProperty); }
            set { SetValue(FactorParameterProperty, value); }
        }

        public static readonly DependencyProperty ShowHundredPercentScaleProperty =
            DependencyProperty.Register(
            name: "ShowHundredPercentScale",
            propertyType: typeof(bool),
            ownerType: typeof(OffsetAndScaleControl),
            typeMetadata: new PropertyMetadata(false));

        public bool ShowHundredPercentScale
        {
            get { return (bool)GetValue(ShowHundredPercentScaleProperty); }
            set { SetValue(ShowHundredPercentScaleProperty, value); }
        }

        #endregion

        #region Calculated Properties

        /// <summary>
        /// Upper end of the plotted range: the hundred-percent value in hundred-percent mode,
        /// otherwise twice it, so with a value of 1000 the range ends at 1000 or 2000.
        /// </summary>
        public long DisplayHundredPercentValue
        {
            get
            {
                return ShowHundredPercentScale
                    ? HundredPercentValue
                    : TwoHundredPercentValue;
            }
        }

        public long DisplayMinusHundredPercentValue
        {
            get
            {
                return ShowHundredPercentScale
                    ? MinusHundredPercentValue
                    : MinusTwoHundredPercentValue;
            }
        }

        public long HundredPercentValue
        {
            get { return OffsetParameter?.HundredPercentValue ?? 0; }
        }

        public long MinusHundredPercentValue
        {
            // Multiplying by a null value gives null, so the ?? 0 still yields 0 when no offset
            // parameter is set.
            get { return (-1) * OffsetParameter?.HundredPercentValue ?? 0; }
        }

        public long TwoHundredPercentValue
        {
            get { return 2 * HundredPercentValue; }
        }

        public long MinusTwoHundredPercentValue
        {
            get { return -2 * HundredPercentValue; }
        }

        #endregion


        #region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are removed from the previously found parts first, so applying a new
            // template leaves the old paths no longer wired to this control.
            if (_dragOffset != null)
                _dragOffset.MouseLeftButtonDown -= dragOffset_MouseLeftButtonDown;

            if (_dragFactor != null)
                _dragFactor.MouseLeftButtonDown -= dragFactor_MouseLeftButtonDown;

            if (Template != null)
            {
                _dragOffset = Template.FindName("PART_DragOffset", this) as Path;
                if (_dragOffset != null)
                    _dragOffset.MouseLeftButtonDown += dragOffset_MouseLeftButtonDown;

                _dragFactor = Template.FindName("PART_DragFactor", this) as Path;
                if (_dragFactor != null)
                    _dragFactor.MouseLeftButtonDown += dragFactor_MouseLeftButtonDown;

                _canvas = Template.FindName("PART_Canvas", this) as Grid;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Restores each active drag's saved start value and clears its flag; nothing is written to
        /// the device, and with no drag active it does nothing.
        /// </summary>
        private void cancelMovement()
        {
            if (_isDragOffsetActive)
            {
                OffsetParameter.Value = _dragOffsetStartValue;
                _isDragOffsetActive = false;
            }

            if (_isDragFactorActive)
            {
                FactorParameter.Value = _dragFactorStartValue;
                _isDragFactorActive = false;
            }
        }

        /// <summary>
        /// Sends each dragged parameter to its device as the bytes from ToByteArray and ends the
        /// drag, so the value set during movement is what gets written.
        /// </summary>
        private void commitMovement()
        {
            if (_isDragOffsetActive)
            {
                OffsetParameter.DeviceShell.Write(OffsetParameter, OffsetParameter.ToByteArray());
                _isDragOffsetActive = false;
            }

            if (_isDragFactorActive)
            {
                FactorParameter.DeviceShell.Write(FactorParameter, FactorParameter.ToByteArray());
                _isDragFactorActive = false;
            }
        }

        /// <summary>
        /// Inverts the path converters' drawing (x = scale(input) + 25, y = 225 - scale(output)).
        /// The offset follows the mouse height; the factor becomes the slope from the offset to
        /// the mouse, with the fraction's denominator kept.
        /// </summary>
        private void handleMovement()
        {
            // The position is clamped to the canvas, so dragging past its border stops changing
            // the value.
            var position = getCurrentPosition();
            // Inverse of the converters' scale, with H the hundred-percent value: pixels 0, 100
            // and 200 map to -H, 0 and H in hundred-percent mode, or to -2H, 0 and 2H otherwise.
            // For example, H = 1000 and pointer Y = 75 give 150 and thus 500.
            Func<double, double> unscale = v => ShowHundredPercentScale
                ? v * HundredPercentValue / 100 - HundredPercentValue
                : v * HundredPercentValue / 50 - 2 * HundredPercentValue;
            var output = unscale(225 - position.Y);

            if (_isDragOffsetActive)
            {
                OffsetParameter.Value = Math.Max(Math.Min((long)Math.Round(output), OffsetParameter.MaxValue), OffsetParameter.MinValue);
            }

            // Only the last fraction notation of the factor parameter is used; without one, a
            // factor drag changes nothing.
            if (_isDragFactorActive && FactorParameter.ValueNotations.OfType<FractionValueNotation>().LastOrDefault() is FractionValueNotation fraction)
            {
                var input = unscale(position.X - 25);
                // The denominator is read from the current value's fraction text, so a value shown
                // as 3/4 keeps 4 as its denominator.
                var denominator = long.Parse(fraction.ConvertToString(FactorParameter.Value, false).Split('/')[1]);
                // A zero input, at pointer X = 125, is skipped because the slope would divide by
                // it.
                if (input != 0 && denominator != 0)
                {
                    // Slope from the offset to the pointer, scaled to the kept denominator: offset
                    // 0, output 500, input 1000 and denominator 256 give numerator 128.
                    var numerator = (long)Math.Round((output - OffsetParameter.Value) / input * denominator);
                    FactorParameter.Value = (long)(decimal)fraction.ParseString(numerator + "/" + denominator);
                }
            }
        }

        private void dragOffset_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragOffsetActive = true;
                _dragOffsetStartValue = OffsetParameter.Value;
                Focus();
            }
        }

        private void dragFactor_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragFactorActive = true;
                _dragFactorStartValue = FactorParameter.Value;
                Focus();
            }
        }

        private Point getCurrentPosition()
        {
            var position = Mouse.GetPosition(_canvas);
            var x = position.X;
            var y = position.Y;


            x = Math.Max(Math.Min(x, _canvas.ActualWidth), 0);
            y = Math.Max(Math.Min(y, _canvas.ActualHeight), 0);

            return new Point(x, y);
        }

        #endregion

        #region Constructors

        public OffsetAndScaleControl()
        {
            MouseRightButtonDown += (s, a) =>
            {
                cancelMovement();
            };

            MouseEnter += (s, a) =>
            {
                // Entering with the left button already released means the release happened
                // elsewhere, so the drag is undone rather than committed.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                    cancelMovement();
            };

            MouseMove += (s, a) =>
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                    cancelMovement();
                else
                    handleMovement();
            };

            // Releasing the left button over the control commits whatever drags are active.
            MouseLeftButtonUp += (s, a) =>
            {
                commitMovement();
            };
        }

        #endregion

        #region Constructors


        /// <summary>
        /// Constructors
        /// </summary>
        static OffsetAndScaleControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OffsetAndScaleControl),
               new FrameworkPropertyMetadata(typeof(OffsetAndScaleControl)));
        }



        #endregion
    }
}
