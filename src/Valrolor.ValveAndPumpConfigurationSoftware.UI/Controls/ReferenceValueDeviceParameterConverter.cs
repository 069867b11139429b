/*
 * Turns a raw number, plus the device shell it belongs to, into the result of
 * DeviceParameter.CalcReferencedParameter for a two-value binding. It returns null unless there
 * are at least two values, the second is a DeviceShell, and the first is a boxed long, ulong or
 * decimal.
 */
using System;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

public class ReferenceValueDeviceParameterConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
        if (values.Length >= 2)
        {
            var deviceShell = values[1] as DeviceShell;

            if (deviceShell != null)
            {
                // check if the first parameter is of type long.
                if (values[0] is long)
                {
                    var value = (long)values[0];
                    return DeviceParameter.CalcReferencedParameter(value, deviceShell);
                }
                // check if the first parameter is of type ulong.
                if (values[0] is ulong)
                {
                    var value = (ulong)values[0];
                    return DeviceParameter.CalcReferencedParameter(value, deviceShell);
                }
                // check if the first parameter is of type decimal.
                else if (values[0] is decimal)
                {
                    var value = (decimal)values[0];

                    // The explicit cast drops any fraction toward zero. A decimal outside the long
                    // range throws OverflowException, which nothing here catches.
                    return DeviceParameter.CalcReferencedParameter((long)value, deviceShell);
                }
            }
        }

        return null;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
      System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
