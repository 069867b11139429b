using System;
using System.Globalization;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings.Converter
{
    /// <summary>
    /// A <see cref="IValueConverter"/> that can convert values of type
    /// <see cref="UserLevel"/> into values of type <see cref="string"/>.
    /// </summary>
    [ValueConversion(typeof(UserLevel), typeof(string))]
    public class UserLevelStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a value of type <see cref="UserLevel"/> to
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
            // A null or boxed value of any other type fails this test and falls through to null,
            // so the binding receives no text instead of an exception.
            if (value is UserLevel)
            {
                // Texts come from Resources on every call, looked up with Resources.Culture, or
                // the current UI culture when that is null; the culture argument passed to this
                // method is ignored.
                switch ((UserLevel)value)
                {
                    // Only these six members have cases; any other value, including numbers cast
                    // to UserLevel, reaches default and returns null.
                    case UserLevel.Default:
                        return Resources.UserLevelStringConverter_Default;
                    case UserLevel.Valrolor:
                        return Resources.UserLevelStringConverter_Valrolor;
                    // The shown text comes from this member's resource key, not from the member
                    // name; in the default resources it reads "Customer".
                    case UserLevel.Teststand:
                        return Resources.UserLevelStringConverter_Teststand;
                    case UserLevel.FWDeveloper:
                        return Resources.UserLevelStringConverter_FWDeveloper;
                    case UserLevel.Debug:
                        return Resources.UserLevelStringConverter_Debug;
                    case UserLevel.Developer:
                        return Resources.UserLevelStringConverter_Developer;
                    default:
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// This method is not supported and will throw an 
        /// <see cref="NotImplementedException"/>.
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
        public object ConvertBack(object value, Type targetType,
                                        object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
