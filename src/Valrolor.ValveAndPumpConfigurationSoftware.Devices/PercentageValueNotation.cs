namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using System;
    using System.Globalization;
    using System.Linq;

    using Valrolor.Common;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

    /// <summary>
    /// Resolves percentage values from raw data.
    /// </summary>
    public class PercentageValueNotation : ValueNotation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PercentageValueNotation"/> class.
        /// </summary>
        /// <param name="deviceParameter">
        /// The specified device parameter.
        /// </param>
        /// <param name="useDoubleNotation">
        /// If <see langword="true"/>, uses double notation.
        /// </param>
        public PercentageValueNotation(IntegerDeviceParameter deviceParameter, bool useDoubleNotation = false)
            : base(deviceParameter)
        {
            this.UseDoubleNotation = useDoubleNotation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PercentageValueNotation"/> class.
        /// </summary>
        /// <param name="deviceParameter">
        /// The specified device parameter.
        /// </param>
        /// <param name="useDoubleNotation">
        /// If <see langword="true"/>, uses double notation.
        /// </param>
        public PercentageValueNotation(DoubleDeviceParameter deviceParameter, bool useDoubleNotation = false)
            : base(deviceParameter)
        {
            this.UseDoubleNotation = useDoubleNotation;
        }

        /// <summary>
        /// Gets a value indicating whether to use the double notation.
        /// </summary>
        public bool UseDoubleNotation { get; }

        /// <summary>
        /// Converts the specified value to a string representation of the value.
        /// </summary>
        /// <param name="value">
        /// The value to convert.
        /// </param>
        /// <param name="withDecoration">
        /// If <see langword="true"/>, the string representation contains the decorated information, e.g. <example>0,1 %</example>.
        /// </param>
        /// <param name="formatProvider">
        /// An <see cref="IFormatProvider"/> instance that supplies format information about the value to convert.
        /// </param>
        /// <param name="ignoreHasNoData">
        /// If <see langword="true"/> the inner <see cref="DeviceParameter.HasNoData"/> is ignored.
        /// </param>
        /// <returns>
        /// A string representation of the value.
        /// </returns>
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (this.DeviceParameter?.HasNoData == true && !ignoreHasNoData)
            {
                return "No Data";
            }

            var decimalValue = ValueNotation.ConvertToDecimal(value);
            if (decimalValue == null)
            {
                return null;
            }

            var hundredPercentValue = this.getHundredPercentValue();
            var offsetValue = this.getOffsetValue();

            var shouldOverload = this.DeviceParameter?.ValueNotations.Any(x => x is PercentageValueNotation) != null;

            if (this.DeviceParameter is IntegerDeviceParameter integerDeviceParameter && shouldOverload)
            {
                if (decimalValue == integerDeviceParameter.DataType.GetMinValue() && decimalValue != 0)
                {
                    decimalValue = -2 * hundredPercentValue;
                }
                else if (decimalValue == integerDeviceParameter.DataType.GetMaxValue())
                {
                    decimalValue = 2 * hundredPercentValue;
                }
            }

            var percentageValue = (((double)decimalValue.Value - (double)offsetValue) * 100 / (double)(hundredPercentValue - offsetValue)) / (this.UseDoubleNotation ? 100 : 1);
            var decimalPlaces = (this.UseDoubleNotation ? 3 : 2) * (this.DeviceParameter is DoubleDeviceParameter ? 2 : 1);
            var numberString = string.Format(formatProvider, $"{{0:0.{string.Join(string.Empty, Enumerable.Range(0, decimalPlaces).Select(x => "0"))}}}", Math.Round(percentageValue, decimalPlaces));
            var resultString = numberString + (withDecoration && !this.UseDoubleNotation ? "%" : string.Empty);

            if (resultString.Equals("199.99%"))
            {
                return "200.00%";
            }

            return resultString;
        }

        /// <summary>
        /// Converts the specified string value to a value.
        /// </summary>
        /// <param name="stringValue">
        /// The string value to parse.
        /// </param>
        /// <returns>
        /// The parsed value.
        /// </returns>
        public override object ParseString(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
            {
                throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_EmptyStringErrorMessage));
            }

            if (!double.TryParse(ValueNotation.GetInvariantDoubleString(stringValue.Replace("%", string.Empty)), NumberStyles.Float, CultureInfo.InvariantCulture, out var percentageValue))
            {
                throw new LocalizedException(new LocalizedString(() => Resources.PercentageValueNotation_InvalidPercentageValueErrorMessage));
            }

            percentageValue *= this.UseDoubleNotation ? 100 : 1;
            var hundredPercentValue = this.getHundredPercentValue();
            var offsetValue = this.getOffsetValue();
            var value = (decimal)percentageValue * (hundredPercentValue - offsetValue) / 100 + offsetValue;
            if (this.DeviceParameter is IntegerDeviceParameter integerDeviceParameter)
            {
                if (value < integerDeviceParameter.DataType.GetMinValue())
                {
                    value = integerDeviceParameter.DataType.GetMinValue();
                }
                else if (value > integerDeviceParameter.DataType.GetMaxValue())
                {
                    value = integerDeviceParameter.DataType.GetMaxValue();
                }
            }

            return this.DeviceParameter is DoubleDeviceParameter ? (object)Math.Round((double)value, 4) : Math.Round(value);
        }

        /// <summary>
        /// Resolves the value representing 100.00 %.
        /// </summary>
        /// <returns>
        /// The value representing 100.00 %.
        /// </returns>
        private decimal getHundredPercentValue()
        {
            var attribute = this.DeviceParameter?.Attributes.ContainsKey("uni") == true ? this.DeviceParameter.Attributes["uni"] : null;
            switch (attribute)
            {
                case "1/FLLSCL32":
                    return 100000;

                case "1/ADCMAX":
                case "1/DACMAX":
                    if (this.DeviceParameter is IntegerDeviceParameter parameter && parameter.MaxValue != parameter.DataType.GetMaxValue())
                    {
                        return parameter.MaxValue;
                    }

                    break;

                default:
                    return 16384;
            }

            return 4095;
        }

        /// <summary>
        /// Resolves the value representing 0.00 %.
        /// </summary>
        /// <returns>
        /// The value representing 0.00 %.
        /// </returns>
        private decimal getOffsetValue()
        {
            var attribute = this.DeviceParameter?.Attributes.ContainsKey("uni") == true ? this.DeviceParameter.Attributes["uni"] : null;
            if (attribute == "1/ADCMAX" || attribute == "1/DACMAX")
            {
                if (this.DeviceParameter is IntegerDeviceParameter parameter && parameter.MaxValue != parameter.DataType.GetMaxValue())
                {
                    return parameter.MinValue;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Creates a new <see cref="IValueNotation"/> instance with the same member values as the existing <see cref="IValueNotation"/> instance.
        /// </summary>
        /// <param name="deviceParameter">
        /// The <see cref="DeviceParameter"/> instance that is associated with the clone.
        /// </param>
        /// <returns>
        /// A clone of the existing <see cref="IValueNotation"/> instance.
        /// </returns>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            if (deviceParameter is DoubleDeviceParameter)
            {
                return new PercentageValueNotation(deviceParameter as DoubleDeviceParameter, this.UseDoubleNotation);
            }

            return new PercentageValueNotation(deviceParameter as IntegerDeviceParameter, this.UseDoubleNotation);
        }
    }
}
