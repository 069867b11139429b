/*
 * Runs one LSS revision-number inquiry in either of two roles. When built through the public
 * constructor, it queues a request on the master identifier. ProcessMessage then waits for the
 * reply on the slave identifier and decodes its four data bytes into RevisionNumber. When
 * IsTransmissionStart recognises an incoming request, the object it returns answers that request
 * instead: the caller passes the value to HandleTransmission, which queues the reply, and the next
 * SendMessages call marks the transmission complete. IsCompleteAfterSend is the flag that
 * separates this answering path from the waiting path.
 */
using System;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingInquireIdentityRevisionNumberTransmission : CanOpenTransmission
    {
        /// <summary>
        /// The request carries only the command byte. The defaults 0x7e5 and 0x7e4 name the two
        /// directions and must match the peer's.
        /// </summary>
        public LayerSettingInquireIdentityRevisionNumberTransmission(ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            MasterCobId = masterCobId;
            SlaveCobId = slaveCobId;
            
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x5c,
                Description = $"LSS Inquire Identity Revision Number Transmission START (-)",
            });
        }

        /// <summary>
        /// Used only by IsTransmissionStart for a request read from the bus, so no completion
        /// action is attached. The object initializer sets the identifiers afterwards, so they are
        /// still zero while the message is logged.
        /// </summary>
        private LayerSettingInquireIdentityRevisionNumberTransmission(CanOpenMessage message) : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Null until a reply has been decoded or a value has been given to HandleTransmission.
        /// </summary>
        public uint? RevisionNumber { get; private set; }

        public ushort MasterCobId { get; private set; }

        public ushort SlaveCobId { get; private set; }


        #region Internal logic

        /// <summary>
        /// Set by HandleTransmission. From then on ProcessMessage ignores every message, and
        /// SendMessages completes the transmission.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// Matches only a non-remote frame on masterCobId whose first byte is 0x5c. On success the
        /// new transmission is in the answering role, and the message's description is rewritten
        /// for the log.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingInquireIdentityRevisionNumberTransmission transmission, ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4)
        {
            if (message == null || message.CanId != masterCobId || message.Byte0 != 0x5c || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            transmission = new LayerSettingInquireIdentityRevisionNumberTransmission(message)
            {
                IsSelfInitiated = false,
                MasterCobId = masterCobId,
                SlaveCobId = slaveCobId,
            };
            message.Description = $"LSS Inquire Identity Revision Number Transmission START (-)";
            return true;
        }

        /// <summary>
        /// BitConverter uses the machine's byte order, which is least significant byte first on
        /// little-endian hardware. On such hardware 0x01020304 goes out as 04 03 02 01 in Byte1 to
        /// Byte4.
        /// </summary>
        public void HandleTransmission(uint revisionNumber)
        {
            RevisionNumber = revisionNumber;

            var bytes = BitConverter.GetBytes(RevisionNumber.Value);
            
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = SlaveCobId,
                Byte0 = 0x5c,
                Byte1 = bytes.First(),
                Byte2 = bytes.Skip(1).First(),
                Byte3 = bytes.Skip(2).First(),
                Byte4 = bytes.Skip(3).First(),
                Description = $"LSS Inquire Identity Revision Number Transmission END (revision number: {revisionNumber})",
            });

            IsCompleteAfterSend = true;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            // Rejects anything but a non-remote 0x5c reply on SlaveCobId that carries all four
            // data bytes. Once the transmission is complete or answering, it rejects every
            // message, so only the first matching reply is decoded.
            if (IsComplete || IsCompleteAfterSend || message == null || message.CanId != SlaveCobId || message.Byte0 != 0x5c || message.Byte1 == null || message.Byte2 == null ||
                message.Byte3 == null || message.Byte4 == null || message.IsRemoteTransmissionRequest)
            {
                return false;
            }

            // Rebuilds the bytes in the order HandleTransmission writes them, so peers with the
            // same byte order round-trip the value.
            var bytes = new byte[]
            {
                (byte)message.Byte1,
                (byte)message.Byte2,
                (byte)message.Byte3,
                (byte)message.Byte4,
            };

            RevisionNumber = BitConverter.ToUInt32(bytes, 0);

            IsComplete = true;

            AddReceivedMessageToLog(message);

            message.Description = $"LSS Inquire Identity Revision Number Transmission END (revision number: {RevisionNumber})";
            
            return true;
        }


        /// <summary>
        /// Completion is set only after the base call, so an answering transmission is not reported
        /// complete before its reply has gone through the send step.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            if (IsCompleteAfterSend)
            {
                IsComplete = true;
            }
        }

        #endregion
    }
}
