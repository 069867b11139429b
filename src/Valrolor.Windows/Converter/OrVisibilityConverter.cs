/*
 * Turns a multi-binding's bool values into a Visibility: Visible when any of them is true,
 * otherwise a fallback state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    public class OrVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Non-bool values are skipped, so with no true among them, or no bools at all, the result
        /// is the parameter if it is a Visibility, else Collapsed; a parameter given as a string
        /// also gives Collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Where(x => x is bool)
                .OfType<bool>()
                .Concat(values.Where(x => x is bool?)
                        .OfType<bool?>()
                        .Where(x => x.HasValue)
                        .Select(x => x.Value))
                        .Where(x => x)
                        .Any()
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
