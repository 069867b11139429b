/*
 * Shows an integer parameter, which a wrapped FractionValueNotation renders as
 * "numerator/denominator", as a percentage, and turns percentage text back into fraction text that
 * the same wrapped notation parses. ConvertToString divides numerator by denominator and scales by
 * 100, or by 1 in double notation. ParseString picks a base denominator from the parameter's
 * integer width and halves it each time the percentage range doubles, so larger percentages get
 * coarser steps. This notation and the wrapped one share a single device parameter, and Clone
 * keeps them paired.
 */
using System;
using System.Globalization;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class FractionPercentageValueNotation : PercentageValueNotation
    {

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="FractionPercentageValueNotation" /> class.
        /// </summary>
        /// <param name="fractionValueNotation">The fraction value notation.</param>
        /// <param name="useDoubleNotation"><c>true</c> if the UP notation with the 2 digits and no % sign is used.</param>
        public FractionPercentageValueNotation(FractionValueNotation fractionValueNotation, bool useDoubleNotation = false)
            : base(fractionValueNotation.DeviceParameter as IntegerDeviceParameter, useDoubleNotation)
        {
            // Keeping the wrapped notation lets both directions reuse its own formatting and
            // parsing of fraction text.
            this.FractionValueNotation = fractionValueNotation;
        }

        #endregion
        #region Properties

        private FractionValueNotation FractionValueNotation { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Example: fraction text "1/4" gives 100 × 1 / 4 = 25, shown as "25.000%" with decoration.
        /// In double notation the same fraction gives 0.25, shown as "0.25" with no percent sign
        /// even when decoration is requested.
        /// </summary>
        public override string ConvertToString(object value, bool withDecoration = true, System.IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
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
                // The undecorated text is requested and then split on '/', with the first part
                // read as the numerator and the second as the denominator.
                string fraction = this.FractionValueNotation.ConvertToString(value, false);
                if (fraction != null)
                {
                    var numerator = decimal.Parse(fraction.Split('/')[0]);
                    var denumerator = decimal.Parse(fraction.Split('/')[1]);
                    // Both parts are parsed as decimal, but the division is done in double.
                    // formatProvider sets the decimal separator, and a null provider falls back to
                    // the current culture.
                    return String.Format(formatProvider, UseDoubleNotation ? "{0:0.00}" : "{0:0.000}", (UseDoubleNotation ? 1d : 100d) * (double)numerator / (double)denumerator) + ((withDecoration && !UseDoubleNotation) ? "%" : "");
                }
            }
            return null;
        }

        /// <summary>
        /// Example with an Integer16 parameter, whose base denominator is 0x40 = 64: "25%" becomes
        /// 25, falls in the 0–100 band, and gives round(64 × 25 / 100) = 16, so "16/64" is parsed.
        /// Input "150" falls in the 100–200 band, where div is 32 and the enumerator is 48, so
        /// "48/32" is parsed.
        /// </summary>
        public override object ParseString(string stringValue)
        {
            if (stringValue == null) throw new ArgumentNullException();

            object ret = null;

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                if (stringValue == string.Empty) throw new LocalizedException(new LocalizedString(() => Resources.ValueNotation_EmptyStringErrorMessage));

                double dValue;
                // The percent sign is removed first, so "25" and "25%" are read the same way.
                // Parsing then uses the invariant culture.
                if (!double.TryParse(GetInvariantDoubleString(stringValue.Replace("%", "")), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                {
                    throw new LocalizedException(new LocalizedString(() => Resources.PercentageValueNotation_InvalidPercentageValueErrorMessage));
                }

                if(UseDoubleNotation)
                {
                    // In double notation the input is a plain ratio, so 0.25 is scaled to 25
                    // before the band tests.
                    dValue *= 100;
                }

                // A data type not listed below keeps a limit of 0 and is accepted only for a zero
                // input.
                double limit = 0;
                switch ((this.DeviceParameter as IntegerDeviceParameter).DataType)
                {
                    case IntegerDataType.Integer08:
                    case IntegerDataType.Unsigned08:
                        limit = 0x4;
                        break;
                    case IntegerDataType.Integer16:
                    case IntegerDataType.Unsigned16:
                        limit = 0x0040;
                        break;
                    case IntegerDataType.Integer32:
                    case IntegerDataType.Unsigned32:
                        limit = 0x4000;
                        break;
                    case IntegerDataType.Integer64:
                    case IntegerDataType.Unsigned64:
                        limit = 0x4000;
                        break;
                }

                // Each band doubles the percentage range and halves the denominator. With 0x4000
                // the denominator runs from 16384 in the first band down to 128 in the last.
                if (limit > 0 || dValue == 0)
                {
                    double div, enumerator;
                    if (0 <= dValue && dValue < 100)// 100%
                    {
                        div = Math.Round(limit);
                        // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5
                        // becomes 4.
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (100 <= dValue && dValue < 200)// 50%
                    {
                        div = Math.Round(limit / 2);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (200 <= dValue && dValue < 400)// 25%
                    {
                        div = Math.Round(limit / 4);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (400 <= dValue && dValue < 800)// 12.5%
                    {
                        div = Math.Round(limit / 8);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (800 <= dValue && dValue < 1600)// 6.25%
                    {
                        div = Math.Round(limit / 16);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (1600 <= dValue && dValue < 3200)// 3.125%
                    {
                        div = Math.Round(limit / 32);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (3200 <= dValue && dValue < 6400)// 1.5625%
                    {
                        div = Math.Round(limit / 64);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (6400 <= dValue && dValue <= 10000)// 0.78125%
                    {
                        div = Math.Round(limit / 128);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (0 > dValue && dValue > -100)// 100%
                    {
                        // Negative inputs mirror the positive bands with the same denominators and
                        // give a negative enumerator. -100 falls into the second band, just as
                        // +100 does.
                        div = Math.Round(limit);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (-100 >= dValue && dValue > -200)// 50%
                    {
                        div = Math.Round(limit / 2);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (-200 >= dValue && dValue > -400)// 25%
                    {
                        div = Math.Round(limit / 4);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (-400 >= dValue && dValue > -800)// 12.5%
                    {
                        div = Math.Round(limit / 8);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (-800 >= dValue && dValue > -1600)// 6.25%
                    {
                        div = Math.Round(limit / 16);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (-1600 >= dValue && dValue > -3200)// 3.125%
                    {
                        div = Math.Round(limit / 32);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (-3200 >= dValue && dValue > -6400)// 1.5625%
                    {
                        div = Math.Round(limit / 64);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else if (-6400 >= dValue && dValue >= -10000)// 0.78125%
                    {
                        div = Math.Round(limit / 128);
                        enumerator = Math.Round((div) * dValue / 100);
                    }
                    else
                    {
                        // Inputs beyond ±10000 percent end here, and so does NaN, because every
                        // comparison with it is false.
                        throw new LocalizedException(new LocalizedString(() => Resources.PercentageValueNotation_InvalidPercentageValueErrorMessage));
                    }

                    // The fraction text goes back to the wrapped notation, and its result is cast
                    // to decimal.
                    return (decimal)this.FractionValueNotation.ParseString($"{enumerator.ToString()}/{div.ToString()}");
                }

                // This is reached for a nonzero input when the data type set no limit.
                throw new LocalizedException(new LocalizedString(() => Resources.PercentageValueNotation_InvalidPercentageValueErrorMessage));
            }

            // ret is not assigned anywhere, so a parameter that is not an IntegerDeviceParameter
            // always ends in this exception rather than returning null.
            if (ret == null) throw new LocalizedException(new LocalizedString(() => Resources.PercentageValueNotation_InvalidPercentageValueErrorMessage));

            return ret;
        }

        /// <summary>
        /// Clones the specified device parameter.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <returns></returns>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // The wrapped notation is cloned against the new parameter first, and the base
            // constructor takes its parameter from that clone, so both stay bound to the same
            // parameter. UseDoubleNotation carries over.
            return new FractionPercentageValueNotation(this.FractionValueNotation.Clone(deviceParameter) as FractionValueNotation, UseDoubleNotation);
        }

        #endregion
    }
}
