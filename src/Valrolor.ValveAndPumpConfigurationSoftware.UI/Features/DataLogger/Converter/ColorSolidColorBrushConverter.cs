/*
 * Turns a Color into a new SolidColorBrush for WPF bindings and turns a brush back into its Color.
 * A value of any other type gives null in both directions, and every call creates a new brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger.Converter
{
    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    public class ColorSolidColorBrushConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (!(value is Color))
            {
                return null;
            }

            return new SolidColorBrush((Color)value);
        }

        public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is SolidColorBrush ? ((SolidColorBrush)value).Color : default(Color?);
        }
    }
}
