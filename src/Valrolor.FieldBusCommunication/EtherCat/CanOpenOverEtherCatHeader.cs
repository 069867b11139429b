namespace Valrolor.FieldBusCommunication.EtherCat
{
    #region Namespaces

    using System;
    using System.Collections.Generic;

    #endregion Namespaces

    public class CanOpenOverEtherCatHeader
    {
        #region Constructors

        /// <summary>default constructor</summary>
        private CanOpenOverEtherCatHeader()
        {
            // Byte0, Byte1 and PdoNumber keep their default of zero, so this header serializes as
            // two zero bytes.
            this.Type = CanOpenOverEtherCatTelegramType.Unknown;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanOpenOverEtherCatHeader"/> class.
        /// this constructor is just called for service data object requests (which do not need any PDO number)
        /// </summary>
        /// <param name="type">type of the header</param>
        public CanOpenOverEtherCatHeader(CanOpenOverEtherCatTelegramType type)
            : this(type, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanOpenOverEtherCatHeader"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="pdoNumber">The PDO number.</param>
        public CanOpenOverEtherCatHeader(CanOpenOverEtherCatTelegramType type, int pdoNumber)
        {
            // Unknown has no message type code, so it is rejected here. The only Unknown header
            // built without raw bytes is the shared static one.
            if (type == CanOpenOverEtherCatTelegramType.Unknown)
            {
                throw new ArgumentException("Type 'unknown' is not allowed", "type");
            }

            this.Type = type;
            this.PdoNumber = pdoNumber;

            // Packing layout: Byte0 holds PDO bits 0 to 7. Byte1 holds PDO bit 8 in bit 0, zero
            // spare bits in bits 1 to 3, and the message type in bits 4 to 7. For example,
            // ReceiveProcessDataObject with PDO 0x1A3 gives Byte0 0xA3 and Byte1 0x01 | 0x50 =
            // 0x51. PDO bits above bit 8 are dropped.
            short messageType = 0;

            // These codes must stay in step with the decoding switch in the byte constructor, or a
            // header will not read back as the same type.
            switch (type)
            {
                case CanOpenOverEtherCatTelegramType.EmergencyMessage:
                    messageType = 0x1;
                    break;
                case CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest:
                    messageType = 0x2;
                    break;
                case CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse:
                    messageType = 0x3;
                    break;
                case CanOpenOverEtherCatTelegramType.TransmitProcessDataObject:
                    messageType = 0x4;
                    break;
                case CanOpenOverEtherCatTelegramType.ReceiveProcessDataObject:
                    messageType = 0x5;
                    break;
                case CanOpenOverEtherCatTelegramType.RemoteTransmissionRequestForTransmitProcessDataObject:
                    messageType = 0x6;
                    break;
                case CanOpenOverEtherCatTelegramType.RemoteTransmissionRequestForReceiveProcessDataObject:
                    messageType = 0x7;
                    break;
                case CanOpenOverEtherCatTelegramType.ServiceDataObjectInformation:
                    messageType = 0x8;
                    break;
            }

            // spare byte
            short spareByte1 = 0b0;
            // 8bit
            this.Byte0 = (byte)(this.PdoNumber & 0xFF);
            // 4bit messageType, 3spareBit, 1bit PDO
            this.Byte1 = (byte)((this.PdoNumber & 0x100) >> 8 | (spareByte1 & 0b111) << 1 | (messageType & 0xF) << 4);
        }

        /// <summary>Initializes a new instance of the <see cref="CanOpenOverEtherCatHeader"/> class.</summary>
        /// <param name="byte0">The byte0.</param>
        /// <param name="byte1">The byte1.</param>
        public CanOpenOverEtherCatHeader(byte byte0, byte byte1)
        {
            this.Byte0 = byte0;
            this.Byte1 = byte1;

            // Inverse of the encoding: the low byte plus bit 0 of Byte1 as bit 8. Spare bits 1 to
            // 3 are ignored. For example, bytes 0xA3, 0x51 give PDO number 0x1A3 and message type
            // 5.
            this.PdoNumber = this.Byte0 + ((this.Byte1 & 0x1) << 8);

            // Codes 0 and 9 to 15 do not throw. They yield Type Unknown while keeping the raw
            // bytes.
            int messageType = (this.Byte1 & 0xF0) >> 4;
            switch (messageType)
            {
                case 1:
                    this.Type = CanOpenOverEtherCatTelegramType.EmergencyMessage;
                    break;
                case 2:
                    this.Type = CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest;
                    break;
                case 3:
                    this.Type = CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse;
                    break;
                case 4:
                    this.Type = CanOpenOverEtherCatTelegramType.TransmitProcessDataObject;
                    break;
                case 5:
                    this.Type = CanOpenOverEtherCatTelegramType.ReceiveProcessDataObject;
                    break;
                case 6:
                    this.Type = CanOpenOverEtherCatTelegramType.RemoteTransmissionRequestForTransmitProcessDataObject;
                    break;
                case 7:
                    this.Type = CanOpenOverEtherCatTelegramType.RemoteTransmissionRequestForReceiveProcessDataObject;
                    break;
                case 8:
                    this.Type = CanOpenOverEtherCatTelegramType.ServiceDataObjectInformation;
                    break;
                default:
                    this.Type = CanOpenOverEtherCatTelegramType.Unknown;
                    break;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the unknown header.
        /// </summary>
        /// <value>The unknown header.</value>
        public static CanOpenOverEtherCatHeader UnknownHeader
        {
            get
            {
                // Always the same shared instance. Its setters are private, so callers cannot
                // change it.
                return _unknownHeader;
            }
        }

        /// <summary>Gets the type.</summary>
        /// <value>The type.</value>
        public CanOpenOverEtherCatTelegramType Type { get; private set; }

        /// <summary>Gets the PDO number.</summary>
        /// <value>The PDO number.</value>
        public int PdoNumber { get; private set; }

        /// <summary>Gets the byte0.</summary>
        /// <value>The byte0.</value>
        public byte Byte0 { get; private set; }

        /// <summary>Gets the byte1.</summary>
        /// <value>The byte1.</value>
        public byte Byte1 { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>Converts this instance to a byte array.</summary>
        /// <returns>a byte array of the current instance</returns>
        public IList<byte> ToByteArray()
        {
            // A new list is returned on every call, so changing it does not alter this header.
            return new List<byte> { this.Byte0, this.Byte1 };
        }

        /// <summary>Returns a hex representation of this CanOpenOverEtherCat header.</summary>
        /// <returns>string representation of this instance</returns>
        public override string ToString()
        {
            string hexPattern = string.Empty;

            foreach (byte item in this.ToByteArray())
            {
                // Each byte becomes two upper-case hex digits with a 0x prefix, giving for example
                // "0xA3 0x51".
                hexPattern += " " + string.Format("0x{0:X2}", item);
            }

            // Trim removes the leading space added before the first byte.
            return hexPattern.Trim();
        }

        #endregion Methods

        #region Fields

        /// <summary>The unknown header</summary>
        private static CanOpenOverEtherCatHeader _unknownHeader = new CanOpenOverEtherCatHeader();

        #endregion Fields
    }
}
