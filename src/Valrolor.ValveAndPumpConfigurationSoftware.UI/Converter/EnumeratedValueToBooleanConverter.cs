using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Converter
{
    /// <summary>
    /// Checks a radio button when the bound enumerated value (or its number) equals the converter parameter;
    /// checking it sets the parameter's value.
    /// </summary>
    public class EnumeratedValueToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && System.Convert.ToInt32(value) == System.Convert.ToInt32(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? (targetType.IsEnum ? Enum.ToObject(targetType, parameter) : System.Convert.ChangeType(parameter, targetType)) : Binding.DoNothing;
        }

        #endregion
    }
}
