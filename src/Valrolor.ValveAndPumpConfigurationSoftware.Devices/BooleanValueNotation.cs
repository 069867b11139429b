#pragma warning disable CA1062
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using System;
    using Common;
    using Properties;

    /// <summary>
    /// Represents the notation of <see cref="IntegerDeviceParameter"/> value.
    /// </summary>
    /// <remarks>
    /// Derived classes, e.g. <see cref="StateValueNotation" /> represent a value
    /// notation of a simple data type.
    /// </remarks>
    [CLSCompliant(false)]
    public abstract class BooleanValueNotation : ValueNotation
    {
        /// <summary>Initializes a new instance of the <see cref="BooleanValueNotation"/> class.</summary>
        /// <param name="deviceParameter"> The device parameter to notate.</param>
        /// <param name="falseValue"> The raw value that stands for false.</param>
        /// <param name="trueValue"> The raw value that stands for true.</param>
        /// <param name="localizedFalseValueDescription"> The localized description of the false-value.</param>
        /// <param name="localizedTrueValueDescription"> The localized description of the true-value.</param>
        protected BooleanValueNotation(IntegerDeviceParameter deviceParameter, decimal? falseValue, decimal? trueValue, LocalizedString localizedFalseValueDescription, LocalizedString localizedTrueValueDescription)
            : base(deviceParameter)
        {
            // When only one raw value is given the other stays null; when neither is given they
            // default to 0 for false and 1 for true.
            this.FalseValue = falseValue ?? (trueValue == null ? decimal.Zero : (decimal?)null);
            this.TrueValue = trueValue ?? (falseValue == null ? decimal.One : (decimal?)null);
            this.LocalizedFalseValueDescription = localizedFalseValueDescription;
            this.LocalizedTrueValueDescription = localizedTrueValueDescription;
        }

        /// <summary>Gets the false device parameter value in terms of raw device data.</summary>
        /// <value>The false device parameter value in terms of raw device data.</value>
        public decimal? FalseValue { get; private set; }

        /// <summary>Gets the true device parameter value in terms of raw device data.</summary>
        /// <value>The true device parameter value in terms of raw device data.</value>
        public decimal? TrueValue { get; private set; }

        /// <summary>Gets the localized false-value.</summary>
        /// <value>The localized false-value.</value>
        public LocalizedString LocalizedFalseValueDescription { get; private set; }

        /// <summary>Gets the localized true-value.</summary>
        /// <value>The localized true-value.</value>
        public LocalizedString LocalizedTrueValueDescription { get; private set; }

        /// <inheritdoc />
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (value == null)
            {
                return null;
            }

            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                return "No Data";
            }

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (IsInteger(value) || value is decimal)
                {
                    decimal decimalValue = decimal.Parse(value.ToString());

                    // Exact matches win; any other value reads as true when a false value is
                    // defined (e.g. false = 0, raw 5 gives True) and as false when only a true
                    // value is defined.
                    if (decimalValue == this.FalseValue)
                    {
                        return false.ToString();
                    }
                    else if (decimalValue == this.TrueValue)
                    {
                        return true.ToString();
                    }
                    else if (this.FalseValue != null)
                    {
                        return true.ToString();
                    }
                    else
                    {
                        return false.ToString();
                    }
                }
            }

            return null;
        }

        /// <inheritdoc />
        public override object ParseString(string stringValue)
        {
            if (stringValue == null)
            {
                throw new ArgumentNullException();
            }

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                // An empty string is rejected with a localized error, while other text that is not
                // a boolean returns null.
                if (stringValue == string.Empty)
                {
                    throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_EmptyStringErrorMessage));
                }

                if (bool.TryParse(stringValue, out bool value))
                {
                    if (value)
                    {
                        // When TrueValue is null the true raw value is taken as 1, or 0 if
                        // FalseValue is itself 1; the false branch mirrors this.
                        return this.TrueValue ?? (this.FalseValue == decimal.Zero ? decimal.One : decimal.Zero);
                    }
                    else
                    {
                        return this.FalseValue ?? (this.TrueValue == decimal.Zero ? decimal.One : decimal.Zero);
                    }
                }
            }

            return null;
        }
    }
}
