using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Converts between the DeviceType and a bool value
    /// </summary>
    [ValueConversion(typeof(DeviceType), typeof(bool))]
    public class DeviceTypeBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts DeviceType value to bool (True only if passed DeviceType is the same as the parameter)
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only when both are DeviceType and equal. Any other input, including a parameter
            // given as a plain string, yields null rather than false.
            if (value is DeviceType && parameter is DeviceType)
            {
                return (DeviceType)value == (DeviceType)parameter;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a checked control writes its parameter back. Unchecking yields null.
            if (value is bool && parameter is DeviceType && ((bool)value))
            {
                return (DeviceType)parameter;
            }

            return null;
        }

        #endregion
    }
}
