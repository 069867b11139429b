using System;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Value notation for references to other device parameters.
    /// </summary>
    public class ReferenceValueNotation : ValueNotation
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceValueNotation"/> class.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        public ReferenceValueNotation(IntegerDeviceParameter deviceParameter)
            : base(deviceParameter)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts a integer value to a reference string.
        /// </summary>
        /// <param name="value">The integer value.</param>
        /// <param name="withDecoration">if set to <c>true</c> format with decoration.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="ignoreHasNoData">if set to <c>true</c> [ignore has no data].</param>
        /// <returns>A format value as a string.</returns>
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            // A null value gives null, before any no-data or reference handling.
            if (value == null)
                return null;

            if ((DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
                return "No Data";

            if (DeviceParameter is IntegerDeviceParameter && (IsInteger(value) || value is decimal))
            {
                // The value is re-parsed through its string form as a long or a ulong to match the
                // parameter's signedness. A fractional decimal such as 3.5 fails to parse and is
                // caught below.
                if ((DeviceParameter as IntegerDeviceParameter).IsSignedDataType)
                {
                    // Any failure, from the parse or from CalcReferencedParameter, falls back to a
                    // bare "&" (or empty text), so display never throws.
                    try
                    {
                        DeviceParameter referncedParameter = DeviceParameter.CalcReferencedParameter(long.Parse(value.ToString()), DeviceParameter.DeviceShell);
                        // With decoration, a reference shows as "&" plus the InternalName. A value
                        // that resolves to no parameter shows "&" alone.
                        return (withDecoration ? "&" : "") + (referncedParameter != null ? referncedParameter.InternalName : "");
                    }
                    catch
                    {
                        return withDecoration ? "&" : "";
                    }
                }
                else
                {
                    try
                    {
                        DeviceParameter referncedParameter = DeviceParameter.CalcReferencedParameter(ulong.Parse(value.ToString()), DeviceParameter.DeviceShell);
                        return (withDecoration ? "&" : "") + (referncedParameter != null ? referncedParameter.InternalName : "");
                    }
                    catch
                    {
                        return withDecoration ? "&" : "";
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the string value.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        /// <returns>A device parameter reference as a decimal value.</returns>
        /// <exception cref="System.ArgumentNullException">if the string value is null.</exception>
        /// <exception cref="LocalizedException">if the string value refers to no device parameter.</exception>
        public override object ParseString(string stringValue)
        {
            if (stringValue == null)
                throw new ArgumentNullException();

            if (DeviceParameter is IntegerDeviceParameter)
            {
                // Input that is empty or only "&" maps to reference value 0.
                if (stringValue.Replace("&", "").Trim() == string.Empty)
                    return (decimal)0;

                // Every "&" is removed, not just a leading one. The rest goes to Find without
                // trimming.
                DeviceParameter deviceParameter = DeviceParameter.DeviceShell.DeviceParameterList.Find(stringValue.Replace("&", ""));
                if (deviceParameter == null)
                    throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_InvalidReferenceValueErrorMessage));

                // The result is cast to decimal, matching the type RawValueNotation returns for
                // integer parameters.
                return (decimal)DeviceParameter.CalcReferenceValue(deviceParameter);
            }
            return null;
        }

        /// <summary>
        /// Clone the value notation. 
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <returns>A reference value notation object</returns>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // The as cast passes null when the parameter is not an IntegerDeviceParameter.
            return new ReferenceValueNotation(deviceParameter as IntegerDeviceParameter);
        }
        
        #endregion
    }
}
