/*
 * Shows an element only when a double is zero, and hides it otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    [ValueConversion(typeof(Double), typeof(Visibility))]
    public class DoubleVisibilityInverseConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Zero or -0.0 gives Visible; any other double, NaN included, gives the parameter if it is
        /// a Visibility, else Collapsed; a value that is not a boxed Double gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Double ? (Double)value != 0 ? (parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed) : Visibility.Visible : (Visibility?)null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
