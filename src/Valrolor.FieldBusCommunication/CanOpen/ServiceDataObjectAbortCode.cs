/*
 * Holds a four-byte SDO abort code as separate bytes, compares instances by value, and renders the
 * code as hex or as a resource text. Byte0 is the lowest-order byte. Both string forms emit the
 * bytes from Byte3 down to Byte0, so codes print most significant byte first.
 * ServiceDataObjectAbortTransmission builds codes from message bytes 4 to 7 and writes Byte0 to
 * Byte3 back into those same bytes in order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class ServiceDataObjectAbortCode
    {
        public ServiceDataObjectAbortCode(byte byte0 = 0, byte byte1 = 0, byte byte2 = 0, byte byte3 = 0)
        {
            Byte0 = byte0;
            Byte1 = byte1;
            Byte2 = byte2;
            Byte3 = byte3;
        }

        public byte Byte0 { get; private set; }
        public byte Byte1 { get; private set; }
        public byte Byte2 { get; private set; }
        public byte Byte3 { get; private set; }

        /// <summary>
        /// Example: ToggleBitNotAlternated (Byte0=0x00, Byte1=0x00, Byte2=0x03, Byte3=0x05) yields
        /// "05030000".
        /// </summary>
        public string AsHexString()
        {
            return string.Join("", new List<byte> { Byte3, Byte2, Byte1, Byte0 }.Select(x => string.Format("{0:X2}", x)));
        }

        public override string ToString()
        {
            // The resource key is "ServiceDataObjectAbortCode_" plus the same eight hex digits as
            // AsHexString. When no resource has that key, GetString returns null and the fallback
            // is used, giving "Abort Code 0x05 0x03 0x00 0x00" for the same example.
            string result = Properties.Resources.ResourceManager.GetString("ServiceDataObjectAbortCode_" + string.Join("", new List<byte> { Byte3, Byte2, Byte1, Byte0 }.Select(x => string.Format("{0:X2}", x))));
            return result ?? "Abort Code " + string.Join(" ", new List<byte>() { Byte3, Byte2, Byte1, Byte0 }.Select(x => string.Format("0x{0:X2}", x)));
        }

        public override bool Equals(object obj)
        {
            // Null and objects of other types compare unequal.
            if (!(obj is ServiceDataObjectAbortCode))
                return false;
            ServiceDataObjectAbortCode other = (ServiceDataObjectAbortCode)obj;
            return Byte0 == other.Byte0 && Byte1 == other.Byte1 && Byte2 == other.Byte2 && Byte3 == other.Byte3;
        }

        public override int GetHashCode()
        {
            // XOR keeps equal codes hashing equal, but codes with the same bytes in different
            // positions share a hash.
            return Byte0 ^ Byte1 ^ Byte2 ^ Byte3;
        }

        /// <summary>
        /// Constructor arguments go low byte first, so each constant's bytes appear in reverse
        /// order in its hex string.
        /// </summary>
        public static readonly ServiceDataObjectAbortCode ToggleBitNotAlternated = new ServiceDataObjectAbortCode(0x00, 0x00, 0x03, 0x05);
        public static readonly ServiceDataObjectAbortCode SdoProtocolTimedOut = new ServiceDataObjectAbortCode(0x00, 0x00, 0x04, 0x05);
        public static readonly ServiceDataObjectAbortCode InvalidCommandSpecifier = new ServiceDataObjectAbortCode(0x01, 0x00, 0x04, 0x05);
        public static readonly ServiceDataObjectAbortCode InvalidBlockSize = new ServiceDataObjectAbortCode(0x02, 0x00, 0x04, 0x05);
        public static readonly ServiceDataObjectAbortCode InvalidSequenceNumber = new ServiceDataObjectAbortCode(0x03, 0x00, 0x04, 0x05);
        public static readonly ServiceDataObjectAbortCode CheckSumError = new ServiceDataObjectAbortCode(0x04, 0x00, 0x04, 0x05);
        public static readonly ServiceDataObjectAbortCode UnsupportedAccessError = new ServiceDataObjectAbortCode(0x00, 0x00, 0x01, 0x06);
        public static readonly ServiceDataObjectAbortCode AttemptToReadAWriteOnlyObject = new ServiceDataObjectAbortCode(0x01, 0x00, 0x01, 0x06);
        public static readonly ServiceDataObjectAbortCode ObjectDoesNotExistError = new ServiceDataObjectAbortCode(0x00, 0x00, 0x02, 0x06);
        public static readonly ServiceDataObjectAbortCode SubIndexDoesNotExistError = new ServiceDataObjectAbortCode(0x11, 0x00, 0x09, 0x06);
        public static readonly ServiceDataObjectAbortCode NoDataAvailable = new ServiceDataObjectAbortCode(0x24, 0x00, 0x00, 0x08);
    }
}
