/*
 * Models the initiate exchange of a CANopen SDO block download from either side. The public
 * constructor acts as the client and queues a request that carries the object address, a CRC flag
 * and an optional data size. IsTransmissionStart recognises such a request seen on the bus and
 * builds a server-side counterpart, which answers through HandleTransmission or AbortTransmission.
 * ProcessMessage takes up the server's initiate response or a matching abort. SendMessages flushes
 * queued frames and, once a reply or abort has been queued, marks the exchange complete only after
 * sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class ServiceDataObjectBlockDownloadInitiateTransmission : CanOpenTransmission
    {
        /// <summary>
        /// A null data sequence becomes an empty list. An empty list forces the size flag off
        /// whatever indicateDataSize says, so bytes 4 to 7 go out as zero.
        /// </summary>
        public ServiceDataObjectBlockDownloadInitiateTransmission(byte serverNodeId, ushort index, byte subIndex,
            IEnumerable<byte> data, bool clientSupportCheckSum = false, bool indicateDataSize = true,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId,
            Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            ServerNodeId = serverNodeId;
            Index = index;
            SubIndex = subIndex;
            Data = data != null ? data.ToList() : new List<byte>();
            DataSize = (uint)Data.Count;
            ClientSupportCheckSum = clientSupportCheckSum;
            IndicateDataSize = Data.Count > 0 && indicateDataSize;
            ServerCobId = serverCobId;
            ClientCobId = clientCobId;
            OwnCobId = clientCobId;
            int clientSupportCheckSumInt = ClientSupportCheckSum ? (int)1 : 0;
            int indicateDataSizeInt = IndicateDataSize ? (int)1 : 0;
            var indexBytes = BitConverter.GetBytes(Index);
            var dataSizeBytes = BitConverter.GetBytes(DataSize);
            // Byte 0 puts command specifier 6 in the top three bits (0xC0), the client CRC flag in
            // bit 2 and the size flag in bit 1; with both flags set it is 0xC0 + 4 + 2 = 0xC6. The
            // frame goes to ClientCobId plus the node id. Index and size bytes follow
            // BitConverter's byte order, which is low byte first on little-endian hosts.
            var message = new CanOpenMessage
            {
                CanId = (ushort)(ClientCobId + ServerNodeId),
                Byte0 = (byte?)(0xC0 + (clientSupportCheckSumInt << 2) + (indicateDataSizeInt << 1)),
                Byte1 = indexBytes.First(),
                Byte2 = indexBytes.Skip(1).First(),
                Byte3 = SubIndex,
                Byte4 = indicateDataSizeInt == 1 ? dataSizeBytes.First() : (byte?)0x00,
                Byte5 = indicateDataSizeInt == 1 ? dataSizeBytes.Skip(1).First() : (byte?)0x00,
                Byte6 = indicateDataSizeInt == 1 ? dataSizeBytes.Skip(2).First() : (byte?)0x00,
                Byte7 = indicateDataSizeInt == 1 ? dataSizeBytes.Skip(3).First() : (byte?)0x00,
                Description = string.Format(
                    "SDO Block Download Initiate  1/2 (client CRC: {0}, size indicated: {1}, address: 0x{2:X4}#{3:X2}, data size: {4})",
                    clientSupportCheckSumInt,
                    indicateDataSizeInt,
                    index,
                    subIndex,
                    DataSize)
            };
            // The frame is only queued here; nothing goes out until SendMessages is called.
            AddPendingSendMessage(message);
        }
        /// <summary>
        /// Only IsTransmissionStart calls this. It logs the received frame, then fills the
        /// properties through its object initializer.
        /// </summary>
        private ServiceDataObjectBlockDownloadInitiateTransmission(CanOpenMessage message) : base(null)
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
        /// A stored zero, which is the default before any response, reads back as 0x7F, the largest
        /// block size HandleTransmission allows.
        /// </summary>
        public byte BlockSize
        {
            get { return _blockSize != 0x00 ? _blockSize : (byte)0x7F; }
            private set { _blockSize = value; }
        }
        private byte _blockSize;

        public ushort ServerCobId { get; private set; }

        public ushort ClientCobId { get; private set; }

        /// <summary>
        /// This is the COB-ID base the object sends from. It is the client base for an object built
        /// by the public constructor and the server base for one built by IsTransmissionStart.
        /// AbortTransmission addresses its abort with it.
        /// </summary>
        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// This is set once a reply or abort has been queued. From then on, ProcessMessage ignores
        /// ordinary frames, and SendMessages turns the flag into IsComplete.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        public override byte? InvolvedNodeId { get { return ServerNodeId; } }

        /// <summary>
        /// A frame is accepted only when CanId minus clientCobId is a node id from 1 to 127, bytes
        /// 0 to 3 are present, the top three bits of byte 0 equal 6 and bit 0 is clear. For
        /// example, 0xC6 passes with both flags set, while 0xC7 fails on bit 0.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message,
            out ServiceDataObjectBlockDownloadInitiateTransmission transmission,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (message == null || message.Byte0 == null || message.Byte1 == null ||
                message.Byte2 == null || message.Byte3 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }
            int nodeId = message.CanId - clientCobId;
            if (nodeId < 1 || nodeId > 127)
            {
                transmission = null;
                return false;
            }
            int commandSpecifier = (message.Byte0.Value & 0xE0) >> 5,
                clientSupportCheckSumInt = (message.Byte0.Value & 0x04) >> 2,
                indicateDataSizeInt = (message.Byte0.Value & 0x02) >> 1,
                sizeInBytes = message.Byte0.Value & 0x01;
            if (commandSpecifier != 0x06 || sizeInBytes != 0)
            {
                transmission = null;
                return false;
            }
            var indexBytes = new byte[2] { message.Byte1.Value, message.Byte2.Value };
            var indexValue = BitConverter.ToUInt16(indexBytes, 0);
            var subIndexValue = message.Byte3.Value;
            // The new object stands for the server side, so OwnCobId is the server base. The size
            // bytes are read only when the size flag is set, and any absent byte counts as zero.
            transmission = new ServiceDataObjectBlockDownloadInitiateTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)nodeId,
                Index = indexValue,
                SubIndex = subIndexValue,
                Data = new List<byte>(),
                DataSize = indicateDataSizeInt == 1 ? BitConverter.ToUInt32(
                    new byte[4] { message.Byte4.GetValueOrDefault(), message.Byte5.GetValueOrDefault(), message.Byte6.GetValueOrDefault(), message.Byte7.GetValueOrDefault() }, 0) : 0,
                ClientSupportCheckSum = clientSupportCheckSumInt == 1,
                IndicateDataSize = indicateDataSizeInt == 1,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                OwnCobId = serverCobId
            };
            message.Description = string.Format(
                    "SDO Block Download Initiate  1/2 (client CRC: {0}, size indicated: {1}, address: 0x{2:X4}#{3:X2}, data size: {4})",
                    clientSupportCheckSumInt,
                    indicateDataSizeInt,
                    indexValue,
                    subIndexValue,
                    transmission.DataSize);

            return true;
        }

        /// <summary>
        /// This is the server's answer to a recognised request. The block size is clamped to
        /// 1..127, so 0 becomes 1 and 200 becomes 127. Byte 0 is 0xA0 (command specifier 5,
        /// subcommand 0) plus the server CRC flag in bit 2, and the frame goes to ServerCobId plus
        /// the node id.
        /// </summary>
        public void HandleTransmission(bool serverSupportCheckSum, byte blockSize)
        {
            ServerSupportCheckSum = serverSupportCheckSum;
            BlockSize = Math.Min((byte)0x7F, Math.Max((byte)0x01, blockSize));
            int serverSupportCheckSumInt = ServerSupportCheckSum ? (int)1 : 0;
            var indexBytes = BitConverter.GetBytes(Index);
            var message = new CanOpenMessage
            {
                CanId = (ushort)(ServerCobId + ServerNodeId),
                Byte0 = (byte?)(0xA0 + (serverSupportCheckSumInt << 2)),
                Byte1 = indexBytes.First(),
                Byte2 = indexBytes.Skip(1).First(),
                Byte3 = SubIndex,
                Byte4 = BlockSize,
                Byte5 = 0x00,
                Byte6 = 0x00,
                Byte7 = 0x00,
                Description = string.Format(
                    "                             2/2 (server CRC: {0}, address: 0x{1:X4}#{2:X2}, block size: {3})",
                    serverSupportCheckSum, Index, SubIndex, blockSize)
            };
            AddPendingSendMessage(message);
            IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Only the first call has an effect, because an already set AbortCode returns early. The
        /// abort frames are built by a separate ServiceDataObjectAbortTransmission and copied into
        /// this object's pending queue, so they leave with the next SendMessages.
        /// </summary>
        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            if (AbortCode != null)
                return;
            AbortCode = abortCode;
            var abortTransmission = new ServiceDataObjectAbortTransmission(
                ServerNodeId, Index, SubIndex, AbortCode, OwnCobId, null);
            abortTransmission.SendMessages(x => AddPendingSendMessage(x));
            IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Returns true only when this exchange consumes the frame. Frames lacking any of bytes 0
        /// to 4, remote requests, and any frame after completion are rejected first.
        /// </summary>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            if (IsComplete || message == null || message.Byte0 == null || message.Byte1 == null ||
                message.Byte2 == null || message.Byte3 == null || message.Byte4 == null || message.IsRemoteTransmissionRequest)
                return false;
            ServiceDataObjectAbortTransmission abort;
            // An abort from the server for the same node, index and sub-index ends the exchange at
            // once. Queued frames are dropped and the received abort code is kept.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out abort, ServerCobId) &&
                abort != null && abort.NodeId == ServerNodeId && abort.Index == Index && abort.SubIndex == SubIndex)
            {
                ClearPendingSendMessages();
                IsComplete = true;
                IsCompleteAfterSend = false;
                AbortCode = abort.AbortCode;
                AddReceivedMessageToLog(message);
                return true;
            }
            // Once this side has queued its own reply or abort, no further response frame is
            // expected.
            if (IsCompleteAfterSend)
                return false;
            if (message.CanId - ServerCobId != ServerNodeId)
                return false;
            int commandSpecifier = (message.Byte0.Value & 0xE0) >> 5,
                serverInitiatesBlockTransferInt = (message.Byte0.Value & 0x04) >> 2,
                blockTransferCommandInt = message.Byte0.Value & 0x03;
            var indexBytes = new byte[2] { message.Byte1.Value, message.Byte2.Value };
            var indexValue = BitConverter.ToUInt16(indexBytes, 0);
            var subIndexValue = message.Byte3.Value;
            // A valid initiate response has command specifier 5, the low two bits clear, and the
            // same index and sub-index as this object. For example, a byte 0 of 0xA4 means the
            // server supports the CRC.
            if (commandSpecifier != 0x05 || blockTransferCommandInt != 0x00 ||
                indexValue != Index || subIndexValue != SubIndex)
                return false;
            ServerSupportCheckSum = serverInitiatesBlockTransferInt == 1;
            // A received block size of 0 is stored as is, but reads back as 0x7F through the
            // getter.
            BlockSize = message.Byte4.Value;
            IsComplete = true;
            AddReceivedMessageToLog(message);
            message.Description = string.Format(
                    "                             2/2 (server CRC: {0}, address: 0x{1:X4}#{2:X2}, block size: {3})",
                    serverInitiatesBlockTransferInt, indexValue, subIndexValue, BlockSize);
            return true;
        }

        /// <summary>
        /// Completion is set only after the base has sent the queue. Until then, an abort from the
        /// server can still be taken up while the reply waits.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
