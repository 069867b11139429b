using System;
using Valrolor.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Represents a value notation that displays a numerical device parameter value as an analog value scaled according to the analog input type.
    /// </summary>
    public class AnalogValueNotation : ValueNotation
    {
        /// <summary>
        /// A linear map from the raw range x0..x1 to the physical range y0..y1.
        /// </summary>
        internal struct AnalogValueNotationStruct
        {
            public double x0;
            public double x1;
            public double y0;
            public double y1;
            public string Unit;
            public AnalogValueNotationStruct(double _x0, double _x1, double _y0, double _y1, string _Unit)
            {
                x0 = _x0;
                x1 = _x1;
                y0 = _y0;
                y1 = _y1;
                Unit = _Unit;
            }
        }
        /// <summary>
        /// Keyed by the numeric value of the type parameter. Key 0 maps raw to raw and has no unit,
        /// and it is also the fallback for unknown types.
        /// </summary>
        private Dictionary<decimal, AnalogValueNotationStruct> AnalogTypes = new Dictionary<decimal, AnalogValueNotationStruct>
        {
            { 0x00000000, new AnalogValueNotationStruct(0,16384,0,16384,"")},
            { 0x00000001 * 0x01, new AnalogValueNotationStruct(-16384,16384,-10,10,"V")},
            { 0x00000001 * 0x02, new AnalogValueNotationStruct(0,16384,0,10,"V")},
            { 0x00000001 * 0x03, new AnalogValueNotationStruct(-16384,16384,-10,10,"mA")},
            { 0x00000001 * 0x04, new AnalogValueNotationStruct(0,16384,0,10,"mA")},
            { 0x00000001 * 0x05, new AnalogValueNotationStruct(0,16384,4,20,"mA")},
            { 0x00000001 * 0x07, new AnalogValueNotationStruct(0,16384,0,10,"mA")},
            { 0x00000001 * 0x08, new AnalogValueNotationStruct(0,16384,4,20,"mA")},
            { 0x00000001 * 0x09, new AnalogValueNotationStruct(-16384,16384,-10,10,"V")},
            { 0x00000001 * 0x0A, new AnalogValueNotationStruct(0,16384,0,10,"V")},
            { 0x00000001 * 0x0B, new AnalogValueNotationStruct(-16384,16384,4,20,"mA")},
            { 0x00000001 * 0x0C, new AnalogValueNotationStruct(-16384,16384,4,20,"mA")},
        };

        /// <summary>
        /// Unit of measurement 'V', 'mA' or string.Empty otherwise.
        /// </summary>
        public string Unit
        {
            get
            {
                // An unknown type gives an empty unit, which matches the fallback entry 0.
                if (!AnalogTypes.ContainsKey(TypeDeviceParameter.NumericValue)) return string.Empty;
                else return AnalogTypes[TypeDeviceParameter.NumericValue].Unit;
            }
        }

        public NumericDeviceParameter TypeDeviceParameter { get; private set; }

        /// <summary>
        /// Creates a new AnalogValueNotation object.
        /// </summary>
        public AnalogValueNotation(NumericDeviceParameter deviceParameter, NumericDeviceParameter typeDeviceParameter)
            : base(deviceParameter)
        {
            // The scaling depends entirely on the type parameter, so it is required.
            if (typeDeviceParameter == null) throw new ArgumentException("typeDeviceParameter");
            TypeDeviceParameter = typeDeviceParameter;
            TypeDeviceParameter.PropertyChanged += delegate (object s, PropertyChangedEventArgs a)
            {
                if (a.PropertyName == "Value") // update value reflecting the new value notation
                {
                    // A type change alters both the unit and the displayed value, so both are
                    // raised.
                    OnPropertyChanged<AnalogValueNotation>(x => x.Unit);
                    OnPropertyChanged<AnalogValueNotation>(x => x.DeviceParameter);
                }
            };
        }
        /// <summary>
        /// Converts the given value to a string.
        /// </summary>
        /// <param name="value">Value that is to be formatted. If null not string value is returned.</param>
        /// <param name="withDecoration">true to include a value notation decoration (unit of measurement), false to just get the numerical value.</param>
        /// <returns>String representation of the value or null.</returns>
        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            string stringValue = null;
            // HasNoData takes priority over any value unless the caller asks to ignore it.
            if ((DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                stringValue = "No Data";
                return stringValue;
            }

            double doubleValue = ConvertToDouble(value);
            // Any value that cannot be converted gives null, not a formatted string.
            if (doubleValue.Equals(double.NaN))
                return stringValue;
            stringValue = string.Format(formatProvider, "{0:0.00}", doubleValue) + (withDecoration ? Unit : "");
            return stringValue;
        }
        /// <summary>
        /// Converts the given value to a double.
        /// </summary>
        /// <param name="value">Value that is to be converted.</param>
        /// <returns>Converted value or double.NaN if no value could be extracted.</returns>
        public override double ConvertToDouble(object value)
        {
            double doubleValue = double.NaN;
            if (value == null) return doubleValue;

            if (DeviceParameter is IntegerDeviceParameter) // value notation can only be applied to integer
            {
                if (IsInteger(value) || value is decimal)
                {
                    // Going through ToString lets every integer type and decimal share a single
                    // path.
                    decimal intValue = decimal.Parse(value.ToString());

                    AnalogValueNotationStruct analogValueNotationStruct;

                    if (!AnalogTypes.ContainsKey(TypeDeviceParameter.NumericValue))
                        analogValueNotationStruct = AnalogTypes[0x00000000];
                    else
                        analogValueNotationStruct = AnalogTypes[TypeDeviceParameter.NumericValue];

                    // y = y0 + (y1-y0)(raw-x0)/(x1-x0). With type 0x02, raw 8192 gives 5.00 V.
                    // With type 0x05, raw 8192 gives 4 + 16·0.5 = 12 mA.
                    doubleValue = analogValueNotationStruct.y0 + (((analogValueNotationStruct.y1 - analogValueNotationStruct.y0) * ((double)intValue - analogValueNotationStruct.x0)) / (analogValueNotationStruct.x1 - analogValueNotationStruct.x0));
                }
            }
            return doubleValue;
        }
        /// <summary>
        /// Parser function that translates a string value representation into a valid value that is accepted by the device parameter that is associated with this value notation.
        /// </summary>
        /// <param name="stringValue">string value representation to be parsed.</param>
        /// <returns>Value compatible with the device parameter.</returns>
        public override object ParseString(string stringValue)
        {
            if (stringValue == null) throw new ArgumentNullException();

            if (DeviceParameter is IntegerDeviceParameter) // value notation can only be applied to integer
            {
                if (stringValue == string.Empty) throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_EmptyStringErrorMessage));
                // The unit is removed and the number is parsed culture-invariantly, so an input
                // such as "5.00V" is accepted.
                if (!double.TryParse(GetInvariantDoubleString(string.IsNullOrEmpty(Unit) ? stringValue : stringValue.Replace(Unit, "")), NumberStyles.Float, CultureInfo.InvariantCulture, out double newValue)) // try to parse it in culture independent mode
                    throw new LocalizedException(new LocalizedString(() => Resources.AnalogValueNotation_InvalidAnalogValueErrorMessage));
                else
                {
                    AnalogValueNotationStruct analogValueNotationStruct;

                    if (!AnalogTypes.ContainsKey(TypeDeviceParameter.NumericValue))
                        analogValueNotationStruct = AnalogTypes[0x00000000];
                    else
                        analogValueNotationStruct = AnalogTypes[TypeDeviceParameter.NumericValue];

                    // This is the inverse of ConvertToDouble, rounded to a whole raw count. With
                    // type 0x02, 5 V gives 8192. Math.Round rounds halves to even.
                    return (decimal)Math.Round(analogValueNotationStruct.x0 + (((newValue - analogValueNotationStruct.y0) * (analogValueNotationStruct.x1 - analogValueNotationStruct.x0)) / (analogValueNotationStruct.y1 - analogValueNotationStruct.y0)));
                }
            }
            // Non-integer parameters have no analog meaning, so null is returned.
            return null;
        }

        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // The clone keeps the same type parameter, so it scales the same way as the original.
            return new AnalogValueNotation(deviceParameter as NumericDeviceParameter, TypeDeviceParameter);
        }
    }
}
