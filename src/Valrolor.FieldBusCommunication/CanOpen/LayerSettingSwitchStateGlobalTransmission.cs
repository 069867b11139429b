/*
 * Issues or recognises an LSS global state switch, a one-way command that expects no reply. The
 * public constructor queues one frame holding command byte 4 and the target state, and the first
 * SendMessages call marks it complete. IsTransmissionStart turns a matching frame from the bus
 * into a transmission that is already complete, so nothing is answered.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingSwitchStateGlobalTransmission : CanOpenTransmission
    {
        /// <summary>
        /// The state is written into Byte1 by a plain cast of its enum value.
        /// </summary>
        public LayerSettingSwitchStateGlobalTransmission(LayerSettingState state, ushort masterCobId = 0x7e5, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            State = state;
            MasterCobId = masterCobId;
            
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 4,
                Byte1 = (byte)state,
                Description = $"LSS Switch State Global Transmission (state: {state})",
            });
        }

        /// <summary>
        /// Reserved for IsTransmissionStart. The frame is logged before the initializer sets state
        /// and identifier.
        /// </summary>
        private LayerSettingSwitchStateGlobalTransmission(CanOpenMessage message) : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public LayerSettingState State { get; private set; }

        public ushort MasterCobId { get; private set; }


        #region Internal logic

        /// <summary>
        /// Accepts only a non-remote frame on masterCobId with first byte 4 and a Byte1 equal to
        /// the Waiting or Configuration value. Any other Byte1 returns false, so no other state can
        /// be recognised.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingSwitchStateGlobalTransmission transmission, ushort masterCobId = 0x7e5)
        {
            LayerSettingState state;

            if (message == null || message.CanId != masterCobId || message.Byte0 != 4 || message.Byte1 == null ||
                message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            switch (message.Byte1)
            {
                case (byte)LayerSettingState.Waiting:
                    state = LayerSettingState.Waiting;
                    break;

                case (byte)LayerSettingState.Configuration:
                    state = LayerSettingState.Configuration;
                    break;

                default:
                    transmission = null;
                    return false;
            }

            // Complete at once because the command has no answer, and no completion action is
            // attached.
            transmission = new LayerSettingSwitchStateGlobalTransmission(message)
            {
                IsSelfInitiated = false,
                State = state,
                MasterCobId = masterCobId,
                IsComplete = true,
            };

            message.Description = $"LSS Switch State Global Transmission (state: {state})";
            return true;
        }

        /// <summary>
        /// Completes unconditionally after the base call, since there is no reply to wait for.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            IsComplete = true;
        }

        #endregion
    }
}
