/*
 * Combines a multi-binding's bool values with logical OR, skipping any value that is not a bool,
 * such as null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.Windows.Converter
{
    public class OrConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// The result is true if at least one bool is true; an empty array or one with no bools
        /// gives false, e.g. {null, false} gives false and {false, true} gives true.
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
                        .Any();                       
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
