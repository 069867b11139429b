using System.Text;

namespace Valrolor.Common
{
    /// <summary>
    /// Provides helper functions for performing operations on bits (individual binary values
    /// of a 32bit number)
    /// </summary>
    public static class BitOperations
    {
        /// <summary>
        /// Tests to see if a specific bit is set in an integer
        /// </summary>
        /// <param name="value">The integer value to test.</param>
        /// <param name="bitIndex">The 0 based bit position to test.</param>
        /// <returns>A boolean value indicating if the bit was set.</returns>
        public static bool IsBitSet(this long value, int bitIndex)
        {
            return (value & (1L << bitIndex)) == (1L << bitIndex);
        }

        public static bool IsBitSet(ulong value, int bitIndex)
        {
            return (value & (ulong)Math.Pow(2, bitIndex)) == (ulong)Math.Pow(2, bitIndex);
        }

        public static void SetBit(ref long value, int bitIndex, bool set)
        {
            value ^= (-(set ? 1 : 0) ^ value) & (1L << bitIndex);
        }

        public static void SetBit(ref ulong value, int bitIndex, bool set)
        {
            value ^= (((ulong)-(set ? 1 : 0)) ^ value) & (1UL << bitIndex);
        }

        public static string GetBitsAsString(this ulong value, int length)
        {
            StringBuilder returnValue = new StringBuilder();
            for(int i = length-1; i >= 0; i--)
            {
                returnValue.Append(BitOperations.IsBitSet(value, i) ? "1" : "0");
            }

            return returnValue.ToString();
        }

        public static string GetBitsAsString(this long value, int length)
        {
            StringBuilder returnValue = new StringBuilder();
            for (int i = length - 1; i >= 0; i--)
            {
                returnValue.Append(BitOperations.IsBitSet(value, i) ? "1" : "0");
            }

            return returnValue.ToString();
        }
    }
}
