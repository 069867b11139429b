/*
 * Builds and parses the single-byte heartbeat frame, which is sent on ProducerCobId plus the node
 * id with the producer's state in Byte0. A received frame becomes a completed instance through
 * IsTransmissionStart, and a sent one completes in SendMessages. Neither waits for further frames.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class NetworkManagementHeartbeatTransmission : CanOpenTransmission
    {
        public NetworkManagementHeartbeatTransmission(byte producerNodeId, NetworkManagementProducerState producerState, UInt16 producerCobId = 0x700, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Node ids outside 1..127 throw. With the default cob id 0x700, node 10 sends on
            // 0x70A.
            if ((producerNodeId < 1) || (producerNodeId > 127))
            {
                throw new ArgumentException("Invalid producer node id. Must be in the range of 1..127", nameof(producerNodeId));
            }

            ProducerNodeId = producerNodeId;
            ProducerState = producerState;
            ProducerCobId = producerCobId;
            // Only the low seven bits of the state's numeric value are sent, so bit 7 is always
            // cleared.
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = (UInt16)(ProducerNodeId + ProducerCobId),
                Byte0 = (byte)((int)producerState & 0x7f),
                FillCanMessagesTo8Bytes = false,
                Description = $"NMT Heartbeat Transmission (producer node id: {producerNodeId} producer state: {producerState})",
            });
        }

        private NetworkManagementHeartbeatTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ProducerNodeId { get; private set; }

        public NetworkManagementProducerState ProducerState { get; private set; }

        public UInt16 ProducerCobId { get; private set; }

        public override byte? InvolvedNodeId => ProducerNodeId;

        /// <summary>
        /// The node id range is checked before the state byte is decoded, so a frame on an
        /// unrelated id is rejected even when its state byte is valid. Any rejection returns false
        /// with a null transmission.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out NetworkManagementHeartbeatTransmission transmission, UInt16 producerCobId = 0x700)
        {
            if ((message != null) && (message.IsRemoteTransmissionRequest == false) && (message.Byte0 != null))
            {
                int producerNodeId = message.CanId - producerCobId;
                if ((producerNodeId < 1) || (producerNodeId > 127))
                {
                    transmission = null;
                    return false;
                }

                // Bit 7 of Byte0 is ignored, so 0x85 decodes as Operational just as 0x05 does.
                int producerStateRaw = message.Byte0.Value & 0x7f;
                NetworkManagementProducerState producerState;
                // Only 0x00, 0x04, 0x05 and 0x7F are mapped. Because 0x00 maps to BootUp, a
                // boot-up frame also passes this parser.
                switch (producerStateRaw)
                {
                    case 0x00:
                        producerState = NetworkManagementProducerState.BootUp;
                        break;
                    case 0x04:
                        producerState = NetworkManagementProducerState.Stopped;
                        break;
                    case 0x05:
                        producerState = NetworkManagementProducerState.Operational;
                        break;
                    case 0x7f:
                        producerState = NetworkManagementProducerState.PreOperational;
                        break;
                    default:
                        transmission = null;
                        return false;
                }

                transmission = new NetworkManagementHeartbeatTransmission(message)
                {
                    IsSelfInitiated = false,
                    ProducerNodeId = (byte)producerNodeId,
                    ProducerState = producerState,
                    ProducerCobId = producerCobId,
                    IsComplete = true,
                };
                message.Description = $"NMT Heartbeat Transmission (producer node id: {transmission.ProducerNodeId} producer state: {transmission.ProducerState})";
                return true;
            }

            transmission = null;
            return false;
        }

        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            // One send completes the instance.
            IsComplete = true;
        }
    }
}
