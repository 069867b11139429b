/*
 * Turns a bound value into a Visibility, showing the element only when the value is non-null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class NullVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// A value gives Visible; null gives the parameter Visibility, or Collapsed by default.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string parameter such as "Hidden" from plain XAML is not a Visibility, so it falls
            // back to Collapsed; pass {x:Static Visibility.Hidden} to keep layout space.
            return value != null ? Visibility.Visible : parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed;
        }

        /// <summary>
        /// Suits one-way bindings only, since a visibility cannot recover the original value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
