/*
 * Turns a multi-binding's bool values into a Visibility: Visible when none of them is false,
 * otherwise a fallback state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    public class AndVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Non-bool values are skipped, so no bools at all means Visible. On a false, the result is
        /// the parameter if it is a Visibility (e.g. Hidden), else Collapsed; a parameter given as
        /// a string also gives Collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Where(x => x is bool)
                .OfType<bool>()
                .Concat(values.Where(x => x is bool?)
                        .OfType<bool?>()
                        .Where(x => x.HasValue)
                        .Select(x => x.Value))
                        .All(x => x)
                        ? Visibility.Visible :
                        parameter is Visibility ?
                        (Visibility)parameter :
                        Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
