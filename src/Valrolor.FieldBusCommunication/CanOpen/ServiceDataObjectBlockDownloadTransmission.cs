/*
 * Runs one CANopen SDO block download as three phases in sequence: an initiate exchange, a growing
 * list of sub-block exchanges, and an end exchange. The public constructor builds a self-initiated
 * client that drives the transfer at once. IsTransmissionStart instead wraps a received initiate
 * request, which waits for HandleTransmission before it is answered. SendMessages,
 * AbortTransmission and AddInternalPendingSendMessage all route to the first incomplete phase in
 * the order initiate, last sub-block, end. ProcessMessage picks its branch from which phases exist
 * and are complete. Abort code, block size and completion are copied up from each phase as it
 * finishes.
 */
using Valrolor.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class ServiceDataObjectBlockDownloadTransmission : CanOpenTransmission, IServiceDataObjectDownloadTransmission
    {
        /// <summary>
        /// Backing field for BlockSize; zero means no size is set yet, and the getter then reports
        /// 127.
        /// </summary>
        private byte _blockSize;

        public ServiceDataObjectBlockDownloadTransmission(byte serverNodeId, ushort index, byte subIndex, IEnumerable<byte> data,
            byte blockSize = 127, ushort? clientCheckSum = null, bool indicateDataSize = true,
            ushort serverCobId = CanOpenConstants.SdoServerCobId,
            ushort clientCobId = CanOpenConstants.SdoClientCobId,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Checksum support is advertised only when a client checksum value is supplied, so
            // passing null turns checksum checking off for the whole transfer.
            InitiateTransmission = new ServiceDataObjectBlockDownloadInitiateTransmission(serverNodeId, index, subIndex, data,
                clientCheckSum != null, indicateDataSize, serverCobId, clientCobId);
            SubBlockTransmissions = new List<ServiceDataObjectBlockDownloadSubBlockTransmission>();
            BlockSize = blockSize;
            ClientCheckSum = clientCheckSum;
            // A self-built client transfer needs no later HandleTransmission call, so replies and
            // sub-blocks are produced as soon as the server answers.
            HandleTransmissionRequested = true;
        }

        /// <summary>
        /// Used only by IsTransmissionStart; the received initiate message is logged here because
        /// the phase objects are assigned afterwards in the object initializer.
        /// </summary>
        private ServiceDataObjectBlockDownloadTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ServerNodeId => InitiateTransmission.ServerNodeId;

        public ushort Index => InitiateTransmission.Index;

        public byte SubIndex => InitiateTransmission.SubIndex;

        public List<byte> Data
        {
            // When the initiate phase already holds data (the sending side), that data is returned
            // as a copy. Otherwise the received sub-block bytes are joined in order, and the
            // padding count from the end message is cut off the tail.
            get
            {
                if (InitiateTransmission.Data.Count > 0)
                    return InitiateTransmission.Data.ToList();

                var data = SubBlockTransmissions.SelectMany(x => x.Data).ToList();
                // Example: two sub-blocks delivering 14 bytes with an end message reporting 4
                // unused bytes give Take(10), so 10 data bytes are returned.
                if (EndTransmission != null)
                    data = data.Take(data.Count - EndTransmission.NumberOfBytesNotContainingData).ToList();

                return data;
            }
        }

        public byte BlockSize
        {
            // A zero field reads as 127, the largest block size the setter range allows.
            get { return _blockSize == 0 ? (byte) 127 : _blockSize; }
            // Assigning zero is ignored and keeps the earlier value. So
            // HandleTransmission(blockSize: 0) leaves the previous size, or 127 when none was set.
            private set { _blockSize = value != 0 ? value : _blockSize; }
        }

        public ushort? ClientCheckSum { get; private set; }

        public ushort? ServerCheckSum { get; private set; }

        public ServiceDataObjectAbortCode? AbortCode { get; private set; }

        public bool IsAbortError
        {
            get { return AbortCode != null; }
        }

        public ServiceDataObjectTransferType TransferType
        {
            get { return ServiceDataObjectTransferType.Block; }
        }

        public bool IndicateDataSize
        {
            get { return InitiateTransmission.IndicateDataSize; }
        }

        public bool ClientSupportCheckSum
        {
            get { return InitiateTransmission.ClientSupportCheckSum; }
        }

        public bool ServerSupportCheckSum
        {
            get { return InitiateTransmission.ServerSupportCheckSum; }
        }

        public ushort ServerCobId
        {
            get { return InitiateTransmission.ServerCobId; }
        }

        public ushort ClientCobId
        {
            get { return InitiateTransmission.ClientCobId; }
        }

        internal ushort OwnCobId
        {
            get { return InitiateTransmission.OwnCobId; }
        }

        public override byte? InvolvedNodeId => ServerNodeId;

        /// <summary>
        /// Queues an outgoing message on the phase that is still active. Only when every phase is
        /// done does it go to this object's own queue, which base.SendMessages drains.
        /// </summary>
        internal void AddInternalPendingSendMessage(CanOpenMessage canOpenMessage)
        {
            if (!InitiateTransmission.IsComplete)
                InitiateTransmission.AddPendingSendMessage(canOpenMessage);
            else if (SubBlockTransmissions.Count > 0 && !SubBlockTransmissions.Last().IsComplete)
                SubBlockTransmissions.Last().AddPendingSendMessage(canOpenMessage);
            else if (EndTransmission != null && !EndTransmission.IsComplete)
                EndTransmission.AddPendingSendMessage(canOpenMessage);
            else
                AddPendingSendMessage(canOpenMessage);
        }

        /// <summary>
        /// Set when an abort message was queued on this object's own queue, so that SendMessages
        /// marks the transfer complete only after that message has gone out.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        private ServiceDataObjectBlockDownloadInitiateTransmission InitiateTransmission { get; set; }

        private IList<ServiceDataObjectBlockDownloadSubBlockTransmission> SubBlockTransmissions { get; set; }

        private ServiceDataObjectBlockDownloadEndTransmission EndTransmission { get; set; }

        /// <summary>
        /// True from the start for a self-built client. For a received transfer it stays false
        /// until HandleTransmission is called, and until then no replies or checksum checks are
        /// produced.
        /// </summary>
        private bool HandleTransmissionRequested { get; set; }

        /// <summary>
        /// Receiver callback invoked once the end message arrives. Its return value is stored as
        /// ServerCheckSum and compared with the client checksum; null skips the comparison.
        /// </summary>
        private Func<ServiceDataObjectBlockDownloadTransmission, ushort?> DataCompleteReceivedAction { get; set; }

        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectBlockDownloadTransmission transmission, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (ServiceDataObjectBlockDownloadInitiateTransmission.IsTransmissionStart(message, out var initiateTransmission, serverCobId, clientCobId))
            {
                // IsSelfInitiated is cleared so HandleTimeOut defers to the base class instead of
                // sending an abort.
                transmission = new ServiceDataObjectBlockDownloadTransmission(message)
                {
                    IsSelfInitiated = false,
                    InitiateTransmission = initiateTransmission,
                    SubBlockTransmissions = new List<ServiceDataObjectBlockDownloadSubBlockTransmission>()
                };
                return true;
            }
            // Out value is null whenever the message is not a block download initiate request for
            // the given COB-IDs.
            transmission = null;
            return false;
        }

        public void HandleTransmission(bool serverSupportCheckSum, byte blockSize = 127, Func<ServiceDataObjectBlockDownloadTransmission, ushort?> dataCompleteReceivedAction = null)
        {
            // Once the initiate exchange has finished, parameters can no longer change, so later
            // calls do nothing.
            if (InitiateTransmission.IsComplete)
                return;

            HandleTransmissionRequested = true;
            // Clamps to 0..127, e.g. 200 becomes 127; a clamped 0 is then dropped by the BlockSize
            // setter.
            BlockSize = (byte)Math.Max(0, Math.Min(127, (int)blockSize));
            DataCompleteReceivedAction = dataCompleteReceivedAction;
            InitiateTransmission.HandleTransmission(serverSupportCheckSum, BlockSize);
        }

        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            // Only the first abort takes effect; later calls neither resend nor overwrite the
            // stored code.
            if (AbortCode != null)
                return;

            // The abort goes to the active phase, and that phase sends it. In these branches
            // IsComplete is set later, by SendMessages, once AbortCode is seen after sending.
            if (!InitiateTransmission.IsComplete)
                InitiateTransmission.AbortTransmission(abortCode);
            else if (SubBlockTransmissions.Count > 0 && !SubBlockTransmissions.Last().IsComplete)
                SubBlockTransmissions.Last().AbortTransmission(abortCode);
            else if (EndTransmission != null && !EndTransmission.IsComplete)
                EndTransmission.AbortTransmission(Index, SubIndex, abortCode);
            else if (!IsComplete)
            {
                // All phases have finished but the transfer is not complete, so a standalone abort
                // message is built from OwnCobId and queued on this object itself.
                new ServiceDataObjectAbortTransmission(ServerNodeId, Index, SubIndex, abortCode, OwnCobId)
                    .SendMessages(x => { AddPendingSendMessage(x); });
                IsCompleteAfterSend = true;
            }

            AbortCode = abortCode;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            // A finished transfer claims no further messages, so they stay free for other
            // transmissions.
            if (IsComplete)
                return false;

            // initiate transmission ack

            if (!InitiateTransmission.IsComplete)
            {
                if (InitiateTransmission.ProcessMessage(message))
                {
                    if (InitiateTransmission.AbortCode != null)
                    {
                        AbortCode = InitiateTransmission.AbortCode;
                        IsComplete = true;
                    }
                    else if (InitiateTransmission.IsComplete)
                    {
                        // The block size answered by the server replaces the requested one before
                        // the first sub-block is built.
                        BlockSize = InitiateTransmission.BlockSize;
                        if (HandleTransmissionRequested)
                        {
                            // A reported size of 128 or more makes this side abort with
                            // InvalidBlockSize instead of starting a sub-block.
                            if (BlockSize <= 0 || BlockSize >= 128)
                                AbortTransmission(ServiceDataObjectAbortCode.InvalidBlockSize);
                            else
                                SubBlockTransmissions.Add(new ServiceDataObjectBlockDownloadSubBlockTransmission(ServerNodeId,
                                    Index, SubIndex, InitiateTransmission.Data, BlockSize, ServerCobId, ClientCobId));
                        }
                    }
                    AddReceivedMessageToLog(message);
                    return true;
                }
            }

            // end transmission ack

            else if (EndTransmission != null)
            {
                // Once the end phase exists, only it may consume messages. After it completes,
                // nothing more is accepted here.
                if (!EndTransmission.IsComplete && EndTransmission.ProcessMessage(message))
                {
                    if (EndTransmission.AbortCode != null)
                    {
                        AbortCode = EndTransmission.AbortCode;
                        IsComplete = true;
                    }
                    if (EndTransmission.IsComplete)
                    {
                        IsComplete = true;
                    }

                    AddReceivedMessageToLog(message);
                    return true;
                }
            }

            // last sub block transmission complete

            else if (SubBlockTransmissions.Count > 0 && SubBlockTransmissions.Last().IsComplete &&
                SubBlockTransmissions.Last().IsLastSegment)
            {
                // abort transmission

                if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out var serverAbortTransmission, ServerCobId) &&
                    serverAbortTransmission != null && serverAbortTransmission.NodeId == ServerNodeId &&
                    serverAbortTransmission.Index == Index && serverAbortTransmission.SubIndex == SubIndex)
                {
                    AbortCode = serverAbortTransmission.AbortCode;
                    IsComplete = true;
                    AddReceivedMessageToLog(message);
                    return true;
                }

                // end transmission

                if (ServiceDataObjectBlockDownloadEndTransmission.IsTransmissionStart(message, out var endTransmission,
                    ServerCobId, ClientCobId))
                {
                    EndTransmission = endTransmission;
                    ClientCheckSum = endTransmission.CheckSum;
                    if (HandleTransmissionRequested)
                    {
                        // The callback runs before the abort check, so it may call
                        // AbortTransmission itself. In that case the end request gets no reply
                        // from this branch.
                        if (DataCompleteReceivedAction != null)
                            ServerCheckSum = DataCompleteReceivedAction(this);

                        if (AbortCode == null)
                        {
                            // The checksums are compared only when both sides announced support
                            // and both values are present; a mismatch aborts with CheckSumError.
                            if ((InitiateTransmission.ClientSupportCheckSum && InitiateTransmission.ServerSupportCheckSum) &&
                                ClientCheckSum != null && ServerCheckSum != null && ClientCheckSum != ServerCheckSum)
                            {
                                AbortTransmission(ServiceDataObjectAbortCode.CheckSumError);
                            }
                            EndTransmission.HandleTransmission();
                        }
                    }
                    AddReceivedMessageToLog(message);
                    return true;
                }
            }

            // sub block transmission

            else if (SubBlockTransmissions.Count > 0 && !SubBlockTransmissions.Last().IsComplete)
            {
                // is sub block transmission handled

                if (SubBlockTransmissions.Last().ProcessMessage(message))
                {
                    if (SubBlockTransmissions.Last().AbortCode != null)
                    {
                        AbortCode = SubBlockTransmissions.Last().AbortCode;
                        IsComplete = true;
                    }
                    else if (SubBlockTransmissions.Last().IsComplete)
                    {
                        // After each acknowledged sub-block, the server may change the block size
                        // for the next one.
                        BlockSize = SubBlockTransmissions.Last().NextBlockSize;
                        if (HandleTransmissionRequested)
                        {
                            if (BlockSize <= 0 || BlockSize >= 128)
                                AbortTransmission(ServiceDataObjectAbortCode.InvalidBlockSize);
                            else
                            {
                                // next sub block transmission

                                var numberOfBytes = SubBlockTransmissions.Where(x => x.IsComplete).Select(x => x.BytesCount).Aggregate(0, (a, b) => a + b);
                                if (SubBlockTransmissions.Last().IsLastSegment)
                                    EndTransmission = new ServiceDataObjectBlockDownloadEndTransmission(ServerNodeId,
                                        (byte)((Math.Ceiling((decimal)Data.Count / 7) * 7) - Data.Count), ClientCheckSum.GetValueOrDefault(),
                                        ServerCobId, ClientCobId);
                                else
                                {
                                    SubBlockTransmissions.Add(new ServiceDataObjectBlockDownloadSubBlockTransmission(ServerNodeId,
                                        Index, SubIndex, InitiateTransmission.Data.Skip(numberOfBytes), BlockSize, ServerCobId, ClientCobId));
                                }
                            }
                        }
                    }
                    AddReceivedMessageToLog(message);
                    return true;
                }
            }

            // init next sub block transmission or abort

            else
            {
                // The receiver is between sub-blocks here, so the next client message is either an
                // abort or the first segment of a new sub-block.
                if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out var serverAbortTransmission, ServerCobId) &&
                    serverAbortTransmission != null && serverAbortTransmission.NodeId == ServerNodeId &&
                    serverAbortTransmission.Index == Index && serverAbortTransmission.SubIndex == SubIndex)
                {
                    AbortCode = serverAbortTransmission.AbortCode;
                    IsComplete = true;
                    AddReceivedMessageToLog(message);
                    return true;
                }

                if (ServiceDataObjectBlockDownloadSubBlockTransmission.IsTransmissionStart(message,
                    out var subBlockTransmission, Index, SubIndex, BlockSize, ServerCobId, ClientCobId))
                {
                    SubBlockTransmissions.Add(subBlockTransmission);
                    // While aborted or not yet handled, the sub-block is recorded but not
                    // answered.
                    if (HandleTransmissionRequested && AbortCode == null)
                        subBlockTransmission.HandleTransmission(BlockSize);
                    AddReceivedMessageToLog(message);

                    // The last-segment handling runs after logging so the received segment appears
                    // in the log before any resulting reply.
                    if (subBlockTransmission.IsLastSegment)
                        subBlockTransmission.HandleLastSequence();
                    return true;
                }
            }

            // False tells the caller that the message belongs to no phase of this transfer.
            return false;
        }

        public override bool HandleTimeOut()
        {
            // Only the side that started the transfer aborts on timeout. The abort message is
            // queued, and false is returned so the transfer stays alive until that message is
            // sent.
            if (IsSelfInitiated)
            {
                Logger.AddDetail(new LogEntry(GetType(),
                    $"Aborting timed out SDO transmission {this} (last communication time stamp: {LastCommunicationTimeStamp:dd.MM.yyyy HH:mm:ss.fffffff})", null));
                AbortTransmission(ServiceDataObjectAbortCode.SdoProtocolTimedOut);
                return false;
            }
            return base.HandleTimeOut();
        }

        /// <summary>
        /// Messages are collected from the active phase, logged, and passed to sendAction if one is
        /// given. After sending, a recorded abort or a finished end phase marks the whole transfer
        /// complete.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            var messages = new List<CanOpenMessage>();
            if (!InitiateTransmission.IsComplete)
            {
                InitiateTransmission.SendMessages(messages.Add);
                messages.ForEach(AddSendMessageToLog);
                if (sendAction != null)
                    messages.ForEach(sendAction);
                if (AbortCode != null)
                {
                    IsComplete = true;
                    return;
                }
            }
            else if (SubBlockTransmissions.Count > 0 && !SubBlockTransmissions.Last().IsComplete)
            {
                SubBlockTransmissions.Last().SendMessages(messages.Add);
                messages.ForEach(AddSendMessageToLog);
                if (sendAction != null)
                    messages.ForEach(sendAction);
                if (AbortCode != null)
                {
                    IsComplete = true;
                    return;
                }
            }
            else if (EndTransmission != null && !EndTransmission.IsComplete)
            {
                EndTransmission.SendMessages(messages.Add);
                messages.ForEach(AddSendMessageToLog);
                if (sendAction != null)
                    messages.ForEach(sendAction);
                if (EndTransmission.IsComplete || AbortCode != null)
                {
                    IsComplete = true;
                    return;
                }
            }
            else if (!IsComplete)
            {
                // All phases are done, so only messages queued on this object itself, such as a
                // standalone abort, are sent here.
                base.SendMessages(sendAction);
                if (IsCompleteAfterSend)
                    IsComplete = true;
            }
        }
    }
}
