using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Converter
{
    /// <summary>
    /// Shows a device parameter's current value in the notation given as the first value. The
    /// second value (the parameter's Value) is bound only so the text follows every value change.
    /// </summary>
    public class NotationValueStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 1 && values[0] is IValueNotation valueNotation && valueNotation.DeviceParameter != null)
            {
                return valueNotation.ConvertToString(valueNotation.DeviceParameter.ObjectValue);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
