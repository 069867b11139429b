/*
 * Encodes and decodes the two-byte EtherCAT frame header: an 11-bit payload length split over both
 * bytes and a 4-bit protocol type in the top of the second byte. One constructor builds the bytes
 * from a length and a type. The other derives length and type from received bytes. A shared
 * instance stands for headers that cannot be parsed.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    using System;
    using System.Collections.Generic;

    public class EtherCatFrameHeader
    {
        private EtherCatFrameHeader()
        {
            Length = 0;
            Type = EtherCatProtocolType.Unknown;
        }

        public EtherCatFrameHeader(int length, EtherCatProtocolType type)
        {
            if (type == EtherCatProtocolType.Unknown)
                throw new ArgumentException("Type 'unknown' is not allowed", "type");

            // Byte0 contains the low bits of the length value.
            // Byte1 contains the high bits of the length value (three bits) + a four bits type value + a one bit reserved value
            Length = length;
            Type = type;

            byte typeCode = 0x00;

            switch (type)
            {
                case EtherCatProtocolType.Unknown:
                    typeCode = 0x00;
                    break;
                case EtherCatProtocolType.MailboxCommunication:
                    typeCode = 0x05;
                    break;
                default:
                    break;
            }

            // Example: length 300 (0x12C) with the mailbox type gives Byte0 0x2C and Byte1 0x01 +
            // (0x05 << 4) = 0x51; bit 3 stays 0, and length bits above 0x7FF are dropped.
            Byte0 = (byte)(Length & 0xFF);
            Byte1 = (byte)(((Length & 0x700) >> 8) + ((0x0 & 1) << 3) + ((typeCode & 0x0F) << 4));
        }

        public EtherCatFrameHeader(byte byte0, byte byte1)
        {
            Byte0 = byte0;
            Byte1 = byte1;
            // Reverses the layout: bytes 0x2C, 0x51 give ((0x51 & 0x7) << 8) = 0x100 plus 0x2C,
            // which is 300.
            Length = ((Byte1 & 0x7) << 8) + Byte0;

            // Only type code 5 in the high nibble is recognised; any other code yields Unknown,
            // which the frame treats as raw payload.
            if (((Byte1 & 0xf0) >> 4) == 0x5)
            {
                Type = EtherCatProtocolType.MailboxCommunication;
                return;
            }

            Type = EtherCatProtocolType.Unknown;
        }

        /// <summary>
        /// Shared header with length 0, type Unknown and both bytes zero; its setters are private,
        /// so every user sees the same values.
        /// </summary>
        private static EtherCatFrameHeader _unknownFrameHeader = new EtherCatFrameHeader();

        public static EtherCatFrameHeader UnknownFrameHeader
        {
            get { return _unknownFrameHeader; }
        }

        public int Length { get; private set; }

        public EtherCatProtocolType Type { get; private set; }

        public byte Byte0 { get; private set; }

        public byte Byte1 { get; private set; }

        public IList<byte> ToByteArray()
        {
            return new List<byte>()
            {
                Byte0,
                Byte1
            };
        }

        public override string ToString()
        {
            var messageString = string.Empty;

            foreach (var data in ToByteArray())
                messageString += " " + string.Format("0x{0:X2}", data);

            return messageString.Trim();
        }
    }
}
