using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Maps an integer parameter value to one of a fixed list of named choices and back; a value
    /// with no matching choice is shown as its plain number.
    /// </summary>
    public class EnumerationValueNotation : ValueNotation
    {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerationValueNotation" /> class.
        /// </summary>
        public EnumerationValueNotation(IntegerDeviceParameter deviceParameter, IList<EnumerationValue> values)
            : base(deviceParameter)
        {
            // A null list is replaced by an empty one, so every lookup below can run without null
            // checks and simply finds no match.
            this.Values = values ?? new List<EnumerationValue>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The values
        /// </summary>
        public IList<EnumerationValue> Values
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts the value to string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="withDecoration">if set to <c>true</c> the string is decorated.</param>
        /// <returns>
        /// The converted string
        /// </returns>
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (value == null)
            {
                return null;
            }
            // The "No Data" text takes precedence over any value unless the caller explicitly asks
            // to ignore it.
            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                return "No Data";
            }
            if (this.DeviceParameter is IntegerDeviceParameter && (ValueNotation.IsInteger(value) || value is decimal))
            {
                // Parsing the ToString text lets any integer type or decimal be compared against
                // the decimal choice values, e.g. an int 3 and a ulong 3 both become 3m.
                var decimalValue = decimal.Parse(value.ToString());

                // When no choice matches, the number itself is returned rather than null, so
                // unknown device values still display.
                return Values
                       .Where(x => x.Value == decimalValue)
                       .Select(x => x.LocalizedDescription.ToString())
                       .FirstOrDefault() ?? decimalValue.ToString();
            }

            return null;
        }

        /// <summary>
        /// Parses a string.
        /// </summary>
        /// <param name="stringValue">The value.</param>
        /// <returns>
        /// The parsed string
        /// </returns>
        /// <exception cref="ArgumentNullException">Parameter stringValue must not be null</exception>
        /// <exception cref="LocalizedException">String must not be empty</exception>
        public override object ParseString(string stringValue)
        {
            if (stringValue == null)
            {
                throw new ArgumentNullException();
            }

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (stringValue == string.Empty)
                {
                    throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_EmptyStringErrorMessage));
                }

                // The match is against the localized text, so parsing depends on the current UI
                // language; an unknown text yields null rather than an exception.
                var enumerationValue = Values.Where(x => x.LocalizedDescription.ToString() == stringValue).Select(x => (decimal?)x.Value);
                return enumerationValue.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Clones the specified device parameter.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <returns></returns>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // The same Values list instance is handed to the clone, so both notations share it.
            return new EnumerationValueNotation(deviceParameter as IntegerDeviceParameter, Values);
        }

        #endregion
    }
}
