/*
 * Combines a multi-binding's bool values with logical AND, skipping any value that is not a bool,
 * such as null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    public class AndConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// An empty array, or one holding no bools, gives true, since All over no items is true;
        /// {true, null} gives true and {true, false} gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Where(x => x is bool)
                .OfType<bool>()
                .Concat(values.Where(x => x is bool?)
                        .OfType<bool?>()
                        .Where(x => x.HasValue)
                        .Select(x => x.Value))
                        .All(x => x);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
