/*
 * A CANopen frame with an 11-bit style identifier, up to eight optional data bytes, optional extra
 * bytes beyond the eighth, and a remote-request flag. Each of Byte0 to Byte7 is nullable, so a
 * null byte means that position is absent rather than zero. The byte count, the equality test and
 * the text form each read the same eight slots in order, and only the text form also reads
 * AdditionalBytes.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    using Valrolor.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CanOpenMessage : FieldBusMessage
    {
        #region Public Constructors

        public CanOpenMessage()
        {
            // Both constructors set this flag to true, so a message built with an object
            // initializer on the parameterless constructor has it set to true as well.
            this.FillCanMessagesTo8Bytes = true;
        }

        public CanOpenMessage(ushort canId, byte? byte0 = null, byte? byte1 = null, byte? byte2 = null, byte? byte3 = null, byte? byte4 = null, byte? byte5 = null, byte? byte6 = null, byte? byte7 = null, bool isRemoteTransmissionRequest = false)
        {
            this.CanId = canId;
            this.Byte0 = byte0;
            this.Byte1 = byte1;
            this.Byte2 = byte2;
            this.Byte3 = byte3;
            this.Byte4 = byte4;
            this.Byte5 = byte5;
            this.Byte6 = byte6;
            this.Byte7 = byte7;
            this.FillCanMessagesTo8Bytes = true;
            this.IsRemoteTransmissionRequest = isRemoteTransmissionRequest;
        }

        #endregion Public Constructors

        #region Public Properties

        // http://www.can-cia.org/index.php?id=systemdesign-canopen-messageidentifiers;
        public ushort CanId { get; set; }

        /// <summary>
        /// May stay null. The text form treats null here as an empty list.
        /// </summary>
        public List<byte?> AdditionalBytes { get; set; }
        public byte? Byte0 { get; set; }
        public byte? Byte1 { get; set; }
        public byte? Byte2 { get; set; }
        public byte? Byte3 { get; set; }
        public byte? Byte4 { get; set; }
        public byte? Byte5 { get; set; }
        public byte? Byte6 { get; set; }
        public byte? Byte7 { get; set; }
        public bool FillCanMessagesTo8Bytes { get; set; }
        public bool IsRemoteTransmissionRequest { get; set; }

        public int NumberOfBytes
        {
            get
            {
                // Counts only the present slots among Byte0 to Byte7, wherever they fall. For
                // example, Byte0 and Byte2 set with Byte1 null gives 2. AdditionalBytes is never
                // counted.
                return new List<byte?>() { this.Byte0, this.Byte1, this.Byte2, this.Byte3, this.Byte4, this.Byte5, this.Byte6, this.Byte7 }.Count(x => x.HasValue);
            }
        }

        #endregion Public Properties

        #region Equality and HashCode

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain CanOpenMessage. A null argument fails the first test and returns false.
            if (obj is CanOpenMessage == false || obj.GetType() != this.GetType())
            {
                return false;
            }

            var that = obj as CanOpenMessage;
            // GetValueOrDefault makes a missing byte equal to a zero byte. AdditionalBytes,
            // Description and FillCanMessagesTo8Bytes play no part in equality.
            return this.CanId == that.CanId && this.Byte0.GetValueOrDefault() == that.Byte0.GetValueOrDefault() && this.Byte1.GetValueOrDefault() == that.Byte1.GetValueOrDefault() && this.Byte2.GetValueOrDefault() == that.Byte2.GetValueOrDefault() && this.Byte3.GetValueOrDefault() == that.Byte3.GetValueOrDefault() && this.Byte4.GetValueOrDefault() == that.Byte4.GetValueOrDefault() && this.Byte5.GetValueOrDefault() == that.Byte5.GetValueOrDefault() && this.Byte6.GetValueOrDefault() == that.Byte6.GetValueOrDefault() && this.Byte7.GetValueOrDefault() == that.Byte7.GetValueOrDefault() && this.IsRemoteTransmissionRequest == that.IsRemoteTransmissionRequest;
        }

        public override int GetHashCode()
        {
            return this.HashCode;
        }

        protected override string GetMessageAsString()
        {
            // Missing bytes are skipped, not printed. For example, CanId 0x701 with only Byte0 = 5
            // gives "0x701 - 0x05", and with the RTR flag set it gives "0x701 - 0x05 (RTR)".
            return string.Format("0x{0:X3} - {1}{2}", this.CanId, string.Join<string>(" ", new List<byte?>() { this.Byte0, this.Byte1, this.Byte2, this.Byte3, this.Byte4, this.Byte5, this.Byte6, this.Byte7 }.Concat(this.AdditionalBytes??new List<byte?>()).Where(x => x.HasValue).Select(x => string.Format("0x{0:X2}", x.Value))), this.IsRemoteTransmissionRequest ? " (RTR)" : "");
        }
        #endregion Equality and HashCode
    }
}
