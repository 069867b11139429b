/*
 * Handles one sub-block of a CANopen SDO block upload: up to BlockSize segments of seven data
 * bytes sent from server to client, closed by the client's acknowledgement. The public constructor
 * is the sending side; it queues every segment of the block at once from the start of data, then
 * waits in ProcessMessage for the acknowledgement. IsTransmissionStart builds the receiving side
 * or an observer from a segment numbered 1, with index, subindex and block size passed in because
 * segments carry none. ProcessMessage then appends later segments in order, and HandleLastSequence
 * queues the acknowledgement once HandleTransmission has been called. As with aborts, completion
 * is applied in SendMessages after the final frame is passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class ServiceDataObjectBlockUploadSubBlockTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Holds 0 only while no nonzero block size has been stored; BlockSize reads that as 127.
        /// </summary>
        private byte _blockSize;

        /// <summary>
        /// Segment n carries data bytes (n-1)*7 to n*7-1, and Byte0 holds n plus 128 on the last
        /// segment. For example, 20 bytes with block size 127 give segments 1 and 2 of seven bytes
        /// each and segment 3 of six bytes, with the eighth frame byte padded with 0 and Byte0 131.
        /// When data is longer than BlockSize*7, the loop stops after BlockSize segments and
        /// IsLastSegment stays false.
        /// </summary>
        public ServiceDataObjectBlockUploadSubBlockTransmission(byte serverNodeId, ushort index, byte subIndex, IEnumerable<byte> data, byte blockSize,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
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

            // For non-empty data the loop leaves LastSequenceNumber one past the last queued
            // segment, either above BlockSize or with IsLastSegment set, so ProcessMessage on this
            // side goes straight to waiting for the acknowledgement.
            while (LastSequenceNumber <= BlockSize && (LastSequenceNumber - 1) * 7 < Data.Count)
            {
                var bytes = Data.Skip((LastSequenceNumber - 1) * 7).Take(7).ToList();

                // The last segment is the one whose end reaches or passes the data length; with 14
                // bytes that is segment 2.
                if (LastSequenceNumber * 7 >= Data.Count)
                    IsLastSegment = true;

                var cs = IsLastSegment ? 1 : 0;

                var canOpenMessage = new CanOpenMessage
                {
                    CanId = (ushort)(ServerCobId + ServerNodeId),
                    Byte0 = (byte)((cs << 7) + LastSequenceNumber),
                    Byte1 = bytes.Count > 0 ? bytes.First() : (byte)0,
                    Byte2 = bytes.Count > 1 ? bytes.Skip(1).First() : (byte)0,
                    Byte3 = bytes.Count > 2 ? bytes.Skip(2).First() : (byte)0,
                    Byte4 = bytes.Count > 3 ? bytes.Skip(3).First() : (byte)0,
                    Byte5 = bytes.Count > 4 ? bytes.Skip(4).First() : (byte)0,
                    Byte6 = bytes.Count > 5 ? bytes.Skip(5).First() : (byte)0,
                    Byte7 = bytes.Count > 6 ? bytes.Skip(6).First() : (byte)0,
                    Description = $"{(LastSequenceNumber == 1 ? "                 Sub Block " : "                           ")}{LastSequenceNumber,3} ({(cs == 1 ? "last segment, " : "")}data: {string.Join(" ", bytes.Select(x => $"0x{x:X2}"))})"
                };

                AddPendingSendMessage(canOpenMessage);

                LastSequenceNumber++;
            }
        }

        /// <summary>
        /// Positions in Data that were filled with zero bytes for segments skipped in
        /// error-tolerant mode.
        /// </summary>
        public List<int> InvalidDataIndices { get; } = new List<int>();

        /// <summary>
        /// Used only by IsTransmissionStart, which logs the first segment and then fills the
        /// properties through an object initializer.
        /// </summary>
        private ServiceDataObjectBlockUploadSubBlockTransmission(CanOpenMessage message) : base(null)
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
        /// Reads 127 while nothing nonzero has been stored, so a caller passing 0 gets 127.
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

        /// <summary>
        /// The block size proposed for the next sub-block. It is set by HandleTransmission on the
        /// acknowledging side or read from a received acknowledgement.
        /// </summary>
        public byte NextBlockSize { get; private set; }

        public ushort ServerCobId { get; private set; }

        public ushort ClientCobId { get; private set; }

        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// Set on the acknowledging side when a segment arrives out of order, and cleared by the
        /// next segment that arrives in order.
        /// </summary>
        internal bool InvalidSequenceNumberReceived { get; private set; }

        internal bool SequenceRetry { get; private set; }

        internal bool WaitingForSequenceRetry { get; private set; }

        /// <summary>
        /// The number of data bytes one full block carries, capped by the data length; block size 2
        /// with 20 bytes gives 14.
        /// </summary>
        internal int BytesCount => Math.Min(BlockSize * 7, Data.Count);

        /// <summary>
        /// When set, gaps in sequence numbers are filled with zero bytes instead of being reported
        /// as errors.
        /// </summary>
        internal bool ErrorTolerant { get; set; }

        private bool IsCompleteAfterSend { get; set; }

        public override byte? InvolvedNodeId => ServerNodeId;

        /// <summary>
        /// On the receiving side, the number of the last accepted segment; on the sending side, one
        /// past the last queued segment until the acknowledged number replaces it.
        /// </summary>
        private byte LastSequenceNumber { get; set; }

        /// <summary>
        /// Set only by HandleTransmission; it decides whether this side sends the acknowledgement.
        /// </summary>
        private bool HandleTransmissionRequested { get; set; }

        /// <summary>
        /// Accepts a non-remote frame whose CAN-ID lies 1 to 127 above the server base and whose
        /// low seven Byte0 bits give sequence number 1. Of Byte0, only bit 7 (last segment) and the
        /// sequence number are read.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectBlockUploadSubBlockTransmission transmission, ushort index, byte subIndex, byte blockSize,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            var nodeId = message.CanId - serverCobId;
            if (nodeId < 1 || nodeId > 127)
            {
                transmission = null;
                return false;
            }

            var cs = (message.Byte0.Value & 128) >> 7;
            var sequenceNumber = (byte)(message.Byte0.Value & 127);

            if (sequenceNumber != 1)
            {
                transmission = null;
                return false;
            }

            // Unlike later segments, absent bytes are dropped here rather than read as 0, so a
            // short first frame gives fewer than seven data bytes.
            transmission = new ServiceDataObjectBlockUploadSubBlockTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)nodeId,
                Index = index,
                SubIndex = subIndex,
                Data = new List<byte>(new[] { message.Byte1, message.Byte2, message.Byte3, message.Byte4, message.Byte5, message.Byte6, message.Byte7 }.Where(x => x.HasValue).Select(x => x.Value)),
                IsLastSegment = cs == 1,
                BlockSize = blockSize,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                OwnCobId = serverCobId,
                LastSequenceNumber = sequenceNumber
            };

            message.Description = $"                 Sub Block   1 ({(cs == 1 ? "last segment, " : "")}data: {string.Join(" ", transmission.Data.Select(x => $"0x{x:X2}"))})";
            return true;
        }

        /// <summary>
        /// Makes this side the acknowledging client. The proposed next block size is clamped to
        /// 1-127, so 0 becomes 1 and 200 becomes 127.
        /// </summary>
        public void HandleTransmission(byte blockSize)
        {
            HandleTransmissionRequested = true;
            NextBlockSize = Math.Min((byte)127, Math.Max((byte)1, blockSize));
        }

        /// <summary>
        /// Only the first call has effect. The frames of a separate abort transmission sent from
        /// OwnCobId are copied into this queue, and completion follows on the next SendMessages.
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

        public override bool ProcessMessage(CanOpenMessage message)
        {
            if (IsComplete || message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
                return false;

            // Unlike the initiate step, any abort from this node matches, because segments carry
            // no index to compare. The sending side waits for the client's abort, the receiving
            // side for the server's.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out var serviceDataObjectAbortTransmission, OwnCobId) &&
                serviceDataObjectAbortTransmission != null && serviceDataObjectAbortTransmission.NodeId == ServerNodeId)
            {
                ClearPendingSendMessages();
                IsComplete = true;
                IsCompleteAfterSend = false;
                AbortCode = serviceDataObjectAbortTransmission.AbortCode;
                AddReceivedMessageToLog(message);
                return true;
            }

            // Once the acknowledgement is queued, nothing but an abort is taken until SendMessages
            // completes.
            if (IsCompleteAfterSend)
                return false;

            // Receiving branch: the block is not yet full and no last segment has arrived. After
            // segment number BlockSize, or after a last segment, frames are read as the
            // acknowledgement instead.
            if (LastSequenceNumber < BlockSize && !IsLastSegment)
            {
                var nodeId = message.CanId - ServerCobId;
                if (nodeId != ServerNodeId)
                    return false;

                var cs = (message.Byte0.Value & 128) >> 7;
                var sequenceNumber = (byte)(message.Byte0.Value & 127);
                // Absent bytes become 0, so every accepted segment adds exactly seven bytes,
                // including the padding of the final segment.
                var bytes = new[] { message.Byte1, message.Byte2, message.Byte3, message.Byte4, message.Byte5, message.Byte6, message.Byte7 }.Select(x => x.GetValueOrDefault());

                if (WaitingForSequenceRetry && sequenceNumber != 1)
                    return true;

                WaitingForSequenceRetry = false;

                // In error-tolerant mode any sequence number fits. For example, with 2 as the last
                // number and 5 received, segments 3 and 4 become 14 zero bytes recorded in
                // InvalidDataIndices and LastSequenceNumber becomes 4. A number at or below the
                // last one, such as 2 after 3, is renumbered to 4 and its bytes are appended.
                if (ErrorTolerant && sequenceNumber != LastSequenceNumber + 1)
                {
                    for (var i = LastSequenceNumber + 1; i < sequenceNumber; i++)
                    {
                        var zeroBytes = new List<byte> { 0, 0, 0, 0, 0, 0, 0 };

                        Enumerable.Range(Data.Count, 7).ToList().ForEach(x => { InvalidDataIndices.Add(x); });
                        Data.AddRange(zeroBytes);
                    }

                    if (sequenceNumber > LastSequenceNumber + 1)
                        LastSequenceNumber = (byte)(sequenceNumber - 1);
                    else
                        sequenceNumber = (byte)(LastSequenceNumber + 1);
                }

                // An out-of-order segment is logged as an error and consumed without changing
                // Data.
                if (sequenceNumber != LastSequenceNumber + 1)
                {
                    message.Description = $"                           {LastSequenceNumber + 1,3} (ERROR: unexpected sequence number {sequenceNumber} instead of {LastSequenceNumber + 1})";
                    AddReceivedMessageToLog(message);

                    // Only the acknowledging side records the error in
                    // InvalidSequenceNumberReceived; the frame is consumed either way.
                    if (HandleTransmissionRequested)
                    {
                        const bool segmentRetransmission = false;

                        if (SequenceRetry || !segmentRetransmission)
                        {
                            InvalidSequenceNumberReceived = true;
                        }
                        else
                        {
                            SequenceRetry = true;
                            WaitingForSequenceRetry = true;
                            Data.Clear();
                            LastSequenceNumber = 0;
                            Thread.Sleep(10);

                            var canOpenMessage = new CanOpenMessage
                            {
                                CanId = (ushort)(ClientCobId + ServerNodeId),
                                Byte0 = 162,
                                Byte1 = LastSequenceNumber,
                                Byte2 = NextBlockSize,
                                Byte3 = 0,
                                Byte4 = 0,
                                Byte5 = 0,
                                Byte6 = 0,
                                Byte7 = 0,
                                Description = $"                           RETRY: {LastSequenceNumber + 1,3} (last sequence number: {LastSequenceNumber}, next block size: {NextBlockSize})"
                            };

                            AddPendingSendMessage(canOpenMessage);
                        }
                    }

                    return true;
                }

                // In-order segment: clear the error flag, append its bytes, advance the number and
                // check whether the block is finished.
                InvalidSequenceNumberReceived = false;
                Data.AddRange(bytes);
                IsLastSegment = cs == 1;
                LastSequenceNumber = sequenceNumber;
                HandleLastSequence();
                AddReceivedMessageToLog(message);
                message.Description = $"                           {sequenceNumber,3} ({(cs == 1 ? "last segment, " : "")}data: {string.Join(" ", bytes.Select(x => $"0x{x:X2}"))})";
                return true;
            }
            else
            {
                // Acknowledgement branch, used by the sending side and by an observer once the
                // block has ended. It expects specifier 5 with subcommand 2 on the client base,
                // with Byte1 the last sequence number received and Byte2 the next block size.
                if (message.Byte1 == null || message.Byte2 == null)
                    return false;

                var nodeId = message.CanId - ClientCobId;
                if (nodeId != ServerNodeId)
                    return false;

                var commandSpecifier = (message.Byte0.Value & 224) >> 5;
                var bms = message.Byte0.Value & 3;

                if (commandSpecifier != 5 || bms != 2)
                    return false;

                LastSequenceNumber = message.Byte1.Value;
                NextBlockSize = message.Byte2.Value;

                IsComplete = true;
                AddReceivedMessageToLog(message);
                message.Description = $"                           {LastSequenceNumber + 1,3} (last sequence number: {LastSequenceNumber}, next block size: {NextBlockSize})";
                return true;
            }
        }

        /// <summary>
        /// Once the block is full or its last segment has arrived, the acknowledging side queues
        /// the acknowledgement and completes after it is sent; Byte0 162 is specifier 5 with
        /// subcommand 2. For example, a last segment numbered 3 is acknowledged with Byte1 3 and
        /// Byte2 NextBlockSize.
        /// </summary>
        internal void HandleLastSequence()
        {
            if (LastSequenceNumber == BlockSize || IsLastSegment)
            {
                if (HandleTransmissionRequested)
                {
                    var canOpenMessage = new CanOpenMessage
                    {
                        CanId = (ushort)(ClientCobId + ServerNodeId),
                        Byte0 = 162,
                        Byte1 = LastSequenceNumber,
                        Byte2 = NextBlockSize,
                        Byte3 = 0,
                        Byte4 = 0,
                        Byte5 = 0,
                        Byte6 = 0,
                        Byte7 = 0,
                        Description = $"                           {LastSequenceNumber + 1,3} (last sequence number: {LastSequenceNumber}, next block size: {NextBlockSize})"
                    };

                    AddPendingSendMessage(canOpenMessage);
                    IsCompleteAfterSend = true;
                }
            }
        }

        /// <summary>
        /// Completion is applied after the base call, so the acknowledgement or abort is passed on
        /// before IsComplete turns true.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
