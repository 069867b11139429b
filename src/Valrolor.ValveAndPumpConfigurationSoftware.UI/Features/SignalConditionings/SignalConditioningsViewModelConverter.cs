/*
 * Wraps the bound device model in a new SignalConditioningsViewModel on every conversion. A value
 * that is not a HydraulicDeviceModel gives a view model whose device model is null. Conversion
 * works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings
{
  [ValueConversion(typeof (HydraulicDeviceModel), typeof (SignalConditioningsViewModel))]
  public class SignalConditioningsViewModelConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new SignalConditioningsViewModel(value as HydraulicDeviceModel);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
  }
}
