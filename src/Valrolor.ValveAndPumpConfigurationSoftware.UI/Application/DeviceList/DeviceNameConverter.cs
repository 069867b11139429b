/*
 * Multi-value converter that joins a product code and a serial number into one display label;
 * converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList
{
    /// <summary>
    /// Device name converter.
    /// </summary>
    internal class DeviceNameConverter : IMultiValueConverter
    {
        #region Public Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length >= 2)
            {
                var productCode = values[0] as string ?? "-";
                var serialNumber = values[1] as int?;

                // Values "AB" and 123 give " 123 / AB ". A code that is not a string or a serial
                // that is not an int each show as "-", and fewer than two values give null.
                return string.Format(" {0} / {1} ", serialNumber?.ToString() ?? "-", productCode);
            }
            else
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
