using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.Windows.XAML
{
    /// <summary>
    /// Background of a TextBox for an IPv4 address. The values are the TextBox and the address
    /// text; a text that is no IPv4 address turns the background light pink.
    /// </summary>
    public class IPv4AddressToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return IPv4Filter.IsIPv4Address(values[1] as string) ? SystemColors.WindowBrush : Brushes.LightPink;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
