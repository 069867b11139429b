using System;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// A SDO Abort transmission.
    /// </summary>
    public class ServiceDataObjectAbortTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Builds a one-frame SDO abort message. The node id is not range-checked here, unlike in
        /// the other transmissions.
        /// </summary>
        public ServiceDataObjectAbortTransmission(byte nodeId, ushort index, byte subIndex, ServiceDataObjectAbortCode abortCode, ushort cobId, Action<ICanOpenTransmission> completeAction = null) :
            base(completeAction)
        {
            NodeId = nodeId;
            Index = index;
            SubIndex = subIndex;
            AbortCode = abortCode;
            CobId = cobId;

            // BitConverter follows the machine byte order. On the little-endian hosts .NET
            // Framework runs on, the index goes low byte first, as the SDO frame expects.
            var indexBytes = BitConverter.GetBytes(Index);

            // Byte0 0x80 is command specifier 4 with no flag bits set, the only form that
            // IsTransmissionStart accepts.
            AddPendingSendMessage(new CanOpenMessage()
            {
                CanId = (ushort)(CobId + NodeId),
                Byte0 = (byte)0x80,
                Byte1 = indexBytes.First(),
                Byte2 = indexBytes.Skip(1).First(),
                Byte3 = (byte)SubIndex,
                Byte4 = (byte)AbortCode.Byte0,
                Byte5 = (byte)AbortCode.Byte1,
                Byte6 = (byte)AbortCode.Byte2,
                Byte7 = (byte)AbortCode.Byte3,
                Description = string.Format("SDO Abort 1/1 (address: 0x{0:X4}#{1:X2}, abort code: {2})", index, subIndex, abortCode)
            });
        }

        /// <summary>
        /// Add an already sent or received message to the list of messages.
        /// </summary>
        /// <param name="message">The already sent or receive message.</param>
        private ServiceDataObjectAbortTransmission(CanOpenMessage message) :
            base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Gets the node id.
        /// </summary>
        public byte NodeId { get; private set; }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public ushort Index { get; private set; }

        /// <summary>
        /// Gets the sub index.
        /// </summary>
        public byte SubIndex { get; private set; }

        /// <summary>
        /// Gets the abort code.
        /// </summary>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        /// <summary>
        /// Gets the cob id.
        /// </summary>
        public ushort CobId { get; private set; }

        #region ICanOpenTransmission Members

        /// <summary>
        /// Gets the node id.
        /// </summary>
        public override byte? InvolvedNodeId
        {
            get { return NodeId; }
        }

        /// <summary>
        /// Checks if the message is a valid transmission.
        /// </summary>
        /// <returns><c>true</c> if the message is a valid transmission and returns the transmission, otherwise <c>false</c> and transmission is <c>null</c>.</returns>
        /// <param name="cobId">The CanId of the producer of these messages.</param>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectAbortTransmission transmission, ushort cobId)
        {
            // Bytes 0..3 are required because they carry the command, index and subindex. The
            // abort code bytes 4..7 are read as 0 when missing.
            if (message == null || message.Byte0 == null || message.Byte1 == null || message.Byte2 == null || message.Byte3 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            int nid = message.CanId - cobId;
            if (nid < 1 || nid > 127)
            {
                transmission = null;
                return false;
            }

            // The top three bits hold the command specifier and the lower five must all be zero,
            // so only a Byte0 of exactly 0x80 passes.
            int? scs = (message.Byte0 & 0xE0) >> 5;
            int? x = message.Byte0 & 0x1f;

            if (scs != 4 || x != 0)
            {
                transmission = null;
                return false;
            }

            // The index is rebuilt low byte first, e.g. Byte1 0x00 and Byte2 0x10 give 0x1000.
            byte[] indexArray = new byte[] {(byte)message.Byte1, (byte)message.Byte2 };
            ushort index = BitConverter.ToUInt16(indexArray, 0);
            byte subIndex = (byte)message.Byte3;

            transmission = new ServiceDataObjectAbortTransmission(message)
            {
                IsSelfInitiated = false,
                NodeId = (byte)nid,
                Index = index,
                SubIndex = subIndex,
                AbortCode = new ServiceDataObjectAbortCode((byte)(message.Byte4 ?? 0), (byte)(message.Byte5 ?? 0), (byte)(message.Byte6 ?? 0), (byte)(message.Byte7 ?? 0)),
                CobId = cobId,
                IsComplete = true
            };

            message.Description = string.Format("SDO Abort 1/1 (address: 0x{0:X4}#{1:X2}, abort code: {2})", index, subIndex, transmission.AbortCode);
            return true;
        }

        #endregion

        /// <summary>
        /// An abort expects no reply, so it is complete once it has been sent.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            IsComplete = true;
        }
    }
}
