/*
 * Builds and parses node control commands. Each is one frame on MasterCobId, which defaults to 0,
 * with the command byte in Byte0 and the target node id in Byte1. Sent instances become complete
 * once SendMessages has run, and parsed ones are complete immediately, since no answer frame is
 * tracked.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class NetworkManagementNodeControlTransmission : CanOpenTransmission
    {
        public NetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier commandSpecifier, byte slaveNodeId, UInt16 masterCobId = 0, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Only a single node id in 1..127 is allowed. A node id of 0 is rejected here and in
            // IsTransmissionStart alike.
            if ((slaveNodeId < 1) || (slaveNodeId > 127))
            {
                throw new ArgumentException("Invalid slave node id. Must be in the range of 1..127", nameof(slaveNodeId));
            }

            CommandSpecifier = commandSpecifier;
            SlaveNodeId = slaveNodeId;
            MasterCobId = masterCobId;

            // Byte0 is the command enum's numeric value cast to byte, and Byte1 is the node id.
            // FillCanMessagesTo8Bytes is false for this frame.
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = (byte)CommandSpecifier,
                Byte1 = SlaveNodeId,
                FillCanMessagesTo8Bytes = false,
                Description = $"NMT Node Control Transmission (command specifier: {commandSpecifier}, slave node id: {slaveNodeId})",
            });
        }

        private NetworkManagementNodeControlTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public NetworkManagementCommandSpecifier CommandSpecifier { get; private set; }

        public byte SlaveNodeId { get; private set; }

        public UInt16 MasterCobId { get; private set; }

        public override byte? InvolvedNodeId => SlaveNodeId;

        /// <summary>
        /// Requires CanId to equal masterCobId exactly and both Byte0 and Byte1 to be present. The
        /// command byte is checked before the node id, and a failure of either returns false with a
        /// null transmission. For example, 01 05 on id 0 yields Start for node 5, while 01 00 and
        /// 03 05 are both rejected.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out NetworkManagementNodeControlTransmission transmission, UInt16 masterCobId = 0)
        {
            if ((message != null) && (message.IsRemoteTransmissionRequest == false) && (message.CanId == masterCobId) && (message.Byte0 != null) && (message.Byte1 != null))
            {
                NetworkManagementCommandSpecifier commandSpecifier;
                switch (message.Byte0.Value)
                {
                    case 0x01:
                        commandSpecifier = NetworkManagementCommandSpecifier.Start;
                        break;
                    case 0x02:
                        commandSpecifier = NetworkManagementCommandSpecifier.Stop;
                        break;
                    case 0x80:
                        commandSpecifier = NetworkManagementCommandSpecifier.EnterPreOperational;
                        break;
                    case 0x81:
                        commandSpecifier = NetworkManagementCommandSpecifier.ResetNode;
                        break;
                    case 0x82:
                        commandSpecifier = NetworkManagementCommandSpecifier.ResetCommunication;
                        break;
                    default:
                        transmission = null;
                        return false;
                }

                // The same 1..127 rule as in the constructor applies, so the parser never produces
                // an instance the constructor would refuse.
                byte slaveNodeId = message.Byte1.Value;
                if ((slaveNodeId < 1) || (slaveNodeId > 127))
                {
                    transmission = null;
                    return false;
                }

                transmission = new NetworkManagementNodeControlTransmission(message)
                {
                    IsSelfInitiated = false,
                    CommandSpecifier = commandSpecifier,
                    SlaveNodeId = slaveNodeId,
                    MasterCobId = masterCobId,
                    IsComplete = true,
                };
                message.Description = $"NMT Node Control Transmission (command specifier: {transmission.CommandSpecifier}, slave node id: {transmission.SlaveNodeId})";
                return true;
            }

            transmission = null;
            return false;
        }

        /// <summary>
        /// This class tracks no reply to a node control command, so IsComplete is set right after
        /// the base send.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            IsComplete = true;
        }
    }
}
