using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings.Converter
{
    /// <summary>
    /// A <see cref="IValueConverter"/> that can convert values of type
    /// <see cref="CultureInfo"/> into values of type <see cref="string"/>.
    /// </summary>
    [ValueConversion(typeof(CultureInfo), typeof(string))]
    public class CultureInfoNativeNameConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a value of type <see cref="CultureInfo"/> to
        /// a value of type <see cref="string"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">
        /// The target type to convert to.
        /// </param>
        /// <param name="parameter">An optional parameter to the conversion.</param>
        /// <param name="culture">
        /// A <see cref="CultureInfo"/> specifying the culture in which to
        /// perform the conversion operation.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> that represents the textual
        /// representation of the specified <paramref name="value"/>, 
        /// or null if <paramref name="value"/> could not be converted.
        /// </returns>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Null also fails this test, so an unset binding source yields null.
            if (!(value is CultureInfo))
            {
                return null;
            }

            // Keeps only the language part of the native name: "English (United States)" splits
            // into "English " and "United States)", and the first piece trims to "English". A name
            // without a parenthesis, such as "Deutsch", is returned whole. An empty NativeName
            // leaves no entries after RemoveEmptyEntries, and First then throws.
            return ((CultureInfo)value).NativeName.Split(new string[] { "(" }, StringSplitOptions.RemoveEmptyEntries).First().Trim();
        }

        /// <summary>
        /// This method is not supported and always returns null.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The targetType to convert to.</param>
        /// <param name="parameter">
        /// An optional parameter to the conversion.
        /// </param>
        /// <param name="culture">
        /// A <see cref="CultureInfo"/> specifying the culture in which to 
        /// perform the conversion operation.
        /// </param>
        /// <returns>
        /// Always null.
        /// </returns>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return null; // Not possible - only readonly is required
        }

        #endregion
    }
}
