/*
 * Maps a bool to Visibility and back, with the converter parameter choosing the hidden state.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class BoolVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// True gives Visible; false gives the parameter if it is a Visibility, else Collapsed; a
        /// non-bool value gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Boolean ? ((Boolean)value ? Visibility.Visible : parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed) as Visibility? : (Visibility?)null);
        }

        /// <summary>
        /// Visible maps to true, Hidden and Collapsed to false, and anything else to null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Visibility ? ((Visibility)value == Visibility.Visible) : (bool?)null);
        }

        #endregion
    }
}
