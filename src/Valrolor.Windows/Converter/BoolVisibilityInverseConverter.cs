/*
 * Maps a bool to Visibility the other way round, so true hides the element and false shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class BoolVisibilityInverseConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// True gives the parameter if it is a Visibility, else Collapsed; false gives Visible; a
        /// non-bool value gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Boolean ? ((Boolean)value ? (parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed) : Visibility.Visible) as Visibility? : (Visibility?)null);
        }

        /// <summary>
        /// Visible maps to false, Hidden or Collapsed to true, and anything else to null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Visibility ? (Visibility)value != Visibility.Visible : (bool?)null);
        }

        #endregion
    }
}
