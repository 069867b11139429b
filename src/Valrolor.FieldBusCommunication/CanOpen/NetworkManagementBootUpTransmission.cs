/*
 * Builds and recognises the boot-up frame, which a node sends on ProducerCobId plus its node id
 * with Byte0 set to zero. Sent instances finish once SendMessages runs, and received ones are
 * complete at once.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class NetworkManagementBootUpTransmission : CanOpenTransmission
    {
        public NetworkManagementBootUpTransmission(byte producerNodeId, UInt16 producerCobId = 0x700, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Only node ids 1..127 are accepted. With the default 0x700, node 1 sends on 0x701.
            if ((producerNodeId < 1) || (producerNodeId > 127))
            {
                throw new ArgumentException("Invalid producer node id. Must be in the range of 1..127", nameof(producerNodeId));
            }

            ProducerNodeId = producerNodeId;
            ProducerCobId = producerCobId;
            // FillCanMessagesTo8Bytes is false here, and the frame holds only Byte0.
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = (UInt16)(ProducerNodeId + ProducerCobId),
                Byte0 = 0,
                FillCanMessagesTo8Bytes = false,
                Description = $"NMT Boot Up Transmission (producer node id: {producerNodeId})",
            });
        }

        private NetworkManagementBootUpTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ProducerNodeId { get; private set; }

        public UInt16 ProducerCobId { get; private set; }

        public override byte? InvolvedNodeId => ProducerNodeId;

        /// <summary>
        /// Matches any frame whose Byte0 is 0x00 and whose CanId minus producerCobId lies in
        /// 1..127. NetworkManagementHeartbeatTransmission.IsTransmissionStart also accepts such a
        /// frame and reads it as BootUp, so the order in which callers try the two parsers decides
        /// which type is produced.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out NetworkManagementBootUpTransmission transmission, UInt16 producerCobId = 0x700)
        {
            if ((message != null) && (message.IsRemoteTransmissionRequest == false) && (message.Byte0 != null) && (message.Byte0.Value == 0x00))
            {
                int producerNodeId = message.CanId - producerCobId;
                if ((producerNodeId < 1) || (producerNodeId > 127))
                {
                    transmission = null;
                    return false;
                }

                transmission = new NetworkManagementBootUpTransmission(message)
                {
                    IsSelfInitiated = false,
                    ProducerNodeId = (byte)producerNodeId,
                    ProducerCobId = producerCobId,
                    IsComplete = true,
                };
                message.Description = $"NMT Boot Up Transmission (producer node id: {transmission.ProducerNodeId})";
                return true;
            }

            transmission = null;
            return false;
        }

        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            // Nothing follows a boot-up frame, so one send completes the instance.
            IsComplete = true;
        }
    }
}
