/*
 * Shows an element for a non-zero int and hides it for zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    [ValueConversion(typeof(Int32), typeof(Visibility))]
    public class IntVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Only a boxed Int32 matches, so a long or short gives null. For example, 5 or -1 gives
        /// Visible, and 0 gives the parameter if it is a Visibility, else Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Int32 ? (Int32)value != 0 ? Visibility.Visible : parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed : (Visibility?)null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
