/*
 * A templated control that carries a single DoubleDeviceParameter for its style or template to
 * bind to; it has no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
  public class LeakageCompensationControl : Control
  {
    /// <summary>
    /// Defaults to null. The class does not validate the parameter or react when it changes.
    /// </summary>
    public DoubleDeviceParameter FactorParameter
    {
      get { return (DoubleDeviceParameter)GetValue(FactorParameterProperty); }
      set { SetValue(FactorParameterProperty, value); }
    }

    static LeakageCompensationControl()
    {
      FactorParameterProperty = DependencyProperty.Register(
        "FactorParameter",
        typeof(DoubleDeviceParameter), typeof(LeakageCompensationControl),
        new PropertyMetadata(null));

      // Without this override the control would not pick up a style keyed by this type.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LeakageCompensationControl),
                                                                new FrameworkPropertyMetadata(
                                                                  typeof(LeakageCompensationControl)));
    }

    public static readonly DependencyProperty FactorParameterProperty;
  }
}
