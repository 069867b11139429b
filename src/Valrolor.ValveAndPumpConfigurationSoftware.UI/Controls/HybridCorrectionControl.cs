/*
 * Lets the user set a hybrid flow parameter by dragging the PART_DragHybridFlow handle vertically
 * on PART_Canvas. A left press on the handle remembers the current value, and each move with the
 * button held sets HybridFlowParameter.Value from the cursor's Y position. Releasing the button
 * writes the parameter to the device. A right click, or a move or entry without the button,
 * restores the remembered value. The percent bounds come from the parameter's own
 * HundredPercentValue.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Windows.Input;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class HybridCorrectionControl : Control
    {
        #region Fields

        public static readonly DependencyProperty HybridFlowParameterProperty = DependencyProperty.Register("HybridFlowParameter", typeof(IntegerDeviceParameter),
            typeof(HybridCorrectionControl), new PropertyMetadata(null));

        /// <summary>
        /// The drag flag and the value restored on cancel are set only when the handle is pressed
        /// while the canvas is present.
        /// </summary>
        private bool _isDragHybridFlowActive;
        private long _dragHybridFlowStartValue;
        private Path _dragHybridFlow;
        private Grid _canvas;

        #endregion Fields

        #region Constructors

        static HybridCorrectionControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HybridCorrectionControl), new FrameworkPropertyMetadata(typeof(HybridCorrectionControl)));
        }

        public HybridCorrectionControl()
        {
            MouseRightButtonDown += (s, a) => { cancelMovement(); };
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

        public IntegerDeviceParameter HybridFlowParameter
        {
            get
            {
                return (IntegerDeviceParameter)GetValue(HybridFlowParameterProperty);
            }
            set
            {
                SetValue(HybridFlowParameterProperty, value);
            }
        }

        /// <summary>
        /// Read through the parameter, so this and the two derived bounds need HybridFlowParameter
        /// to be set.
        /// </summary>
        public long HundredPercentValue
        {
            get
            {
                return HybridFlowParameter.HundredPercentValue;
            }
        }

        public long TwoHundredPercentValue
        {
            get
            {
                return 2 * HundredPercentValue;
            }
        }

        public long MinusTwoHundredPercentValue
        {
            get
            {
                return -2 * HundredPercentValue;
            }
        }

        #endregion Properties

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaching first keeps a reapplied template from leaving a handler on the old handle.
            if (_dragHybridFlow != null)
            {
                _dragHybridFlow.MouseLeftButtonDown -= dragFactor_MouseLeftButtonDown;
            }

            if (Template != null)
            {
                _dragHybridFlow = Template.FindName("PART_DragHybridFlow", this) as Path;

                if (_dragHybridFlow != null)
                {
                    _dragHybridFlow.MouseLeftButtonDown += dragFactor_MouseLeftButtonDown;
                }

                _canvas = Template.FindName("PART_Canvas", this) as Grid;
            }
        }

        private void cancelMovement()
        {
            if (_isDragHybridFlowActive)
            {
                // Puts back the value from the press, without writing to the device.
                HybridFlowParameter.Value = _dragHybridFlowStartValue;
                _isDragHybridFlowActive = false;
            }
        }

        private void handleMovement()
        {
            if (_isDragHybridFlowActive)
            {
                var position = getCurrentPosition();
                // Maps cursor Y to the parameter's scale at 50 units per hundred percent, then
                // negates it. With HundredPercentValue 1000 and Y = 100, the term is 125 * 1000 /
                // 50 − 2000 = 500, so value becomes −500.
                var y = (((250 - position.Y - 25)) * HundredPercentValue / 50) - (2 * HundredPercentValue);
                var value = -1 * (long)Math.Round(y);

                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    // Unless Ctrl alone is held, the value snaps to 5-percent steps. −500 is −50
                    // percent, which becomes −49.5 after adding 0.5, rounds to −10 steps of 5, and
                    // gives −50 percent, or −500.
                    value = (long)Math.Round((Math.Round((((((value) * 100d) / HundredPercentValue) + 0.5)) / 5) * 5) * HundredPercentValue / 100);
                }

                // Clamped to the parameter's own limits.
                value = Math.Max(Math.Min(value, HybridFlowParameter.MaxValue), HybridFlowParameter.MinValue);

                HybridFlowParameter.Value = value;
            }
        }

        private void commitMovement()
        {
            if (_isDragHybridFlowActive)
            {
                // Only the release writes to the device, since moves change just the local value.
                HybridFlowParameter.DeviceShell.Write(HybridFlowParameter, HybridFlowParameter.ToByteArray(), true, true, true, true, true);
                _isDragHybridFlowActive = false;
            }
        }

        private void dragFactor_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragHybridFlowActive = true;
                _dragHybridFlowStartValue = HybridFlowParameter.Value;
                Focus();
            }
        }

        private Point getCurrentPosition()
        {
            // The pointer is clamped to the canvas, so positions outside it map to the nearest
            // edge.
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
