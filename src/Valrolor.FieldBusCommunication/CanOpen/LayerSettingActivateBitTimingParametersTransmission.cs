namespace Valrolor.FieldBusCommunication.CanOpen
{
    using System;
    using System.Linq;

    /// <summary>
    /// LSS command that activates new bit timing after a switch delay; it has no reply.
    /// </summary>
    public class LayerSettingActivateBitTimingParametersTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Outgoing constructor.
        /// </summary>
        public LayerSettingActivateBitTimingParametersTransmission(ushort switchDelay, ushort masterCobId = 0x7e5, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            // The switch delay is sent as two bytes after command byte 21, low byte first on
            // little-endian hosts.
            this.SwitchDelay = switchDelay;
            this.MasterCobId = masterCobId;

            var switchDelayBytes = BitConverter.GetBytes(this.SwitchDelay);
            this.AddPendingSendMessage(new CanOpenMessage
            {
                CanId = this.MasterCobId,
                Byte0 = 21,
                Byte1 = switchDelayBytes.First(),
                Byte2 = switchDelayBytes.Skip(1).First(),

                Description = string.Format("LSS Activate Bit Timing Parameters Transmission (switch delay: {0})", switchDelay),
            });
        }

        /// <summary>
        /// Incoming constructor.
        /// </summary>
        private LayerSettingActivateBitTimingParametersTransmission(CanOpenMessage message) : base(null)
        {
            this.AddReceivedMessageToLog(message);
        }

        public ushort SwitchDelay { get; private set; }

        public ushort MasterCobId { get; private set; }

        /// <summary>
        /// Determines if the message can starts the layer setting activate bit timing parameters transmission.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingActivateBitTimingParametersTransmission transmission, ushort masterCobId = 0x7e5)
        {
            // Matches only frames on the master COB ID with command byte 21 and both delay bytes
            // present.
            if (message != null
                && message.CanId == masterCobId
                && message.Byte0 == 21
                && message.Byte1 != null
                && message.Byte2 != null
                && !message.IsRemoteTransmissionRequest)
            {
                // Start the transmission - the transmission is complete as the activate bit timing parameters
                // object has no response.
                transmission = new LayerSettingActivateBitTimingParametersTransmission(message)
                {
                    IsSelfInitiated = false,

                    SwitchDelay = BitConverter.ToUInt16(new byte[2] { message.Byte1.Value, message.Byte2.Value }, 0),
                    MasterCobId = masterCobId,
                    IsComplete = true,
                };

                // Sets the description on the received message so the log shows the decoded delay.
                message.Description = string.Format("LSS Activate Bit Timing Parameters Transmission (switch delay: {0})", transmission.SwitchDelay);

                return true;
            }
            else
            {
                transmission = null;
                return false;
            }
        }
                
        #region CanOpenTransmission
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            // The layer setting object write transmission is treated *differently* to other transmissions.
            // It is always complete - the standard behaviour would be to set IsComplete = true after all transmissions are queued,
            // but as the process, write, of sending the data (the SendMessages function) performs the task of writing the object
            // the evaluation for IsComplete is done *after* sending the messages.
            this.IsComplete = true;
        }
        #endregion CanOpenTransmission
    }
}
