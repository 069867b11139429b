/*
 * Packs and unpacks a six-byte EtherCAT mailbox header. The encoding constructor folds length,
 * device address, channel, priority and protocol type into Byte0 to Byte5. The byte constructor
 * reads those bytes back into the same properties and maps any type code other than 3 to Unknown.
 * ToByteArray and ToString expose the six bytes, and every setter is private, so an instance does
 * not change after construction.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    using System;
    using System.Collections.Generic;

    public class EtherCatMailboxHeader
    {
        /// <summary>
        /// Shared placeholder built by the private constructor, so its six bytes, Canal and
        /// Priority all stay zero.
        /// </summary>
        private static EtherCatMailboxHeader _unknownMailboxHeader = new EtherCatMailboxHeader();

        private EtherCatMailboxHeader()
        {
            Length = 0;
            DeviceAddress = 0;
            Type = EtherCatMailboxProtocolType.Unknown;
        }

        public EtherCatMailboxHeader(int length, int deviceAddress, EtherCatMailboxProtocolType type)
            : this(length, deviceAddress, type, 0, 0)
        {
        }

        public EtherCatMailboxHeader(int length, int deviceAddress, EtherCatMailboxProtocolType type,
                                         int canal, int priority)
        {
            // Unknown is left to the placeholder and to decoded headers with an unrecognised type
            // code, so it cannot be encoded.
            if (type == EtherCatMailboxProtocolType.Unknown)
                throw new ArgumentException("Type \'unknown\' is not allowed", "type");

            // The masks below cut each value to its field width: Length and DeviceAddress keep 16
            // bits, Canal 6 and Priority 2. Example: Canal 5 and Priority 2 give Byte4 = 5 + (2 <<
            // 6) = 0x85, and Length 0x0102 gives Byte0 0x02 and Byte1 0x01.
            Length = length;
            DeviceAddress = deviceAddress;
            Type = type;
            Canal = canal;
            Priority = priority;

            // Only CanOpenOverEtherCat maps to type code 3; any other allowed type leaves typeInt
            // at 0. The counter nibble is always 0 here.
            short typeInt = 0;
            int counter = 0;

            switch (type)
            {
                case EtherCatMailboxProtocolType.CanOpenOverEtherCat:
                {
                    typeInt = 3;
                    break;
                }
            }

            // Byte 0 length LSB
            Byte0 = (byte)(Length & 0xFF);

            // Byte 1 length MSB
            Byte1 = (byte)((Length & 0xFF00) >> 8);

            // Byte 2 address LSB
            Byte2 = (byte)(DeviceAddress & 0xFF);

            // Byte 3 address MSB
            Byte3 = (byte)((DeviceAddress & 0xFF00) >> 8);

            // Byte 4 channel + priority
            Byte4 = (byte)((Canal & 0x3F) + ((Priority & 0x03) << 6));

            // Byte 5 mailbox type + counter
            Byte5 = (byte)((typeInt & 0x0F) + ((counter & 0x0F) << 4));
        }

        public EtherCatMailboxHeader(byte byte0, byte byte1, byte byte2, byte byte3, byte byte4, byte byte5)
        {
            Byte0 = byte0;
            Byte1 = byte1;
            Byte2 = byte2;
            Byte3 = byte3;
            Byte4 = byte4;
            Byte5 = byte5;

            // Rebuilds the little-endian values: Byte0 0x0A and Byte1 0x01 give Length 0x010A =
            // 266, and Byte4 0x85 splits into Canal 5 and Priority 2.
            Length = (Byte1 << 8) + Byte0;
            DeviceAddress = (Byte3 << 8) + Byte2;
            Canal = Byte4 & 0x3F;
            Priority = (Byte4 & 0xC0) >> 6;

            // Only the low nibble of Byte5 is read, so the counter in the high nibble is dropped.
            // Code 3 gives CanOpenOverEtherCat and every other code gives Unknown, so a type
            // encoded as 0 decodes as Unknown.
            switch (Byte5 & 0x0F)
            {
                case 3:
                {
                    Type = EtherCatMailboxProtocolType.CanOpenOverEtherCat;
                    break;
                }
                default:
                {
                    Type = EtherCatMailboxProtocolType.Unknown;
                    break;
                }
            }
        }

        public static EtherCatMailboxHeader UnknownMailboxHeader
        {
            get { return _unknownMailboxHeader; }
        }

        public int Length { get; private set; }

        public int DeviceAddress { get; private set; }

        public EtherCatMailboxProtocolType Type { get; private set; }

        public int Canal { get; private set; }

        public int Priority { get; private set; }

        public byte Byte0 { get; private set; }

        public byte Byte1 { get; private set; }

        public byte Byte2 { get; private set; }

        public byte Byte3 { get; private set; }

        public byte Byte4 { get; private set; }

        public byte Byte5 { get; private set; }

        /// <summary>
        /// Builds a new list on each call, ordered Byte0 to Byte5.
        /// </summary>
        public IList<byte> ToByteArray()
        {
            var bytes = new List<byte> { Byte0,
                                         Byte1,
                                         Byte2,
                                         Byte3,
                                         Byte4,
                                         Byte5};

            return bytes;
        }

        public override string ToString()
        {
            var messageString = String.Empty;

            // Each byte becomes " 0xNN" with two upper-case hex digits, and Trim drops the leading
            // space. Example: length 10, address 0, channel 0, priority 0 and type code 3 print as
            // "0x0A 0x00 0x00 0x00 0x00 0x03".
            foreach (var b in ToByteArray())
            {
                messageString += (" " + String.Format("0x{0:X2}", b));
            }

            return messageString.Trim();
        }
    }
}
