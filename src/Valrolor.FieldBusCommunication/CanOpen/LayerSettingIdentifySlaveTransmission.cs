/*
 * Models the single-frame identify-slave exchange: command byte 0x4F on the slave CAN id, with no
 * data bytes. A locally created instance queues that frame and completes when SendMessages runs.
 * An instance recognised by IsTransmissionStart is complete at once, since nothing further is
 * waited for.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingIdentifySlaveTransmission : CanOpenTransmission
    {
        public LayerSettingIdentifySlaveTransmission(
            ushort slaveCobId = 0x7E4,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            SlaveCobId = slaveCobId;

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = SlaveCobId,
                    Byte0 = 0x4F,
                    Description = $"LSS Identify Slave Transmission (-)"
                });
        }

        private LayerSettingIdentifySlaveTransmission(
            CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public ushort SlaveCobId { get; private set; }

        /// <summary>
        /// Checks only the CAN id, the command byte and that the frame is not a remote request;
        /// data bytes are ignored. For null or any other frame it returns false with a null out
        /// value.
        /// </summary>
        public static bool IsTransmissionStart(
            CanOpenMessage message,
            out LayerSettingIdentifySlaveTransmission transmission,
            ushort slaveCobId = 0x7E4)
        {
            if (message != null
                && message.CanId == slaveCobId
                && message.Byte0 == 0x4F
                && !message.IsRemoteTransmissionRequest)
            {
                transmission = new LayerSettingIdentifySlaveTransmission(message)
                {
                    IsSelfInitiated = false,
                    SlaveCobId = slaveCobId,
                    IsComplete = true
                };

                message.Description = $"LSS Identify Slave Transmission (-)";

                return true;
            }
            else
            {
                transmission = null;
                return false;
            }
        }

        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            // Set unconditionally, so any call to SendMessages marks the exchange complete.
            IsComplete = true;
        }
    }
}
