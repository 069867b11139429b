/*
 * Attaches device-parameter data to any WPF element and gives that element's tool tips a shared
 * style. Only the DeviceParameter property has a change callback. When it goes from null to a
 * value on a FrameworkElement, the callback loads a resource dictionary and registers its first
 * Style under the ToolTip type key. When it is cleared to null, that entry is removed.
 * DeviceParameter2, BitIndex and Value only store values for other code to read.
 */
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Services
{
  /// <summary>
  /// Service for displaying parameter info tool tips.
  /// </summary>
  public class DeviceParameterInfoToolTipService : DependencyObject
  {
    /// <summary>
    /// Gets the device parameter.
    /// </summary>
    /// <param name="obj">The object to get the device parameter from.</param>
    /// <returns>The device parameter, or <see langword="null"/> if no device parameter is set.</returns>
    public static DeviceParameter GetDeviceParameter(DependencyObject obj)
    {
      return (DeviceParameter)obj.GetValue(DeviceParameterProperty);
    }
    public static void SetDeviceParameter(DependencyObject obj, DeviceParameter value)
    {
      obj.SetValue(DeviceParameterProperty, value);
    }
    /// <summary>
    /// The onDeviceParameterChanged callback is registered only on this property, so setting the
    /// other three attached properties never adds or removes the style.
    /// </summary>
    public static readonly DependencyProperty DeviceParameterProperty = DependencyProperty.RegisterAttached("DeviceParameter", typeof(DeviceParameter), typeof(DeviceParameterInfoToolTipService), new PropertyMetadata(null, onDeviceParameterChanged));


    public static DeviceParameter GetDeviceParameter2(DependencyObject obj)
    {
      return (DeviceParameter)obj.GetValue(DeviceParameter2Property);
    }
    public static void SetDeviceParameter2(DependencyObject obj, DeviceParameter value)
    {
      obj.SetValue(DeviceParameter2Property, value);
    }
    public static readonly DependencyProperty DeviceParameter2Property =
        DependencyProperty.RegisterAttached("DeviceParameter2", typeof(DeviceParameter), typeof(DeviceParameterInfoToolTipService), new PropertyMetadata(null));


    public static int? GetBitIndex(DependencyObject obj)
    {
      return (int?)obj.GetValue(BitIndexProperty);
    }
    public static void SetBitIndex(DependencyObject obj, int? value)
    {
      obj.SetValue(BitIndexProperty, value);
    }
    public static readonly DependencyProperty BitIndexProperty =
        DependencyProperty.RegisterAttached("BitIndex", typeof(int?), typeof(DeviceParameterInfoToolTipService), new PropertyMetadata(null));

    public static string GetValue(DependencyObject obj)
    {
      return (string)obj.GetValue(ValueProperty);
    }
    public static void SetValue(DependencyObject obj, string value)
    {
      obj.SetValue(ValueProperty, value);
    }
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.RegisterAttached("Value", typeof(string), typeof(DeviceParameterInfoToolTipService), new PropertyMetadata(null));

    private static void onDeviceParameterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      if (sender is FrameworkElement element)
      {
        // Clearing the parameter removes the style entry. Elements that never received it are
        // skipped by the Contains check.
        if (args.OldValue != null && args.NewValue == null)
        {
          if (element.Resources.Contains(typeof(ToolTip)))
          {
            element.Resources.Remove(typeof(ToolTip));
          }
        }
        else if (args.OldValue == null)
        {
          // This runs only on the first assignment from null. Swapping one non-null parameter for
          // another takes neither branch, so the style stays in place. A fresh dictionary is
          // loaded on each call, and Cast throws if its first value is not a Style.
          Style style = new ResourceDictionary() { Source = new System.Uri("/Valrolor.ValveAndPumpConfigurationSoftware.UI;component/Controls/DeviceParameterInfoToolTipServiceDictionary.xaml", System.UriKind.Relative) }.Values.Cast<Style>().FirstOrDefault();

          if (style != null)
          {
            // Keying by typeof(ToolTip) makes this the implicit style for ToolTips that look up
            // resources through this element.
            element.Resources.Add(typeof(ToolTip), style);
          }
        }
      }
    }
  }
}
