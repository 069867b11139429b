/*
 * Handles the node-id inquiry. The request carries command byte 0x5E on the master CAN id, and the
 * reply carries the same byte on the slave CAN id with the node id in Byte1. A locally started
 * instance queues the request and completes when ProcessMessage receives the reply. An instance
 * built by IsTransmissionStart from an observed request completes in one of two ways. Either a
 * reply arrives through ProcessMessage, or HandleTransmission queues its own reply, which
 * completes the exchange once SendMessages runs.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingInquireIdentityNodeIdTransmission : CanOpenTransmission
    {
        public LayerSettingInquireIdentityNodeIdTransmission(
            ushort masterCobId = 0x7E5,
            ushort slaveCobId = 0x7E4,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            NodeId = null;
            MasterCobId = masterCobId;
            SlaveCobId = slaveCobId;

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x5E,
                    Description = $"LSS Inquire Identity Node Id Transmission START (-)"
                });
        }

        /// <summary>
        /// Used only by IsTransmissionStart. It has no completion callback and logs the request as
        /// received.
        /// </summary>
        private LayerSettingInquireIdentityNodeIdTransmission(
            CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte? NodeId { get; private set; }

        public ushort MasterCobId { get; private set; }

        public ushort SlaveCobId { get; private set; }

        /// <summary>
        /// Set by HandleTransmission. From then on ProcessMessage accepts no reply, and the next
        /// SendMessages completes the exchange.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        public static bool IsTransmissionStart(
            CanOpenMessage message,
            out LayerSettingInquireIdentityNodeIdTransmission transmission,
            ushort masterCobId = 0x7E5,
            ushort slaveCobId = 0x7E4)
        {
            // Only the request shape is checked; data bytes after Byte0 are ignored.
            if (message != null
                && message.CanId == masterCobId
                && message.Byte0 == 0x5E
                && !message.IsRemoteTransmissionRequest)
            {
                transmission = new LayerSettingInquireIdentityNodeIdTransmission(message)
                {
                    IsSelfInitiated = false,
                    MasterCobId = masterCobId,
                    SlaveCobId = slaveCobId
                };

                message.Description = $"LSS Inquire Identity Node Id Transmission START (-)";

                return true;
            }
            else
            {
                transmission = null;
                return false;
            }
        }

        /// <summary>
        /// Answers an observed request with the given node id. For example, node id 5 queues 0x5E,
        /// 0x05 on the slave CAN id.
        /// </summary>
        public void HandleTransmission(byte nodeId)
        {
            NodeId = nodeId;

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = SlaveCobId,
                    Byte0 = 0x5E,
                    Byte1 = NodeId.Value,
                    Description = $"LSS Inquire Identity Node Id Transmission END (node id: {nodeId})"
                });

            IsCompleteAfterSend = true;
        }

        public override bool ProcessMessage(
            CanOpenMessage message)
        {
            // A reply needs Byte1. It is refused once the instance is complete or has queued its
            // own reply, so a second reply never overwrites NodeId.
            if (!IsComplete
                && !IsCompleteAfterSend
                && message != null
                && message.CanId == SlaveCobId
                && message.Byte0 == 0x5E
                && message.Byte1 != null
                && !message.IsRemoteTransmissionRequest)
            {
                NodeId = message.Byte1.Value;
                IsComplete = true;

                AddReceivedMessageToLog(message);

                message.Description = $"LSS Inquire Identity Node Id Transmission END (node id: {NodeId})";

                return true;
            }

            return false;
        }

        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
