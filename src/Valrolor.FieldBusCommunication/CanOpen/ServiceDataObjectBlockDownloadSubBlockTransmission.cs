/*
 * Models one sub-block of a CANopen SDO block download: up to BlockSize segments of seven data
 * bytes each, followed by the server's block acknowledgement. The public constructor acts as the
 * client and queues every segment of the block at once, then waits in ProcessMessage for the
 * acknowledgement. IsTransmissionStart builds the server-side counterpart from a first segment.
 * ProcessMessage then appends later segments in sequence order, and HandleLastSequence queues the
 * acknowledgement once HandleTransmission has been called. A server abort ends either side, and
 * SendMessages marks completion after the queued frames are flushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class ServiceDataObjectBlockDownloadSubBlockTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Segments are cut from the start of the data, seven bytes each, and numbered from 1.
        /// Short segments are padded with zeros in the frame.
        /// </summary>
        public ServiceDataObjectBlockDownloadSubBlockTransmission(byte serverNodeId, ushort index, byte subIndex, IEnumerable<byte> data, byte blockSize,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId,
            Action<ICanOpenTransmission> completeAction = null) :
            base(completeAction)
        {
            ServerNodeId = serverNodeId;
            Index = index;
            SubIndex = subIndex;
            Data = data != null ? data.ToList() : new List<byte>();
            BlockSize = blockSize;
            ServerCobId = serverCobId;
            ClientCobId = clientCobId;
            OwnCobId = clientCobId;
            LastSequenceNumber = 1;

            // Take 16 bytes and a block size of 127. Segments 1 and 2 carry 7 bytes and segment 3
            // carries 2. Since 3 * 7 >= 16, segment 3 is flagged last, and its byte 0 is 0x80 + 3
            // = 0x83; LastSequenceNumber ends at 4. With block size 2 and 20 bytes, only segments
            // 1 and 2 are queued and LastSequenceNumber ends at 3.
            while (LastSequenceNumber <= BlockSize && (LastSequenceNumber - 1) * 7 < Data.Count)
            {
                var segmentData = Data.Skip((LastSequenceNumber - 1) * 7).Take(7).ToList();
                // The last flag is set only when the data ends inside this block. A full block
                // with more data left keeps it false.
                if (LastSequenceNumber * 7 >= Data.Count)
                    IsLastSegment = true;
                int isLastSegmentInt = IsLastSegment ? (int)1 : 0;
                var message = new CanOpenMessage
                {
                    CanId = (ushort)(ClientCobId + ServerNodeId),
                    Byte0 = (byte?)((isLastSegmentInt << 7) + LastSequenceNumber),
                    Byte1 = segmentData.Count > 0 ? segmentData.First() : (byte?)0x00,
                    Byte2 = segmentData.Count > 1 ? segmentData.Skip(1).First() : (byte?)0x00,
                    Byte3 = segmentData.Count > 2 ? segmentData.Skip(2).First() : (byte?)0x00,
                    Byte4 = segmentData.Count > 3 ? segmentData.Skip(3).First() : (byte?)0x00,
                    Byte5 = segmentData.Count > 4 ? segmentData.Skip(4).First() : (byte?)0x00,
                    Byte6 = segmentData.Count > 5 ? segmentData.Skip(5).First() : (byte?)0x00,
                    Byte7 = segmentData.Count > 6 ? segmentData.Skip(6).First() : (byte?)0x00,
                    Description = string.Format("{0}{1,3} ({2}data: {3})",
                        LastSequenceNumber == 0x01 ? "                   Sub Block " : "                             ",
                        LastSequenceNumber,
                        isLastSegmentInt == 0x01 ? "last segment, " : "",
                        string.Join(" ", segmentData.Select(x => string.Format("0x{0:X2}", x))))
                };
                AddPendingSendMessage(message);
                LastSequenceNumber++;
            }
        }
        /// <summary>
        /// Only IsTransmissionStart calls this. It logs the first segment, then fills the
        /// properties through its object initializer.
        /// </summary>
        private ServiceDataObjectBlockDownloadSubBlockTransmission(CanOpenMessage message) : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ServerNodeId { get; private set; }

        public ushort Index { get; private set; }

        public byte SubIndex { get; private set; }

        public List<byte> Data { get; private set; }

        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        public bool IsLastSegment { get; private set; }

        /// <summary>
        /// A zero passed to the setter is ignored, and an unset value reads back as 0x7F.
        /// </summary>
        public byte BlockSize
        {
            get { return _blockSize != 0x00 ? _blockSize : (byte)0x7F; }
            private set { if (value != 0x00) _blockSize = value; }
        }
        private byte _blockSize;

        /// <summary>
        /// This is the block size for the following sub-block. On the server side
        /// HandleTransmission sets it; on the client side it is read from the acknowledgement.
        /// </summary>
        public byte NextBlockSize { get; private set; }

        public ushort ServerCobId { get; private set; }

        public ushort ClientCobId { get; private set; }

        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// This is the number of data bytes one block can cover. For example, block size 2 with 20
        /// bytes gives min(14, 20) = 14.
        /// </summary>
        internal int BytesCount { get { return Math.Min(BlockSize * 7, Data.Count); } }

        private bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// On the client side this ends one past the last segment queued. On the server side it is
        /// the last sequence number received, which the acknowledgement echoes. After a client
        /// receives an acknowledgement, it holds the server's reported value.
        /// </summary>
        private byte LastSequenceNumber { get; set; }

        /// <summary>
        /// When this is false, sequence errors are only logged and HandleLastSequence queues no
        /// acknowledgement.
        /// </summary>
        private bool HandleTransmissionRequested { get; set; }

        public override byte? InvolvedNodeId { get { return ServerNodeId; } }

        /// <summary>
        /// Index, sub-index and block size come from the caller, because segment frames do not
        /// carry them. The frame must come from clientCobId plus a node id of 1..127 and carry
        /// sequence number 1 in the low seven bits of byte 0; bit 7 is the last-segment flag. Every
        /// present byte from 1 to 7 is taken as data, including padding.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message,
            out ServiceDataObjectBlockDownloadSubBlockTransmission transmission,
            ushort index, byte subIndex, byte blockSize,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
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
            int isLastSegmentInt = (message.Byte0.Value & 0x80) >> 7;
            var sequenceNumber = (byte)(message.Byte0.Value & 0x7F);
            if (sequenceNumber != 0x01)
            {
                transmission = null;
                return false;
            }
            transmission = new ServiceDataObjectBlockDownloadSubBlockTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)nodeId,
                Index = index,
                SubIndex = subIndex,
                Data = new List<byte>(new[] { message.Byte1, message.Byte2, message.Byte3, message.Byte4, message.Byte5, message.Byte6, message.Byte7 }.Where(x => x.HasValue).Select(x => x.Value)),
                IsLastSegment = isLastSegmentInt == 0x01,
                BlockSize = blockSize,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                OwnCobId = serverCobId,
                LastSequenceNumber = sequenceNumber
            };
            message.Description = string.Format("                   Sub Block   1 ({0}data: {1})",
                isLastSegmentInt == 0x01 ? "last segment, " : "",
                string.Join(" ", transmission.Data.Select(x => string.Format("0x{0:X2}", x))));

            return true;
        }

        /// <summary>
        /// Nothing is queued here. HandleLastSequence builds the acknowledgement when the block
        /// ends, using this clamped size: 0 becomes 1, and anything above 127 becomes 127.
        /// </summary>
        public void HandleTransmission(byte blockSize)
        {
            HandleTransmissionRequested = true;
            NextBlockSize = Math.Min((byte)0x7F, Math.Max((byte)0x01, blockSize));
        }

        /// <summary>
        /// Only the first call has an effect. The abort frames are copied into this object's queue
        /// and leave with the next SendMessages.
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

        public override bool ProcessMessage(CanOpenMessage message)
        {
            if (IsComplete || message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
                return false;
            ServiceDataObjectAbortTransmission abort;
            // Segment frames carry no address, so an abort is matched on the node id alone.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out abort, ServerCobId) && abort != null && abort.NodeId == ServerNodeId)
            {
                ClearPendingSendMessages();
                IsComplete = true;
                IsCompleteAfterSend = false;
                AbortCode = abort.AbortCode;
                AddReceivedMessageToLog(message);
                return true;
            }
            if (IsCompleteAfterSend)
                return false;
            // A block is still being received while the last number is below the block size and no
            // last segment has arrived. In that state each frame is treated as a client segment;
            // otherwise the frame can only be the server's acknowledgement.
            if (LastSequenceNumber < BlockSize && !IsLastSegment)
            {
                if (message.CanId - ClientCobId != ServerNodeId)
                    return false;
                int isLastSegmentInt = (message.Byte0.Value & 0x80) >> 7;
                var sequenceNumber = (byte)(message.Byte0.Value & 0x7F);
                // A wrong sequence number still consumes the frame and is logged as an error. An
                // abort is queued only if HandleTransmission was called on this side.
                if (sequenceNumber != LastSequenceNumber + 1)
                {
                    AddReceivedMessageToLog(message);
                    message.Description = string.Format(
                        "                             {0,3} (ERROR: unexpected sequence number {1} instead of {0})",
                        LastSequenceNumber + 1, sequenceNumber);
                    if (HandleTransmissionRequested)
                        AbortTransmission(ServiceDataObjectAbortCode.InvalidSequenceNumber);
                    return true;
                }
                // This is a deferred query, and it is enumerated again for the description below,
                // yielding the same bytes.
                var dataBytes = new[] { message.Byte1, message.Byte2, message.Byte3, message.Byte4, message.Byte5, message.Byte6, message.Byte7 }.Where(x => x.HasValue).Select(x => x.Value);
                Data.AddRange(dataBytes);
                IsLastSegment = isLastSegmentInt == 0x01;
                LastSequenceNumber = sequenceNumber;
                // This check runs after every segment, so the acknowledgement is queued as soon as
                // the block fills or the last segment arrives.
                HandleLastSequence();
                AddReceivedMessageToLog(message);
                message.Description = string.Format("                             {0,3} ({1}data: {2})",
                    sequenceNumber,
                    isLastSegmentInt == 0x01 ? "last segment, " : "",
                    string.Join(" ", dataBytes.Select(x => string.Format("0x{0:X2}", x))));
                return true;
            }
            if (message.Byte1 == null || message.Byte2 == null)
                return false;
            if (message.CanId - ServerCobId != ServerNodeId)
                return false;
            int commandSpecifier = (message.Byte0.Value & 0xE0) >> 5,
                blockTransferCommandInt = message.Byte0.Value & 0x03;
            // An acknowledgement has command specifier 5 and subcommand 2, which is a byte 0 of
            // 0xA2. Byte 1 is the last sequence number the server received, and byte 2 is the next
            // block size.
            if (commandSpecifier != 0x05 || blockTransferCommandInt != 0x02)
                return false;
            LastSequenceNumber = message.Byte1.Value;
            NextBlockSize = message.Byte2.Value;
            IsComplete = true;
            AddReceivedMessageToLog(message);
            message.Description = string.Format(
                    "                             {0,3} (last sequence number: {1}, next block size: {2})",
                    LastSequenceNumber + 1, LastSequenceNumber, NextBlockSize);
            return true;
        }

        /// <summary>
        /// Queues the server's acknowledgement when the received sequence number reaches the block
        /// size or a last segment has arrived; with a block size of 127, that is segment 127 at the
        /// latest. It does nothing until HandleTransmission has set HandleTransmissionRequested.
        /// </summary>
        internal void HandleLastSequence()
        {
            if (LastSequenceNumber == BlockSize || IsLastSegment)
            {
                if (HandleTransmissionRequested)
                {
                    AddPendingSendMessage(new CanOpenMessage
                    {
                        CanId = (ushort)(ServerCobId + ServerNodeId),
                        Byte0 = (byte?)0xA2,
                        Byte1 = LastSequenceNumber,
                        Byte2 = NextBlockSize,
                        Byte3 = 0x00,
                        Byte4 = 0x00,
                        Byte5 = 0x00,
                        Byte6 = 0x00,
                        Byte7 = 0x00,
                        Description = string.Format(
                            "                             {0,3} (last sequence number: {1}, next block size: {2})",
                            LastSequenceNumber + 1, LastSequenceNumber, NextBlockSize)
                    });
                    IsCompleteAfterSend = true;
                }
            }
        }

        /// <summary>
        /// Completion follows the base send, so the acknowledgement or abort is actually flushed
        /// before IsComplete stops ProcessMessage.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
