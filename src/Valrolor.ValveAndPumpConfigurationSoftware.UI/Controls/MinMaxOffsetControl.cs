/*
 * Lets the user edit five integer device parameters by dragging handles on a 200-unit square
 * canvas taken from the control template. Pressing the left button on one of three template
 * handles records the current values and marks that drag active. Each mouse move with the button
 * held maps the cursor to values, snaps and clamps them, and assigns them at once. Releasing the
 * button writes the dragged parameters through their DeviceShell. A right click, or entering or
 * moving over the control with the left button up, restores the recorded values instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Path = System.Windows.Shapes.Path;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Template contract: PART_DragMinimum, PART_DragMaximum and PART_DragOffset are looked up as
    /// Path elements and PART_Canvas as a Grid; a part that is missing or of another type is
    /// ignored.
    /// </summary>
    public class MinMaxOffsetControl : Control
    {
        /// <summary>
        /// All five default to null, and the drag, cancel and commit paths read them without null
        /// checks, so the parameters behind a handle must be bound before that handle is dragged.
        /// </summary>
        public static readonly DependencyProperty MinimumInputParameterProperty = DependencyProperty.Register("MinimumInputParameter", typeof(IntegerDeviceParameter), typeof(MinMaxOffsetControl), new PropertyMetadata(null));
        public static readonly DependencyProperty MaximumInputParameterProperty = DependencyProperty.Register("MaximumInputParameter", typeof(IntegerDeviceParameter), typeof(MinMaxOffsetControl), new PropertyMetadata(null));
        public static readonly DependencyProperty MinimumOutputParameterProperty = DependencyProperty.Register("MinimumOutputParameter", typeof(IntegerDeviceParameter), typeof(MinMaxOffsetControl), new PropertyMetadata(null));
        public static readonly DependencyProperty MaximumOutputParameterProperty = DependencyProperty.Register("MaximumOutputParameter", typeof(IntegerDeviceParameter), typeof(MinMaxOffsetControl), new PropertyMetadata(null));
        public static readonly DependencyProperty OffsetParameterProperty = DependencyProperty.Register("OffsetParameter", typeof(IntegerDeviceParameter), typeof(MinMaxOffsetControl), new PropertyMetadata(null));

        /// <summary>
        /// Each flag is set by its handle's button-down handler and cleared by commitMovement or
        /// cancelMovement; handleMovement acts only on the flags that are set.
        /// </summary>
        private bool _isDragMinimumActive = false;
        private bool _isDragMaximumActive = false;
        private bool _isDragOffsetActive = false;

        /// <summary>
        /// Values captured when a drag starts, which cancelMovement writes back.
        /// </summary>
        private long _dragMinimumInputStartValue = 0;
        private long _dragMinimumOutputStartValue = 0;

        private long _dragMaximumInputStartValue = 0;
        private long _dragMaximumOutputStartValue = 0;

        private long _dragOffsetStartValue = 0;

        /// <summary>
        /// Template parts found in OnApplyTemplate; mouse positions are read relative to _canvas.
        /// </summary>
        private Path? _dragMinimum = null;
        private Path? _dragMaximum = null;
        private Path? _dragOffset = null;
        private Grid? _canvas = null;

        static MinMaxOffsetControl()
        {
            // Makes the control look up its default style, and so its template with the named
            // parts, by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MinMaxOffsetControl), new FrameworkPropertyMetadata(typeof(MinMaxOffsetControl)));
        }

        public MinMaxOffsetControl()
        {
            // A right click during a drag abandons it and restores the start values.
            this.MouseRightButtonDown += (s, a) =>
            {
                cancelMovement();
            };

            // Entering with the left button already up means the release was not seen here, so the
            // drag is cancelled rather than committed.
            this.MouseEnter += (s, a) =>
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    cancelMovement();
                }
            };

            // Values follow the cursor only while the left button is held; a move with it up
            // cancels, like the MouseEnter case.
            this.MouseMove += (s, a) =>
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    cancelMovement();
                }
                else
                {
                    handleMovement();
                }
            };

            // Commits whichever drag is active; with none active it does nothing.
            this.MouseLeftButtonUp += (s, a) =>
            {
                commitMovement();
            };
        }

        public IntegerDeviceParameter MinimumInputParameter
        {
            get { return (IntegerDeviceParameter)GetValue(MinimumInputParameterProperty); }
            set { SetValue(MinimumInputParameterProperty, value); }
        }

        public IntegerDeviceParameter MaximumInputParameter
        {
            get { return (IntegerDeviceParameter)GetValue(MaximumInputParameterProperty); }
            set { SetValue(MaximumInputParameterProperty, value); }
        }

        public IntegerDeviceParameter MinimumOutputParameter
        {
            get { return (IntegerDeviceParameter)GetValue(MinimumOutputParameterProperty); }
            set { SetValue(MinimumOutputParameterProperty, value); }
        }

        public IntegerDeviceParameter MaximumOutputParameter
        {
            get { return (IntegerDeviceParameter)GetValue(MaximumOutputParameterProperty); }
            set { SetValue(MaximumOutputParameterProperty, value); }
        }

        public IntegerDeviceParameter OffsetParameter
        {
            get { return (IntegerDeviceParameter)GetValue(OffsetParameterProperty); }
            set { SetValue(OffsetParameterProperty, value); }
        }

        /// <summary>
        /// Handlers are detached from the previous template's parts before the new ones are looked
        /// up, so re-templating neither leaves old parts live nor subscribes twice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_dragMinimum != null)
            {
                _dragMinimum.MouseLeftButtonDown -= dragMinimum_MouseLeftButtonDown;
            }

            if (_dragMaximum != null)
            {
                _dragMaximum.MouseLeftButtonDown -= dragMaximum_MouseLeftButtonDown;
            }

            if (_dragOffset != null)
            {
                _dragOffset.MouseLeftButtonDown -= dragOffset_MouseLeftButtonDown;
            }

            if (Template != null)
            {
                _dragMinimum = Template.FindName("PART_DragMinimum", this) as Path;
                if (_dragMinimum != null) _dragMinimum.MouseLeftButtonDown += dragMinimum_MouseLeftButtonDown;

                _dragMaximum = Template.FindName("PART_DragMaximum", this) as Path;
                if (_dragMaximum != null) _dragMaximum.MouseLeftButtonDown += dragMaximum_MouseLeftButtonDown;

                _dragOffset = Template.FindName("PART_DragOffset", this) as Path;
                if (_dragOffset != null) _dragOffset.MouseLeftButtonDown += dragOffset_MouseLeftButtonDown;

                _canvas = Template.FindName("PART_Canvas", this) as Grid;
            }
        }

        /// <summary>
        /// Only the local Value properties are restored; no DeviceShell.Write is issued here,
        /// unlike commitMovement.
        /// </summary>
        private void cancelMovement()
        {
            if (_isDragMinimumActive)
            {
                MinimumInputParameter.Value = _dragMinimumInputStartValue;
                MinimumOutputParameter.Value = _dragMinimumOutputStartValue;
                _isDragMinimumActive = false;
            }

            if (_isDragMaximumActive)
            {
                MaximumInputParameter.Value = _dragMaximumInputStartValue;
                MaximumOutputParameter.Value = _dragMaximumOutputStartValue;
                _isDragMaximumActive = false;
            }

            if (_isDragOffsetActive)
            {
                OffsetParameter.Value = _dragOffsetStartValue;
                _isDragOffsetActive = false;
            }
        }

        /// <summary>
        /// Maps the cursor into the raw range with a fixed 200 by 200 space, the inverse of the
        /// converters' scale function, so the redrawn handle sits under the cursor. X gives the
        /// output value and inverted Y the input value: X=0 gives -32768, X=100 gives 0, X=200
        /// gives 32768, and Y=0 gives 32768.
        /// </summary>
        private void handleMovement()
        {
            var height = 200;
            var width = 200;

            if (_isDragMinimumActive)
            {
                var curr = this.getCurrentPosition();
                var outputRaw = curr.X * 65536 / width - 32768;
                var inputRaw = (200.0 - curr.Y) * 65536 / height - 32768.0;
                long outputValue = (long)Math.Round(outputRaw);
                long inputValue = (long)Math.Round(inputRaw);

                // Snapping is skipped only when Control is the sole modifier; Control with Shift
                // still snaps.
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    // Snaps to steps of 5 percent of 16384, i.e. 819.2 raw units: 8000 gives 48.83
                    // percent, plus 0.5 is 49.33, divided by 5 and rounded is 10, and
                    // 10*5*16384/100 gives 8192.
                    outputValue = (long)Math.Round((Math.Round(((double)outputValue * 100 / 16384 + 0.5) / 5)) * 5 * 16384 / 100);
                    inputValue = (long)Math.Round((Math.Round(((double)inputValue * 100 / 16384 + 0.5) / 5)) * 5 * 16384 / 100);
                }

                // Clamping comes after snapping, so a snapped step past a parameter limit falls
                // back to that limit.
                outputValue = Math.Max(Math.Min(outputValue, MinimumOutputParameter.MaxValue), MinimumOutputParameter.MinValue);
                inputValue = Math.Max(Math.Min(inputValue, MinimumInputParameter.MaxValue), MinimumInputParameter.MinValue);

                MinimumOutputParameter.Value = outputValue;
                MinimumInputParameter.Value = inputValue;
            }

            // Same mapping, snapping and clamping as the minimum block, applied to the maximum
            // pair.
            if (_isDragMaximumActive)
            {
                var curr = this.getCurrentPosition();
                var outputRaw = curr.X * 65536 / width - 32768;
                var inputRaw = (200.0 - curr.Y) * 65536 / height - 32768.0;
                long outputValue = (long)Math.Round(outputRaw);
                long inputValue = (long)Math.Round(inputRaw);

                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    outputValue = (long)Math.Round((Math.Round(((double)outputValue * 100 / 16384 + 0.5) / 5)) * 5 * 16384 / 100);
                    inputValue = (long)Math.Round((Math.Round(((double)inputValue * 100 / 16384 + 0.5) / 5)) * 5 * 16384 / 100);
                }

                outputValue = Math.Max(Math.Min(outputValue, MaximumOutputParameter.MaxValue), MaximumOutputParameter.MinValue);
                inputValue = Math.Max(Math.Min(inputValue, MaximumInputParameter.MaxValue), MaximumInputParameter.MinValue);

                MaximumOutputParameter.Value = outputValue;
                MaximumInputParameter.Value = inputValue;
            }

            // The offset ignores cursor X; inverted Y maps exactly like the input values above.
            if (_isDragOffsetActive)
            {
                var curr = this.getCurrentPosition();
                var offsetRaw = (200.0 - curr.Y) * 65536 / height - 32768.0;
                long offsetValue = (long)Math.Round(offsetRaw);

                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    offsetValue = (long)Math.Round((Math.Round(((double)offsetValue * 100 / 16384 + 0.5) / 5)) * 5 * 16384 / 100);
                }

                offsetValue = Math.Max(Math.Min(offsetValue, OffsetParameter.MaxValue), OffsetParameter.MinValue);

                OffsetParameter.Value = offsetValue;
            }
        }

        /// <summary>
        /// Each dragged parameter's serialized bytes are sent through its own DeviceShell, input
        /// before output, with the same Write arguments every time.
        /// </summary>
        private void commitMovement()
        {
            if (_isDragMinimumActive)
            {
                MinimumInputParameter.DeviceShell.Write(MinimumInputParameter, MinimumInputParameter.ToByteArray(), true, true, true, false, true, null, null, null, null, false, true);
                MinimumOutputParameter.DeviceShell.Write(MinimumOutputParameter, MinimumOutputParameter.ToByteArray(), true, true, true, false, true, null, null, null, null, false, true);
                _isDragMinimumActive = false;
            }

            if (_isDragMaximumActive)
            {
                MaximumInputParameter.DeviceShell.Write(MaximumInputParameter, MaximumInputParameter.ToByteArray(), true, true, true, false, true, null, null, null, null, false, true);
                MaximumOutputParameter.DeviceShell.Write(MaximumOutputParameter, MaximumOutputParameter.ToByteArray(), true, true, true, false, true, null, null, null, null, false, true);
                _isDragMaximumActive = false;
            }

            if (_isDragOffsetActive)
            {
                OffsetParameter.DeviceShell.Write(OffsetParameter, OffsetParameter.ToByteArray(), true, true, true, false, true, null, null, null, null, false, true);
                _isDragOffsetActive = false;
            }
        }

        /// <summary>
        /// A drag starts only when PART_Canvas exists, since every later position read is relative
        /// to it; the start values taken here are what cancelMovement restores.
        /// </summary>
        private void dragMinimum_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragMinimumActive = true;

                _dragMinimumInputStartValue = MinimumInputParameter.Value;
                _dragMinimumOutputStartValue = MinimumOutputParameter.Value;

                Focus();
            }
        }

        /// <summary>
        /// Same as the minimum handler, for the maximum input and output pair.
        /// </summary>
        private void dragMaximum_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragMaximumActive = true;

                _dragMaximumInputStartValue = MaximumInputParameter.Value;
                _dragMaximumOutputStartValue = MaximumOutputParameter.Value;

                Focus();
            }
        }

        /// <summary>
        /// Same pattern for the offset, which has a single start value.
        /// </summary>
        private void dragOffset_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_canvas != null)
            {
                _isDragOffsetActive = true;

                _dragOffsetStartValue = OffsetParameter.Value;

                Focus();
            }
        }

        /// <summary>
        /// Clamping to [0, ActualWidth] and [0, ActualHeight] pins a cursor outside the canvas to
        /// the nearest edge. _canvas is non-null here because drag flags are only set when it was
        /// found.
        /// </summary>
        private Point getCurrentPosition()
        {
            var pos = Mouse.GetPosition(_canvas);
            double x = pos.X;
            double y = pos.Y;

            x = Math.Max(Math.Min(x, _canvas.ActualWidth), 0.0);
            y = Math.Max(Math.Min(y, _canvas.ActualHeight), 0.0);

            return new Point(x, y);
        }
    }
}
