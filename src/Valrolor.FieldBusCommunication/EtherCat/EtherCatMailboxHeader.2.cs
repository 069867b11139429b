/*
 * Encodes and decodes the six-byte EtherCAT mailbox header. It holds a 16-bit little-endian
 * payload length, a 16-bit little-endian station address, a byte holding canal and priority, and a
 * byte whose low nibble is the mailbox protocol type. The field-based constructors compute the
 * bytes from the values and reject the Unknown type. The byte-based constructor stores the bytes
 * and derives the values from them. A shared instance with all fields zero stands for input too
 * short to parse.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    using System;
    using System.Collections.Generic;

    public class EtherCatMailboxHeader
    {
        private EtherCatMailboxHeader()
        {
            Length = 0;
            DeviceAddress = 0;
            Type = EtherCatMailboxProtocolType.Unknown;
        }

        /// <summary>
        /// Convenience form with canal and priority both 0.
        /// </summary>
        public EtherCatMailboxHeader(int length, int deviceAddress, EtherCatMailboxProtocolType type)
            : this(length, deviceAddress, type, 0, 0)
        { }

        public EtherCatMailboxHeader(int length, int deviceAddress, EtherCatMailboxProtocolType type, int canal, int priority)
        {
            if (type == EtherCatMailboxProtocolType.Unknown)
                throw new ArgumentException("Type 'unknown' is not allowed", "type");

            // Byte0 contains the low bits of the length value
            // Byte1 contains the high bits of the length value
            // Byte2 contains the low bits of the device address value (station address)
            // Byte3 contains the high bits of the device address value (station address)
            // Byte4 contains the canal value (six bits) + the priority (two bits)
            // Byte5 contains the types (four bits) + the reserved value (four bits, not used)
            byte type0 = 0x00;
            byte reserved0 = 0x00;

            switch (type)
            {
                case EtherCatMailboxProtocolType.Unknown:
                    type0 = 0x00;
                    break;
                case EtherCatMailboxProtocolType.CanOpenOverEtherCat:
                    type0 = 0x03;
                    break;
            }

            Length = length;
            DeviceAddress = deviceAddress;
            Type = type;
            Canal = canal;
            Priority = priority;

            // Example: length 10, address 0x1001, canal 0, priority 0 and the CoE type give 0x0A
            // 0x00 0x01 0x10 0x00 0x03; values wider than their fields lose their upper bits, so
            // length 0x10005 is sent as 0x05 0x00.
            Byte0 = (byte)(Length & 0xFF);
            Byte1 = (byte)((Length & 0xFF00) >> 8);
            Byte2 = (byte)(DeviceAddress & 0xFF);
            Byte3 = (byte)((DeviceAddress & 0xFF00) >> 8);
            // Canal fills bits 0 to 5 and priority bits 6 and 7, e.g. canal 2 with priority 1
            // gives 0x42.
            Byte4 = (byte)((Canal & 0x3F) + ((Priority & 0x3) << 6));
            // Type code 3 marks CANopen over EtherCAT; the reserved high nibble is always written
            // as zero.
            Byte5 = (byte)((type0 & 0xF) + ((reserved0 & 0xF) << 4));
        }

        public EtherCatMailboxHeader(byte byte0, byte byte1, byte byte2, byte byte3, byte byte4, byte byte5)
        {
            Byte0 = byte0;
            Byte1 = byte1;
            Byte2 = byte2;
            Byte3 = byte3;
            Byte4 = byte4;
            Byte5 = byte5;
            // Little-endian reassembly: 0x0A, 0x00 gives length 10, and 0x01, 0x10 gives address
            // 0x1001.
            Length = ((Byte1) << 8) + Byte0;
            DeviceAddress = ((Byte3) << 8) + Byte2;
            Canal = Byte4 & 0x3F;
            Priority = (Byte4 & 0xF0) >> 6;

            // Only the low nibble is compared, so the reserved high nibble may hold anything; any
            // code other than 3 yields Unknown, and the datagram then keeps its payload as raw
            // bytes.
            if ((Byte5 & 0x0f) == 0x03)
            {
                Type = EtherCatMailboxProtocolType.CanOpenOverEtherCat;
                return;
            }

            Type = EtherCatMailboxProtocolType.Unknown;
        }

        /// <summary>
        /// All six bytes and every value are zero here and the setters are private, so the single
        /// instance can be handed to every short input.
        /// </summary>
        private static EtherCatMailboxHeader _unknownMailboxHeader = new EtherCatMailboxHeader();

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

        public IList<byte> ToByteArray()
        {
            return new List<byte>()
            {
                Byte0,
                Byte1,
                Byte2,
                Byte3,
                Byte4,
                Byte5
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
