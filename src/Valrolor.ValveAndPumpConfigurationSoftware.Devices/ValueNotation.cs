using System;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
	/// <summary>
	/// Represents a parameter value of any type
	/// </summary>
	public abstract class ValueNotation : NotifyPropertyChangedItem, IValueNotation
	{
		#region Methods

		/// <summary>
		/// Converts the internal value to a string representation of the value
		/// </summary>
		/// <param name="value">Parameter value</param>
		/// <param name="withDecoration"></param>
		/// <param name="formatProvider"></param>
		/// <param name="ignoreHasNoData"></param>
		/// <returns></returns>
		public abstract string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false);

		/// <summary>
		/// Parses the specified string into a parameter value
		/// </summary>
		/// <param name="stringValue"></param>
		/// <returns>parameter value</returns>
		public abstract object ParseString(string stringValue);

        /// <summary>
        /// Returns the clone of the current ValueNotation
        /// </summary>
        public abstract IValueNotation Clone(DeviceParameter deviceParameter);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueNotation"/> class.
        /// </summary>
        /// <param name="deviceParameter"><see cref="DeviceParameter"/> the value belongs to</param>
        protected ValueNotation(DeviceParameter deviceParameter)
		{
			if (deviceParameter == null)
			{
				throw new ArgumentException("deviceParameter");
			}

			DeviceParameter = deviceParameter;
		}

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> the value belongs to
        /// </summary>
        public DeviceParameter DeviceParameter { get; private set; }


		#endregion Properties

		#region Methods

		/// <summary>
		/// Returns a invariant double number string
		/// </summary>
		/// <param name="doubleStringValue"></param>
		/// <returns></returns>
		protected static string GetInvariantDoubleString(string doubleStringValue)
		{
			var indexOfLastPoint = doubleStringValue.LastIndexOf(".", StringComparison.Ordinal);
			string invarianDoubleStringValue;
			if (doubleStringValue.LastIndexOf(",", StringComparison.Ordinal) > indexOfLastPoint)
			{
				// e.g. "123.456,3"
				invarianDoubleStringValue = doubleStringValue.Replace(".", "").Replace(",", ".");
			}
			else
			{
				// e.g. "123,456.3"
				invarianDoubleStringValue = doubleStringValue.Replace(",", "");
			}
			return invarianDoubleStringValue;
		}

		/// <summary>
		/// Returns true if the specified object is an integer
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		protected static bool IsInteger(object value)
		{
			return (value is sbyte) || (value is byte) || (value is short) || (value is ushort) ||
				(value is int) || (value is uint) || (value is long) || (value is ulong);
		}

		/// <summary>
		/// Returns true if the specified object is signed and lower are equal to zero
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		protected static bool IsSigned(object value)
		{
			if ((value is sbyte) || (value is short) || (value is int) || (value is long))
			{
				return true;
			}
			if ((value is decimal) && ((decimal)value < 0))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the value as a decimal number
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		protected static decimal? ConvertToDecimal(object value)
		{
			if (value is sbyte)
			{
				return (sbyte)value;
			}
			if (value is byte)
			{
				return (byte)value;
			}
			if (value is short)
			{
				return (short)value;
			}
			if (value is ushort)
			{
				return (ushort)value;
			}
			if (value is int)
			{
				return (int)value;
			}
			if (value is uint)
			{
				return (uint)value;
			}
			if (value is long)
			{
				return (long)value;
			}
			if (value is ulong)
			{
				return (ulong)value;
			}
			if (value is double)
			{
				var d = (double)value;
				if (d < (double)decimal.MinValue)
				{
					return decimal.MinValue;
				}
				if (d > (double)decimal.MaxValue)
				{
					return decimal.MaxValue;
				}

				return (decimal)(double)value;
			}
			if (value is decimal)
			{
				return (decimal)value;
			}
			return null;
		}

		/// <summary>
		/// Returns the value as a double number
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public virtual double ConvertToDouble(object value)
		{
			if (value is sbyte)
			{
				return (sbyte)value;
			}
			if (value is byte)
			{
				return (byte)value;
			}
			if (value is short)
			{
				return (short)value;
			}
			if (value is ushort)
			{
				return (ushort)value;
			}
			if (value is int)
			{
				return (int)value;
			}
			if (value is uint)
			{
				return (uint)value;
			}
			if (value is long)
			{
				return (long)value;
			}
			if (value is ulong)
			{
				return (ulong)value;
			}
			if (value is double)
			{
				return (double)value;
			}
			if (value is decimal)
			{
				return Convert.ToDouble((decimal)value);
			}
			if (value is float)
			{
				return Convert.ToDouble((float)value);
			}
			return double.NaN;
		}

		#endregion Methods
	}
}
