/*
 * Builds CANopen emergency frames and recognises received ones. The public constructor checks the
 * producer node id, packs the error code, the error register and exactly five manufacturer bytes
 * into one eight-byte frame at CAN id node + producer COB id, and queues it to be sent.
 * IsTransmissionStart does the reverse: it turns a complete non-RTR frame into an already-complete
 * transmission through the private constructor, which only logs the frame, and then fills the
 * fields from an object initializer. Sending always marks the transmission complete, because no
 * response is expected.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class EmergencyObjectWriteTransmission : CanOpenTransmission
    {
        #region Public Constructors

        /// <summary>
        /// Outgoing constructor.
        /// </summary>
        /// <param name="errorRegister">Error register bit mask.</param>
        public EmergencyObjectWriteTransmission(byte producerNodeId, ushort emergencyErrorCode, byte errorRegister, IEnumerable<byte> manufacturerSpecificErrorCode, ushort producerCobId = 0x080, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            // Only node ids 1 to 127 are accepted. Zero or 128 and above throw before anything is
            // queued.
            if (producerNodeId < 1 || producerNodeId > 127)
            {
                throw new ArgumentException("Invalid producer node id. Must be in the range of 1..127", "producerNodeId");
            }

            this.ProducerNodeId = producerNodeId;
            this.EmergencyErrorCode = emergencyErrorCode;
            this.ErrorRegister = errorRegister;
            // Copies the caller's bytes, or starts empty when given null.
            this.ManufacturerSpecificErrorCode = manufacturerSpecificErrorCode != null ? manufacturerSpecificErrorCode.ToList() : new List<byte>();
            // Padding with five zeros and then keeping the first five bytes makes the list exactly
            // five long. For example, {0xAA, 0xBB} becomes AA BB 00 00 00, and a seven-byte input
            // keeps only its first five bytes.
            this.ManufacturerSpecificErrorCode.AddRange(new List<byte>() { 0, 0, 0, 0, 0 });
            this.ManufacturerSpecificErrorCode = this.ManufacturerSpecificErrorCode.Take(5).ToList();
            this.ProducerCobId = producerCobId;

            // BitConverter follows the machine byte order. On little-endian hardware 0x8130 gives
            // Byte0 = 0x30 and Byte1 = 0x81. Decoding in IsTransmissionStart uses
            // BitConverter.ToUInt16 on the same two positions, so the two directions round-trip on
            // the same machine.
            var errorCode = BitConverter.GetBytes(this.EmergencyErrorCode);
            // The CAN id is the node id plus the COB id base. For example, node 5 with the default
            // base 0x080 gives 0x085.
            this.AddPendingSendMessage(new CanOpenMessage
            {
                CanId = (ushort)(this.ProducerNodeId + this.ProducerCobId),

                Byte0 = errorCode.First(),
                Byte1 = errorCode.Skip(1).First(),
                Byte2 = this.ErrorRegister,
                Byte3 = this.ManufacturerSpecificErrorCode.First(),
                Byte4 = this.ManufacturerSpecificErrorCode.Skip(1).First(),
                Byte5 = this.ManufacturerSpecificErrorCode.Skip(2).First(),
                Byte6 = this.ManufacturerSpecificErrorCode.Skip(3).First(),
                Byte7 = this.ManufacturerSpecificErrorCode.Skip(4).First(),

                Description = string.Format("Emergency Object Transmission (node id {0}, error code: {1}, error register: {2})", producerNodeId, emergencyErrorCode, errorRegister),
            });
        }

        /// <summary>
        /// Incoming constructor.
        /// </summary>
        private EmergencyObjectWriteTransmission(CanOpenMessage message) : base(null)
        {
            // Only logs the frame. IsTransmissionStart sets every other property afterwards
            // through its object initializer.
            this.AddReceivedMessageToLog(message);
        }

        #endregion Public Constructors

        #region Public Properties

        public byte ProducerNodeId { get; private set; }

        public ushort EmergencyErrorCode { get; private set; }

        public byte ErrorRegister { get; private set; }

        public List<byte> ManufacturerSpecificErrorCode { get; private set; }

        public ushort ProducerCobId { get; private set; }

        /// <summary>
        /// Reports the producer as the involved node, so the interface's InvolvedAddress and the
        /// diagnostic output show it.
        /// </summary>
        public override byte? InvolvedNodeId { get { return this.ProducerNodeId; } }

        #endregion Public Properties

        /// <summary>
        /// Determines if the message can starts the emergency object write transmission.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out EmergencyObjectWriteTransmission transmission, ushort producerCobId = 0x080)
        {
            // All eight data bytes must be present and the frame must not be a remote request. The
            // CAN id is not checked here beyond the node-id range test below.
            if (message != null
                && !message.IsRemoteTransmissionRequest
                && message.Byte0 != null
                && message.Byte1 != null
                && message.Byte2 != null
                && message.Byte3 != null
                && message.Byte4 != null
                && message.Byte5 != null
                && message.Byte6 != null
                && message.Byte7 != null
                )
            {
                // Figure out the node id of the producer.
                var producerNodeId = message.CanId - producerCobId;
                // The subtraction of two ushort values yields an int, so an id below the base goes
                // negative and is rejected. For example, 0x085 - 0x080 = 5 is accepted, 0x100 -
                // 0x080 = 128 is rejected, and 0x000 - 0x080 = -128 is rejected.
                if (producerNodeId < 1 || producerNodeId > 127)
                {
                    transmission = null;
                    return false;
                }

                // Start the transmission - the transmission is complete as the emergency
                // object has no response.
                transmission = new EmergencyObjectWriteTransmission(message)
                {
                    IsSelfInitiated = false,

                    ProducerNodeId = (byte)producerNodeId,
                    EmergencyErrorCode = BitConverter.ToUInt16(new byte[2] { message.Byte0.Value, message.Byte1.Value }, 0),
                    ErrorRegister = message.Byte2.Value,
                    ManufacturerSpecificErrorCode = new List<byte>() { message.Byte3.Value, message.Byte4.Value, message.Byte5.Value, message.Byte6.Value, message.Byte7.Value },
                    ProducerCobId = producerCobId,
                    IsComplete = true,
                };

                // Writes the decoded fields onto the received frame itself, so later log output
                // shows them.
                message.Description = string.Format("Emergency Object Transmission (node id {0}, error code: {1}, error register: {2})", transmission.ProducerNodeId, transmission.EmergencyErrorCode, transmission.ErrorRegister);

                return true;
            }
            else
            {
                transmission = null;
                return false;
            }
        }

        #region CanOpenTransmission
        /// <summary>
        /// IsComplete is set even when sendAction is null and the base call discarded the frame
        /// unsent.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            // The emergency object write transmission is treated *differently* to other transmissions.
            // It is always complete - the standard behaviour would be to set IsComplete = true after all transmissions are queued,
            // but as the process, write, of sending the data (the SendMessages function) performs the task of writing the object
            // the evaluation for IsComplete is done *after* sending the messages.
            this.IsComplete = true;
        }
        #endregion CanOpenTransmission
    }
}
