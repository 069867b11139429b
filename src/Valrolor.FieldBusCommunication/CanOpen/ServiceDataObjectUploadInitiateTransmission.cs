namespace Valrolor.FieldBusCommunication.CanOpen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Service Data Object (SDO) Upload Initiate Transmission
    /// This class is used to initialize or handle a SDO upload transmission.
    /// </summary>
    /// <seealso cref="Valrolor.FieldBusCommunication.CanOpen.CanOpenTransmission" />
    public class ServiceDataObjectUploadInitiateTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDataObjectUploadInitiateTransmission"/> class.
        /// </summary>
        /// <param name="serverNodeId">Server node id</param>
        /// <param name="index">Index to read from</param>
        /// <param name="subIndex">SubIndex to read from</param>
        /// <param name="serverCobId">The server COB-ID</param>
        /// <param name="clientCobId">The client COB-ID</param>
        /// <param name="completeAction">Action to execute when transmission is complete</param>
        public ServiceDataObjectUploadInitiateTransmission(
            byte serverNodeId,
            ushort index,
            byte subIndex,
            ushort serverCobId = CanOpenConstants.SdoServerCobId,
            ushort clientCobId = CanOpenConstants.SdoClientCobId,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            this.ServerNodeId = serverNodeId;
            this.Index = index;
            this.SubIndex = subIndex;
            this.Data = new List<byte>();
            this.DataSize = 0u;
            this.TransferType = ServiceDataObjectTransferType.Auto;
            this.IndicateDataSize = true;
            this.ServerCobId = serverCobId;
            this.ClientCobId = clientCobId;
            this.MessageSize = CanOpenConstants.StandardCanMessageSize;
            this.OwnCobId = clientCobId;

            // BitConverter uses the machine byte order. The first two bytes are taken as the index
            // low and high bytes, which matches the little-endian order CANopen uses on common
            // platforms.
            byte[] index_bytes = BitConverter.GetBytes(this.Index);

            this.AddPendingSendMessage(new CanOpenMessage()
            {
                CanId = (UInt16)(this.ClientCobId + this.ServerNodeId),
                Byte0 = 0x40,
                Byte1 = index_bytes.First(),
                Byte2 = index_bytes.Skip(1).First(),
                Byte3 = this.SubIndex,
                Byte4 = 0x00,
                Byte5 = 0x00,
                Byte6 = 0x00,
                Byte7 = 0x00,
                Description = $"SDO Upload Initiate 1/2 (address: 0x{index:X4}#{subIndex:X2})"
            });
        }

        /// <summary>
        /// Constructor to create transmission from received message
        /// </summary>
        /// <param name="message">Message to create transmission from</param>
        private ServiceDataObjectUploadInitiateTransmission(
            CanOpenMessage message)
            : base(null)
        {
            // The initiating message is logged so that the serving-side transmission records the
            // request it answers. The properties are set by the object initializer in
            // IsTransmissionStart.
            this.AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Gets the server node id.
        /// </summary>
        /// <value>
        /// The server node id.
        /// </value>
        public byte ServerNodeId { get; private set; }

        /// <summary>
        /// Gets the index to read from.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public ushort Index { get; private set; }

        /// <summary>
        /// Gets the sub-index to read from.
        /// </summary>
        /// <value>
        /// The sub-index.
        /// </value>
        public byte SubIndex { get; private set; }

        /// <summary>
        /// Gets the received data.
        /// </summary>
        public List<byte> Data { get; private set; }

        /// <summary>
        /// Gets the size of the data that should was received.
        /// </summary>
        public uint DataSize { get; private set; }

        /// <summary>
        /// Gets the abort code.
        /// </summary>
        /// <value>
        /// The abort code.
        /// </value>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        /// <summary>
        /// Gets the type of the SDO transfer.
        /// </summary>
        /// <value>
        /// The type of the SDO transfer.
        /// </value>
        public ServiceDataObjectTransferType TransferType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether indicate the receive data size.
        /// </summary>
        /// <value>
        /// <c>true</c> if indicate the receive data size; otherwise, <c>false</c>.
        /// </value>
        public bool IndicateDataSize { get; private set; }

        /// <summary>
        /// Gets the server COB-ID.
        /// </summary>
        /// <value>
        /// The server COB-ID.
        /// </value>
        public ushort ServerCobId { get; private set; }

        /// <summary>
        /// Gets the client COB-ID.
        /// </summary>
        /// <value>
        /// The client COB-ID.
        /// </value>
        public ushort ClientCobId { get; private set; }

        /// <summary>
        /// Gets or sets the size of the message.
        /// </summary>
        /// <value>
        /// The size of the message.
        /// </value>
        public int MessageSize { get; private set; }

        /// <summary>
        /// Gets the COB-ID used by this side of the transmission.
        /// </summary>
        /// <value>
        /// The own COB-ID.
        /// </value>
        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// Gets or sets whether the transmission is to be handled as complete after the messages are sent.
        /// </summary>
        /// <value>
        /// <c>true</c> if the transmission is to be handled as complete after the messages are sent; otherwise, <c>false</c>.
        /// </value>
        private bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// Gets the node id of the server node this transmission was sent to or was from.
        /// </summary>
        public override byte? InvolvedNodeId => this.ServerNodeId;

        /// <summary>
        /// Determines whether the received CAN-message is a upload initiate (part one) transmission.
        /// </summary>
        /// <param name="message">The can message to check.</param>
        /// <param name="transmission">Transmission if the message is a upload initiate transmission, otherwise <c>null</c></param>
        /// <param name="serverCobId">The server COB-ID to use, default to <c>0x580</c></param>
        /// <param name="clientCobId">The client COB-ID to use, default to <c>0x600</c></param>
        /// <returns>
        ///   <c>true</c> if the received CAN-message is a upload initiate (part one) transmission, <c>false</c> otherwise.
        /// </returns>
        public static bool IsTransmissionStart(
            CanOpenMessage message,
            out ServiceDataObjectUploadInitiateTransmission transmission,
            ushort serverCobId = CanOpenConstants.SdoServerCobId,
            ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (message == null
                || !message.Byte0.HasValue
                || !message.Byte1.HasValue
                || !message.Byte2.HasValue
                || !message.Byte3.HasValue
                || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            // The node id is the CAN id minus the client COB-ID base. Only 1 to 127 is accepted,
            // so ids below the base or too far above it are rejected. For example, 0x605 with base
            // 0x600 gives node 5.
            int node_id = message.CanId - clientCobId;

            if (node_id < 1
                || node_id > 127)
            {
                transmission = null;
                return false;
            }

            // The top three bits of byte 0 hold the client command specifier; only 2 marks an
            // upload initiate request. Any other value means the message belongs to a different
            // SDO service, so no transmission is created.
            int ccs = (message.Byte0.Value & 0xE0) >> 5;

            if (ccs != 2)
            {
                transmission = null;
                return false;
            }

            UInt16 idx = BitConverter.ToUInt16(new[] { message.Byte1.Value, message.Byte2.Value }, 0);
            byte subIdx = message.Byte3.Value;

            // This is the serving side of the exchange. It answers from the server COB-ID and is
            // not self-initiated, and its response is built later by HandleTransmission.
            transmission = new ServiceDataObjectUploadInitiateTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)node_id,
                Index = idx,
                SubIndex = subIdx,
                Data = new List<byte>(),
                DataSize = 0u,
                TransferType = ServiceDataObjectTransferType.Auto,
                IndicateDataSize = true,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                MessageSize = CanOpenConstants.StandardCanMessageSize,
                OwnCobId = serverCobId
            };

            // The description is set on the received message so that logs show the requested
            // address.
            message.Description = $"SDO Upload Initiate 1/2 (address: 0x{idx:X4}#{subIdx:X2})";
            return true;
        }

        /// <summary>
        /// Handle the transmission part two transmission.
        /// </summary>
        /// <param name="data">The data to send.</param>
        /// <param name="transferType">Type of the transfer to use. Will be evaluated against the number of bytes in the message.</param>
        /// <param name="indicateDataSize"><c>true</c> to indicate the data size in the transmission, <c>false</c> otherwise.</param>
        /// <param name="messageSize">The message size to use.</param>
        public void HandleTransmission(
            IList<byte> data,
            ServiceDataObjectTransferType transferType = ServiceDataObjectTransferType.Auto,
            bool indicateDataSize = true,
            int messageSize = CanOpenConstants.StandardCanMessageSize)
        {
            this.Data = data != null ? data.ToList() : new List<byte>();
            this.DataSize = (uint)this.Data.Count;
            // Expedited is kept only when asked for and the data fits after the 4 header bytes. An
            // 8-byte message holds at most 4 data bytes. Auto, larger data, or any other requested
            // type falls back to Segmented.
            this.TransferType = transferType == ServiceDataObjectTransferType.Expedited && this.Data.Count <= (messageSize - 4)
                ? ServiceDataObjectTransferType.Expedited
                : ServiceDataObjectTransferType.Segmented;
            // For an empty expedited reply, the size bit is always cleared, because there are no
            // data bytes to count. The bit is set only when the caller also asked for it.
            this.IndicateDataSize = (this.Data.Count > 0 || this.TransferType != ServiceDataObjectTransferType.Expedited) && indicateDataSize;
            this.MessageSize = messageSize;

            int e = this.TransferType == ServiceDataObjectTransferType.Expedited ? 1 : 0;
            int s = this.IndicateDataSize ? 1 : 0;
            // n is the number of unused bytes among the 4 expedited data slots. It is non-zero
            // only when both the expedited and size bits are set. For example, 1 data byte gives n
            // = 3; 5 or more bytes clamp to 0.
            int n = e == 1 && s == 1 ? Math.Max(0, 4 - this.Data.Count) : 0;
            byte[] index_bytes = BitConverter.GetBytes(this.Index);
            byte[] size_bytes = BitConverter.GetBytes(this.DataSize);

            List<byte?> additional_bytes = new List<byte?>();

            if (e == 1)
            {
                // Bytes past the first 8 (used when MessageSize exceeds 8) carry data. The data
                // index is offset by 4 because data 0 to 3 already sit in bytes 4 to 7. Unfilled
                // slots are padded with 0 when the size is indicated, and left null otherwise.
                for (int i = 8; i < this.MessageSize; i++)
                {
                    additional_bytes.Add(this.Data.Count > i - 4
                                             ? (byte?)this.Data.Skip(i - 4).First()
                                             : this.IndicateDataSize ? (byte)0x00 : (byte?)null);
                }
            }
            else
            {
                // Segmented: bytes 4 to 7 hold the size rather than data, so extra byte i maps to
                // data index i - 8.
                for (int i = 8; i < this.MessageSize; i++)
                {
                    additional_bytes.Add(this.Data.Count > i - 8
                                             ? (byte?)this.Data.Skip(i - 8).First()
                                             : this.IndicateDataSize ? (byte)0x00 : (byte?)null);
                }
            }

            // Byte 0 is the server response 0x40 plus n shifted left 2, e shifted left 1, and s.
            // For example, expedited with size and 2 bytes gives 0x40 + 8 + 2 + 1 = 0x4B.
            // Segmented with size gives 0x41. Bytes 4 to 7 hold the data when expedited, or the
            // 32-bit little-endian size when segmented.
            CanOpenMessage message = new CanOpenMessage()
            {
                CanId = (UInt16)(this.ServerCobId + this.ServerNodeId),
                Byte0 = (byte)(0x40 + (n << 2) + (e << 1) + s),
                Byte1 = index_bytes.First(),
                Byte2 = index_bytes.Skip(1).First(),
                Byte3 = this.SubIndex,
                Byte4 = e == 0 ? (s == 1 ? size_bytes.First() : (byte)0x00) : Data.Count > 0 ? Data.First() : this.IndicateDataSize ? (byte)0x00 : (byte?)(null),
                Byte5 = e == 0 ? (s == 1 ? size_bytes.Skip(1).First() : (byte)0x00) : Data.Count > 1 ? Data.Skip(1).First() : this.IndicateDataSize ? (byte)0x00 : (byte?)(null),
                Byte6 = e == 0 ? (s == 1 ? size_bytes.Skip(2).First() : (byte)0x00) : Data.Count > 2 ? Data.Skip(2).First() : this.IndicateDataSize ? (byte)0x00 : (byte?)(null),
                Byte7 = e == 0 ? (s == 1 ? size_bytes.Skip(3).First() : (byte)0x00) : Data.Count > 3 ? Data.Skip(3).First() : this.IndicateDataSize ? (byte)0x00 : (byte?)(null),
                AdditionalBytes = additional_bytes.Any() ? additional_bytes : null
            };

            // The transfer type label casts 1 or 2 to the enum. This assumes Expedited = 1 and
            // Segmented = 2 in ServiceDataObjectTransferType.
            message.Description = $"                    2/2 (non data bytes: {(e == s && s == 1 ? n.ToString() : "-")}, transfer type: {(ServiceDataObjectTransferType) (e == 0 ? 2 : 1)}, size indicated: {(s == 0 ? "no" : "yes")}, address: 0x{this.Index:X4}#{this.SubIndex:X2}, data{(e != 0 ? ": " + string.Join(" ", this.Data.Concat(additional_bytes?.Where(x => x.HasValue).Select(x => x.Value) ?? new List<byte>()).Select(x => $"0x{x:X2}")) : " size: " + Data.Count.ToString())})";
            this.AddPendingSendMessage(message);
            // The serving side expects no further reply, so the transmission is marked complete
            // once this response has been sent in SendMessages.
            this.IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Aborts the transmission.
        /// </summary>
        /// <param name="abortCode">The abort code.</param>
        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            // An abort is issued only once. Later calls keep the first abort code and queue
            // nothing more.
            if (this.AbortCode != null)
            {
                return;
            }

            this.AbortCode = abortCode;
            ServiceDataObjectAbortTransmission transmission = new ServiceDataObjectAbortTransmission(
                this.ServerNodeId,
                this.Index,
                this.SubIndex,
                this.AbortCode,
                this.OwnCobId);

            // The abort messages are queued on this transmission rather than sent directly. They
            // therefore go out through this transmission's own SendMessages.
            transmission.SendMessages(x =>
                                      {
                                          this.AddPendingSendMessage(x);
                                      });

            // After the abort is queued, replies are ignored (see ProcessMessage), and the
            // transmission completes once the abort has been sent.
            this.IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Process the passed CAN-message if it is part of the transmission and return <c>true</c>.
        /// If the message already received is processed <c>false</c> is returned.
        /// As well as the message is not part of the current transmission <c>false</c> is returned.
        /// </summary>
        /// <param name="message">Message to process.</param>
        /// <returns>
        ///   <c>true</c> if the message was processed, <c>false</c> otherwise.
        /// </returns>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            if (this.IsComplete
                || message == null
                || !message.Byte0.HasValue
                || !message.Byte1.HasValue
                || !message.Byte2.HasValue
                || !message.Byte3.HasValue
                || message.IsRemoteTransmissionRequest)
            {
                return false;
            }

            //Handle abort code
            ServiceDataObjectAbortTransmission transmission;

            // The abort check runs before the IsCompleteAfterSend check. This way, a peer abort
            // for the same node, index and sub-index still ends the exchange even after this side
            // has queued its own reply or abort.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out transmission, this.ServerCobId)
                && transmission != null
                && transmission.NodeId == this.ServerNodeId
                && transmission.Index == this.Index
                && transmission.SubIndex == this.SubIndex)
            {
                // Pending messages are dropped so that nothing more is sent for an exchange the
                // peer has aborted.
                this.ClearPendingSendMessages();
                this.IsComplete = true;
                // This is cleared so that a later SendMessages does not count as a regular
                // completion.
                this.IsCompleteAfterSend = false;
                this.AbortCode = transmission.AbortCode;
                this.AddReceivedMessageToLog(message);
                return true;
            }

            // Once a reply or abort is queued, this side sends and then finishes, so normal
            // replies are no longer consumed.
            if (this.IsCompleteAfterSend)
            {
                return false;
            }

            // Only replies from the server COB-ID plus this node id belong to this exchange.
            if (message.CanId - this.ServerCobId != this.ServerNodeId)
            {
                return false;
            }

            int scs = (message.Byte0.Value & 0xE0) >> 5;
            int n = (message.Byte0.Value & 0x0C) >> 2;
            int e = (message.Byte0.Value & 0x02) >> 1;
            int s = message.Byte0.Value & 0x01;
            UInt16 idx = BitConverter.ToUInt16(new[] { message.Byte1.Value, message.Byte2.Value }, 0);
            byte subIdx = message.Byte3.Value;

            // A reply counts only if its server command specifier is 2 (upload initiate response)
            // and it echoes the requested index and sub-index. Anything else is left for other
            // transmissions.
            if (scs != 2
                || idx != this.Index
                || subIdx != this.SubIndex)
            {
                return false;
            }

            // MessageSize is rebuilt from the received message: 8 base bytes plus any additional
            // bytes.
            this.MessageSize = CanOpenConstants.StandardCanMessageSize;

            List<byte> data;

            if (e == 0)
            {
                // Segmented: bytes 4 to 7 carry the total size as a little-endian 32-bit value
                // when s is set. Missing bytes count as 0.
                this.DataSize = (uint)(s == 1 ? BitConverter.ToUInt32(
                    new[]
                    {
                        message.Byte4.GetValueOrDefault(),
                        message.Byte5.GetValueOrDefault(),
                        message.Byte6.GetValueOrDefault(),
                        message.Byte7.GetValueOrDefault()
                    },
                    0) : 0);
                data = new List<byte>();
                if (message.AdditionalBytes != null)
                {
                    if (s == 0)
                    {
                        this.MessageSize += message.AdditionalBytes.Count;
                        data.AddRange(message.AdditionalBytes.Where(x => x.HasValue).Select(x => x.Value));
                    }
                    else
                    {
                        this.MessageSize += message.AdditionalBytes.Count;
                        data.AddRange(message.AdditionalBytes.Select(x => x.GetValueOrDefault()));
                    }

                    // The collected bytes are cut to the indicated DataSize, so padding after the
                    // real data is not returned.
                    data = data.Take(System.Math.Min(data.Count, (int) this.DataSize)).ToList();
                }
            }
            else
            {
                if (s == 0)
                {
                    // Without a size indication, only bytes that are actually present are taken as
                    // data. Null bytes are treated as absent, not as zero.
                    IEnumerable<byte?> values = new List<byte?>() { message.Byte4, message.Byte5, message.Byte6, message.Byte7 }.Where(x => x.HasValue);
                    data = new List<byte>(values.Select(x => x.Value));
                    if (message.AdditionalBytes != null)
                    {
                        this.MessageSize += message.AdditionalBytes.Count;
                        data.AddRange(message.AdditionalBytes.Where(x => x.HasValue).Select(x => x.Value));
                    }
                }
                else
                {
                    data = new List<byte>(new List<byte>
                                          {
                                              message.Byte4.GetValueOrDefault(),
                                              message.Byte5.GetValueOrDefault(),
                                              message.Byte6.GetValueOrDefault(),
                                              message.Byte7.GetValueOrDefault()
                                          });
                    if (message.AdditionalBytes != null)
                    {
                        this.MessageSize += message.AdditionalBytes.Count;
                        data.AddRange(message.AdditionalBytes.Select(x => x.GetValueOrDefault()));
                    }

                    // With a size indication, n trailing unused bytes are removed from the 4 data
                    // slots. For example, MessageSize 8 and n = 1 keep 3 bytes.
                    data = data.Take(this.MessageSize - 4 - n).ToList();
                }

                // In expedited replies, the size is always the number of bytes actually extracted,
                // not a separately transmitted value.
                this.DataSize = (uint)data.Count;
            }

            this.Data = data;
            this.TransferType = e == 1
                ? ServiceDataObjectTransferType.Expedited
                : ServiceDataObjectTransferType.Segmented;
            this.IndicateDataSize = s == 1;
            this.IsComplete = true;
            this.AddReceivedMessageToLog(message);
            message.Description = $"                    2/2 (non data bytes: {(e == s && s == 1 ? n.ToString() : "-")}, transfer type: {(ServiceDataObjectTransferType) (e == 0 ? 2 : 1)}, size indicated: {(s == 0 ? "no" : "yes")}, address: 0x{idx:X4}#{subIdx:X2}, data{(e == 0 ? " size: " + this.DataSize : ": " + string.Join(" ", data.Select(x => $"0x{x:X2}")))})";
            return true;
        }

        /// <summary>
        /// Return the messages to be sent for this transmission by invoking the (asynchronous) sendAction.
        /// If all messages have been sent the underlying action is called and the transmission
        /// is marked as complete.
        /// </summary>
        /// <param name="sendAction">Action for sending messages. Must send all messages to send in a synchronous manner for this transmission. E.g. SPI</param>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            // Completion is set only after the base class has handed the queued messages to
            // sendAction. This keeps the transmission from being seen as complete before its reply
            // or abort has gone out.
            if (this.IsCompleteAfterSend)
            {
                this.IsComplete = true;
            }
        }
    }
}
