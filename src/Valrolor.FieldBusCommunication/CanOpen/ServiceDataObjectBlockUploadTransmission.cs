/*
 * Runs one CANopen SDO block upload, either as the side that started it or as an observer of a
 * transfer started elsewhere, by chaining an initiate phase, a series of sub-blocks and an end
 * phase, plus an optional fallback to a plain upload when the initiate exchange switches protocol.
 * ProcessMessage passes each incoming message to whichever phase is open: initiate until it
 * completes, then the switched upload if there is one, otherwise sub-blocks until one carries the
 * last segment, then the end phase. SendMessages walks the same order to flush the active phase's
 * outgoing messages and decides when the whole transfer counts as complete. AbortTransmission and
 * AddInternalPendingSendMessage also route to the first phase that is still open. Data and
 * InvalidDataIndices are rebuilt on each read from whichever phases exist.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ServiceDataObjectBlockUploadTransmission : CanOpenTransmission, IServiceDataObjectUploadTransmission
    {
        /// <summary>
        /// Zero means no block size has been set; the BlockSize getter then reports
        /// DefaultBlockSize.
        /// </summary>
        private byte _blockSize;

        /// <summary>
        /// Builds the initiate phase but hands it only whether a data-complete callback exists, not
        /// the callback itself. HandleTransmissionRequested starts true, so this instance reacts to
        /// the other side rather than only recording it.
        /// </summary>
        public ServiceDataObjectBlockUploadTransmission(byte serverNodeId,
            ushort index, byte subIndex,
            Func<ServiceDataObjectBlockUploadTransmission, ushort?> dataCompleteReceivedAction = null,
            byte blockSize = DefaultBlockSize, byte protocolSwitchThreshold = 28,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            InitiateTransmission = new ServiceDataObjectBlockUploadInitiateTransmission(serverNodeId, index, subIndex, 
                dataCompleteReceivedAction != null, blockSize, protocolSwitchThreshold, 
                serverCobId, clientCobId);

            SubBlockTransmissions = new List<ServiceDataObjectBlockUploadSubBlockTransmission>();
            DataCompleteReceivedAction = dataCompleteReceivedAction;
            BlockSize = blockSize;
            HandleTransmissionRequested = true;
            ProtocolSwitchThreshold = protocolSwitchThreshold;
        }

        /// <summary>
        /// Used only by IsTransmissionStart, which assigns the initiate phase, the sub-block list
        /// and the block size through an object initializer after this constructor has logged the
        /// first message.
        /// </summary>
        private ServiceDataObjectBlockUploadTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ServerNodeId => InitiateTransmission.ServerNodeId;
        public ushort Index => InitiateTransmission.Index;
        public byte SubIndex => InitiateTransmission.SubIndex;
        
        /// <summary>
        /// The source is chosen in a fixed order: the switched upload, then any data held by the
        /// initiate phase, then the sub-blocks joined together. For example, sub-blocks of 14 and 7
        /// bytes with an end phase reporting 3 unused bytes give 21 - 3 = 18 bytes.
        /// </summary>
        public List<byte> Data
        {
            get
            {
                // After a protocol switch the data come from the plain upload.
                if (SwitchProtocolTransmission != null)
                {
                    return SwitchProtocolTransmission.Data;
                }

                if (InitiateTransmission.Data.Count > 0)
                {
                    // Returns a copy, so changes to the returned list do not reach the initiate
                    // phase.
                    return InitiateTransmission.Data.ToList();
                }

                var result = SubBlockTransmissions.SelectMany(x => x.Data).ToList();
                if (EndTransmission != null)
                {
                    // The last segment is padded to 7 bytes, so the end phase's count of unused
                    // bytes is cut from the tail.
                    result = result.Take(result.Count - EndTransmission.NumberOfBytesNotContainingData).ToList();
                }

                return result;
            }
        }

        /// <summary>
        /// Turns each sub-block's local invalid indices into positions in the joined data. It
        /// returns an empty list when the initiate phase holds the data.
        /// </summary>
        public List<int> InvalidDataIndices
        {
            get
            {
                var result = new List<int>();
                if (InitiateTransmission.Data.Count > 0)
                {
                    return result;
                }
                
                var offset = 0;
                foreach (var subBlockTransmission in SubBlockTransmissions)
                {
                    // Example: if the first sub-block holds 14 bytes and the second reports index
                    // 2, the result contains 16.
                    subBlockTransmission.InvalidDataIndices.ForEach(x => result.Add(x + offset));
                    offset += subBlockTransmission.Data.Count;
                }

                return result;
            }
        }

        public byte BlockSize
        {
            get
            {
                if (_blockSize == 0)
                {
                    return DefaultBlockSize;
                }

                return _blockSize;
            }
            // Writing 0 is ignored, so a zero value from a sub-block's NextBlockSize keeps the
            // previous block size.
            private set
            {
                if (value != 0)
                {
                    _blockSize = value;
                }
            }
        }

        /// <summary>
        /// Set only from the DataCompleteReceivedAction result once the end message arrives.
        /// </summary>
        public ushort? ClientCheckSum { get; private set; }
        /// <summary>
        /// Taken from HandleTransmission and then replaced by the checksum carried in the end
        /// message.
        /// </summary>
        public ushort? ServerCheckSum { get; private set; }
        public ServiceDataObjectAbortCode AbortCode { get; private set; }
        /// <summary>
        /// A NoDataAvailable abort still ends the transfer but does not count as an error.
        /// </summary>
        public bool IsAbortError =>
            AbortCode != null && !AbortCode.Equals(ServiceDataObjectAbortCode.NoDataAvailable);
        public ServiceDataObjectTransferType TransferType => ServiceDataObjectTransferType.Block;
        public bool IndicateDataSize => InitiateTransmission.IndicateDataSize;
        public bool ClientSupportCheckSum => InitiateTransmission.ClientSupportCheckSum;
        public bool ServerSupportCheckSum => InitiateTransmission.ServerSupportCheckSum;
        public ushort ServerCobId => InitiateTransmission.ServerCobId;
        public ushort ClientCobId => InitiateTransmission.ClientCobId;
        private ushort OwnCobId => InitiateTransmission.OwnCobId;
        public ServiceDataObjectUploadTransmission SwitchProtocolTransmission { get; private set; }
        public bool ErrorTolerant { get; set; }
        public override byte? InvolvedNodeId => ServerNodeId;
        /// <summary>
        /// Set when an abort has to be queued on this object itself because every phase is already
        /// complete; SendMessages then marks the transfer complete after flushing it.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }
        private byte ProtocolSwitchThreshold { get; }

        private ServiceDataObjectBlockUploadInitiateTransmission InitiateTransmission { get; set; }
        public IList<ServiceDataObjectBlockUploadSubBlockTransmission> SubBlockTransmissions { get; set; }
        private ServiceDataObjectBlockUploadEndTransmission EndTransmission { get; set; }
        /// <summary>
        /// Controls whether this object takes an active part: it creates follow-up sub-blocks,
        /// calls the data-complete callback, checks checksums and validates the block size.
        /// Instances from IsTransmissionStart leave it false until HandleTransmission is called.
        /// </summary>
        private bool HandleTransmissionRequested { get; set; }
        private Func<ServiceDataObjectBlockUploadTransmission, ushort?> DataCompleteReceivedAction { get; set; }

        internal bool IsClone { get; private set; }
        /// <summary>
        /// Queues an outgoing message on the first phase that is not complete, in the order
        /// initiate, last sub-block, end. Only when none of those is open does it go to this
        /// object's own queue, which the last branch of SendMessages sends.
        /// </summary>
        internal void AddInternalPendingSendMessage(CanOpenMessage canOpenMessage)
        {
            if (!InitiateTransmission.IsComplete)
            {
                InitiateTransmission.AddPendingSendMessage(canOpenMessage);
            }
            else if (SubBlockTransmissions.Count > 0
                     && !SubBlockTransmissions.Last().IsComplete)
            {
                SubBlockTransmissions.Last().AddPendingSendMessage(canOpenMessage);
            }
            else if (EndTransmission != null && !EndTransmission.IsComplete)
            {
                EndTransmission.AddPendingSendMessage(canOpenMessage);
            }
            else
            {
                AddPendingSendMessage(canOpenMessage);
            }
        }

        /// <summary>
        /// Block size should be at Maximum = 127.
        /// </summary>
        public const int DefaultBlockSize = 127;

        #region Static Members

        /// <summary>
        /// Recognises an initiate message on the given COB IDs and wraps it in a passive
        /// transmission. IsSelfInitiated is set to false, and the block size comes from the
        /// message.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectBlockUploadTransmission transmission,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (ServiceDataObjectBlockUploadInitiateTransmission.IsTransmissionStart(message, out var initiateTransmission, 
                serverCobId, clientCobId))
            {
                transmission = new ServiceDataObjectBlockUploadTransmission(message)
                {
                    IsSelfInitiated = false,
                    InitiateTransmission = initiateTransmission,
                    SubBlockTransmissions = new List<ServiceDataObjectBlockUploadSubBlockTransmission>(),
                    BlockSize = initiateTransmission.BlockSize
                };
                return true;
            }

            transmission = null;
            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a fresh transmission with the same target, settings, callbacks and ErrorTolerant
        /// flag. No received data, phases or abort state are carried over.
        /// </summary>
        public ServiceDataObjectBlockUploadTransmission Clone()
        {
            return new ServiceDataObjectBlockUploadTransmission(ServerNodeId, Index, SubIndex, DataCompleteReceivedAction, 
                BlockSize, ProtocolSwitchThreshold, ServerCobId, ClientCobId, CompleteAction) { IsClone = true, ErrorTolerant = ErrorTolerant };
        }
        
        /// <summary>
        /// Has an effect only while the initiate phase is open, and also switches a passive
        /// transmission into active handling. A non-null server checksum is what tells the initiate
        /// phase that checksums are supported.
        /// </summary>
        public void HandleTransmission(IList<byte> data, ushort? serverCheckSum, bool indicateDataSize = true)
        {
            if (!InitiateTransmission.IsComplete)
            {
                HandleTransmissionRequested = true;
                ServerCheckSum = serverCheckSum;
                // Block sizes must lie between 1 and 127; anything else is refused with
                // InvalidBlockSize before any data is handed on.
                if (BlockSize == 0 || BlockSize >= 128)
                {
                    AbortTransmission(ServiceDataObjectAbortCode.InvalidBlockSize);
                    return;
                }
                InitiateTransmission.HandleTransmission(data, serverCheckSum != null, indicateDataSize);
            }
        }
        
        /// <summary>
        /// Only the first abort takes effect, because AbortCode is set at the end and any later
        /// call returns early. The abort message goes through the phase that is still open.
        /// </summary>
        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            if (AbortCode != null)
            {
                return;
            }
                
            if (!InitiateTransmission.IsComplete)
            {
                InitiateTransmission.AbortTransmission(abortCode);
            }
            else if (SubBlockTransmissions.Count > 0
                     && !SubBlockTransmissions.Last().IsComplete)
            {
                SubBlockTransmissions.Last().AbortTransmission(abortCode);
            }
            else if (EndTransmission != null && !EndTransmission.IsComplete)
            {
                EndTransmission.AbortTransmission(Index, SubIndex, abortCode);
            }
            else if (!IsComplete)
            {
                var canOpenMessage = new ServiceDataObjectAbortTransmission(ServerNodeId, Index, SubIndex, abortCode, OwnCobId);
                canOpenMessage.SendMessages(x => AddInternalPendingSendMessage(x));
                IsCompleteAfterSend = true;
            }
            // Recorded even when the transfer was already complete, in which case no abort message
            // is queued.
            AbortCode = abortCode;
        }

        /// <summary>
        /// Returns true only when the message belonged to this transfer and was logged. The
        /// branches follow the phase order, so a message is offered only to the phase that is
        /// currently expected.
        /// </summary>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            if (IsComplete)
            {
                return false;
            }
            if (!InitiateTransmission.IsComplete)
            {
                if (InitiateTransmission.ProcessMessage(message))
                {
                    // The initiate exchange ended with a switch to a normal upload, so the rest of
                    // the transfer is handled as that plain upload, and its abort and completion
                    // state are copied over.
                    if (InitiateTransmission.SwitchProtocolInitiateTransmission != null)
                    {
                        SwitchProtocolTransmission = 
                            new ServiceDataObjectUploadTransmission(InitiateTransmission.SwitchProtocolInitiateTransmission, HandleTransmissionRequested);
                        AbortCode = SwitchProtocolTransmission.AbortCode;
                        IsComplete = SwitchProtocolTransmission.IsComplete;
                    }
                    else if (InitiateTransmission.AbortCode != null)
                    {
                        AbortCode = InitiateTransmission.AbortCode;
                        IsComplete = true;
                    }
                    else if (InitiateTransmission.IsComplete && HandleTransmissionRequested)
                    {
                        SubBlockTransmissions.Add(new ServiceDataObjectBlockUploadSubBlockTransmission(ServerNodeId, Index, SubIndex, InitiateTransmission.Data, BlockSize,
                            ServerCobId, ClientCobId)
                        {
                            ErrorTolerant = ErrorTolerant
                        });
                    }

                    AddReceivedMessageToLog(message);
                    return true;
                }
            }
            else if (InitiateTransmission.SwitchProtocolInitiateTransmission != null)
            {
                if (SwitchProtocolTransmission == null)
                {
                    SwitchProtocolTransmission = 
                        new ServiceDataObjectUploadTransmission(InitiateTransmission.SwitchProtocolInitiateTransmission, HandleTransmissionRequested);
                }

                if (SwitchProtocolTransmission.ProcessMessage(message))
                {
                    if (SwitchProtocolTransmission.AbortCode != null)
                    {
                        AbortCode = SwitchProtocolTransmission.AbortCode;
                        IsComplete = true;
                    }

                    AddReceivedMessageToLog(message);
                    return true;
                }
            }
            else if (EndTransmission != null)
            {
                if (!EndTransmission.IsComplete)
                {
                    if (EndTransmission.ProcessMessage(message))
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
            }
            else
            {
                // Once a sub-block has delivered the last segment, only an abort for this index
                // and sub-index from the server node, or the end message, is accepted.
                if (SubBlockTransmissions.Count > 0
                     && SubBlockTransmissions.Last().IsComplete
                    && SubBlockTransmissions.Last().IsLastSegment)
                {
                    if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out var abortTransmission, ServerCobId)
                        && abortTransmission != null
                        && abortTransmission.NodeId == ServerNodeId)
                    {
                        if (abortTransmission.Index == Index && abortTransmission.SubIndex == SubIndex)
                        {
                            AbortCode = abortTransmission.AbortCode;
                            IsComplete = true;

                            AddReceivedMessageToLog(message);
                            return true;
                        }
                    }
                    else if (ServiceDataObjectBlockUploadEndTransmission.IsTransmissionStart(message, out var endTransmission,
                        ServerCobId, ClientCobId))
                    {
                        // The end message supplies the server checksum. When active, the callback
                        // supplies the client checksum, and the two are compared only if both
                        // sides support checksums and both values exist.
                        EndTransmission = endTransmission;
                        ServerCheckSum = endTransmission.CheckSum;
                        if (HandleTransmissionRequested)
                        {
                            if (DataCompleteReceivedAction != null)
                            {
                                ClientCheckSum = DataCompleteReceivedAction(this);
                            }

                            if (AbortCode == null)
                            {
                                if (InitiateTransmission.ClientSupportCheckSum
                                    && InitiateTransmission.ServerSupportCheckSum
                                    && ClientCheckSum != null && ServerCheckSum != null
                                    && ClientCheckSum != ServerCheckSum)
                                {
                                    AbortTransmission(ServiceDataObjectAbortCode.CheckSumError);
                                }

                                // Runs even after a checksum mismatch has just triggered an abort.
                                EndTransmission.HandleTransmission();
                            }
                        }

                        AddReceivedMessageToLog(message);
                        return true;
                    }
                }
                else if (SubBlockTransmissions.Count > 0
                         && !SubBlockTransmissions.Last().IsComplete)
                {
                    if (SubBlockTransmissions.Last().ProcessMessage(message))
                    {
                        if (SubBlockTransmissions.Last().AbortCode != null)
                        {
                            AbortCode = SubBlockTransmissions.Last().AbortCode;
                            IsComplete = true;
                        }
                        else if (SubBlockTransmissions.Last().IsComplete)
                        {
                            // The completed sub-block carries the block size agreed for the next
                            // block.
                            BlockSize = SubBlockTransmissions.Last().NextBlockSize;
                            if (HandleTransmissionRequested)
                            {
                                if (BlockSize == 0 || BlockSize >= 128)
                                {
                                    AbortTransmission(ServiceDataObjectAbortCode.InvalidBlockSize);
                                }
                                else
                                {
                                    // Adds up the bytes of every completed sub-block so the next
                                    // one starts after them; for example, finished blocks of 889
                                    // and 889 bytes make the next one skip 1778 bytes.
                                    var readIndex = SubBlockTransmissions.Where(x => x.IsComplete)
                                        .Select(x => x.BytesCount).Aggregate(0, (a, b) => a + b);
                                    if (SubBlockTransmissions.Last().IsLastSegment)
                                    {
                                        var nrBytesInBlock = Data.Count;
                                        // Counts the padding in the last 7-byte segment: 20 bytes
                                        // round up to 21, giving 1; 21 bytes give 0. The decimal
                                        // division keeps Math.Ceiling from working on an integer
                                        // quotient that has already been cut off.
                                        var nrBytesNotContainingData = (byte) ((Math.Ceiling(nrBytesInBlock / 7m) * 7) - nrBytesInBlock);
                                        // A missing client checksum is sent as 0.
                                        EndTransmission = new ServiceDataObjectBlockUploadEndTransmission(ServerNodeId, nrBytesNotContainingData, 
                                            ClientCheckSum ?? 0, ServerCobId, ClientCobId);
                                    }
                                    else
                                    {
                                        SubBlockTransmissions.Add(
                                            new ServiceDataObjectBlockUploadSubBlockTransmission(ServerNodeId,
                                                    Index, SubIndex, InitiateTransmission.Data.Skip(readIndex), BlockSize,
                                                    ServerCobId, ClientCobId)
                                                { ErrorTolerant = ErrorTolerant });
                                    }
                                }
                            }
                        }

                        AddReceivedMessageToLog(message);
                        return true;
                    }
                }       
                else if(ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out var serviceDataObjectAbortTransmission, ServerCobId) 
                        && serviceDataObjectAbortTransmission != null
                        && serviceDataObjectAbortTransmission.NodeId == ServerNodeId)
                {
                    if (serviceDataObjectAbortTransmission.Index == Index && serviceDataObjectAbortTransmission.SubIndex == SubIndex)
                    {
                        AbortCode = serviceDataObjectAbortTransmission.AbortCode;
                        IsComplete = true;

                        AddReceivedMessageToLog(message);
                        return true;
                    }
                }
                else
                {
                    // Any other message may start a new sub-block that uses the current block
                    // size. The new sub-block is driven only when this side is active and has not
                    // aborted.
                    if (ServiceDataObjectBlockUploadSubBlockTransmission.IsTransmissionStart(message, out var subBlockTransmission, 
                        Index, SubIndex, BlockSize, ServerCobId, ClientCobId))
                    {
                        subBlockTransmission.ErrorTolerant = ErrorTolerant;
                        SubBlockTransmissions.Add(subBlockTransmission);
                        if (HandleTransmissionRequested && AbortCode == null)
                        {
                            subBlockTransmission.HandleTransmission(BlockSize);
                        }

                        AddReceivedMessageToLog(message);
                        // A sub-block that already carries the last segment is closed at once,
                        // after its message has been logged.
                        if (subBlockTransmission.IsLastSegment)
                        {
                            subBlockTransmission.HandleLastSequence();
                        }

                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// A self-initiated transfer aborts on timeout and returns false. It reports
        /// InvalidSequenceNumber when the open sub-block saw a bad sequence number, and
        /// SdoProtocolTimedOut otherwise. Passive transfers fall back to the base handling.
        /// </summary>
        public override bool HandleTimeOut()
        {
            if (IsSelfInitiated)
            {
                Common.Logging.Logger.AddDetail(new Common.Logging.LogEntry(GetType(),
                    string.Format("Aborting timed out SDO transmission {0} (last communication time stamp: {1:dd.MM.yyyy HH:mm:ss.fffffff})",
                        this, LastCommunicationTimeStamp)));

                if (SubBlockTransmissions.Count > 0
                    && SubBlockTransmissions.Last().InvalidSequenceNumberReceived)
                {
                    AbortTransmission(ServiceDataObjectAbortCode.InvalidSequenceNumber);
                    return false;
                }
                AbortTransmission(ServiceDataObjectAbortCode.SdoProtocolTimedOut);
                return false;
            }

            return base.HandleTimeOut();
        }

        /// <summary>
        /// Collects the active phase's outgoing messages in the same phase order as ProcessMessage.
        /// They are logged and passed on only when sendAction is not null, and the method then
        /// decides whether the whole transfer is complete.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            var messages = new List<CanOpenMessage>();
            if (!InitiateTransmission.IsComplete)
            {
                InitiateTransmission.SendMessages(x => messages.Add(x));
                if (sendAction != null)
                {
                    messages.ForEach(AddSendMessageToLog);
                    messages.ForEach(sendAction);
                }

                // An expedited switch carries its data within the initiate exchange itself, so
                // nothing follows it.
                if ((InitiateTransmission.IsComplete && InitiateTransmission.SwitchProtocolInitiateTransmission != null 
                                              && InitiateTransmission.SwitchProtocolInitiateTransmission.TransferType 
                                              == ServiceDataObjectTransferType.Expedited) || AbortCode != null)
                {
                    IsComplete = true;
                }
            }
            else if (SwitchProtocolTransmission != null)
            {
                SwitchProtocolTransmission.SendMessages(x => messages.Add(x));
                if (sendAction != null)
                {
                    messages.ForEach(AddSendMessageToLog);
                    messages.ForEach(sendAction);
                }

                if (SwitchProtocolTransmission.IsComplete || AbortCode != null)
                {
                    IsComplete = true;
                }
            }
            else if (SubBlockTransmissions.Count > 0 && !SubBlockTransmissions.Last().IsComplete)
            {
                SubBlockTransmissions.Last().SendMessages(x => messages.Add(x));
                if (sendAction != null)
                {
                    messages.ForEach(AddSendMessageToLog);
                    messages.ForEach(sendAction);
                }

                // The sub-block phase completes the transfer only on abort; otherwise the end
                // phase follows.
                if (AbortCode != null)
                {
                    IsComplete = true;
                }
            }
            else if (EndTransmission != null && !EndTransmission.IsComplete)
            {
                EndTransmission.SendMessages(x => messages.Add(x));
                if (sendAction != null)
                {
                    messages.ForEach(AddSendMessageToLog);
                    messages.ForEach(sendAction);
                }

                if (EndTransmission.IsComplete || AbortCode != null)
                {
                    IsComplete = true;
                }
            }
            else if (!IsComplete)
            {
                base.SendMessages(sendAction);
                if (IsCompleteAfterSend)
                {
                    IsComplete = true;
                }
            }
        }

        #endregion
    }
}
