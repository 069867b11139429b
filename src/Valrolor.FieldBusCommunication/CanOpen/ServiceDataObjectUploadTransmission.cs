using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common.Logging;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    ///<remarks>
    /// This is the upload SDO transmission class which manages following message transmissions.
    /// It is made of an SDO initiate transmission and, for the segmented transfer type, of further
    /// Valrolor.FieldBusCommunication.CanOpen.ServiceDataObjectUploadSegmentTransmission instances:
    /// 
    /// 1) Client --> Send --> Server
    /// 2) Client <-- Receive <-- Server
    /// [optional]
    /// 3) Client (with t-1 of previous upload segment transmission) --> Send --> Server
    /// 4) Client (with t of current upload segment transmission) <-- Receive <-- Server
    /// [optional]
    /// 5) Client (with t-1 of previous upload segment) --> Send --> Server
    /// 6) Client (with t of current upload segment) <-- Receive <-- Server
    /// 
    /// Background: Because the CAN-OPEN SDO service is segmenting long messages and is defining the toggle bit functionality,
    /// it is mandatory that the users are making use of the provided
    /// constructor and the static method of this class; only that, guarantees a valid and fully run service.
    /// </remarks>
    public class ServiceDataObjectUploadTransmission : CanOpenTransmission, IServiceDataObjectUploadTransmission
    {
        #region constructors

        /// <summary>
        /// Constructor with all messages prepared.
        /// </summary>
        /// <param name="serverNodeId">the device address of the communicating device</param>
        /// <param name="index">the SDO index (maximum: ushort)</param>
        /// <param name="subIndex">the SDO sub index (maximum: byte)</param>
        /// <param name="serverCobId">the CANOpen communication object id of the server messages</param>
        /// <param name="clientCobId">the CANOpen communication object id of the client messages</param>
        /// <param name="completeAction">the complete action</param>
        public ServiceDataObjectUploadTransmission(byte serverNodeId, ushort index, byte subIndex, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // The initiate part is built at once and queues its own request; segments are added
            // only after it completes.
            this.InitiateTransmission = new ServiceDataObjectUploadInitiateTransmission(serverNodeId, index, subIndex, serverCobId, clientCobId);
            this.SegmentTransmissions = new List<ServiceDataObjectUploadSegmentTransmission>();
            // A self-built transmission always takes part in the segment handling, so it creates
            // the follow-up segment requests itself.
            this.HandleTransmissionRequested = true;
        }

        /// <summary>
        /// Constructor building a transmission from a received message of class Valrolor.FieldBusCommunication.CanOpen.ServiceDataObjectUploadInitiateTransmission
        /// </summary>
        /// <param name="initiateTransmission">the initiate transmission instance that shall be made complete</param>
        /// <param name="handleTransmissionRequested">indicating whether the transmission shall be handled</param>
        internal ServiceDataObjectUploadTransmission(ServiceDataObjectUploadInitiateTransmission initiateTransmission, bool handleTransmissionRequested)
            : base(null)
        {
            this.InitiateTransmission = initiateTransmission;
            this.SegmentTransmissions = new List<ServiceDataObjectUploadSegmentTransmission>();
            this.HandleTransmissionRequested = handleTransmissionRequested;

            // add messages to log
            initiateTransmission.MessageLog.ToList().ForEach(x =>
            {
                if (x.Type == FieldBusMessageLogEntryType.ReceivedMessage)
                {
                    this.AddReceivedMessageToLog(x.Message);
                }
                else
                {
                    this.AddSendMessageToLog(x.Message as CanOpenMessage);
                }
            });
            if (this.InitiateTransmission.AbortCode != null)
            {
                this.AbortCode = this.InitiateTransmission.AbortCode;
                this.IsComplete = true;
            }
            else
            {
                // A segmented transfer is not complete when the initiate part ends; its segments
                // still have to arrive.
                this.IsComplete = this.InitiateTransmission.IsComplete && this.InitiateTransmission.TransferType == ServiceDataObjectTransferType.Expedited;  // segmented transmission has to be completed with SDO segment messages
                if (!this.IsComplete && this.HandleTransmissionRequested)
                {
                    // the first segment is requested as after an initiate response in ProcessMessage
                    this.SegmentTransmissions.Add(new ServiceDataObjectUploadSegmentTransmission(this.ServerNodeId, false, this.ServerCobId, this.ClientCobId));
                }
            }
        }

        /// <summary>
        /// Constructor for a transmission that is being built from a received first message.
        /// </summary>
        /// <param name="message">the message that was found to be the beginning transmission for this class.</param>
        private ServiceDataObjectUploadTransmission(CanOpenMessage message)
            : base(null)
        {
            this.AddReceivedMessageToLog(message);
        }

        #endregion

        #region properties

        /// <summary>
        /// the node id of the server that shall upload the data
        /// </summary>
        public byte ServerNodeId { get { return this.InitiateTransmission.ServerNodeId; } }

        /// <summary>
        /// the SDO index (maximum: ushort)
        /// </summary>
        public ushort Index { get { return this.InitiateTransmission.Index; } }

        /// <summary>
        /// the SDO sub index (maximum: byte)
        /// </summary>
        public byte SubIndex { get { return this.InitiateTransmission.SubIndex; } }

        /// <summary>
        /// the whole upload data bytes of the requested SDO
        /// </summary>
        public List<byte> Data
        {
            // Expedited data comes from the initiate part; otherwise the segment data is joined in
            // order. A segmented upload therefore relies on the initiate Data staying empty.
            get { return this.InitiateTransmission.Data.Count > 0 ? this.InitiateTransmission.Data.ToList() : this.SegmentTransmissions.SelectMany(x => x.Data).ToList(); }
        }

        /// <summary>
        /// the abort code of the transmission (normal: null)
        /// </summary>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        /// <summary>
        /// the flag whether the abort code is an error
        /// </summary>
        public bool IsAbortError
        {
            get
            {
                // The abort code NoDataAvailable counts as a normal end, not as an error.
                return this.AbortCode == null ? false : !this.AbortCode.Equals(ServiceDataObjectAbortCode.NoDataAvailable); // special abort code 
            }
        }

        /// <summary>
        /// the transfer type of the SDO transmission with the server device
        /// </summary>
        public ServiceDataObjectTransferType TransferType { get { return this.InitiateTransmission.TransferType; } }

        /// <summary>
        /// the flag defining whether the request/response shall indicate the SDO size
        /// </summary>
        public bool IndicateDataSize { get { return this.InitiateTransmission.IndicateDataSize; } }

        /// <summary>
        /// the CANOpen communication object id of the server messages
        /// </summary>
        public ushort ServerCobId { get { return this.InitiateTransmission.ServerCobId; } }

        /// <summary>
        /// the CANOpen communication object id of the client messages
        /// </summary>
        public ushort ClientCobId { get { return this.InitiateTransmission.ClientCobId; } }

        /// <summary>
        /// the CAN message size
        /// </summary>
        public int MessageSize { get { return this.InitiateTransmission.MessageSize; } }

        /// <summary>
        /// the node id of the server/slave involved in this transmission
        /// </summary>
        public override byte? InvolvedNodeId
        {
            get { return this.ServerNodeId; }
        }

        /// <summary>
        /// Adds the message to the pending send messages of the currently running initiate or segment transmission,
        /// or to the own pending send messages if none of them is running.
        /// </summary>
        /// <param name="canOpenMessage">the message to be sent</param>
        internal void AddInternalPendingSendMessage(CanOpenMessage canOpenMessage)
        {
            // The message goes to the first running part: the initiate part, then the last
            // segment, then this transmission itself.
            if (this.InitiateTransmission.IsComplete == false)
            {
                this.InitiateTransmission.AddPendingSendMessage(canOpenMessage);

            } else if (this.SegmentTransmissions.Count > 0 && this.SegmentTransmissions.Last().IsComplete == false)
            {
                this.SegmentTransmissions.Last().AddPendingSendMessage(canOpenMessage);
            } else
            {
                this.AddPendingSendMessage(canOpenMessage);
            }
        }

        #endregion

        #region private members

        private ServiceDataObjectUploadInitiateTransmission InitiateTransmission { get; set; }

        private IList<ServiceDataObjectUploadSegmentTransmission> SegmentTransmissions { get; set; }

        private bool HandleTransmissionRequested { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Checks whether the message shall initiate a transmission of this type.
        /// If this method returns true, the out variable is set to the newly created transmission.
        /// </summary>
        /// <param name="message">the message to be checked</param>
        /// <param name="transmission">the out variable to return the new transmission instance if the method returns true</param>
        /// <param name="serverCobId">the CANOpen communication object id of the server messages</param>
        /// <param name="clientCobId">the CANOpen communication object id of the client messages</param>
        /// <returns>true if the message found to be a new transmission</returns>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectUploadTransmission transmission, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            // in case to a client request:
            ServiceDataObjectUploadInitiateTransmission initiateTransmission = null;
            if (ServiceDataObjectUploadInitiateTransmission.IsTransmissionStart(message, out initiateTransmission, serverCobId, clientCobId))
            {
                // A transmission started by a received request leaves HandleTransmissionRequested
                // false until HandleTransmission is called.
                transmission = new ServiceDataObjectUploadTransmission(message)
                {
                    IsSelfInitiated = false,
                    InitiateTransmission = initiateTransmission,
                    SegmentTransmissions = new List<ServiceDataObjectUploadSegmentTransmission>()
                };
                return true;
            }

            transmission = null;
            return false;
        }
        /// <summary>
        /// Handles the transmission that is initiated by the client.
        /// </summary>
        /// <param name="data">the data bytes</param>
        /// <param name="transferType">the upload transfer type</param>
        /// <param name="indicateDataSize">indicating whether the requested data size shall be indicated during the upload</param>
        /// <param name="messageSize">the CAN message size</param>
        public void HandleTransmission(IList<byte> data, ServiceDataObjectTransferType transferType = ServiceDataObjectTransferType.Auto, bool indicateDataSize = true, int messageSize = CanOpenConstants.StandardCanMessageSize)
        {
            // Once the initiate part is complete, further calls are ignored, so the data cannot be
            // replaced halfway through.
            if (!this.InitiateTransmission.IsComplete)
            {
                this.HandleTransmissionRequested = true;
                this.InitiateTransmission.HandleTransmission(data, transferType, indicateDataSize, messageSize);
            }
        }

        /// <summary>
        /// build an abort transmission and add it to this pending send messages
        /// </summary>
        /// <param name="abortCode">the abort code</param>
        public void AbortTransmission(ServiceDataObjectAbortCode abortCode)
        {
            // The first abort code is kept; a later abort sends nothing and changes no code.
            if (this.AbortCode != null)
            {
                return; // already aborted, cannot be changed
            }

            if (!this.InitiateTransmission.IsComplete)
            {
                this.InitiateTransmission.AbortTransmission(abortCode);
            }
            else if (this.SegmentTransmissions.Count > 0 && !this.SegmentTransmissions.Last().IsComplete)
            {
                this.SegmentTransmissions.Last().AbortTransmission(this.Index, this.SubIndex, abortCode);
            }
            // When no part is running, the code is still set but no abort message is sent.
            this.AbortCode = abortCode;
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
            if (this.IsComplete)
            {
                return false;
            }
            if (!this.InitiateTransmission.IsComplete)
            {
                // received message shall be the response for this.InitiateTransmission
                if (this.InitiateTransmission.ProcessMessage(message))
                {
                    if (this.InitiateTransmission.AbortCode != null)
                    {
                        // the initiation failed and thus the segmentation also
                        this.AbortCode = this.InitiateTransmission.AbortCode;
                        this.IsComplete = true;
                    }
                    if (this.InitiateTransmission.IsComplete)
                    {
                        // A segmented upload whose data already matches DataSize is complete
                        // without any segment exchange.
                        if (this.TransferType == ServiceDataObjectTransferType.Expedited || 
                            this.Data.Count == this.InitiateTransmission.DataSize)  // expedited transfer type => must be complete already (otherwise something is wrong)
                        {
                            this.IsComplete = true;
                        }
                        else if (this.HandleTransmissionRequested)
                        {
                            // add a new segment transmission after completing the initiate transmission
                            this.SegmentTransmissions.Add(new ServiceDataObjectUploadSegmentTransmission(this.ServerNodeId, false, this.ServerCobId, this.ClientCobId));
                        }
                    }

                    // log the message after processing it:
                    this.AddReceivedMessageToLog(message);
                    return true;
                }
            }
            else if (this.SegmentTransmissions.Count > 0 && !this.SegmentTransmissions.Last().IsComplete)
            {
                // received message shall be the response for this.SegmentTransmissions.Last()
                if (this.SegmentTransmissions.Last().ProcessMessage(message))
                {
                    if (this.SegmentTransmissions.Last().AbortCode != null)
                    {
                        this.AbortCode = this.SegmentTransmissions.Last().AbortCode;
                        this.IsComplete = true;
                    }
                    else if (this.SegmentTransmissions.Last().IsComplete)
                    {
                        if (this.SegmentTransmissions.Last().IsLastSegment)
                        {
                            this.IsComplete = true;
                        }
                        else if (this.HandleTransmissionRequested)
                        {
                            // add a new sub transmission with its toggle bit set to  the opposite of the previous one
                            this.SegmentTransmissions.Add(new ServiceDataObjectUploadSegmentTransmission(this.ServerNodeId, !this.SegmentTransmissions.Last().IsToggleBitSet, this.ServerCobId, this.ClientCobId));
                        }
                    }

                    // log the message after processing it:
                    this.AddReceivedMessageToLog(message);
                    return true;
                }
            }
            else
            {
                // received message shall be the next upload segment request of the client
                ServiceDataObjectUploadSegmentTransmission transmission = null;
                if (ServiceDataObjectUploadSegmentTransmission.IsTransmissionStart(message, out transmission, this.ServerCobId, this.ClientCobId))
                {
                    // The previous segment is read before the new one is added, because the toggle
                    // check compares the two.
                    var previousTransmission = this.SegmentTransmissions.LastOrDefault(); 
                    this.SegmentTransmissions.Add(transmission);
                    if (this.HandleTransmissionRequested)
                    {
                        if (previousTransmission != null && previousTransmission.IsToggleBitSet == transmission.IsToggleBitSet)
                        {
                            // the toggle bit must be switching with every message
                            this.AbortTransmission(ServiceDataObjectAbortCode.ToggleBitNotAlternated);
                        }
                        else
                        {
                            // Seven bytes are counted for each complete segment. After 2 complete
                            // segments 14 bytes are skipped, and 14 + 7 >= DataSize marks the last
                            // segment.
                            int downloadedDataBytes = (this.SegmentTransmissions.Count(x => x.IsComplete) * 7);  // 7 per complete segment
                            transmission.HandleTransmission(this.InitiateTransmission.Data.Skip(downloadedDataBytes).ToList(),
                                                            downloadedDataBytes + 7 >= this.InitiateTransmission.DataSize);
                        }
                    }

                    // log the message after processing it:
                    this.AddReceivedMessageToLog(message);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method indicates that the transmission has hit a time out.
        /// </summary>
        /// <returns>true if the transmission shall be declared complete</returns>
        public override bool HandleTimeOut()
        {
            // a self-initiated transmission is aborted when timed out
            if (IsSelfInitiated)
            {
                // Only a transmission started here sends an abort on timeout. Returning false
                // keeps it running until that abort has been sent.
                Logger.AddDetail(new LogEntry(GetType(), $"Aborting timed out SDO transmission {this} (last communication time stamp: {LastCommunicationTimeStamp:dd.MM.yyyy HH:mm:ss.fffffff})"));
                AbortTransmission(ServiceDataObjectAbortCode.SdoProtocolTimedOut);
                return false;
            }

            // fall back to base impl.
            return base.HandleTimeOut();
        }

        /// <summary>
        /// This method can be called to send all pending send messages.
        /// The following action can be provided to invoke an own send method.
        /// All pending send messages will be added to a chronological log (EntryType.Send).
        /// The messages of the currently running initiate or segment transmission are sent.
        /// </summary>
        /// <param name="sendAction">an optional action invoked for each send message, null for no special send handling</param>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            // Messages are first gathered into a local list so they can be logged on this
            // transmission before the send action runs.
            var sendMessages = new List<CanOpenMessage>();
            if (!this.InitiateTransmission.IsComplete)
            {
                // first: send initiate transmission request
                this.InitiateTransmission.SendMessages(sendMessages.Add);
                sendMessages.ForEach(this.AddSendMessageToLog);
                if (sendAction  != null)
                {
                    sendMessages.ForEach(sendAction);
                }

                // complete in case of an expedited transfer type or when an abort code is set
                if ((this.InitiateTransmission.IsComplete && this.TransferType == ServiceDataObjectTransferType.Expedited) || this.AbortCode != null)
                {
                    this.IsComplete = true;
                    return;
                }
            }
            else if (this.SegmentTransmissions.Count > 0 && !this.SegmentTransmissions.Last().IsComplete)
            {
                // next: send segment response if there is one
                this.SegmentTransmissions.Last().SendMessages(sendMessages.Add);
                sendMessages.ForEach(this.AddSendMessageToLog);
                if (sendAction != null)
                {
                    sendMessages.ForEach(sendAction);
                }

                // complete in case of an last segment or when an abort code is set
                if ((this.SegmentTransmissions.Last().IsComplete && this.SegmentTransmissions.Last().IsLastSegment) || this.AbortCode != null)
                {
                    this.IsComplete = true;
                }
            }
        }

        #endregion
    }
}
