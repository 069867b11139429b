/*
 * Lets the user drag three handles on a 250 pixel plot to edit the A-side, B-side and threshold
 * parameters of a dead band compensation curve. OnApplyTemplate finds the handle paths and the
 * canvas grid in the template and hooks left-button-down on each handle. That handler saves the
 * parameter's current value and raises the handle's drag flag. While the left button stays
 * pressed, each mouse move turns the clamped pointer position into a parameter value and assigns
 * it. Releasing the button writes the changed parameter to its device shell, while a right click,
 * or a move or re-entry without the left button, restores the saved value.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Handles are template parts; all pixel-to-value maps use HundredPercentValue, so
    /// ThresholdParameter must be bound before any drag moves.
    /// </summary>
    public class DeadBandCompensationControl : System.Windows.Controls.Control
    {
        #region Members

        /// <summary>
        /// Drag flag for the A-side handle: raised by dragASide_MouseLeftButtonDown, checked by
        /// handleMovement, cleared by commitMovement or cancelMovement.
        /// </summary>
        private bool _isDragASideActive;

        private bool _isDragBSideActive;

        private bool _isDragThresholdActive;

        /// <summary>
        /// A-side value at drag start, restored by cancelMovement.
        /// </summary>
        private long _dragASideStartValue;

        private long _dragBSideStartValue;

        private long _dragThresholdStartValue;

        /// <summary>
        /// Kept so OnApplyTemplate can detach its handler when a new template is applied.
        /// </summary>
        private System.Windows.Shapes.Path _dragASide;

        private System.Windows.Shapes.Path _dragBSide;

        private System.Windows.Shapes.Path _dragThreshold;

        /// <summary>
        /// Pointer positions are measured against this grid and clamped to its actual size; no drag
        /// starts while it is null.
        /// </summary>
        private System.Windows.Controls.Grid _canvas;

        #endregion
        #region Properties and dependency properties

        public static readonly DependencyProperty TypeParameterProperty = DependencyProperty.Register("TypeParameter", typeof(IntegerDeviceParameter), typeof(DeadBandCompensationControl), new PropertyMetadata());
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

        /// <summary>
        /// Edited A-side parameter: handleMovement sets its Value within its MinValue..MaxValue,
        /// and commitMovement sends it through its DeviceShell.
        /// </summary>
        public static readonly DependencyProperty ASideParameterProperty = DependencyProperty.Register("ASideParameter", typeof(IntegerDeviceParameter), typeof(DeadBandCompensationControl), new PropertyMetadata());
        public IntegerDeviceParameter ASideParameter
        {
            get
            {
                return (IntegerDeviceParameter)GetValue(ASideParameterProperty);
            }
            set
            {
                SetValue(ASideParameterProperty, value);
            }
        }

        public static readonly DependencyProperty BSideParameterProperty = DependencyProperty.Register("BSideParameter", typeof(IntegerDeviceParameter), typeof(DeadBandCompensationControl), new PropertyMetadata());
        public IntegerDeviceParameter BSideParameter
        {
            get
            {
                return (IntegerDeviceParameter)GetValue(BSideParameterProperty);
            }
            set
            {
                SetValue(BSideParameterProperty, value);
            }
        }

        public static readonly DependencyProperty ThresholdParameterProperty = DependencyProperty.Register("ThresholdParameter", typeof(IntegerDeviceParameter), typeof(DeadBandCompensationControl), new PropertyMetadata());
        public IntegerDeviceParameter ThresholdParameter
        {
            get
            {
                return (IntegerDeviceParameter)GetValue(ThresholdParameterProperty);
            }
            set
            {
                SetValue(ThresholdParameterProperty, value);
            }
        }

        /// <summary>
        /// Value per 100 canvas pixels for every conversion in handleMovement; reading it needs
        /// ThresholdParameter set.
        /// </summary>
        public long HundredPercentValue
        {
            get
            {
                return ThresholdParameter.HundredPercentValue;
            }
        }

        public long MinusHundredPercentValue
        {
            get
            {
                return -1L * ThresholdParameter.HundredPercentValue;
            }
        }

        public long TwoHundredPercentValue
        {
            get
            {
                return 2L * HundredPercentValue;
            }
        }

        public long MinusTwoHundredPercentValue
        {
            get
            {
                return -2L * HundredPercentValue;
            }
        }

        #endregion
        #region Construction

        /// <summary>
        /// Mouse events on the whole control drive a drag once a handle press has raised a flag;
        /// with no flag raised, each of these calls does nothing.
        /// </summary>
        public DeadBandCompensationControl()
        {
            MouseRightButtonDown += (s, a) =>
            {
                cancelMovement();
            };

            MouseEnter += (s, a) =>
            {
                // Re-entering with the left button already released means it was released
                // elsewhere, so the drag is reverted rather than committed.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    cancelMovement();
                }
            };

            MouseMove += (s, a) =>
            {
                // A move without the left button likewise reverts the drag before any new value is
                // computed.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    cancelMovement();
                    return;
                }

                handleMovement();
            };

            // Button-up anywhere over the control commits whichever drag is active.
            MouseLeftButtonUp += (s, a) =>
            {
                commitMovement();
            };
        }

        static DeadBandCompensationControl()
        {
            // FrameworkElement.DefaultStyleKeyProperty must be set in order to inherit the control template from the theme
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeadBandCompensationControl), new FrameworkPropertyMetadata(typeof(DeadBandCompensationControl)));
        }

        #endregion
        #region Framework overridables

        /// <summary>
        /// Old parts are detached first so that reapplying a template neither leaves handlers on
        /// discarded parts nor subscribes twice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_dragASide != null)
            {
                _dragASide.MouseLeftButtonDown -= dragASide_MouseLeftButtonDown;
            }

            if (_dragBSide != null)
            {
                _dragBSide.MouseLeftButtonDown -= dragBSide_MouseLeftButtonDown;
            }

            if (_dragThreshold != null)
            {
                _dragThreshold.MouseLeftButtonDown -= dragThreshold_MouseLeftButtonDown;
            }

            // A missing handle simply cannot start its drag; without PART_Canvas no drag starts at
            // all.
            if (this.Template != null)
            {
                _dragASide = this.Template.FindName("PART_DragASide", this) as System.Windows.Shapes.Path;
                if (_dragASide != null)
                {
                    _dragASide.MouseLeftButtonDown += dragASide_MouseLeftButtonDown;
                }

                _dragBSide = this.Template.FindName("PART_DragBSide", this) as System.Windows.Shapes.Path;
                if (_dragBSide != null)
                {
                    _dragBSide.MouseLeftButtonDown += dragBSide_MouseLeftButtonDown;
                }

                _dragThreshold = this.Template.FindName("PART_DragThreshold", this) as System.Windows.Shapes.Path;
                if (_dragThreshold != null)
                {
                    _dragThreshold.MouseLeftButtonDown += dragThreshold_MouseLeftButtonDown;
                }

                _canvas = this.Template.FindName("PART_Canvas", this) as System.Windows.Controls.Grid;
            }
        }

        #endregion
        #region Event handling

        #region Cancel

        /// <summary>
        /// Restores each active parameter to its saved start value and clears its flag.
        /// </summary>
        private void cancelMovement()
        {
            if (_isDragASideActive)
            {
                ASideParameter.Value = _dragASideStartValue;
                _isDragASideActive = false;
            }

            if (_isDragBSideActive)
            {
                BSideParameter.Value = _dragBSideStartValue;
                _isDragBSideActive = false;
            }

            if (_isDragThresholdActive)
            {
                ThresholdParameter.Value = _dragThresholdStartValue;
                _isDragThresholdActive = false;
            }
        }

        #endregion Cancel
        #region Handle movement

        /// <summary>
        /// Each active drag maps the pointer to a value, optionally snaps it, clamps it and assigns
        /// it; the device write waits for commitMovement.
        /// </summary>
        private void handleMovement()
        {
            if (_isDragASideActive)
            {
                Point point = getCurrentPosition();

                // Inverts the converters' y map, pixel y = 225 - (value + h) / h * 100: with h
                // 1000 and pointer y 75, (250 - 75 - 25) * 10 - 1000 = 500.
                long a = (long)System.Math.Round(((250d - point.Y - 25d) * HundredPercentValue / 100d) - HundredPercentValue);
                // Snaps to 5 percent steps unless Ctrl is the only modifier held: y 82 gives 430,
                // then 43 + 0.5 = 43.5, / 5 = 8.7, rounded to 9, times 5 is 45 percent, so 450.
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    a = (long)System.Math.Round(System.Math.Round((((a * 100d / HundredPercentValue) + 0.5) / 5d)) * 5d * HundredPercentValue / 100d);
                }

                // Clamps to 0..2h first and then to the parameter's own limits, so those limits
                // win; positions below the centre line give negative raw values and end at 0.
                a = System.Math.Max(System.Math.Min(a, 2 * HundredPercentValue), 0);
                a = System.Math.Max(System.Math.Min(a, ASideParameter.MaxValue), ASideParameter.MinValue);

                ASideParameter.Value = a;
            }

            if (_isDragBSideActive)
            {
                Point point = getCurrentPosition();

                // Same vertical map as the A side.
                long b = (long)System.Math.Round(((250d - point.Y - 25d) * HundredPercentValue / 100) - HundredPercentValue);
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    b = (long)System.Math.Round(System.Math.Round((((b * 100d / HundredPercentValue) + 0.5) / 5d)) * 5d * HundredPercentValue / 100);
                }

                // Negated before clamping, so dragging below centre gives a positive B value: y
                // 175 with h 1000 yields -500, stored as 500, while positions above centre clamp
                // to 0.
                b = System.Math.Max(System.Math.Min(-1 * b, 2 * HundredPercentValue), 0);
                b = System.Math.Max(System.Math.Min(b, BSideParameter.MaxValue), BSideParameter.MinValue);

                BSideParameter.Value = b;
            }

            if (_isDragThresholdActive)
            {
                Point point = getCurrentPosition();

                // Horizontal distance from centre x 125 in value units, taken absolute so both
                // halves agree: with h 1000, x 75 and x 175 both give 500.
                long threshold = (long)System.Math.Round(System.Math.Abs(((point.X - 25d) * HundredPercentValue / 100) - HundredPercentValue));
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    threshold = (long)System.Math.Round(System.Math.Round((((threshold * 100d / HundredPercentValue) + 0.5) / 5d)) * 5d * HundredPercentValue / 100);
                }

                threshold = System.Math.Max(System.Math.Min(threshold, 2 * HundredPercentValue), 0);
                threshold = System.Math.Max(System.Math.Min(threshold, ThresholdParameter.MaxValue), ThresholdParameter.MinValue);

                ThresholdParameter.Value = threshold;
            }
        }

        #endregion Handle movement
        #region Commit

        /// <summary>
        /// Sends each active parameter's current value, already set during the moves, to its
        /// device, then clears its flag.
        /// </summary>
        private void commitMovement()
        {
            if (_isDragASideActive)
            {
                ASideParameter.DeviceShell.Write(ASideParameter, ASideParameter.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
                _isDragASideActive = false;
            }

            if (_isDragBSideActive)
            {
                BSideParameter.DeviceShell.Write(BSideParameter, BSideParameter.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
                _isDragBSideActive = false;
            }

            if (_isDragThresholdActive)
            {
                ThresholdParameter.DeviceShell.Write(ThresholdParameter, ThresholdParameter.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
                _isDragThresholdActive = false;
            }
        }

        #endregion Commit
        #region (Un)Registration

        /// <summary>
        /// Starts only when the canvas exists, since getCurrentPosition measures against it; saves
        /// the start value for cancelMovement and requests keyboard focus.
        /// </summary>
        private void dragASide_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragASideActive = true;
                _dragASideStartValue = ASideParameter.Value;

                Focus();
            }
        }

        /// <summary>
        /// Same as the A-side handler, for the B-side parameter.
        /// </summary>
        private void dragBSide_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragBSideActive = true;
                _dragBSideStartValue = BSideParameter.Value;

                Focus();
            }
        }

        /// <summary>
        /// Same as the A-side handler, for the threshold parameter.
        /// </summary>
        private void dragThreshold_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragThresholdActive = true;
                _dragThresholdStartValue = ThresholdParameter.Value;

                Focus();
            }
        }

        #endregion (Un)Registration

        /// <summary>
        /// Clamping maps a pointer outside the grid to its nearest edge, so values stay within the
        /// plot's range.
        /// </summary>
        private Point getCurrentPosition()
        {
            Point currentMouseEvent = Mouse.GetPosition(_canvas);
            double x = currentMouseEvent.X;
            double y = currentMouseEvent.Y;

            x = System.Math.Max(System.Math.Min(x, _canvas.ActualWidth), 0);
            y = System.Math.Max(System.Math.Min(y, _canvas.ActualHeight), 0);

            return new Point(x, y);
        }

        #endregion Event handling
    }
}
