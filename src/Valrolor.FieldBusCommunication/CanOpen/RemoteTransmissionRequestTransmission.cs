using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// A RTR transmission.
    /// </summary>
    public class RemoteTransmissionRequestTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Builds a remote request frame that asks the node to send the object on NodeId + CobId.
        /// </summary>
        public RemoteTransmissionRequestTransmission(byte nodeId, ushort cobId, Action<ICanOpenTransmission> completeAction = null) :
            base(completeAction)
        {
            if (nodeId < 1 || nodeId > 127)
            {
                throw new ArgumentException("Invalid node id. Must be in the range of 1..127", "nodeId");
            }

            NodeId = nodeId;
            CobId = cobId;

            // Only the RTR flag is set and no data bytes are given, so the frame carries no
            // payload.
            AddPendingSendMessage(new CanOpenMessage()
            {
                CanId = (ushort)(NodeId + CobId),
                IsRemoteTransmissionRequest = true,
                Description = string.Format("RTR Transmission (node id: {0})", nodeId)
            });
        }

        /// <summary>
        /// Add an already sent or received message to the list of messages.
        /// </summary>
        /// <param name="message">The already sent or receive message.</param>
        private RemoteTransmissionRequestTransmission(CanOpenMessage message) :
            base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Gets the node id.
        /// </summary>
        public byte NodeId { get; private set; }

        /// <summary>
        /// Gets the cob id.
        /// </summary>
        public ushort CobId { get; private set; }

        #region ICanOpenTransmission Members

        /// <summary>
        /// Checks if the message is a valid transmission.
        /// </summary>
        /// <returns><c>true</c> if the message is a valid transmission and returns the transmission, otherwise <c>false</c> and transmission is <c>null</c>.</returns>
        /// <param name="cobId">The CanId of the producer of these messages.</param>
        public static bool IsTransmissionStart(CanOpenMessage message, out RemoteTransmissionRequestTransmission transmission, ushort cobId)
        {
            // Only frames with the RTR flag are accepted, and any data bytes they carry are
            // ignored.
            if (message == null || !message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            // The node id is CanId minus the base id. A frame whose result falls outside 1..127
            // belongs to some other object.
            int nid = message.CanId - cobId;
            if (nid < 1 || nid > 127)
            {
                transmission = null;
                return false;
            }

            // A received request is recorded as complete right away. Any answer to it is not
            // tracked by this transmission.
            transmission = new RemoteTransmissionRequestTransmission(message)
            {
                IsSelfInitiated = false,
                NodeId = (byte)nid,
                CobId = cobId,
                IsComplete = true
            };

            message.Description = string.Format("RTR Transmission (node id: {0})", transmission.NodeId);
            return true;
        }

        #endregion

        /// <summary>
        /// Sending the request is the whole transmission, so it is marked complete afterwards.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            IsComplete = true;
        }
    }
}
