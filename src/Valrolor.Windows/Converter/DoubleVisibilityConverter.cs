/*
 * Shows an element for a non-zero double and hides it for zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    [ValueConversion(typeof(Double), typeof(Visibility))]
    public class DoubleVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Only a boxed Double matches, so an int gives null. 0.0 and -0.0 give the parameter if it
        /// is a Visibility, else Collapsed, while NaN is unequal to 0 and so gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Double ? (Double)value != 0 ? Visibility.Visible : parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed : (Visibility?)null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
