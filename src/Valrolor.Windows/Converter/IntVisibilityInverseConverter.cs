/*
 * Shows an element only when an int is zero, and hides it otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    [ValueConversion(typeof(Int32), typeof(Visibility))]
    public class IntVisibilityInverseConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// 0 gives Visible; any other Int32 gives the parameter if it is a Visibility, else
        /// Collapsed; a value of another type, even a long, gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Int32 ? (Int32)value != 0 ? (parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed) : Visibility.Visible : (Visibility?)null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
