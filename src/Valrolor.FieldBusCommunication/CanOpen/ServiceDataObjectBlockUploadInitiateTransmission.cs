/*
 * Runs the opening exchange of a CANopen SDO block upload for one index and subindex, from
 * whichever side created it. The public constructor acts as the client: it queues the initiate
 * request, takes the server's reply through ProcessMessage, queues the start frame and completes
 * once that frame is sent. IsTransmissionStart builds the other side from a request it has seen.
 * Calling HandleTransmission makes that side answer as the server, either with a block-upload
 * response or, for data no longer than the protocol switch threshold, with a plain SDO upload
 * response; without that call it only follows the exchange. An abort from the peer ends the
 * exchange at any step, and SendMessages turns a pending completion into IsComplete only after the
 * queued frames have been passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class ServiceDataObjectBlockUploadInitiateTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Holds 0 only while no nonzero block size has been stored; BlockSize reads that as 127.
        /// </summary>
        private byte _blockSize;

        /// <summary>
        /// Client side: the request goes to ClientCobId plus the node ID. Byte0 160 puts command
        /// specifier 5 in the top three bits with subcommand 0, and the checksum flag adds bit 2,
        /// so a request with checksum has Byte0 164. The index bytes come from BitConverter in host
        /// byte order, followed by the subindex, the block size and the switch threshold.
        /// </summary>
        public ServiceDataObjectBlockUploadInitiateTransmission(byte serverNodeId, ushort index, byte subIndex, bool clientSupportCheckSum = false, byte blockSize = ServiceDataObjectBlockUploadTransmission.DefaultBlockSize, byte protocolSwitchThreshold = 28, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            ServerNodeId = serverNodeId;
            Index = index;
            SubIndex = subIndex;
            Data = new List<byte>();
            DataSize = 0;
            ClientSupportCheckSum = clientSupportCheckSum;
            IndicateDataSize = true;
            // Clamped to at least 1 because the setter ignores 0, so a requested size of 0 is sent
            // as 1 here rather than as the getter's fallback of 127.
            BlockSize = Math.Max((byte)1, blockSize);
            ProtocolSwitchThreshold = protocolSwitchThreshold;
            ServerCobId = serverCobId;
            ClientCobId = clientCobId;
            // The client's own frames, aborts included, use the client base; ProcessMessage
            // watches the other base for the peer's aborts.
            OwnCobId = clientCobId;
            // The client always answers the server's reply with the start frame, so this is set
            // from the outset; a side built by IsTransmissionStart gets it only through
            // HandleTransmission.
            HandleTransmissionRequested = true;
            var crc = ClientSupportCheckSum ? 1 : 0;
            var indexPart = BitConverter.GetBytes(Index);

            var canOpenMessage = new CanOpenMessage
            {
                CanId = (ushort)(ClientCobId + ServerNodeId),
                Byte0 = (byte)(160 + (crc << 2)),
                Byte1 = indexPart.First(),
                Byte2 = indexPart.Skip(1).First(),
                Byte3 = SubIndex,
                Byte4 = BlockSize,
                Byte5 = ProtocolSwitchThreshold,
                Byte6 = 0,
                Byte7 = 0,
                Description = $"SDO Block Upload Initiate  1/3 (client CRC: {crc}, address: 0x{index:X4}#{subIndex:X2}, block size: {blockSize}, protocol switch threshold: {protocolSwitchThreshold})"
            };

            AddPendingSendMessage(canOpenMessage);
        }

        /// <summary>
        /// Used only by IsTransmissionStart, which logs the request it has seen and then fills the
        /// properties through an object initializer.
        /// </summary>
        private ServiceDataObjectBlockUploadInitiateTransmission(CanOpenMessage message) : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ServerNodeId { get; private set; }

        public ushort Index { get; private set; }

        public byte SubIndex { get; private set; }

        public List<byte> Data { get; private set; }

        public uint DataSize { get; private set; }

        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        public bool ClientSupportCheckSum { get; private set; }

        public bool ServerSupportCheckSum { get; private set; }

        public bool IndicateDataSize { get; private set; }

        /// <summary>
        /// Reads 127 while nothing nonzero has been stored. Writes of 0 are dropped, so a seen
        /// request with no block-size byte yields 127.
        /// </summary>
        public byte BlockSize
        {
            get { return _blockSize != 0 ? _blockSize : (byte)127; }
            private set
            {
                if (value != 0)
                    _blockSize = value;
            }
        }

        public byte ProtocolSwitchThreshold { get; private set; }

        public ushort ServerCobId { get; private set; }

        public ushort ClientCobId { get; private set; }

        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// Set when the exchange falls back to a plain SDO upload, either because
        /// HandleTransmission chose it or because ProcessMessage recognised such a response; it
        /// carries that exchange's state.
        /// </summary>
        public ServiceDataObjectUploadInitiateTransmission SwitchProtocolInitiateTransmission { get; private set; }

        /// <summary>
        /// Set when the frame just queued ends the exchange: SendMessages then completes, and
        /// ProcessMessage accepts nothing but aborts.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        public override byte? InvolvedNodeId => ServerNodeId;

        /// <summary>
        /// True when this object must send the next frame: the client for the start frame, or a
        /// parsed side once HandleTransmission has been called.
        /// </summary>
        private bool HandleTransmissionRequested { get; set; }

        /// <summary>
        /// Marks that the server's reply has been sent or seen. It selects the branch of
        /// ProcessMessage and makes any repeated HandleTransmission call do nothing.
        /// </summary>
        private bool ServerResponseReceived { get; set; }

        /// <summary>
        /// Recognises a client's initiate request and builds the matching object for the server
        /// side or an observer; any other frame yields false and a null transmission.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectBlockUploadInitiateTransmission transmission,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (message == null || message.Byte0 == null || message.Byte1 == null || message.Byte2 == null || message.Byte3 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            // The node ID is the offset from the client base, and only 1 to 127 are accepted.
            var nodeId = message.CanId - clientCobId;
            if (nodeId < 1 || nodeId > 127)
            {
                transmission = null;
                return false;
            }

            // Bits 7-5 hold the command specifier, bit 2 the checksum flag and bits 1-0 the
            // subcommand. For example, Byte0 164 gives specifier 5, checksum 1 and subcommand 0
            // and passes, while a start frame with Byte0 163 has subcommand 3 and is rejected.
            var commandSpecifier = (message.Byte0.Value & 224) >> 5;
            var crc = (message.Byte0.Value & 4) >> 2;
            var bms = message.Byte0.Value & 3;

            if (commandSpecifier != 5 || bms != 0)
            {
                transmission = null;
                return false;
            }

            var index = BitConverter.ToUInt16(new[] { message.Byte1.Value, message.Byte2.Value }, 0);
            var subIndex = message.Byte3.Value;

            // The parsed side sends from the server base. A missing Byte4 reads as 0, which the
            // setter ignores, so BlockSize reports 127.
            transmission = new ServiceDataObjectBlockUploadInitiateTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)nodeId,
                Index = index,
                SubIndex = subIndex,
                Data = new List<byte>(),
                DataSize = 0,
                ClientSupportCheckSum = crc == 1,
                IndicateDataSize = true,
                BlockSize = message.Byte4.GetValueOrDefault(),
                ProtocolSwitchThreshold = message.Byte5.GetValueOrDefault(),
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                OwnCobId = serverCobId
            };

            message.Description = $"SDO Block Upload Initiate  1/3 (client CRC: {crc}, address: 0x{index:X4}#{subIndex:X2}, block size: {transmission.BlockSize}, protocol switch threshold: {transmission.ProtocolSwitchThreshold})";
            return true;
        }

        /// <summary>
        /// Answers the request as the server, with data as the whole upload content. Empty data
        /// switches the size indication off whatever indicateDataSize says.
        /// </summary>
        public void HandleTransmission(IList<byte> data, bool serverSupportCheckSum, bool indicateDataSize = true, bool switchProtocolAllowed = true)
        {
            if (ServerResponseReceived)
                return;

            Data = data != null ? data.ToList() : new List<byte>();
            DataSize = (uint)Data.Count;
            ServerSupportCheckSum = serverSupportCheckSum;
            IndicateDataSize = Data.Count != 0 && indicateDataSize;
            HandleTransmissionRequested = true;
            ServerResponseReceived = true;

            // Data no longer than the threshold is sent as a plain SDO upload instead; with
            // threshold 28, 4 bytes switch and 100 do not. A helper upload transmission first
            // drains its own request into the scratch list, then its HandleTransmission call runs,
            // and only the frame collected last is queued here as the reply.
            if (switchProtocolAllowed && Data.Count <= ProtocolSwitchThreshold)
            {
                var messages = new List<CanOpenMessage>();

                SwitchProtocolInitiateTransmission = new ServiceDataObjectUploadInitiateTransmission(ServerNodeId, Index, SubIndex, ServerCobId,
                    ClientCobId);
                SwitchProtocolInitiateTransmission.SendMessages(messages.Add);
                SwitchProtocolInitiateTransmission.HandleTransmission(data, ServiceDataObjectTransferType.Auto, indicateDataSize, 8);
                SwitchProtocolInitiateTransmission.SendMessages(messages.Add);
                AddPendingSendMessage(messages.Last());
                IsCompleteAfterSend = true;
                // Relabels the reply as a protocol switch by overwriting a run of padding spaces
                // in its description.
                messages.Last().Description = messages.Last().Description.Replace("                    ", "   Protocol Switch  ");
                return;
            }

            // In the reply Byte0, 192 is specifier 6 with subcommand 0, plus 4 for the checksum
            // and 2 for an indicated size, so with both flags it is 198. Bytes 4-7 carry the size
            // only when it is indicated and are zero otherwise.
            var crc = ServerSupportCheckSum ? 1 : 0;
            var ses = IndicateDataSize ? 1 : 0;
            var indexPart = BitConverter.GetBytes(Index);
            var sizePart = BitConverter.GetBytes(DataSize);

            var canOpenMessage = new CanOpenMessage
            {
                CanId = (ushort)(ServerCobId + ServerNodeId),
                Byte0 = (byte)(192 + (crc << 2) + (ses << 1)),
                Byte1 = indexPart.First(),
                Byte2 = indexPart.Skip(1).First(),
                Byte3 = SubIndex,
                Byte4 = ses == 1 ? sizePart.First() : (byte)0,
                Byte5 = ses == 1 ? sizePart.Skip(1).First() : (byte)0,
                Byte6 = ses == 1 ? sizePart.Skip(2).First() : (byte)0,
                Byte7 = ses == 1 ? sizePart.Skip(3).First() : (byte)0,
                Description = $"                           2/3 (server CRC: {crc}, size indicated: {ses}, address: 0x{Index:X4}#{SubIndex:X2}, data size: {DataSize})"
            };

            AddPendingSendMessage(canOpenMessage);
        }

        /// <summary>
        /// Only the first call has effect, because AbortCode stays set. The frames of a separate
        /// abort transmission sent from OwnCobId are copied into this queue, so they go out on the
        /// next SendMessages, which then completes.
        /// </summary>
        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            if (AbortCode != null)
                return;

            AbortCode = abortCode;
            var transmission = new ServiceDataObjectAbortTransmission(ServerNodeId, Index, SubIndex, AbortCode, OwnCobId);
            transmission.SendMessages(x => { AddPendingSendMessage(x); });
            IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Returns true when the frame belongs to this exchange and has been consumed. Any reply it
        /// triggers is only queued, not sent.
        /// </summary>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            if (IsComplete || message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
                return false;

            // Aborts are expected on the base opposite OwnCobId and must match the node, index and
            // subindex. An abort drops unsent frames and completes at once.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out var serviceDataObjectAbortTransmission, OwnCobId == ServerCobId ? ClientCobId : ServerCobId) &&
                serviceDataObjectAbortTransmission != null && serviceDataObjectAbortTransmission.NodeId == ServerNodeId && serviceDataObjectAbortTransmission.Index == Index && serviceDataObjectAbortTransmission.SubIndex == SubIndex)
            {
                ClearPendingSendMessages();
                IsComplete = true;
                IsCompleteAfterSend = false;
                AbortCode = serviceDataObjectAbortTransmission.AbortCode;
                AddReceivedMessageToLog(message);
                return true;
            }

            // Once the final frame is queued, nothing but an abort is taken until SendMessages
            // completes.
            if (IsCompleteAfterSend)
                return false;

            // Still waiting for the server's reply; the client and an observer both take this
            // path.
            if (!ServerResponseReceived)
            {
                // The server may answer with a plain SDO upload response. A helper upload
                // transmission has its own request drained into an action that discards it, then
                // tries the frame; on success its data is copied and the exchange ends here with
                // no start frame.
                var serverSwitchProtocolInitiateTransmission = new ServiceDataObjectUploadInitiateTransmission(ServerNodeId, Index, SubIndex, ServerCobId,
                    ClientCobId);
                serverSwitchProtocolInitiateTransmission.SendMessages(x => { });

                if (serverSwitchProtocolInitiateTransmission.ProcessMessage(message))
                {
                    Data = serverSwitchProtocolInitiateTransmission.Data;
                    DataSize = serverSwitchProtocolInitiateTransmission.DataSize;
                    IndicateDataSize = serverSwitchProtocolInitiateTransmission.IndicateDataSize;
                    SwitchProtocolInitiateTransmission = serverSwitchProtocolInitiateTransmission;
                    IsComplete = true;
                    AddReceivedMessageToLog(message);
                    message.Description = message.Description.Replace("                    ", "   Protocol Switch  ");
                    return true;
                }

                if (message.Byte1 == null || message.Byte2 == null || message.Byte3 == null)
                    return false;

                // A block reply needs the node on the server base, specifier 6 and bit 0 clear,
                // with bits 2 and 1 carrying the checksum and size flags. For example, Byte0 198
                // gives specifier 6, checksum 1, size 1 and bit 0 clear.
                var nodeId = message.CanId - ServerCobId;
                if (nodeId != ServerNodeId)
                    return false;

                var commandSpecifier = (message.Byte0.Value & 224) >> 5;
                var crc = (message.Byte0.Value & 4) >> 2;
                var ses = (message.Byte0.Value & 2) >> 1;
                var bms = message.Byte0.Value & 1;

                var index = BitConverter.ToUInt16(new[] { message.Byte1.Value, message.Byte2.Value }, 0);
                var subIndex = message.Byte3.Value;

                if (commandSpecifier != 6 || bms != 0 || index != Index || subIndex != SubIndex)
                    return false;

                Data = new List<byte>();
                // Bytes 4-7 are read as the size only when it is flagged, with absent bytes
                // counting as 0. Data is reset to empty, since this step carries only the size.
                DataSize = ses == 1 ? BitConverter.ToUInt32(new[] { message.Byte4.GetValueOrDefault(), message.Byte5.GetValueOrDefault(), message.Byte6.GetValueOrDefault(), message.Byte7.GetValueOrDefault() }, 0) : 0;
                ServerSupportCheckSum = crc == 1;
                IndicateDataSize = ses == 1;
                ServerResponseReceived = true;

                // The client queues the start frame, where Byte0 163 is specifier 5 with
                // subcommand 3, and completes once it is sent. An observer sends nothing and waits
                // for that frame in the other branch.
                if (HandleTransmissionRequested)
                {
                    AddPendingSendMessage(new CanOpenMessage
                    {
                        CanId = (ushort)(ClientCobId + ServerNodeId),
                        Byte0 = 163,
                        Byte1 = 0,
                        Byte2 = 0,
                        Byte3 = 0,
                        Byte4 = 0,
                        Byte5 = 0,
                        Byte6 = 0,
                        Byte7 = 0,
                        Description = $"                           3/3"
                    });
                    IsCompleteAfterSend = true;
                }

                message.Description = $"                           2/3 (server CRC: {crc}, size indicated: {ses}, address: 0x{index:X4}#{subIndex:X2}, data size: {DataSize})";
                AddReceivedMessageToLog(message);
                return true;
            }
            else
            {
                // The reply has already been sent or seen, so only the client's start frame is
                // awaited: specifier 5 with subcommand 3 on the client base, which ends the
                // exchange.
                var nodeId = message.CanId - ClientCobId;
                if (nodeId != ServerNodeId)
                    return false;

                var commandSpecifier = (message.Byte0.Value & 224) >> 5;
                var bms = message.Byte0.Value & 3;

                if (commandSpecifier != 5 || bms != 3)
                    return false;

                IsComplete = true;
                AddReceivedMessageToLog(message);
                message.Description = $"                           3/3";
                return true;
            }
        }

        /// <summary>
        /// Completion is applied after the base call, so the final queued frame, such as the start
        /// frame or an abort, is passed on before IsComplete turns true.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
