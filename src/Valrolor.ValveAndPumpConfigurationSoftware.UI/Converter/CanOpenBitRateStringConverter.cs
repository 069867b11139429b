/*
 * Turns a CanOpenBitRate into display text for one-way bindings; any other value, null included,
 * gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Converter
{
    /// <summary>
    /// Converts a CanOpenBitRate to its localized text. Each member has the resource
    /// CanOpenBitRateStringConverter_[member name]; the current Resources.Culture applies.
    /// </summary>
    [ValueConversion(typeof(CanOpenBitRate), typeof(string))]
    public class CanOpenBitRateStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The key uses the enum's name. An undefined numeric value gives its number as text,
            // and a key with no resource makes GetString return null.
            return value is CanOpenBitRate bitRate
                ? Properties.Resources.ResourceManager.GetString("CanOpenBitRateStringConverter_" + bitRate, Properties.Resources.Culture)
                : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting text back to a bit rate throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
