/*
 * Lets the user set a resolution and an offset device parameter by dragging two handles from the
 * control template up and down. Pressing the left button on a handle records the parameter's value
 * and arms a drag. Each move with the button held writes a new value into the parameter at once,
 * and releasing the button sends it to the device through its DeviceShell. A right click, or a
 * move or entry with the left button already up, restores the recorded value without sending
 * anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Path = System.Windows.Shapes.Path;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

public class ResolutionOffsetControl : Control
{
    /// <summary>
    /// Drag state shared by the mouse handlers: one flag per handle, plus the value to restore on
    /// cancel.
    /// </summary>
    private bool _isDragResolutionActive;
    private bool _isDragOffsetActive;
    private long _dragResolutionStartValue;
    private long _dragOffsetStartValue;
    private Path _dragResolution;
    private Path _dragOffset;
    private Grid _canvas;

    static ResolutionOffsetControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ResolutionOffsetControl), new FrameworkPropertyMetadata(typeof(ResolutionOffsetControl)));
    }

    public ResolutionOffsetControl()
    {
        MouseRightButtonDown += delegate (object s, MouseButtonEventArgs a)
        {
            cancelMovement();
        };

        // A release outside the control raises no MouseLeftButtonUp here. When the pointer comes
        // back with the button up, the unfinished drag is undone instead of committed.
        MouseEnter += delegate (object s, MouseEventArgs a)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                cancelMovement();
            }
        };

        MouseMove += delegate (object s, MouseEventArgs a)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                cancelMovement();

                return;
            }

            handleMovement();
        };

        MouseLeftButtonUp += delegate (object s, MouseButtonEventArgs a)
        {
            commitMovement();
        };
    }

    public static readonly DependencyProperty ResolutionParameterProperty = DependencyProperty.Register(nameof(ResolutionParameter), typeof(IntegerDeviceParameter), typeof(ResolutionOffsetControl), new PropertyMetadata(null));
    public static readonly DependencyProperty OffsetParameterProperty = DependencyProperty.Register(nameof(OffsetParameter), typeof(IntegerDeviceParameter), typeof(ResolutionOffsetControl), new PropertyMetadata(null));

    public IntegerDeviceParameter ResolutionParameter
    {
        get => (IntegerDeviceParameter)GetValue(ResolutionParameterProperty);
        set => SetValue(ResolutionParameterProperty, value);
    }
    public IntegerDeviceParameter OffsetParameter
    {
        get => (IntegerDeviceParameter)GetValue(OffsetParameterProperty);
        set => SetValue(OffsetParameterProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Detaching from the previously found parts first means a reapplied template never leaves
        // a handler on an old part, or two on the same part.
        if (_dragResolution != null)
        {
            _dragResolution.MouseLeftButtonDown -= new MouseButtonEventHandler(dragResolution_MouseLeftButtonDown);
        }

        if (_dragOffset != null)
        {
            _dragOffset.MouseLeftButtonDown -= new MouseButtonEventHandler(dragOffset_MouseLeftButtonDown);
        }

        if (Template != null)
        {
            _dragResolution = Template.FindName("PART_DragResolution", this) as Path;

            if (_dragResolution != null)
            {
                _dragResolution.MouseLeftButtonDown += new MouseButtonEventHandler(dragResolution_MouseLeftButtonDown);
            }

            _dragOffset = Template.FindName("PART_DragOffset", this) as Path;

            if (_dragOffset != null)
            {
                _dragOffset.MouseLeftButtonDown += new MouseButtonEventHandler(dragOffset_MouseLeftButtonDown);
            }
            // Stays null if the template has no Grid of this name, and then neither drag handler
            // arms, since positions are measured against it.
            _canvas = Template.FindName("PART_Canvas", this) as Grid;
        }
    }

    private void cancelMovement()
    {
        if (_isDragResolutionActive)
        {
            ResolutionParameter.Value = _dragResolutionStartValue;

            _isDragResolutionActive = false;
        }

        if (_isDragOffsetActive)
        {
            OffsetParameter.Value = _dragOffsetStartValue;

            _isDragOffsetActive = false;
        }
    }

    private void handleMovement()
    {
        double canvasHeight = 200.0;

        if (_isDragResolutionActive)
        {
            var position = getCurrentPosition();
            // Maps y from 200 down to 0 onto -32768..32768, then divides by 326, so resolution
            // spans about -101 to 101 before clamping. Example: y = 50 gives (49152 - 32768) / 326
            // = 50.26, which rounds to 50.
            var value = (long)Math.Round((((canvasHeight - position.Y) * 65536.0) / (canvasHeight) - 32768.0) / 326.0);
            value = Math.Max(Math.Min(value, ResolutionParameter.MaxValue), ResolutionParameter.MinValue);
            ResolutionParameter.Value = value;
        }

        if (_isDragOffsetActive)
        {
            var position = getCurrentPosition();
            var value = (long)Math.Round(((canvasHeight - position.Y) * 65536.0) / (canvasHeight) - 32768.0);
            // Snapping applies unless Control is the only modifier held; Ctrl with Shift still
            // snaps.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                // Snaps to 5 percent steps, with 16384 counting as 100 percent. Example: 9000 is
                // 54.93 percent; (54.93 + 0.5) / 5 = 11.09 rounds to 11, which gives 55 percent =
                // 9011.2, rounded to 9011.
                value = (long)Math.Round(Math.Round(((((value * 100.0) / 16384.0) + 0.5) / 5.0)) * 5.0 * 16384.0 / 100.0);
            }
            value = Math.Max(Math.Min(value, OffsetParameter.MaxValue), OffsetParameter.MinValue);
            OffsetParameter.Value = value;
        }
    }

    private void commitMovement()
    {
        if (_isDragResolutionActive)
        {
            // Only the parameter whose drag is armed is written, and the value sent is the last
            // one set during movement.
            ResolutionParameter.DeviceShell.Write(ResolutionParameter, ResolutionParameter.ToByteArray(),
              writeShadowParameter: true, handlePreConditions: true, readInfluencedDeviceParameter: true, addCommunicationLogEntry: false,
              readAfterFailedWrite: true);

            _isDragResolutionActive = false;
        }

        if (_isDragOffsetActive)
        {
            OffsetParameter.DeviceShell.Write(OffsetParameter, OffsetParameter.ToByteArray(),
              writeShadowParameter: true, handlePreConditions: true, readInfluencedDeviceParameter: true, addCommunicationLogEntry: false,
              readAfterFailedWrite: true);

            _isDragOffsetActive = false;
        }
    }

    private void dragResolution_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
    {
        if (_canvas != null)
        {
            _isDragResolutionActive = true;
            // Kept so cancelMovement can restore the value the parameter had before the drag.
            _dragResolutionStartValue = ResolutionParameter.Value;

            Focus();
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

    private Point getCurrentPosition()
    {
        // The position is taken relative to the canvas and clamped into its bounds, so dragging
        // past an edge stops at the extreme value.
        var position = Mouse.GetPosition(_canvas);

        double x = position.X;
        double y = position.Y;

        double newX = Math.Max(Math.Min(x, _canvas.ActualWidth), 0.0);
        y = Math.Max(Math.Min(y, _canvas.ActualHeight), 0.0);

        return new Point(newX, y);
    }
}
