/*
 * Handles the closing step of an SDO block upload, either by building the server's end message
 * with its padding count and checksum or by parsing one received from the wire. The public
 * constructor queues the end message at once, while IsTransmissionStart turns a matching incoming
 * frame into an instance with OwnCobId set to the server base. HandleTransmission queues the
 * client's reply and AbortTransmission queues an abort. Both set IsCompleteAfterSend, so the step
 * completes only in SendMessages after the queue has gone out. ProcessMessage accepts either an
 * abort for this node or the client's end reply.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    using System;
    using System.Linq;

    public class ServiceDataObjectBlockUploadEndTransmission : CanOpenTransmission
    {
        public ServiceDataObjectBlockUploadEndTransmission(byte serverNodeId, byte numberOfBytesNotContainingData, ushort checkSum,
            ushort serverCobId = CanOpenConstants.SdoServerCobId,
            ushort clientCobId = CanOpenConstants.SdoClientCobId,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            ServerNodeId = serverNodeId;
            // The field has 3 bits, so at most 7 bytes of the last segment can be padding.
            NumberOfBytesNotContainingData = Math.Min((byte)7, numberOfBytesNotContainingData);
            CheckSum = checkSum;
            ServerCobId = serverCobId;
            ClientCobId = clientCobId;
            OwnCobId = clientCobId;

            var nonData = NumberOfBytesNotContainingData;
            var checkSumBytes = BitConverter.GetBytes(CheckSum);

            // Byte0 packs specifier 6 into bits 7 to 5 (0xC0), the padding count into bits 4 to 2
            // and the end flag into bit 0; with 3 padding bytes it is 0xC0 + 12 + 1 = 0xCD.
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = (ushort)(ServerCobId + ServerNodeId),
                Byte0 = (byte)(0xC0 + (nonData << 2) + 0x01), Byte1 = checkSumBytes.First(), Byte2 = checkSumBytes.Skip(1).First(),
                Byte3 = 0x00, Byte4 = 0x00, Byte5 = 0x00, Byte6 = 0x00, Byte7 = 0x00,
                Description = $"{"",17}End       1/2 (non data bytes: {nonData}, check sum: {checkSum})"
            });
        }

        /// <summary>
        /// Used only by IsTransmissionStart, which then fills the properties through its object
        /// initializer; the message is logged before those values are set.
        /// </summary>
        private ServiceDataObjectBlockUploadEndTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ServerNodeId { get; private set; }

        public byte NumberOfBytesNotContainingData { get; private set; }

        public ushort CheckSum { get; private set; }

        public ServiceDataObjectAbortCode? AbortCode { get; private set; }

        public ushort ServerCobId { get; private set; }

        public ushort ClientCobId { get; private set; }

        internal ushort OwnCobId { get; private set; }

        public override byte? InvolvedNodeId => ServerNodeId;

        private bool IsCompleteAfterSend { get; set; }

        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectBlockUploadEndTransmission transmission,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            // All three bytes are required because the checksum spans Byte1 and Byte2, and remote
            // request frames carry no data.
            if (message?.Byte0 == null || message.Byte1 == null || message.Byte2 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            // The node id comes from the distance to the server base COB-ID and must lie between 1
            // and 127.
            var nodeId = message.CanId - serverCobId;
            if (nodeId < 1 || nodeId > 127)
            {
                transmission = null;
                return false;
            }

            // description table 34 on page 50

            var commandSpecifier = (message.Byte0.Value & 0xE0) >> 5;
            // For 0xCD this gives specifier (0xC0 >> 5) = 6, padding (0x0C >> 2) = 3 and an end
            // bit of 1, which passes the check below.
            var nonData = (message.Byte0.Value & 0x1C) >> 2;
            var endTransmission = (message.Byte0.Value & 0x01);
            if (commandSpecifier != 0x06 || endTransmission != 0x01)
            {
                transmission = null;
                return false;
            }

            // The checksum is read little-endian from bytes 1 and 2, matching BitConverter on
            // little-endian hosts.
            var checkSum = BitConverter.ToUInt16(new[] { message.Byte1.Value, message.Byte2.Value }, 0);
            transmission = new ServiceDataObjectBlockUploadEndTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)nodeId,
                NumberOfBytesNotContainingData = (byte)nonData,
                CheckSum = checkSum,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                OwnCobId = serverCobId
            };
            // The description is written onto the received message so that the log shows the
            // decoded fields.
            message.Description = $"{"",17}End       1/2 (non data bytes: {nonData}, check sum: {checkSum})";
            return true;
        }

        /// <summary>
        /// Queues the client's reply 0xA1, which is specifier 5 with the low bit set and is the
        /// same value ProcessMessage accepts, sent on the client base plus the node id.
        /// </summary>
        public void HandleTransmission()
        {
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = (ushort)(ClientCobId + ServerNodeId),
                Byte0 = 0xA1, Byte1 = 0x00, Byte2 = 0x00, Byte3 = 0x00, Byte4 = 0x00, Byte5 = 0x00, Byte6 = 0x00, Byte7 = 0x00,
                Description = $"{"",27}2/2"
            });
            IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Index and sub-index come from the caller because this step does not keep them; the abort
        /// is queued after any message that is already pending.
        /// </summary>
        public void AbortTransmission(ushort index, byte subIndex, ServiceDataObjectAbortCode abortCode)
        {
            AbortCode = abortCode;

            new ServiceDataObjectAbortTransmission(ServerNodeId, index, subIndex, AbortCode, OwnCobId)
                .SendMessages(x => { AddPendingSendMessage(x); });
            IsCompleteAfterSend = true;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            if (IsComplete || message?.Byte0 == null || message.IsRemoteTransmissionRequest)
                return false;

            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out var abortTransmission, OwnCobId))
            {
                if (abortTransmission != null && abortTransmission.NodeId == ServerNodeId)
                {
                    // An abort from the other side drops any reply that is still queued, so nothing
                    // more is sent after the abort.
                    ClearPendingSendMessages();
                    IsComplete = true;
                    IsCompleteAfterSend = false;

                    AbortCode = abortTransmission.AbortCode;
                    AddReceivedMessageToLog(message);
                    return true;
                }
            }

            // A reply or abort is already queued, so nothing more is accepted besides an abort
            // from the other side.
            if (IsCompleteAfterSend)
                return false;

            // The reply must come on the client base COB-ID plus this node's id, so frames for
            // other nodes are left for other transmissions.
            if (message.CanId - ClientCobId != ServerNodeId)
                return false;

            var commandSpecifier = (message.Byte0.Value & 0xE0) >> 5;
            // The two low bits are masked together, so 0xA1 gives 1 and is accepted, while a value
            // with bit 1 also set gives 3 and is rejected.
            var endTransmission = (message.Byte0.Value & 0x03);

            // Only the client's end-block-upload reply, specifier 5 with the low bits set to 1,
            // completes this step.
            if (commandSpecifier != 0x05 || endTransmission != 0x01) // client command specifier: end block upload
                return false;

            // Nothing more is sent after the client's reply, so this step completes here without
            // waiting for SendMessages.
            IsComplete = true;
            AddReceivedMessageToLog(message);
            message.Description = $"{"",27}2/2";
            return true;
        }

        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            // Completion waits until the queued reply or abort has actually been sent.
            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
