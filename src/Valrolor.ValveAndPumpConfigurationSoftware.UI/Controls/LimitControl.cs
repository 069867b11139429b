/*
 * A templated control that lets the user drag two template parts to set integer lower and upper
 * limit parameters on a scale measured in percent of HundredPercentValue. A left press on
 * PART_DragLowerLimit or PART_DragUpperLimit starts a drag and records the starting value. Mouse
 * moves with the left button held map the pointer height in PART_Canvas to a value and set the
 * parameter's Value locally. Releasing the left button writes that value to the device through
 * DeviceShell. A right click, or entering or moving without the left button, puts the starting
 * value back. A drag can only start after OnApplyTemplate has found PART_Canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Path = System.Windows.Shapes.Path;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
  public class LimitControl : Control
  {
    public IntegerDeviceParameter LowerLimitParameter
    {
      get { return (IntegerDeviceParameter)GetValue(LowerLimitParameterProperty); }
      set { SetValue(LowerLimitParameterProperty, value); }
    }

    public IntegerDeviceParameter UpperLimitParameter
    {
      get { return (IntegerDeviceParameter)GetValue(UpperLimitParameterProperty); }
      set { SetValue(UpperLimitParameterProperty, value); }
    }

    /// <summary>
    /// Both limits use the upper parameter's scale, and the value is 0 when no upper parameter is
    /// set. For example, a HundredPercentValue of 1000 gives 2000 and -2000 for the two derived
    /// bounds.
    /// </summary>
    public long HundredPercentValue => UpperLimitParameter?.HundredPercentValue ?? 0;
    public long TwoHundredPercentValue => 2 * HundredPercentValue;
    public long MinusTwoHundredPercentValue => -2 * HundredPercentValue;

    static LimitControl()
    {
      LowerLimitParameterProperty = DependencyProperty.Register(
        "LowerLimitParameter",
        typeof(IntegerDeviceParameter), typeof(LimitControl),
        new PropertyMetadata(null));
      UpperLimitParameterProperty = DependencyProperty.Register(
        "UpperLimitParameter",
        typeof(IntegerDeviceParameter), typeof(LimitControl),
        new PropertyMetadata(null));

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LimitControl), new FrameworkPropertyMetadata(
                                                                  typeof(LimitControl)));
    }

    public LimitControl()
    {
      MouseRightButtonDown += (s, a) => { cancelMovement(); };
      // If the button was released outside the control, MouseLeftButtonUp never arrives here.
      // Entering or moving with the button up then cancels the drag and restores the starting
      // value instead of committing it.
      MouseEnter += (s, a) =>
      {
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
      MouseLeftButtonUp += (s, a) => { commitMovement(); };
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Handlers are detached from the previous parts so that re-templating neither
      // double-subscribes nor leaves handlers on parts that are no longer shown.
      if (_dragLowerLimit != null)
        _dragLowerLimit.MouseLeftButtonDown -= dragLowerLimit_MouseLeftButtonDown;
      if (_dragUpperLimit != null)
        _dragUpperLimit.MouseLeftButtonDown -= dragUpperLimit_MouseLeftButtonDown;

      if (Template != null)
      {
        _dragLowerLimit = Template.FindName("PART_DragLowerLimit", this) as Path;
        if (_dragLowerLimit != null)
          _dragLowerLimit.MouseLeftButtonDown += dragLowerLimit_MouseLeftButtonDown;

        _dragUpperLimit = Template.FindName("PART_DragUpperLimit", this) as Path;
        if (_dragUpperLimit != null)
          _dragUpperLimit.MouseLeftButtonDown += dragUpperLimit_MouseLeftButtonDown;

        // This field becomes null when the template has no matching Grid. The drag handlers then
        // refuse to start a drag.
        _canvas = Template.FindName("PART_Canvas", this) as Grid;
      }
    }

    private void cancelMovement()
    {
      if (_isDragLowerLimitActive)
      {
        LowerLimitParameter.Value = _dragLowerLimitStartValue;
        _isDragLowerLimitActive = false;
      }

      if (_isDragUpperLimitActive)
      {
        UpperLimitParameter.Value = _dragUpperLimitStartValue;
        _isDragUpperLimitActive = false;
      }
    }

    private void handleMovement()
    {
      if (_isDragLowerLimitActive)
      {
        var currentPosition = getCurrentPosition();

        // A fixed mapping where 50 pixels equal 100 percent and the scale is offset by 25 pixels.
        // For example, y=25 gives 2H, y=125 gives 0 and y=225 gives -2H, where H is
        // HundredPercentValue.
        var value = (long)Math.Round((250.0 - currentPosition.Y - 25) * HundredPercentValue / 50
                                     - 2 * HundredPercentValue);
        // Unless exactly Control is held, the value snaps to a 5 percent step after a half-percent
        // shift. For example, with H=1000 and 437: 43.7 plus 0.5 is 44.2, divided by 5 is 8.84,
        // which rounds to 9, giving 45 percent, or 450.
        if (Keyboard.Modifiers != ModifierKeys.Control)
          value = (long)Math.Round(Math.Round((value * 100.0 / HundredPercentValue + 0.5) / 5.0) * 5.0 *
                                   HundredPercentValue / 100.0);

        // The result is clamped to the parameter's own MinValue and MaxValue.
        value = Math.Max(Math.Min(value, LowerLimitParameter.MaxValue), LowerLimitParameter.MinValue);

        LowerLimitParameter.Value = value;
      }

      if (_isDragUpperLimitActive)
      {
        var currentPosition = getCurrentPosition();

        var value = (long)Math.Round((250.0 - currentPosition.Y - 25) * HundredPercentValue / 50
                                     - 2 * HundredPercentValue);
        if (Keyboard.Modifiers != ModifierKeys.Control)
          value = (long)Math.Round(Math.Round((value * 100.0 / HundredPercentValue + 0.5) / 5.0) * 5.0 *
                                   HundredPercentValue / 100.0);

        value = Math.Max(Math.Min(value, UpperLimitParameter.MaxValue), UpperLimitParameter.MinValue);

        UpperLimitParameter.Value = value;
      }
    }

    private void commitMovement()
    {
      if (_isDragLowerLimitActive)
      {
        // Only on release is the value sent through DeviceShell.Write, together with its
        // ToByteArray bytes. During the drag, only Value changes.
        LowerLimitParameter.DeviceShell.Write(LowerLimitParameter, LowerLimitParameter.ToByteArray(), true, true,
                                              true, true, true);
        _isDragLowerLimitActive = false;
      }

      if (_isDragUpperLimitActive)
      {
        UpperLimitParameter.DeviceShell.Write(UpperLimitParameter, UpperLimitParameter.ToByteArray(), true, true,
                                              true, true, true);
        _isDragUpperLimitActive = false;
      }
    }

    private void dragLowerLimit_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
    {
      if (_canvas != null)
      {
        // The start value is saved here so that cancelMovement can restore it.
        _isDragLowerLimitActive = true;
        _dragLowerLimitStartValue = LowerLimitParameter.Value;
        Focus();
      }
    }

    private void dragUpperLimit_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
    {
      if (_canvas != null)
      {
        _isDragUpperLimitActive = true;
        _dragUpperLimitStartValue = UpperLimitParameter.Value;
        Focus();
      }
    }

    private Point getCurrentPosition()
    {
      var currentPosition = Mouse.GetPosition(_canvas);
      var x = currentPosition.X;
      var y = currentPosition.Y;
      // The pointer is clamped to the canvas bounds, so dragging beyond the canvas holds the value
      // at the edge.
      x = Math.Max(Math.Min(x, _canvas.ActualWidth), 0);
      y = Math.Max(Math.Min(y, _canvas.ActualHeight), 0);

      return new Point(x, y);
    }

    /// <summary>
    /// At most these flags are true only between a left press on a part and a commit or cancel.
    /// </summary>
    private bool _isDragLowerLimitActive = false;
    private bool _isDragUpperLimitActive = false;
    private long _dragLowerLimitStartValue = 0;
    private long _dragUpperLimitStartValue = 0;
    private Path _dragLowerLimit = null;
    private Path _dragUpperLimit = null;
    private Grid _canvas = null;
    public static readonly DependencyProperty LowerLimitParameterProperty;
    public static readonly DependencyProperty UpperLimitParameterProperty;
  }
}
