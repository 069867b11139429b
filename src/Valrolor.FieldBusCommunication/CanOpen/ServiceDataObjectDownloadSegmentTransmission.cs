using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// Represents a CANopen SDO download segment transmission (serverwards).
    /// </summary>
    public class ServiceDataObjectDownloadSegmentTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Create a new self initialized download segment transmission (serverwards).
        /// </summary>
        /// <param name="serverNodeId">The ID of the receiving node.</param>
        /// <param name="data">The data to download as part of this transmission. Everything beyond the message size minus one byte will be cut off here.</param>
        /// <param name="isToggleBitSet">True if the toggle bit should be set on sending.</param>
        /// <param name="isLastSegment">True if this transmission segment is the last one for the data to download.</param>
        /// <param name="serverCobId">The base value for the canIDs sent to this node.</param>
        /// <param name="clientCobId">The base value for the canIDs of messages sent from this node.</param>
        /// <param name="messageSize">
        ///     The size of the underlying CANopen messages. Usually this is just 8 bytes, but might differ
        ///     if a specific implementation supports more/less data in one CANopen message.
        /// </param>
        /// <param name="completeAction">An optional event to call upon completing this transmission.</param>
        public ServiceDataObjectDownloadSegmentTransmission(
            byte serverNodeId,
            IEnumerable<byte> data,
            bool isToggleBitSet,
            bool isLastSegment,
            ushort serverCobId = CanOpenConstants.SdoServerCobId,
            ushort clientCobId = CanOpenConstants.SdoClientCobId,
            int messageSize = CanOpenConstants.StandardCanMessageSize,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Initialize full message from arguments
            this.ServerNodeId = serverNodeId;
            // Data beyond one byte less than the message size is dropped, since the first byte is
            // the command byte; with 8-byte messages at most 7 bytes are kept.
            this.Data = (data != null) ? data.ToList().Take(Math.Min(data.Count(), messageSize - 1)).ToList() : new List<byte>();
            this.IsToggleBitSet = isToggleBitSet;
            this.IsLastSegment = isLastSegment;
            this.ServerCobId = serverCobId;
            this.ClientCobId = clientCobId;
            this.MessageSize = messageSize;
            this.OwnCobId = clientCobId;

            // Fill the CANopen message
            int numberOfDataBytesPerMessage = 7;
            int toggleBitSetInt = (this.IsToggleBitSet == true) ? 1 : 0;
            // E.g. 3 data bytes leave 7 - 3 = 4 unused bytes, encoded in bits 1 to 3 of the
            // command byte.
            int numberOfNonDataBytes = Math.Max(0, numberOfDataBytesPerMessage - this.Data.Count);
            int isLastSegmentInt = (this.IsLastSegment == true) ? 1 : 0;
            List<byte?> additionalData = new List<byte?>();
            if (this.Data.Count > numberOfDataBytesPerMessage)
            {
                additionalData.AddRange(this.Data.Skip(numberOfDataBytesPerMessage).Select(x => (byte?)x));
            }

            CanOpenMessage message = new CanOpenMessage
            {
                CanId = (ushort)((int)this.ClientCobId + this.ServerNodeId),
                Byte0 = (byte)((toggleBitSetInt << 4) + (numberOfNonDataBytes << 1) + isLastSegmentInt),
                Byte1 = (this.Data.Count > 0) ? (byte?)this.Data.First() : (byte?)0,
                Byte2 = (this.Data.Count > 1) ? (byte?)this.Data.Skip(1).First() : (byte?)0,
                Byte3 = (this.Data.Count > 2) ? (byte?)this.Data.Skip(2).First() : (byte?)0,
                Byte4 = (this.Data.Count > 3) ? (byte?)this.Data.Skip(3).First() : (byte?)0,
                Byte5 = (this.Data.Count > 4) ? (byte?)this.Data.Skip(4).First() : (byte?)0,
                Byte6 = (this.Data.Count > 5) ? (byte?)this.Data.Skip(5).First() : (byte?)0,
                Byte7 = (this.Data.Count > 6) ? (byte?)this.Data.Skip(6).First() : (byte?)0,
                AdditionalBytes = additionalData.Any() ? additionalData : null,
                Description = string.Format("             Segment  1/2 (toggle bit: {0}, non data bytes: {1}{2}, data: {3})",
                                            toggleBitSetInt,
                                            numberOfNonDataBytes,
                                            (isLastSegmentInt == 1) ? ", last segment" : "",
                                            string.Join(" ", this.Data.Select(x => string.Format("0x{0:X2}", x))))
            };

            // The segment is only queued here; SendMessages puts it on the bus.
            this.AddPendingSendMessage(message);
        }

        /// <summary>
        /// Create a new externally initialized SDO download segment transmission (serverwards).
        /// </summary>
        /// <param name="message">The initial CANopen message of this transmission.</param>
        private ServiceDataObjectDownloadSegmentTransmission(CanOpenMessage message) 
            : base(null)
        {
            this.AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// The ID of the CANopen node this transmission is addressed to.
        /// </summary>
        public byte ServerNodeId { get; private set; }

        /// <summary>
        /// The data to download as part of this transmission.
        /// </summary>
        public List<byte> Data { get; private set; }

        /// <summary>
        /// The abort code indicating an error if this transmission has been aborted by either the application or the server.
        /// </summary>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        /// <summary>
        /// True if the toggle bit is set for this segmented transfer. Depends on the number of segmented transfers made already
        /// and is used as a consistency check.
        /// </summary>
        public bool IsToggleBitSet { get; private set; }

        /// <summary>
        /// True if this is the last segment for a segmented transfer.
        /// </summary>
        public bool IsLastSegment { get; private set; }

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
        /// Try to check if a SDO download segment transmission (serverwards) can be started by a received CANopen message.
        /// </summary>
        /// <param name="message">The first CANopen message received.</param>
        /// <param name="transmission">The representation of the new transmission if it can be started.</param>
        /// <param name="serverCobId">The base value for the canIDs sent to this node.</param>
        /// <param name="clientCobId">The base value for the canIDs of messages sent from this node.</param>
        /// <returns>False if the given message does not initiate a new transmission, otherwise true.</returns>
        public static new bool IsTransmissionStart(CanOpenMessage message,
                                                   out ServiceDataObjectDownloadSegmentTransmission transmission,
                                                   ushort serverCobId = CanOpenConstants.SdoServerCobId,
                                                   ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if ((message == null) || (!message.Byte0.HasValue) || (message.IsRemoteTransmissionRequest))
            {
                transmission = null;
                return false;
            }

            // Segments arrive on the client base plus the sender's node ID, limited to node IDs 1
            // to 127.
            int idOffset = ((int)message.CanId) - clientCobId;
            if ((idOffset < 1) || (idOffset > 127))
            {
                transmission = null;
                return false;
            }

            int ccs = (message.Byte0.Value & 0xE0) >> 5;
            int toggleBitInt = (message.Byte0.Value & 0x10) >> 4;
            int numberOfNonDataBytes = (message.Byte0.Value & 0x0E) >> 1;
            int isLastSegmentInt = message.Byte0.Value & 0x01;
            // Only command specifier 0 is a download segment.
            if (ccs != 0)
            {
                transmission = null;
                return false;
            }

            List<byte?> allBytes = (new List<byte?>{ 
                    message.Byte1, 
                    message.Byte2, 
                    message.Byte3, 
                    message.Byte4, 
                    message.Byte5, 
                    message.Byte6, 
                    message.Byte7 })
                .Concat(message.AdditionalBytes ?? new List<byte?>()).ToList();
            // The unused count is subtracted from the total byte count including extra bytes, e.g.
            // 7 bytes with 4 unused keeps 3; null bytes are skipped as well.
            List<byte> data = allBytes.Take(allBytes.Count - numberOfNonDataBytes).Where(x => x.HasValue).Select(x => (byte)x).ToList();

            transmission = new ServiceDataObjectDownloadSegmentTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)idOffset,
                Data = data,
                IsToggleBitSet = toggleBitInt == 1,
                IsLastSegment = isLastSegmentInt == 1,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                MessageSize = allBytes.Count,
                OwnCobId = serverCobId
            };
            message.Description = string.Format("             Segment  1/2 (toggle bit: {0}, non data bytes: {1}{2}, data: {3})",
                                                toggleBitInt,
                                                numberOfNonDataBytes,
                                                (isLastSegmentInt == 1) ? ", last segment" : "",
                                                string.Join(" ", data.Select(x => string.Format("0x{0:X2}", x))));
            return true;
        }
        
        /// <summary>
        /// Method used in an application to handle an SDO download transmission.
        /// </summary>
        public void HandleTransmission()
        {
            int toggleBitSetInt = (this.IsToggleBitSet == true) ? 1 : 0;

            // Adding response message to list
            this.AddPendingSendMessage(
                    new CanOpenMessage 
                    {
                        CanId = (ushort)(this.ServerCobId + this.ServerNodeId),
                        Byte0 = (byte)(0x20 + (toggleBitSetInt << 4)),
                        Byte1 = 0x00,
                        Byte2 = 0x00,
                        Byte3 = 0x00,
                        Byte4 = 0x00,
                        Byte5 = 0x00,
                        Byte6 = 0x00,
                        Byte7 = 0x00,
                        Description = string.Format("                      2/2 (toggle bit: {0})", toggleBitSetInt)
                    });

            // Marking this transmission as complete after sending the response message
            this.IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Method used in an application to mark this transmission as aborted.
        /// </summary>
        /// <param name="index">The index of the object targeted by this transmission.</param>
        /// <param name="subIndex">The sub-index of the object targeted by this transmission.</param>
        /// <param name="abortCode">The error code used to abort the transmission.</param>
        public void AbortTransmission(ushort index, byte subIndex, ServiceDataObjectAbortCode abortCode)
        {
            // Unlike the initiate transmission, each call overwrites the code and queues another
            // abort message.
            this.AbortCode = abortCode;
            // Index and sub-index are passed in because a segment does not carry the object
            // address.
            var messageGenerator = new ServiceDataObjectAbortTransmission(this.ServerNodeId, index, subIndex, this.AbortCode, this.OwnCobId);
            messageGenerator.SendMessages(x => this.AddPendingSendMessage(x));
            // Completion waits for SendMessages so the abort message goes out first.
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
            if ((this.IsComplete) || (message == null) || (!message.Byte0.HasValue) || (message.IsRemoteTransmissionRequest))
            {
                return false;
            }

            // If the incoming message is an abort message and matches the one this transmission is for, update state accordingly
            ServiceDataObjectAbortTransmission abortMessage;
            // Segments carry no address, so a peer abort matches on node ID alone.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out abortMessage, this.ServerCobId)
                && (abortMessage != null)
                && (abortMessage.NodeId == this.ServerNodeId))
            {
                // Pending messages are dropped because the peer has already cancelled the
                // transfer.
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
                return false;
            }

            // Check if the message corresponds to this transmission
            if (message.CanId - this.ServerCobId != this.ServerNodeId)
            {
                return false;
            }
            int ccs = (message.Byte0.Value & 0xE0) >> 5;
            int toggleBit = (message.Byte0.Value & 0x10) >> 4;

            // If the incoming message is not a valid response, ignore it
            if (ccs != 1 || (toggleBit == 1) != this.IsToggleBitSet)
            {
                return false;
            }

            // Otherwise, update modifiables accordingly
            this.IsComplete = true;
            this.AddReceivedMessageToLog(message);
            message.Description = string.Format("                      2/2 (toggle bit: {0})", toggleBit);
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
