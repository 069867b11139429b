/*
 * Lets the user set a gain factor parameter by dragging a handle in the control's template. A left
 * press on the PART_DragFactor path starts a drag and remembers the parameter's value. Each mouse
 * move with the button held maps the cursor position on PART_Canvas to a percentage and sets
 * FactorParameter.Value locally. Releasing the button writes the parameter to the device through
 * its DeviceShell. A right click, or a move or entry without the left button, ends the drag and
 * restores the remembered value.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Globalization;
using Path = System.Windows.Shapes.Path;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class GainControl : Control
    {
        #region Fields

        /// <summary>
        /// FactorParameter must be set before a drag starts, since the drag handlers dereference it
        /// without checking it.
        /// </summary>
        public static readonly DependencyProperty TypeParameterProperty = DependencyProperty.Register("TypeParameter", typeof(IntegerDeviceParameter),
            typeof(GainControl), new PropertyMetadata(null));

        public static readonly DependencyProperty FactorParameterProperty = DependencyProperty.Register("FactorParameter", typeof(IntegerDeviceParameter),
            typeof(GainControl), new PropertyMetadata(null));

        /// <summary>
        /// True only between a left press on the handle and the next release, cancel, or move
        /// without the button.
        /// </summary>
        private bool _isDragFactorActive;
        /// <summary>
        /// Value put back when a drag is cancelled.
        /// </summary>
        private long _dragFactorStartValue;
        private Path _dragFactor;
        private Grid _canvas;

        #endregion Fields

        #region Constructors

        static GainControl()
        {
            // Makes the control use the default style keyed by its own type, and that style's
            // template supplies the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GainControl), new FrameworkPropertyMetadata(typeof(GainControl)));
        }

        public GainControl()
        {
            MouseRightButtonDown += (s, a) => { cancelMovement(); };
            // If the left button is already up on entry, it was released outside the control, so
            // the pending drag is undone rather than written.
            MouseEnter += (s, a) => { if (Mouse.LeftButton != MouseButtonState.Pressed) { cancelMovement(); } };
            MouseMove += (s, a) =>
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    cancelMovement();
                    return;
                }

                handleMovement();
            };
            MouseLeftButtonUp += (s, a) => { commitMovement(); };
        }

        #endregion Constructors

        #region Properties

        public IntegerDeviceParameter TypeParameter
        {
            get
            {
                return (IntegerDeviceParameter)GetValue(TypeParameterProperty);
            }
            set
            {
                SetValue(TypeParameterProperty, value);
            }
        }

        public IntegerDeviceParameter FactorParameter
        {
            get
            {
                return (IntegerDeviceParameter)GetValue(FactorParameterProperty);
            }
            set
            {
                SetValue(FactorParameterProperty, value);
            }
        }

        public long HundredPercentValue
        {
            get
            {
                return 100;
            }
        }

        public long MinusHundredPercentValue
        {
            get
            {
                return -100;
            }
        }

        #endregion Properties

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaching from the previous handle keeps a reapplied template from leaving a handler
            // on a path that is no longer shown.
            if (_dragFactor != null)
            {
                _dragFactor.MouseLeftButtonDown -= dragFactor_MouseLeftButtonDown;
            }

            if (Template != null)
            {
                _dragFactor = Template.FindName("PART_DragFactor", this) as Path;

                if (_dragFactor != null)
                {
                    _dragFactor.MouseLeftButtonDown += dragFactor_MouseLeftButtonDown;
                }

                // Without this grid, pressing the handle does not start a drag.
                _canvas = Template.FindName("PART_Canvas", this) as Grid;
            }
        }

        private void cancelMovement()
        {
            if (_isDragFactorActive)
            {
                // Only the local Value is reset here, and no device write takes place.
                FactorParameter.Value = _dragFactorStartValue;
                _isDragFactorActive = false;
            }
        }

        private void handleMovement()
        {
            // Both chart axes are 400 units. The 25 and 50 offsets below match those subtracted by
            // the path converters.
            var s = 400;
            var m = 400;

            if (_isDragFactorActive)
            {
                // The first percentage notation of the parameter turns the dragged percentage into
                // a raw value. If the parameter has none, moves change nothing.
                PercentageValueNotation percentageValueNotation = null;

                foreach (var valueNotation in FactorParameter.ValueNotations)
                {
                    percentageValueNotation = valueNotation as PercentageValueNotation;

                    if (percentageValueNotation != null)
                    {
                        break;
                    }
                }

                if (percentageValueNotation != null)
                {
                    var position = getCurrentPosition();
                    // Maps cursor X onto the ±32768 axis, and x then ends as 32768 minus that
                    // value. For X = 225 the mapped value is 100 * 65536 / 400 = 16384, so x is
                    // 16384.
                    var x = (s - position.X - 25 - 50) * 65536 / m;
                    x = 1024 * 16 - x;
                    x = 1024 * 16 + x;

                    if (x >= 0)
                    {
                        // With the cursor at (225, 25), the Y term is 300 * 65536 / 400 − 32768 =
                        // 16384, so y = 16384 / 16384 * 100 = 100 percent.
                        double y = (((s - position.Y - 25 - 50) * 65536 / s) - 32768) / x * 100;

                        // Unless Ctrl alone is held, the percentage snaps to the nearest multiple
                        // of 5.
                        if (Keyboard.Modifiers != ModifierKeys.Control)
                        {
                            y = (long)Math.Round((Math.Round(y / 5) * 5));
                        }

                        // The percentage is clamped to 0..10000 before parsing, and the parsed raw
                        // value is then clamped to the parameter's limits.
                        y = Math.Min(10000, y);
                        y = Math.Max(0, y);

                        var z = (long)(decimal)percentageValueNotation.ParseString(y.ToString(CultureInfo.InvariantCulture));
                        z = Math.Max(Math.Min(z, FactorParameter.MaxValue), FactorParameter.MinValue);

                        FactorParameter.Value = z;
                    }
                    else
                    {
                        // For negative x the Y term is capped at −1, which keeps the divisor
                        // nonzero and negative, and x / y gives the percentage.
                        double y = (((s - position.Y - 25 - 50) * 65536 / s) - 32768);
                        y = Math.Min(-1, y);
                        y = x / y * 100;

                        if (Keyboard.Modifiers != ModifierKeys.Control)
                        {
                            y = (long)Math.Round((Math.Round(y / 5) * 5));
                        }

                        y = Math.Min(10000, y);
                        y = Math.Max(0, y);

                        var z = (long)(decimal)percentageValueNotation.ParseString(y.ToString(CultureInfo.InvariantCulture));
                        z = Math.Max(Math.Min(z, FactorParameter.MaxValue), FactorParameter.MinValue);

                        FactorParameter.Value = z;
                    }
                }
            }
        }

        private void commitMovement()
        {
            if (_isDragFactorActive)
            {
                // Only a completed drag reaches the device, with one write of the value the moves
                // left behind.
                FactorParameter.DeviceShell.Write(FactorParameter, FactorParameter.ToByteArray(), true, true, true, true, true);
                _isDragFactorActive = false;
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
            // The pointer is clamped to the canvas's actual size, so a cursor outside the canvas
            // maps to its nearest edge.
            var p = Mouse.GetPosition(_canvas);
            var x = p.X;
            var y = p.Y;
            x = Math.Max(Math.Min(x, _canvas.ActualWidth), 0);
            y = Math.Max(Math.Min(y, _canvas.ActualHeight), 0);
            return new Point(x, y);
        }

        #endregion Methods
    }
}
