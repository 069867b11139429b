using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <remarks>
    /// This is the synchronization object write transmission class which manages following message transmission.
    /// 1) Producer --> Send
    /// 
    /// A constructor and the IsTransmissionStart method are provided where providing different combinations of Valrolor.FieldBusCommunication.CanOpen.SynchronizationObjectWriteTransmission.
    /// Only Message 1) has to be received from the producer.
    /// 
    /// Because the CAN-OPEN SYNC service is only one way,
    /// it is recommended that the users are making use of the provided
    /// constructor and the static method of this class; only that, guarantees a valid and fully run service.
    /// </remarks>
    public class SynchronizationObjectWriteTransmission : CanOpenTransmission
    {
        #region constructors

        /// <summary>
        /// Constructor with all messages prepared.
        /// </summary>
        /// <param name="counter">the rotating counter value</param>
        /// <param name="producerCobId">the CANOpen communication object id that was used to send the message</param>
        /// <param name="completeAction">the complete action</param>
        public SynchronizationObjectWriteTransmission(byte counter, ushort producerCobId = CanOpenConstants.SynchronizationObjectCobId, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // The counter goes into Byte0 unchanged. Callers choose its value and its rollover.
            this.Counter = counter;
            this.ProducerCobId = producerCobId;

            // The frame carries only Byte0; the other bytes are not set.
            this.AddPendingSendMessage(new CanOpenMessage
            {
                CanId = this.ProducerCobId,
                Byte0 = this.Counter,
                Description = string.Format("Synchronization Object Write (counter: {0})", counter)
            });
        }

        /// <summary>
        /// Constructor for a transmission that is being built from a received first message.
        /// </summary>
        /// <param name="message">the message that was found to be the beginning transmission for this class.</param>
        private SynchronizationObjectWriteTransmission(CanOpenMessage message)
            : base(null)
        {
            this.AddReceivedMessageToLog(message);
        }

        #endregion

        #region properties

        /// <summary>
        /// the rotating counter value
        /// </summary>
        public byte Counter { get; private set; }

        /// <summary>
        /// the CANOpen communication object id that was used to send the message
        /// </summary>
        public ushort ProducerCobId { get; private set; }

        #endregion

        #region methods

        /// <summary>
        /// Checks whether the message shall initiate a transmission of this type.
        /// If this method returns true, the out variable is set to the newly created transmission.
        /// </summary>
        /// <param name="message">the message to be checked</param>
        /// <param name="transmission">the out variable to return the new transmission instance if the method returns true</param>
        /// <param name="producerCobId">the CANOpen communication object id that was used to send the message</param>
        /// <returns>true if the message found to be a new transmission</returns>
        public static bool IsTransmissionStart(CanOpenMessage message, out SynchronizationObjectWriteTransmission transmission, ushort producerCobId = CanOpenConstants.SynchronizationObjectCobId)
        {
            // A SYNC message is recognised by its COB id alone, and a message without Byte0 is not
            // accepted.
            if (message == null || message.CanId != producerCobId || message.Byte0 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }
            // A received SYNC is one-way and needs no reply, so it is complete from the start.
            transmission = new SynchronizationObjectWriteTransmission(message)
            {
                IsSelfInitiated = false,
                Counter = message.Byte0.Value,
                ProducerCobId = producerCobId,
                IsComplete = true
            };
            message.Description = string.Format("Synchronization Object Write (counter: {0})", transmission.Counter);
            return true;
        }

        /// <summary>
        /// This method can be called to send all pending send messages.
        /// The following action can be provided to invoke an own send method.
        /// All pending send messages will be added to a chronological log (EntryType.Send)
        /// and finally the transmission becomes complete.
        /// </summary>
        /// <param name="sendAction">an optional action invoked for each send message, null for no special send handling</param>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            // The transmission becomes complete after one send, whatever the send action did.
            this.IsComplete = true;
        }
        #endregion
    }
}
