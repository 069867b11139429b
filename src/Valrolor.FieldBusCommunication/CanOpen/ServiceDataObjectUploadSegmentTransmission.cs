using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    ///<remarks>
    /// This is the upload SDO segment transmission class.
    /// It manages following two message transmissions:
    /// 1) Client --> Send --> Server
    /// 2) Client <-- Receive <-- Server
    /// 
    /// Two constructors and the method IsTransmissionStart are provided where providing different combinations of Valrolor.FieldBusCommunication.CanOpen.ServiceDataObjectUploadSegmentTransmission.
    /// Only Message 2) has to be received from the server.
    /// 
    /// Because the CAN-OPEN SDO service is segmenting long messages and is defining the toggle bit functionality,
    /// it is mandatory that the users are making use of the provided
    /// constructor and the static method of this class; only that, guarantees a valid and fully run service.
    /// </remarks>
    public class ServiceDataObjectUploadSegmentTransmission : CanOpenTransmission
    {
        #region constructors

        /// <summary>
        /// Constructor with all messages prepared.
        /// </summary>
        /// <param name="serverNodeId">the device address of the communicating device</param>
        /// <param name="isToggleBitSet">indicating whether the toggle bit is set and alternating through all segments</param>
        /// <param name="serverCobId">the CANOpen communication object id of the server messages</param>
        /// <param name="clientCobId">the CANOpen communication object id of the client messages</param>
        /// <param name="completeAction">the complete action</param>
        public ServiceDataObjectUploadSegmentTransmission(byte serverNodeId, bool isToggleBitSet, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // The node id is added to the client and server COB ids to form each CAN id, so it
            // must keep those sums within a ushort or Convert.ToUInt16 throws.
            this.ServerNodeId = serverNodeId;
            this.Data = new List<byte>();
            this.IsToggleBitSet = isToggleBitSet;
            this.IsLastSegment = false;
            this.ServerCobId = serverCobId;
            this.ClientCobId = clientCobId;
            // Only the toggle bit varies in this request; every byte after Byte0 is sent as zero
            // and the server ignores them.
            this.MessageSize = CanOpenConstants.StandardCanMessageSize;
            // On the client side the own COB id is the client one, so an abort built by
            // AbortTransmission goes out under the client COB id.
            this.OwnCobId = clientCobId;

            // upload segment request of the client:
            int toggleBitValue = this.IsToggleBitSet ? 1 : 0;
            // The request is queued at construction, so a client instance sends it on the first
            // SendMessages call without further setup.
            this.AddPendingSendMessage(new CanOpenMessage
            {
                CanId = Convert.ToUInt16(this.ClientCobId + this.ServerNodeId),
                Byte0 = Convert.ToByte(0x60 + (toggleBitValue << 4)), // 011t0000 -> t (toggle bit) = 1/0
                Byte1 = Convert.ToByte(0),
                Byte2 = Convert.ToByte(0),
                Byte3 = Convert.ToByte(0),
                Byte4 = Convert.ToByte(0),
                Byte5 = Convert.ToByte(0),
                Byte6 = Convert.ToByte(0),
                Byte7 = Convert.ToByte(0),
                Description = string.Format("           Segment  1/2 (toggle bit: {0})", toggleBitValue)
            }); ;
        }

        /// <summary>
        /// Constructor for a transmission that is being built from a received first message from the client.
        /// </summary>
        /// <param name="message">the message that was found to be the beginning transmission for this class.</param>
        private ServiceDataObjectUploadSegmentTransmission(CanOpenMessage message)
            : base(null)
        {
            // Only the triggering message is logged here; IsTransmissionStart fills the remaining
            // properties through its object initializer.
            this.AddReceivedMessageToLog(message);
        }

        #endregion

        #region properties

        /// <summary>
        /// the node id of the server that shall upload the requested data
        /// </summary>
        public byte ServerNodeId { get; private set; }

        /// <summary>
        /// the data bytes of this segment
        /// </summary>
        public List<byte> Data { get; private set; }

        /// <summary>
        /// the abort code of the transmission (normal: null)
        /// </summary>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        /// <summary>
        /// the toggle bit state of this segment
        /// </summary>
        public bool IsToggleBitSet { get; private set; }

        /// <summary>
        /// the flag whether this is the last segment (unknown in segment a, know when receiving segment b message)
        /// </summary>
        public bool IsLastSegment { get; private set; }

        /// <summary>
        /// the CANOpen communication object id of the server messages
        /// </summary>
        public ushort ServerCobId { get; private set; }

        /// <summary>
        /// the CANOpen communication object id of the client messages
        /// </summary>
        public ushort ClientCobId { get; private set; }

        /// <summary>
        /// the CAN message size
        /// </summary>
        public int MessageSize { get; private set; }

        /// <summary>
        /// the own CANOpen communication id
        /// </summary>
        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// the flag whether the transmission shall be declared complete after all pending send messages have been sent.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// the node id of the server/slave involved in this transmission
        /// </summary>
        public override byte? InvolvedNodeId
        {
            get { return this.ServerNodeId; }
        }

        /// <summary>
        /// Checks whether the message shall initiate a transmission of this type.
        /// If this method returns true, the out variable is set to the newly created transmission.
        /// </summary>
        /// <param name="message">the message to be checked</param>
        /// <param name="transmission">the out variable to return the new transmission instance if the method returns true</param>
        /// <param name="serverCobId">the CANOpen communication object id of the server messages</param>
        /// <param name="clientCobId">the CANOpen communication object id of the client messages</param>
        /// <returns>true if the message found to be a new transmission</returns>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectUploadSegmentTransmission transmission, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }
            // The node id is the CAN id minus the client COB id, so a message from another COB
            // range gives a value outside 1..127 and is rejected.
            int nodeId = message.CanId - clientCobId;
            // Only node ids 1..127 are valid; this also guards the later Convert.ToByte against
            // out-of-range values.
            if (nodeId < 1 || nodeId > 127)
            {
                transmission = null;
                return false;
            }

            // upload segment requests of the client always have this command byte:
            // 011t0000
            var commandValue = (message.Byte0 & 0xe0) >> 5;
            // Only the upper three bits decide the command; the toggle bit is taken from bit 4 and
            // the lower four bits are not checked.
            var toggleValue = (message.Byte0 & 0x10) >> 4;
            if (commandValue != 0x03)
            {
                transmission = null;
                return false;
            }

            // A server-side instance uses the server COB id as its own, so its abort messages go
            // out under the server COB id.
            transmission = new ServiceDataObjectUploadSegmentTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = Convert.ToByte(nodeId),
                Data = new List<byte>(),
                IsToggleBitSet = toggleValue == 1,
                IsLastSegment = false,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                MessageSize = CanOpenConstants.StandardCanMessageSize,
                OwnCobId = serverCobId,
            };
            message.Description = string.Format("           Segment  1/2 (toggle bit: {0})", toggleValue);
            return true;
        }
        /// <summary>
        /// Handles the transmission that is initiated by the client.
        /// </summary>
        /// <param name="data">the data bytes (maximum: message size - 1)</param>
        /// <param name="isLastSegment">indicating whether this is the last segment</param>
        /// <param name="messageSize">the CAN message size</param>
        public void HandleTransmission(IList<byte> data, bool isLastSegment, int messageSize = CanOpenConstants.StandardCanMessageSize)
        {
            // Data is cut to messageSize - 1 bytes, since Byte0 holds the command. With the
            // standard 8-byte frame that leaves 7 data bytes, and null gives an empty segment.
            this.Data = data != null ? data.ToList().Take(Math.Min(data.Count, messageSize - 1)).ToList() : new List<byte>();
            this.IsLastSegment = isLastSegment;

            this.MessageSize = messageSize;
            // The n field is always counted against the standard 7 data bytes, even when a larger
            // messageSize is passed.
            const int maximumNumberOfDataBytes = CanOpenConstants.StandardCanMessageSize - 1;
            int toggleValue = this.IsToggleBitSet ? 1 : 0;
            // The count of unused bytes never goes below zero. For example, 3 data bytes give n =
            // 4, and 7 or more give n = 0.
            int nonSegmentValue = Math.Max(0, maximumNumberOfDataBytes - this.Data.Count);
            int isLastSegementValue = this.IsLastSegment ? 1 : 0;

            // put bytes in additional bytes list if the message size is greater than 8:
            List<byte?> additionalBytes = new List<byte?>();
            // Only a messageSize above 8 lets more than 7 bytes through; the bytes from the eighth
            // on travel in AdditionalBytes.
            if (this.Data.Count > maximumNumberOfDataBytes)
            {
                additionalBytes.AddRange(this.Data.Skip(maximumNumberOfDataBytes).Select(x => (byte?)x));
            }

            // send the respond to the client request:
            var message = new CanOpenMessage
            {
                CanId = Convert.ToUInt16(this.ServerCobId + this.ServerNodeId),
                Byte0 = Convert.ToByte((toggleValue << 4) + (nonSegmentValue << 1) + isLastSegementValue),  // 000tnnnc -> n (non segment) = 0..7, t (toggle bit) = 1/0, c (last segment) = 0/1
                Byte1 = this.Data.Count > 0 ? this.Data.First() : Convert.ToByte(0),
                Byte2 = this.Data.Count > 1 ? this.Data.Skip(1).First() : Convert.ToByte(0),
                Byte3 = this.Data.Count > 2 ? this.Data.Skip(2).First() : Convert.ToByte(0),
                Byte4 = this.Data.Count > 3 ? this.Data.Skip(3).First() : Convert.ToByte(0),
                Byte5 = this.Data.Count > 4 ? this.Data.Skip(4).First() : Convert.ToByte(0),
                Byte6 = this.Data.Count > 5 ? this.Data.Skip(5).First() : Convert.ToByte(0),
                Byte7 = this.Data.Count > 6 ? this.Data.Skip(6).First() : Convert.ToByte(0),
                AdditionalBytes = additionalBytes.Any() ? additionalBytes : null,
                Description = string.Format("                    2/2 (toggle bit: {0}, non data bytes: {1}{2}, data: {3})", toggleValue, nonSegmentValue, isLastSegementValue == 1 ? ", last segment" : "", string.Join(" ", this.Data.Select(x => string.Format("0x{0:X2}", x))))
            };
            this.AddPendingSendMessage(message);
            // The response completes this segment when SendMessages runs, not when it is queued.
            this.IsCompleteAfterSend = true;  // complete after sending response
        }

        /// <summary>
        /// build an abort transmission and add it to the pending send messages
        /// </summary>
        /// <param name="index">the SDO index</param>
        /// <param name="subIndex">the SDO sub index</param>
        /// <param name="abortCode">the abort code</param>
        public void AbortTransmission(ushort index, byte subIndex, ServiceDataObjectAbortCode abortCode)
        {
            this.AbortCode = abortCode;
            // The abort messages are moved into this segment's own pending queue, so they go out
            // on the next SendMessages call.
            new ServiceDataObjectAbortTransmission(this.ServerNodeId, index, subIndex, this.AbortCode, this.OwnCobId).SendMessages(x => this.AddPendingSendMessage(x));
            this.IsCompleteAfterSend = true;  // complete after sending response
        }

        /// <summary>
        /// Processes the new message with the expectation to receive the next message in the upload sequence.
        /// This method can be called multiple times if the message does not match the current expectation
        /// and can be processed later, which means internally the method just skips the message.
        /// </summary>
        /// <param name="message">the message to be checked and processed</param>
        /// <returns>true if the message has been processed, false if the message has been skipped</returns>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            // A null or remote-request message, or one with an empty Byte0, is skipped and can be
            // offered again later.
            if (this.IsComplete || message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
            {
                return false;
            }
            // first check for abort message, regardless of the current expectation of the method
            ServiceDataObjectAbortTransmission abortTransmission = null;
            // An abort from this server ends the segment even while a response is still waiting to
            // be sent, so the pending messages are dropped.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out abortTransmission, this.ServerCobId) &&
                abortTransmission != null &&
                abortTransmission.NodeId == this.ServerNodeId)
            {
                this.ClearPendingSendMessages();
                this.IsComplete = true;
                this.IsCompleteAfterSend = false;
                this.AbortCode = abortTransmission.AbortCode;
                this.AddReceivedMessageToLog(message);
                return true;
            }
            // Once a response or abort is queued, nothing but an abort from the server is accepted
            // until the queue is sent.
            if (this.IsCompleteAfterSend)
            {
                return false;
            }

            if (message.CanId - this.ServerCobId != this.ServerNodeId)
            {
                return false;
            }

            // response from the server has always this format:
            // 000tnnnc
            // with:
            // - t: toggle
            // - nnn: unused non segment bytes
            // - c: last segment (last if C-flag (c) indicates that there there are no more segments to be uploaded, 0 else)
            var commandValue = (message.Byte0.Value & 0xe0) >> 5;
            var toggleValue = (message.Byte0.Value & 0x10) >> 4;
            var nonSegmentValue = (message.Byte0.Value & 0x0e) >> 1;
            var lastSegmentValue = message.Byte0.Value & 0x01;
            // A segment whose toggle bit differs from the expected one is skipped here, not
            // aborted.
            if (commandValue != 0x00 ||
                (toggleValue == 1) != this.IsToggleBitSet)
            {
                return false;
            }

            // concatenate bytes (may be greater than 8):
            var data = (new List<byte?>() { message.Byte1, message.Byte2, message.Byte3, message.Byte4, message.Byte5, message.Byte6, message.Byte7 }.Concat(message.AdditionalBytes ?? new List<byte?>())).ToList();
            // The n unused bytes are dropped from the end of the joined list. For example, 7 bytes
            // with n = 4 keep the first 3.
            this.Data = data.Take(data.Count - nonSegmentValue).Where(x => x.HasValue).Select(x => x.Value).ToList();
            this.IsToggleBitSet = toggleValue == 1;
            this.IsLastSegment = (lastSegmentValue == 1);

            // One server response completes a client-side segment; the parent class decides
            // whether a further segment follows.
            this.IsComplete = true;
            this.AddReceivedMessageToLog(message);
            message.Description = string.Format("                    2/2 (toggle bit: {0}, non data bytes: {1}{2}, data: {3})", toggleValue, nonSegmentValue, lastSegmentValue == 1 ? ", last segment" : "", string.Join(" ", Data.Select(x => string.Format("0x{0:X2}", x))));
            return true;
        }

        /// <summary>
        /// This method can be called to send all pending send messages.
        /// The following action can be provided to invoke an own send method.
        /// All pending send messages will be added to a chronological log (EntryType.Send).
        /// If the IsCompleteAfterSend flag was set to true the transmission becomes complete.
        /// </summary>
        /// <param name="sendAction">an optional action invoked for each send message, null for no special send handling</param>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            // The messages are sent first and completion is set after, so a transmission that is
            // still sending is never reported complete.
            base.SendMessages(sendAction);
            if (this.IsCompleteAfterSend)
            {
                this.IsComplete = true;
            }
        }
        #endregion
    }
}
