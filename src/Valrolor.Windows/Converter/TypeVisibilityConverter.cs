/*
 * Shows an element when the bound object's runtime type equals the Type in the converter parameter
 * or appears in the list from GetParentTypes, and collapses it otherwise.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Valrolor.Common;

namespace Valrolor.Windows.Converter
{
    /// <summary>
    /// Prüft ab, ob der Typ von dem angegebenen abstammt oder dieser ist.
    /// Basiert dabei NICHT auf den Typenamen.
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class TypeVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// A null value or a parameter that is not a Type gives null. Unlike the bool converters,
        /// the hidden state is always Collapsed, because the parameter carries the Type.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter is Type ?
                (value.GetType() == (Type)parameter ||
                        value.GetType().GetParentTypes().ToList().Contains((Type)parameter)
                        ? Visibility.Visible : Visibility.Collapsed ) as Visibility?
                : (Visibility?)null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
