using System;
using System.Globalization;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings.Converter
{
    /// <summary>
    /// A <see cref="IValueConverter"/> that can convert values of type
    /// <see cref="AccessLevel"/> into values of type <see cref="string"/>.
    /// </summary>
    [ValueConversion(typeof(AccessLevel), typeof(string))]
    public class AccessLevelStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a value of type <see cref="AccessLevel"/> to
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
            if (value is AccessLevel)
            {
                // Each case reads its text on every call through Resources, which looks up with
                // Resources.Culture, or the current UI culture when that is null; the culture
                // argument of this method is never used.
                switch ((AccessLevel)value)
                {
                    // Keys run Level0 to Level4 with the members; a member added to
                    // AccessLevel needs its own case and resource key, or it shows nothing.
                    case AccessLevel.Level0:
                        return Resources.AccessLevelStringConverter_Level0;
                    case AccessLevel.Level1:
                        return Resources.AccessLevelStringConverter_Level1;
                    case AccessLevel.Level2:
                        return Resources.AccessLevelStringConverter_Level2;
                    case AccessLevel.Level3:
                        return Resources.AccessLevelStringConverter_Level3;
                    case AccessLevel.Level4:
                        return Resources.AccessLevelStringConverter_Level4;
                    // Also reached by numbers cast to AccessLevel that match none of the listed
                    // members.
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
