/*
 * Base class for notations that turn a device parameter's value into text and back. Subclasses
 * implement ConvertToString, ParseString and Clone, and they share the numeric helpers here. The
 * bound parameter is required and cannot change after construction.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.Common;
    using System;

    public abstract class ValueNotation : NotifyPropertyChangedItem, IValueNotation
    {
        public abstract string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false);
        public abstract object ParseString(string stringValue);
        public abstract IValueNotation Clone(DeviceParameter deviceParameter);

        protected ValueNotation(DeviceParameter deviceParameter)
        {
            if (deviceParameter == null)
            {
                // A null parameter is rejected here, so subclasses can dereference DeviceParameter
                // without a null check.
                throw new ArgumentException("deviceParameter");
            }

            this.DeviceParameter = deviceParameter;
        }

        public DeviceParameter DeviceParameter { get; private set; }

        /// <summary>
        /// Whichever separator comes last is taken as the decimal mark, and the other is dropped as
        /// grouping. For example, "1.234,5" gives "1234.5", "3,5" gives "3.5", and "1,234.5" gives
        /// "1234.5".
        /// </summary>
        protected static string GetInvariantDoubleString(string doubleStringValue)
        {
            int i = doubleStringValue.LastIndexOf(".", StringComparison.Ordinal);
            if (doubleStringValue.LastIndexOf(",", StringComparison.Ordinal) > i)
            {
                return doubleStringValue.Replace(".", "").Replace(",", ".");
            }
            else
            {
                return doubleStringValue.Replace(",", "");
            }
        }

        /// <summary>
        /// Only the eight built-in integer types count; decimal, float and double do not.
        /// </summary>
        protected static bool IsInteger(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort ||
                   value is int || value is uint || value is long || value is ulong;
        }

        /// <summary>
        /// A decimal counts as signed only when it is negative, so 5m is not signed but int 5 is.
        /// </summary>
        protected static bool IsSigned(object value)
        {
            if (value is sbyte || value is short || value is int || value is long)
            {
                return true;
            }

            if (value is decimal && (decimal)value < 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any other type, including float and string, yields null.
        /// </summary>
        protected static decimal? ConvertToDecimal(object value)
        {
            if (value is sbyte) return (decimal)(sbyte)value;
            if (value is byte)  return (decimal)(byte)value;
            if (value is short) return (decimal)(short)value;
            if (value is ushort) return (decimal)(ushort)value;
            if (value is int) return (decimal)(int)value;
            if (value is uint) return (decimal)(uint)value;
            if (value is long) return (decimal)(long)value;
            if (value is ulong) return (decimal)(ulong)value;

            if (value is double)
            {
                var v = (double)value;
                // A double outside the decimal range clamps instead of throwing; for example, 1e30
                // becomes decimal.MaxValue, about 7.9e28. NaN fails both comparisons and reaches
                // the cast, which throws OverflowException.
                if (v < (double)decimal.MinValue)
                {
                    return decimal.MinValue;
                }
                else if (v > (double)decimal.MaxValue)
                {
                    return decimal.MaxValue;
                }
                else
                {
                    return (decimal)(double)value;
                }
            }

            if (value is decimal) return (decimal)value;

            return null;
        }

        /// <summary>
        /// Unlike ConvertToDecimal, this accepts float. Any unknown type yields NaN instead of an
        /// exception.
        /// </summary>
        public virtual double ConvertToDouble(object value)
        {
            if (value is sbyte) return (double)(sbyte)value;
            if (value is byte) return (double)(byte)value;
            if (value is short) return (double)(short)value;
            if (value is ushort) return (double)(ushort)value;
            if (value is int) return (double)(int)value;
            if (value is uint) return (double)(uint)value;
            if (value is long) return (double)(long)value;
            if (value is ulong) return (double)(ulong)value;
            if (value is double) return (double)value;
            if (value is decimal) return Convert.ToDouble((decimal)value);
            if (value is float) return Convert.ToDouble((float)value);
            return Double.NaN;
        }
    }
}
