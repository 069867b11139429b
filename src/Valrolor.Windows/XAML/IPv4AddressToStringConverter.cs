using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.Windows.XAML
{
    /// <summary>
    /// Text of a TextBox for an IPv4 address. The values are the TextBox and the address text;
    /// the typed text goes back to the address only, the TextBox binding is left alone.
    /// </summary>
    public class IPv4AddressToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values[1] as string ?? string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new[] { Binding.DoNothing, value };
        }
    }
}
