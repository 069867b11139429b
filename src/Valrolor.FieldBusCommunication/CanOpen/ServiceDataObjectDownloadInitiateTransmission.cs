using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// Represents a CANopen SDO download transmission (serverwards).
    /// </summary>
    public class ServiceDataObjectDownloadInitiateTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Create a new self initialized download transmission (serverwards).
        /// </summary>
        /// <param name="serverNodeId">The ID of the receiving node.</param>
        /// <param name="index">The index of the object to write on the remote node.</param>
        /// <param name="subIndex">The sub-index of the object to write on the remote node.</param>
        /// <param name="data">Optional data to download together with this transmission.</param>
        /// <param name="transferType">
        ///     The type of SDO transfer, either set by the user/application or automatically determined by the library.
        /// </param>
        /// <param name="indicateDataSize">
        ///     Determines if the data size should be included in the first download message.
        /// </param>
        /// <param name="serverCobId">The base value for the canIDs sent to this node.</param>
        /// <param name="clientCobId">The base value for the canIDs of messages sent from this node.</param>
        /// <param name="messageSize">
        ///     The size of the underlying CANopen messages. Usually this is just 8 bytes, but might differ
        ///     if a specific implementation supports more/less data in one CANopen message.
        /// </param>
        /// <param name="completeAction">An optional event to call upon completing this transmission.</param>
        public ServiceDataObjectDownloadInitiateTransmission(
            byte serverNodeId,
            ushort index,
            byte subIndex,
            IEnumerable<byte> data,
            ServiceDataObjectTransferType transferType = ServiceDataObjectTransferType.Auto,
            bool indicateDataSize = true,
            ushort serverCobId = CanOpenConstants.SdoServerCobId,
            ushort clientCobId = CanOpenConstants.SdoClientCobId,
            int messageSize = CanOpenConstants.StandardCanMessageSize,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Initialize full message from arguments
            this.ServerNodeId = serverNodeId;
            this.Index = index;
            this.SubIndex = subIndex;
            // A null data argument is treated as an empty payload, so DataSize becomes 0 rather
            // than failing.
            this.Data = (data == null) ? new List<byte>() : data.ToList();
            this.DataSize = (uint)this.Data.Count;
            // Auto, Block and Expedited all fall back to Expedited when the payload fits after the
            // four header bytes, otherwise Segmented is used; with 8-byte messages that is at most
            // 4 bytes, e.g. 5 bytes go segmented.
            this.TransferType = (transferType == ServiceDataObjectTransferType.Auto || transferType == ServiceDataObjectTransferType.Block || transferType == ServiceDataObjectTransferType.Expedited)
                    && (this.Data.Count <= messageSize - 4) ? ServiceDataObjectTransferType.Expedited : ServiceDataObjectTransferType.Segmented;
            // An expedited transfer with no data never indicates a size, so the non-data count
            // stays 0 and bytes 4 to 7 are left null instead of padded with zeros.
            this.IndicateDataSize = ((this.TransferType == ServiceDataObjectTransferType.Expedited) && (this.Data.Count == 0)) ? false : indicateDataSize;
            this.ServerCobId = serverCobId;
            this.ClientCobId = clientCobId;
            this.MessageSize = messageSize;
            this.OwnCobId = clientCobId;

            // Segment the full message into CANopen data
            int isExpedited = (this.TransferType == ServiceDataObjectTransferType.Expedited) ? 1 : 0;
            int isSizeIndicated = (this.IndicateDataSize == true) ? 1 : 0;
            // The non-data count is only encoded for expedited transfers with size indicated; 3
            // data bytes give 4 - 3 = 1, and it is clamped at 0 when extended messages carry more
            // than 4 bytes.
            int numberOfNonDataBytes = ((isExpedited == 1) && (isSizeIndicated == 1)) ? Math.Max(0, 4 - this.Data.Count) : 0;
            byte[] indexBytes = BitConverter.GetBytes(this.Index);
            byte[] dataSizeBytes = BitConverter.GetBytes(this.DataSize);
            List<byte?> additionalData = new List<byte?>();
            if (isExpedited == 1)
            {
                // Bytes beyond the standard eight are only used when MessageSize exceeds 8;
                // positions past the data are null, e.g. MessageSize 10 with 5 data bytes yields
                // the fifth byte then null.
                for (int i = 8; i < this.MessageSize; i++)
                {
                    additionalData.Add((this.Data.Count <= i - 4) ? null : (byte?)this.Data.Skip(i - 4).First());
                }
            }

            // Fill the CANopen message
            CanOpenMessage message = new CanOpenMessage
            {
                CanId = (ushort)((int)this.ClientCobId + this.ServerNodeId),
                Byte0 = (byte)(32 + (numberOfNonDataBytes << 2) + (isExpedited << 1) + isSizeIndicated),
                Byte1 = indexBytes.First(),
                Byte2 = indexBytes.Skip(1).First(),
                Byte3 = this.SubIndex,
                Byte4 = (isExpedited == 1) ? ((this.Data.Count > 0) ? (byte?)this.Data.First() : (this.IndicateDataSize ? (byte?)0 : null)) : ((isSizeIndicated == 1) ? (byte?)dataSizeBytes.First() : (byte?)0),
                Byte5 = (isExpedited == 1) ? ((this.Data.Count > 1) ? (byte?)this.Data.Skip(1).First() : (this.IndicateDataSize ? (byte?)0 : null)) : ((isSizeIndicated == 1) ? (byte?)dataSizeBytes.Skip(1).First() : (byte?)0),
                Byte6 = (isExpedited == 1) ? ((this.Data.Count > 2) ? (byte?)this.Data.Skip(2).First() : (this.IndicateDataSize ? (byte?)0 : null)) : ((isSizeIndicated == 1) ? (byte?)dataSizeBytes.Skip(2).First() : (byte?)0),
                Byte7 = (isExpedited == 1) ? ((this.Data.Count > 3) ? (byte?)this.Data.Skip(3).First() : (this.IndicateDataSize ? (byte?)0 : null)) : ((isSizeIndicated == 1) ? (byte?)dataSizeBytes.Skip(3).First() : (byte?)0),
                AdditionalBytes = additionalData.Any() ? additionalData : null,
                Description = string.Format("SDO Download Initiate 1/2 (non data bytes: {0}, transfer type: {1}, size indicated: {2}, address: 0x{3:X4}#{4:X2}, data{5})",
                        ((isExpedited == isSizeIndicated) && (isSizeIndicated == 1)) ? numberOfNonDataBytes.ToString() : "-",
                        (isExpedited == 0) ? ServiceDataObjectTransferType.Segmented : ServiceDataObjectTransferType.Expedited,
                        (isSizeIndicated == 0) ? "no" : "yes",
                        index,
                        subIndex,
                        (isExpedited == 0) ? (" size: " + this.Data.Count) : (": " + string.Join(" ", this.Data.Select(x => string.Format("0x{0:X2}", x)))))
            };

            // The request is only queued here; SendMessages puts it on the bus.
            this.AddPendingSendMessage(message);
        }

        /// <summary>
        /// Create a new externally initialized SDO download transmission (serverwards).
        /// </summary>
        /// <param name="message">The initial CANopen message of this transmission.</param>
        private ServiceDataObjectDownloadInitiateTransmission(CanOpenMessage message)
            : base(null)
        {
            // Fields for received requests are filled by the object initializer in
            // IsTransmissionStart after this runs, so only logging happens here.
            this.AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// The ID of the CANopen node this transmission is addressed to.
        /// </summary>
        public byte ServerNodeId { get; private set; }

        /// <summary>
        /// The index of the object to download on the remote node.
        /// </summary>
        public ushort Index { get; private set; }

        /// <summary>
        /// The sub-index of the object to download on the remote node.
        /// </summary>
        public byte SubIndex { get; private set; }

        /// <summary>
        /// Optional data to download together with this transmission.
        /// </summary>
        public List<byte> Data { get; private set; }

        /// <summary>
        /// The size of the whole download transmission in bytes.
        /// </summary>
        public uint DataSize { get; private set; }

        /// <summary>
        /// The abort code indicating an error if this transmission has been aborted by either the application or the server.
        /// </summary>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        /// <summary>
        /// The type of SDO transfer made.
        /// </summary>
        public ServiceDataObjectTransferType TransferType { get; private set; }

        /// <summary>
        /// Whether or not the data size is included in the initial message.
        /// </summary>
        public bool IndicateDataSize { get; private set; }

        /// <summary>
        /// The base value for the canIDs sent to this node.
        /// </summary>
        public ushort ServerCobId { get; private set; }

        /// <summary>
        /// The base value for the canIDs of messages sent from this node.
        /// </summary>
        public ushort ClientCobId { get; private set; }

        /// <summary>
        /// The size of the transmitted CANopen messages.
        /// </summary>
        public int MessageSize { get; private set; }

        /// <summary>
        /// Internally used task to have the base value for incoming nodes/client CanIDs handy.
        /// </summary>
        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// Used as an internal helper variable to track when self-initiated transmissions can become complete by sending messages.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// The ID of the CANopen node involved in this transmission, if known.
        /// </summary>
        public override byte? InvolvedNodeId { get { return this.ServerNodeId; } }

        /// <summary>
        /// Try to check if a SDO download transmission (serverwards) can be started by a received CANopen message.
        /// </summary>
        /// <param name="message">The first CANopen message received.</param>
        /// <param name="transmission">The representation of the new transmission if it can be started.</param>
        /// <param name="serverCobId">The base value for the canIDs sent to this node.</param>
        /// <param name="clientCobId">The base value for the canIDs of messages sent from this node.</param>
        /// <returns>False if the given message does not initiate a new transmission, otherwise true.</returns>
        public static new bool IsTransmissionStart(
            CanOpenMessage message,
            out ServiceDataObjectDownloadInitiateTransmission transmission,
            ushort serverCobId = CanOpenConstants.SdoServerCobId,
            ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            // Index and sub-index bytes are required to decode a request, and remote frames carry
            // no payload.
            if ((message == null)
                || (!message.Byte0.HasValue) || (!message.Byte1.HasValue) || (!message.Byte2.HasValue) || (!message.Byte3.HasValue)
                || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            // Requests arrive on the client base plus the sender's node ID, so only offsets 1 to
            // 127, the valid node ID range, are accepted.
            int idOffset = ((int)message.CanId) - clientCobId;
            if ((idOffset < 1) || (idOffset > 127))
            {
                transmission = null;
                return false;
            }

            int ccs = (message.Byte0.Value & 0xE0) >> 5;
            int numberOfNonDataBytes = (message.Byte0.Value & 0x0C) >> 2;
            int isExpedited = (message.Byte0.Value & 0x02) >> 1;
            int isSizeIndicated = message.Byte0.Value & 0x01;

            // Only command specifier 1 is an initiate-download request; other specifiers belong to
            // other transmission types.
            if (ccs != 1)
            {
                transmission = null;
                return false;
            }

            ushort index = BitConverter.ToUInt16(new byte[]{ (byte)message.Byte1.Value, (byte)message.Byte2.Value }, 0);
            byte subIndex = (byte)message.Byte3.Value;
            // The size starts at the standard eight bytes and grows by any extra bytes so the
            // reply can mirror the sender's message size.
            int messageSize = CanOpenConstants.StandardCanMessageSize;
            List<byte> data;
            if (isExpedited == 0)
            {
                data = new List<byte>();
            }
            else if (isSizeIndicated == 0)
            {
                // Without a size indication the payload length is taken from how many bytes are
                // present, so null bytes are dropped rather than read as zero.
                IEnumerable<byte?> nonNullData = (new List<byte?>{ message.Byte4, message.Byte5, message.Byte6, message.Byte7 }).Where(x => x.HasValue);
                data = new List<byte>(nonNullData.Select(x => (byte)x));
                if (message.AdditionalBytes != null)
                {
                    messageSize += message.AdditionalBytes.Count;
                    data.AddRange(message.AdditionalBytes.Where(x => x.HasValue).Select(x => (byte)x));
                }
            }
            else
            {
                data = new List<byte>(new List<byte>
                {
                    (byte)(message.Byte4 ?? 0),
                    (byte)(message.Byte5 ?? 0),
                    (byte)(message.Byte6 ?? 0),
                    (byte)(message.Byte7 ?? 0),
                });
                if (message.AdditionalBytes != null)
                {
                    messageSize += message.AdditionalBytes.Count;
                    data.AddRange(message.AdditionalBytes.Select(x => (byte)(x ?? 0)));
                }
                // With a size indicated, padding is cut off: 8 - 4 - 1 unused byte keeps 3 data
                // bytes.
                data = data.Take(messageSize - 4 - numberOfNonDataBytes).ToList();
            }
            // A segmented request holds the announced total size in bytes 4 to 7; an expedited one
            // uses the decoded data length.
            uint dataSize = (uint)((isExpedited == 1) ? ((uint)data.Count) : ((isSizeIndicated == 1) ? (BitConverter.ToUInt32(new byte[]
                    {
                         (byte)(message.Byte4 ?? 0),
                         (byte)(message.Byte5 ?? 0),
                         (byte)(message.Byte6 ?? 0),
                         (byte)(message.Byte7 ?? 0)
                    }, 0)) : (uint)0));

            transmission = new ServiceDataObjectDownloadInitiateTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)idOffset,
                Index = index,
                SubIndex = subIndex,
                Data = data,
                DataSize = dataSize,
                TransferType = (isExpedited == 1) ? ServiceDataObjectTransferType.Expedited : ServiceDataObjectTransferType.Segmented,
                IndicateDataSize = isSizeIndicated == 1,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                MessageSize = messageSize,
                OwnCobId = serverCobId
            };
            message.Description = string.Format("SDO Download Initiate 1/2 (non data bytes: {0}, transfer type: {1}, size indicated: {2}, address: 0x{3:X4}#{4:X2}, data{5})",
                    ((isExpedited == isSizeIndicated) && (isSizeIndicated == 1)) ? numberOfNonDataBytes.ToString() : "-",
                    (isExpedited == 0) ? ServiceDataObjectTransferType.Segmented : ServiceDataObjectTransferType.Expedited,
                    (isSizeIndicated == 0) ? "no" : "yes",
                    index,
                    subIndex,
                    (isExpedited == 0) ? (" size: " + dataSize) : (": " + string.Join(" ", data.Select(x => string.Format("0x{0:X2}", x)))));
            return true;
        }

        /// <summary>
        /// Method used in an application to handle an SDO download transmission.
        /// </summary>
        public void HandleTransmission()
        {
            // Index bytes are echoed so the requester can match the acknowledgement to its
            // request.
            byte[] indexBytes = BitConverter.GetBytes(this.Index);

            // Adding response message to list
            this.AddPendingSendMessage(
                    new CanOpenMessage 
                    {
                        CanId = (ushort)(this.ServerCobId + this.ServerNodeId),
                        Byte0 = 0x60,
                        Byte1 = indexBytes.First(),
                        Byte2 = indexBytes.Skip(1).First(),
                        Byte3 = this.SubIndex,
                        Byte4 = 0x00,
                        Byte5 = 0x00,
                        Byte6 = 0x00,
                        Byte7 = 0x00,
                        Description = string.Format("                      2/2 (address: 0x{0:X4}#{1:X2})", this.Index, this.SubIndex)
                    });

            // Marking this transmission as complete after sending the response message
            this.IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Method used in an application to mark this transmission as aborted.
        /// </summary>
        /// <param name="abortCode">The error code used to abort the transmission.</param>
        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            // Only handle the first reason, have a desired abort code set initially if you want to use it
            if (this.AbortCode != null)
            {
                // A second abort is ignored so the first code stays reported and only one abort
                // message is queued.
                return;
            }

            // Set abort code and let the abort transmission object figure out all the nasty details
            this.AbortCode = abortCode;
            // The abort uses the own base so it goes out on the ID this side normally sends on.
            var messageGenerator = new ServiceDataObjectAbortTransmission(this.ServerNodeId, this.Index, this.SubIndex, this.AbortCode, this.OwnCobId);
            messageGenerator.SendMessages(x => this.AddPendingSendMessage(x));
            // Completion waits for SendMessages so the queued abort is actually sent first.
            this.IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Tries to process a CANopen message as a continuing part of a transmission.
        /// </summary>
        /// <param name="message">The CANopen message to process.</param>
        /// <returns>True if the message has been processed as part of this transmission, otherwise false.</returns>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            // Don't process any more stuff if this transmission is complete or empty
            if ((this.IsComplete) || (message == null) || (!message.Byte0.HasValue) || (!message.Byte1.HasValue) || (!message.Byte2.HasValue) || (!message.Byte3.HasValue) || (message.IsRemoteTransmissionRequest))
            {
                // Completed transmissions never consume further messages, leaving them to other
                // transmissions.
                return false;
            }

            // If the incoming message is an abort message and matches the one this transmission is for, update state accordingly
            ServiceDataObjectAbortTransmission abortMessage;
            // An abort from the peer is matched on node, index and sub-index, and is honoured even
            // after a reply was queued.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out abortMessage, this.ServerCobId)
                && (abortMessage != null)
                && (abortMessage.NodeId == this.ServerNodeId)
                && (abortMessage.Index == this.Index)
                && (abortMessage.SubIndex == this.SubIndex))
            {
                // Pending replies are dropped because the peer has already cancelled.
                this.ClearPendingSendMessages();
                this.IsComplete = true;
                this.IsCompleteAfterSend = false; // Completing because of the abort message instead
                this.AbortCode = abortMessage.AbortCode;
                this.AddReceivedMessageToLog(message);
                return true;
            }

            // Don't process other non-abort messages after completing
            if (this.IsCompleteAfterSend)
            {
                // Once a reply or abort is queued, only a peer abort can still be taken.
                return false;
            }

            // Check if the message corresponds to this transmission
            if (message.CanId - this.ServerCobId != this.ServerNodeId)
            {
                return false;
            }
            int ccs = (message.Byte0.Value & 0xE0) >> 5;
            ushort index = BitConverter.ToUInt16(new byte[] { (byte)message.Byte1, (byte)message.Byte2 }, 0);
            int indexFailed = (index == this.Index) ? 0 : 1;
            byte subIndex = (byte)message.Byte3;
            int subIndexFailed = (subIndex == this.SubIndex) ? 0 : 1;

            // If the incoming message is not a valid response, ignore it
            if (ccs != 3 || indexFailed == 1 || subIndexFailed == 1)
            {
                return false;
            }

            // Otherwise, update modifiables accordingly
            this.IsComplete = true;

            // Also write a nice description of this responding message
            this.AddReceivedMessageToLog(message);
            message.Description = string.Format("                      2/2 (address: 0x{0:X4}#{1:X2})", index, subIndex);
            return true;
        }

        /// <summary>
        /// Triggers sending the messages as an un-initialized transmission.
        /// </summary>
        /// <param name="sendAction">The action used to send a single CANopen message.</param>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            // Completion is set only after the queued messages went through the send action.
            base.SendMessages(sendAction);
            if (this.IsCompleteAfterSend)
            {
                this.IsComplete = true;
            }
        }
    }
}
