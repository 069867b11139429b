using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
	{
	public static class ByteConverter
		{
		#region Public Methods

		/// <summary>
		/// Converts an Int value into a byte array using the specified <see cref="IntegerDataType"/> and <see cref="ByteOrder"/>.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="dataType">The type.</param>
		/// <param name="byteOrder">The order that the bytes appear in, defaults to little endian.</param>
		/// <returns>IList of bytes</returns>
		public static IList<byte> FromInt(this Int64 value, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			// Signed types go through fromInt; any other type except Unsigned64 is cast to UInt64
			// and encoded unsigned, so a negative value wraps, e.g. -1 as Unsigned16 gives FF FF.
			switch(dataType)
				{
				case IntegerDataType.Integer08:
				case IntegerDataType.Integer16:
				case IntegerDataType.Integer32:
				case IntegerDataType.Integer64: return fromInt(value, dataType, byteOrder);
				// Unsigned64 is refused here and the method returns null, since an Int64 cannot
				// carry the full unsigned range; callers must use FromUInt for it.
				case IntegerDataType.Unsigned64: break;
				default: return fromUInt((UInt64)value, dataType, byteOrder);
				}
			return null;
			}

		/// <summary>
		/// Converts an Int value into a byte array using the specified <see cref="IntegerDataType"/> and <see cref="ByteOrder"/>.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="dataType">The type.</param>
		/// <param name="byteOrder">The byte order.</param>
		/// <returns>IList of bytes</returns>
		public static IList<byte> FromUInt(UInt64 value, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			// Unsigned types go through fromUInt; other types except Integer64 are cast to Int64
			// and encoded signed, so values above Int64.MaxValue wrap to negative first.
			switch(dataType)
				{
				case IntegerDataType.Unsigned08:
				case IntegerDataType.Unsigned16:
				case IntegerDataType.Unsigned32:
				case IntegerDataType.Unsigned64: return fromUInt(value, dataType, byteOrder);
				// Integer64 is refused and null is returned, because UInt64 values above
				// Int64.MaxValue cannot be represented.
				case IntegerDataType.Integer64: break;
				default: return fromInt((Int64)value, dataType, byteOrder);
				}
			return null;
			}

		/// <summary>
		/// Converts a float value into a byte array using the specified <see cref="ByteOrder"/>.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="byteOrder">The order that the bytes appear in, defaults to little endian.</param>
		/// <returns>IList of bytes</returns>
		public static IList<byte> FromFloat(float value, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			// BitConverter yields the bytes in machine order, so "LittleEndian" output holds only
			// on a little-endian host.
			IList<byte> result = BitConverter.GetBytes(value).Take(4).ToList();

			return byteOrder == ByteOrder.LittleEndian ? result.ToList() : result.Reverse().ToList();
			}

		/// <summary>
		/// Converts a string value into a byte array using the specified <see cref="ByteOrder"/>.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="byteOrder">The byte order.</param>
		/// <returns>IList of bytes</returns>
		public static IList<byte> FromVisibleString(this string value, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			// An empty string still produces one zero byte, so the bus always receives at least
			// one byte.
			if(value != string.Empty)
				{
				if(byteOrder != ByteOrder.LittleEndian)
					return value.Select(Convert.ToByte).Reverse().ToList();

				return value.Select(Convert.ToByte).ToList();
				}

			return new List<byte> { 0 };
			}

		/// <summary>
		/// Converts a byte array given the <see cref="IntegerDataType"/> and <see cref="ByteOrder"/> into an Int64
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="byteOrder">The byte order, defaults to little endian.</param>
		/// <returns>Int64</returns>
		public static Int64? ToInt(this IList<byte> bytes, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			Int64? result = null;

			// This relies on signed IntegerDataType members having negative values and unsigned
			// ones positive; Unsigned64 returns null because it may not fit an Int64.
			if(dataType < 0)
				result = toInt(bytes, dataType, byteOrder);
			else if(dataType != IntegerDataType.Unsigned64)
				result = (Int64)toUInt(bytes, dataType, byteOrder);

			return result;
			}

		/// <summary>
		/// Converts a byte array given the <see cref="IntegerDataType"/> and <see cref="ByteOrder"/> into an UInt64
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="byteOrder">The byte order, defaults to little endian.</param>
		/// <returns>UInt64</returns>
		public static UInt64? ToUInt(IList<byte> bytes, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			UInt64? result = null;

			// Positive enum values are unsigned types; Integer64 returns null, other signed
			// results are cast, so a negative Integer16 comes back as a wrapped UInt64.
			if(dataType > 0)
				result = toUInt(bytes, dataType, byteOrder);
			else if(dataType != IntegerDataType.Integer64)
				result = (UInt64)toInt(bytes, dataType, byteOrder);

			return result;
			}

		/// <summary>
		/// Convert an array of bytes to a float
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="byteOrder">The byte order, defaults to little endian.</param>
		/// <returns>float?</returns>
		public static float? ToFloat(IList<byte> bytes, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			// Fewer than 4 bytes are allowed; the missing bytes stay zero in the high positions
			// after ordering.
			if(bytes == null || bytes.Count < 1 || bytes.Count > 4)
				throw new ArgumentException("Input bytes should be between 1 and 4 in count.");

			float? result;
			var bytesList = bytes.ToList();
			var byteIn = new byte[4];

			try
				{
				if (byteOrder == ByteOrder.LittleEndian)
					for (var i = 0; i < bytesList.Count(); ++i)
						byteIn[i] = bytesList[i];
				else
					for (var i = 0; i < bytesList.Count(); ++i)
						byteIn[i] = bytesList[bytesList.Count() - 1 - i];

				var byteArrayIn = byteIn.ToArray(); // Either Big or Little Endian
				result = BitConverter.ToSingle(byteArrayIn, 0);
				}
			catch(Exception ex)
				{
				throw new ArgumentException("Input bytes could not be converted to a float.", ex);
				}

			return result;
			}

		/// <summary>
		/// Converts the bytes to visible string.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="byteOrder">The byte order, defaults to little endian.</param>
		/// <returns></returns>
		public static string ToVisibleString(this IList<byte> bytes, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			// Each byte maps to the char of the same code (Latin-1 range), so this is the inverse
			// of FromVisibleString.
			var returnVariable =(byteOrder == ByteOrder.LittleEndian ? bytes : bytes.Reverse()).Aggregate(string.Empty, (current, b) =>
				current + Convert.ToChar(b));

			// Remove any trailing null characters from the string
			var pos = returnVariable.IndexOf("\0", StringComparison.Ordinal);
			// Text is cut at the first null, not only at trailing ones, so anything after an
			// embedded null is dropped.
			if(pos >= 0)  
				returnVariable = returnVariable.Substring(0, pos);

			return returnVariable;
			}

		#endregion

		#region Private Methods

		private static IList<byte> fromInt(Int64 value, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			IList<byte> result = new List<byte>();

			switch(dataType)
				{
				case IntegerDataType.Integer08:
					// Formatting the sbyte as two hex digits and parsing them as a byte keeps the
					// two's-complement bit pattern, e.g. -1 becomes "FF" and then 255.
					result.Add(byte.Parse((String.Format("{0:X2}", (sbyte)value)), System.Globalization.NumberStyles.HexNumber, Thread.CurrentThread.CurrentCulture));
					break;
				case IntegerDataType.Integer16:
					result = BitConverter.GetBytes((Int16)value).Take(2).ToList();
					break;
				case IntegerDataType.Integer32:
					result = BitConverter.GetBytes((Int32)value).Take(4).ToList();
					break;
				case IntegerDataType.Integer64:
					result = BitConverter.GetBytes(value).Take(8).ToList();
					break;
				default:
					throw new Exception("Unknown Type in fromInt()");
				}

			return byteOrder == ByteOrder.LittleEndian ? result.ToList() : result.Reverse().ToList();
			}
		
		private static IList<byte> fromUInt(UInt64 value, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			IList<byte> result = new List<byte>();

			switch(dataType)
				{
				case IntegerDataType.Unsigned08:
					// Unsigned08 keeps only the low byte, e.g. 0x1234 becomes 0x34.
					result.Add((byte)value);
					break;
				case IntegerDataType.Unsigned16:
					result = BitConverter.GetBytes((UInt16)value).Take(2).ToList();
					break;
				case IntegerDataType.Unsigned32:
					result = BitConverter.GetBytes((UInt32)value).Take(4).ToList();
					break;
				case IntegerDataType.Unsigned64:
					result = BitConverter.GetBytes(value).Take(8).ToList();
					break;
				default:
					throw new Exception("Unknown Type in fromUInt()");
				}

			return byteOrder == ByteOrder.LittleEndian ? result.ToList() : result.Reverse().ToList();
			}

		private static Int64 toInt(IList<byte> bytes, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			Int64 result;

			switch(dataType)
				{
				case IntegerDataType.Integer08:
					// One byte is taken from the least significant end; an empty list gives 0
					// through FirstOrDefault/LastOrDefault.
					result = sbyte.Parse(String.Format("{0:X2}", byteOrder == ByteOrder.LittleEndian ? bytes.FirstOrDefault() : bytes.LastOrDefault()), System.Globalization.NumberStyles.HexNumber, Thread.CurrentThread.CurrentCulture);
					break;
				case IntegerDataType.Integer16:
					IList<byte> bytesList16 = bytes.ToList();
					while(bytesList16.Count < 2)
						bytesList16.Insert(byteOrder == ByteOrder.LittleEndian ? bytesList16.Count : 0, 0);

					// Inputs longer than the type keep only the first bytes in reading order, so
					// extra bytes at the end are ignored.
					result = BitConverter.ToInt16(byteOrder == ByteOrder.LittleEndian ? bytesList16.Take(2).ToArray() : bytesList16.Reverse().Take(2).ToArray(), 0);
					break;
				case IntegerDataType.Integer32:
					IList<byte> bytesList32 = bytes.ToList();
					while(bytesList32.Count < 4)
						bytesList32.Insert(byteOrder == ByteOrder.LittleEndian ? bytesList32.Count : 0, 0);

					result = BitConverter.ToInt32(byteOrder == ByteOrder.LittleEndian ? bytesList32.Take(4).ToArray() : bytesList32.Reverse().Take(4).ToArray(), 0);
					break;
				case IntegerDataType.Integer64:
					IList<byte> bytesList64 = bytes.ToList();
					while(bytesList64.Count < 8)
						bytesList64.Insert(byteOrder == ByteOrder.LittleEndian ? bytesList64.Count : 0, 0);

					result = BitConverter.ToInt64(byteOrder == ByteOrder.LittleEndian ? bytesList64.Take(8).ToArray() : bytesList64.Reverse().Take(8).ToArray(), 0);
					break;
				default:
					throw new Exception("Unknown Type in toInt()");
				}
			return result;
			}

		private static UInt64 toUInt(IList<byte> bytes, IntegerDataType dataType, ByteOrder byteOrder = ByteOrder.LittleEndian)
			{
			UInt64 result;

			switch(dataType)
				{
				case IntegerDataType.Unsigned08:
					// Unsigned08 takes one byte and ignores the rest; an empty list yields 0.
					result = byteOrder == ByteOrder.LittleEndian ? bytes.FirstOrDefault() : bytes.LastOrDefault();
					break;
				case IntegerDataType.Unsigned16:
					IList<byte> bytesList16 = bytes.ToList();
					while(bytesList16.Count < 2)
						bytesList16.Insert(byteOrder == ByteOrder.LittleEndian ? bytesList16.Count : 0, 0);

					result = BitConverter.ToUInt16(byteOrder == ByteOrder.LittleEndian ? bytesList16.Take(2).ToArray() : bytesList16.Reverse().Take(2).ToArray(), 0);
					break;
				case IntegerDataType.Unsigned32:
					IList<byte> bytesList32 = bytes.ToList();
					while(bytesList32.Count < 4)
						bytesList32.Insert(byteOrder == ByteOrder.LittleEndian ? bytesList32.Count : 0, 0);

					result = BitConverter.ToUInt32(byteOrder == ByteOrder.LittleEndian ? bytesList32.Take(4).ToArray() : bytesList32.Reverse().Take(4).ToArray(), 0);
					break;
				case IntegerDataType.Unsigned64:
					IList<byte> bytesList64 = bytes.ToList();
					while(bytesList64.Count < 8)
						bytesList64.Insert(byteOrder == ByteOrder.LittleEndian ? bytesList64.Count : 0, 0);

					result = BitConverter.ToUInt64(byteOrder == ByteOrder.LittleEndian ? bytesList64.Take(8).ToArray() : bytesList64.Reverse().Take(8).ToArray(), 0);
					break;
				default:
					throw new Exception("Unknown Type in toInt()");
				}
			return result;
			}

		#endregion
		}
	}
