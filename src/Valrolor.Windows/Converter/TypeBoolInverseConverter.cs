using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Valrolor.Common;

namespace Valrolor.Windows.Converter
{
    /// <summary>
    /// Prüft ab, ob der Typ von dem angegebenen abstammt oder dieser ist.
    /// Basiert dabei NICHT auf den Typenamen.
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class TypeBoolInverseConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// True only when the value's runtime type is neither the parameter type nor among its
        /// parent types. A null value or a parameter that is not a Type yields null, not false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The check compares Type objects, so two types with the same name in different
            // assemblies do not match.
            return value != null && parameter is Type ?
                (bool?)(value.GetType() != (Type)parameter &&
                        !value.GetType().GetParentTypes().ToList().Contains((Type)parameter))
                : (bool?)null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
