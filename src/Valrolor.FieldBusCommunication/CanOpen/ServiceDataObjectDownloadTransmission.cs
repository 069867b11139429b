/*
 * Runs one CANopen SDO download, either started locally with data to write to a server node or
 * recognised from a received initiate message. The work is split into an initiate stage and, for
 * non-expedited transfers, a chain of segment stages kept in a list. Every incoming message, send,
 * abort or queued message goes to whichever stage is still open, checked in the same order: the
 * initiate stage first, then the last segment. Completion, the abort code and the optional
 * data-complete callback are lifted from the stages into this object, and messages are logged as
 * they pass through.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Valrolor.Common.Logging;

    public class ServiceDataObjectDownloadTransmission : CanOpenTransmission, IServiceDataObjectDownloadTransmission
    {
        /// <summary>
        /// Locally started download: the initiate stage gets all request parameters and the data,
        /// and ProcessMessage adds segment stages later as each previous stage completes.
        /// </summary>
        public ServiceDataObjectDownloadTransmission(byte serverNodeId, ushort index, byte subIndex, IEnumerable<byte> data, ServiceDataObjectTransferType transferType = ServiceDataObjectTransferType.Auto, bool indicateDataSize = true, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId, int messageSize = CanOpenConstants.StandardCanMessageSize, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            this.InitiateTransmission = new ServiceDataObjectDownloadInitiateTransmission(serverNodeId, index, subIndex, data, transferType, indicateDataSize, serverCobId, clientCobId, messageSize);
            this.SegmentTransmissions = new List<ServiceDataObjectDownloadSegmentTransmission>();
            // Set here so that segment stages are created automatically; a transmission built from
            // a received message leaves this false until HandleTransmission is called.
            this.HandleTransmissionRequested = true;
        }

        /// <summary>
        /// Used only by IsTransmissionStart, which fills in the stages through an object
        /// initializer; the triggering message is logged here because the initiate stage parsed it
        /// directly rather than through ProcessMessage.
        /// </summary>
        private ServiceDataObjectDownloadTransmission(CanOpenMessage message)
            : base(null)
        {
            this.AddReceivedMessageToLog(message);
        }

        public byte ServerNodeId => this.InitiateTransmission.ServerNodeId;

        public ushort Index => this.InitiateTransmission.Index;

        public byte SubIndex => this.InitiateTransmission.SubIndex;

        public List<byte> Data
        {
            get
            {
                // A non-empty initiate payload is returned as a copy; otherwise the bytes of all
                // segments are concatenated in list order.
                if (this.InitiateTransmission.Data.Count > 0)
                {
                    return this.InitiateTransmission.Data.ToList();
                }

                return this.SegmentTransmissions.SelectMany(x => x.Data).ToList();
            }
        }

        /// <summary>
        /// Null while the transfer runs normally; set by the first abort, whether it is requested
        /// locally or reported by a stage.
        /// </summary>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        public bool IsAbortError => this.AbortCode != null;

        public ServiceDataObjectTransferType TransferType => this.InitiateTransmission.TransferType;

        public bool IndicateDataSize => this.InitiateTransmission.IndicateDataSize;

        public ushort ServerCobId => this.InitiateTransmission.ServerCobId;

        public ushort ClientCobId => this.InitiateTransmission.ClientCobId;

        public int MessageSize => this.InitiateTransmission.MessageSize;

        public override byte? InvolvedNodeId => this.ServerNodeId;

        private ServiceDataObjectDownloadInitiateTransmission InitiateTransmission { get; set; }

        private IList<ServiceDataObjectDownloadSegmentTransmission> SegmentTransmissions { get; set; }

        /// <summary>
        /// Gates automatic continuation: segment stages are created or answered only while this is
        /// true.
        /// </summary>
        private bool HandleTransmissionRequested { get; set; }

        /// <summary>
        /// Stored by HandleTransmission and invoked when the received data is complete and no abort
        /// was recorded.
        /// </summary>
        private Action<ServiceDataObjectDownloadTransmission> DataCompleteReceivedAction { get; set; }

        /// <summary>
        /// Routes the message to the stage that is currently open, using the same
        /// initiate-then-last-segment order as the other methods; when no stage is open, it is
        /// queued on this object itself.
        /// </summary>
        internal void AddInternalPendingSendMessage(CanOpenMessage canOpenMessage)
        {
            if (!this.InitiateTransmission.IsComplete)
            {
                this.InitiateTransmission.AddPendingSendMessage(canOpenMessage);
            }
            else if (this.SegmentTransmissions.Count > 0 && !this.SegmentTransmissions.Last().IsComplete)
            {
                this.SegmentTransmissions.Last().AddPendingSendMessage(canOpenMessage);
            }
            else
            {
                this.AddPendingSendMessage(canOpenMessage);
            }
        }

        /// <summary>
        /// Delegates recognition to the initiate stage; on a match the wrapper is marked as not
        /// self-initiated, starts with no segments and keeps HandleTransmissionRequested false, so
        /// nothing is answered until HandleTransmission is called.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectDownloadTransmission transmission, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            ServiceDataObjectDownloadInitiateTransmission initiateTransmission;
            if (ServiceDataObjectDownloadInitiateTransmission.IsTransmissionStart(message, out initiateTransmission, serverCobId, clientCobId))
            {
                transmission = new ServiceDataObjectDownloadTransmission(message)
                {
                    IsSelfInitiated = false,
                    InitiateTransmission = initiateTransmission,
                    SegmentTransmissions = new List<ServiceDataObjectDownloadSegmentTransmission>()
                };

                return true;
            }

            transmission = null;

            return false;
        }

        /// <summary>
        /// Has an effect only while the initiate stage is open; a later call neither replaces the
        /// callback nor restarts anything.
        /// </summary>
        public void HandleTransmission(Action<ServiceDataObjectDownloadTransmission> dataCompleteReceivedAction = null)
        {
            if (!this.InitiateTransmission.IsComplete)
            {
                this.HandleTransmissionRequested = true;
                this.DataCompleteReceivedAction = dataCompleteReceivedAction;
                this.InitiateTransmission.HandleTransmission();
            }
        }

        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            // Only the first abort is recorded and forwarded; later calls, for example a time-out
            // after a stage abort, return here.
            if (this.AbortCode != null)
            {
                return;
            }

            if (!this.InitiateTransmission.IsComplete)
            {
                this.InitiateTransmission.AbortTransmission(abortCode);
            }
            else if (this.SegmentTransmissions.Count > 0 && !this.SegmentTransmissions.Last().IsComplete)
            {
                this.SegmentTransmissions.Last().AbortTransmission(this.Index, this.SubIndex, abortCode);
            }

            // Recorded even when no stage is open, so IsAbortError reports the abort in every
            // case.
            this.AbortCode = abortCode;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            // A finished transfer returns false, so the message is reported as not consumed.
            if (this.IsComplete)
            {
                return false;
            }

            if (!this.InitiateTransmission.IsComplete)
            {
                if (this.InitiateTransmission.ProcessMessage(message))
                {
                    // An abort from the initiate stage finishes the whole download with that
                    // stage's code.
                    if (this.InitiateTransmission.AbortCode != null)
                    {
                        this.AbortCode = this.InitiateTransmission.AbortCode;
                        this.IsComplete = true;
                    }

                    if (this.InitiateTransmission.IsComplete)
                    {
                        // Expedited transfers carry all their data in the initiate exchange, so no
                        // segment follows.
                        if (this.TransferType == ServiceDataObjectTransferType.Expedited)
                        {
                            this.IsComplete = true;
                        }
                        else if (this.HandleTransmissionRequested)
                        {
                            // The first segment gets the full data and a cleared toggle bit. It is
                            // marked last when the data fits in one message minus one byte: with
                            // 8-byte messages, 7 bytes or fewer give a single segment, while 10
                            // bytes do not.
                            this.SegmentTransmissions.Add(
                                new ServiceDataObjectDownloadSegmentTransmission(
                                    this.ServerNodeId,
                                    this.InitiateTransmission.Data,
                                    false,
                                    ((this.MessageSize - 1) >= this.InitiateTransmission.Data.Count),
                                    this.ServerCobId,
                                    this.ClientCobId,
                                    this.MessageSize));
                        }
                    }

                    // Logged only when the initiate stage consumed the message.
                    this.AddReceivedMessageToLog(message);

                    return true;
                }
            }
            else if (this.SegmentTransmissions.Count > 0 && !this.SegmentTransmissions.Last().IsComplete)
            {
                if (this.SegmentTransmissions.Last().ProcessMessage(message))
                {
                    if (this.SegmentTransmissions.Last().AbortCode != null)
                    {
                        this.AbortCode = this.SegmentTransmissions.Last().AbortCode;
                        this.IsComplete = true;
                    }
                    else if (this.SegmentTransmissions.Last().IsComplete)
                    {
                        // Only a segment created as the last one ends the transfer; otherwise the
                        // next segment is built from the remaining bytes.
                        if (this.SegmentTransmissions.Last().IsLastSegment)
                        {
                            this.IsComplete = true;
                        }
                        else if (this.HandleTransmissionRequested)
                        {
                            // Bytes already covered, summed over completed segments. Example with
                            // 8-byte messages and 10 bytes of data: after a first segment of 7
                            // bytes this is 7. The next segment then gets the remaining 3 bytes
                            // and the opposite toggle bit, and 7 + 7 >= 10 marks it as the last
                            // segment.
                            int totalDataSize = this.SegmentTransmissions.Where(x => x.IsComplete).Sum(x => x.Data.Count);

                            this.SegmentTransmissions.Add(
                                new ServiceDataObjectDownloadSegmentTransmission(
                                    this.ServerNodeId,
                                    this.InitiateTransmission.Data.Skip(totalDataSize),
                                    !this.SegmentTransmissions.Last().IsToggleBitSet,
                                    ((totalDataSize + this.MessageSize - 1) >= this.InitiateTransmission.Data.Count),
                                    this.ServerCobId,
                                    this.ClientCobId,
                                    this.MessageSize));
                        }
                    }

                    this.AddReceivedMessageToLog(message);

                    return true;
                }
            }
            else
            {
                // No stage is open, so this side is receiving segments: each message that starts a
                // new segment is recognised and appended here.
                ServiceDataObjectDownloadSegmentTransmission segmentTransmission;
                if (ServiceDataObjectDownloadSegmentTransmission.IsTransmissionStart(message, out segmentTransmission, this.ServerCobId, this.ClientCobId))
                {
                    // Captured before the new segment is appended, for the toggle-bit comparison;
                    // it is null for the first segment, which is therefore not checked.
                    ServiceDataObjectDownloadSegmentTransmission lastReceivedSegmentTransmission =
                        this.SegmentTransmissions.LastOrDefault();

                    this.SegmentTransmissions.Add(segmentTransmission);

                    if (this.HandleTransmissionRequested && this.AbortCode == null)
                    {
                        // Two consecutive segments with the same toggle bit abort the transfer
                        // instead of answering the new segment.
                        if (lastReceivedSegmentTransmission != null &&
                            lastReceivedSegmentTransmission.IsToggleBitSet == segmentTransmission.IsToggleBitSet)
                        {
                            this.AbortTransmission(ServiceDataObjectAbortCode.ToggleBitNotAlternated);
                        }
                        else
                        {
                            segmentTransmission.HandleTransmission();
                        }
                    }

                    // The complete-data callback fires after the toggle check, and only when the
                    // exchange was not aborted.
                    if (segmentTransmission.IsLastSegment && this.AbortCode == null)
                    {
                        this.DataCompleteReceivedAction?.Invoke(this);
                    }

                    this.AddReceivedMessageToLog(message);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a locally started transfer aborts on time-out; it returns false after forwarding
        /// the abort to the open stage. Other transfers use the base handling.
        /// </summary>
        public override bool HandleTimeOut()
        {
            if (this.IsSelfInitiated)
            {
                Logger.AddDetail(
                    new LogEntry(
                        this.GetType(),
                        $"Aborting timed out SDO transmission {this} (last communication time stamp: {this.LastCommunicationTimeStamp:dd.MM.yyyy HH:mm:ss.fffffff})"));

                this.AbortTransmission(ServiceDataObjectAbortCode.SdoProtocolTimedOut);

                return false;
            }

            return base.HandleTimeOut();
        }

        /// <summary>
        /// Messages produced by the open stage are gathered first, so each can be logged before
        /// being handed to sendAction; with a null sendAction they are still logged. When no stage
        /// is open, nothing is sent.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            List<CanOpenMessage> messagesToSend = new List<CanOpenMessage>();

            if (!this.InitiateTransmission.IsComplete)
            {
                this.InitiateTransmission.SendMessages(new Action<CanOpenMessage>(messagesToSend.Add));

                messagesToSend.ForEach(this.AddSendMessageToLog);

                if (sendAction != null)
                {
                    messagesToSend.ForEach(sendAction);
                }

                // After the initiate exchange, only an expedited transfer or an abort ends the
                // download; a segmented transfer waits for its segments.
                if ((this.InitiateTransmission.IsComplete && this.TransferType == ServiceDataObjectTransferType.Expedited) || this.AbortCode != null)
                {
                    this.IsComplete = true;

                    // A received expedited download has its data complete once the initiate reply
                    // has been sent, so the callback fires here rather than in ProcessMessage.
                    if (this.AbortCode == null && !this.IsSelfInitiated)
                    {
                        this.DataCompleteReceivedAction?.Invoke(this);
                    }
                }
            }
            else if (this.SegmentTransmissions.Count > 0 && !this.SegmentTransmissions.Last().IsComplete)
            {
                this.SegmentTransmissions.Last().SendMessages(new Action<CanOpenMessage>(messagesToSend.Add));

                messagesToSend.ForEach(this.AddSendMessageToLog);

                if (sendAction != null)
                {
                    messagesToSend.ForEach(sendAction);
                }

                // Mirrors ProcessMessage: the download ends when the last segment completes on
                // send, or when an abort was recorded.
                if ((this.SegmentTransmissions.Last().IsComplete && this.SegmentTransmissions.Last().IsLastSegment) || this.AbortCode != null)
                {
                    this.IsComplete = true;
                }
            }
        }
    }
}
