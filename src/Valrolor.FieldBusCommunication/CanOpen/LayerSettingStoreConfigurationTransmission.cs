/*
 * Performs one LSS store-configuration request and its two-byte result, from either end. The
 * public constructor queues the request on the master identifier, and ProcessMessage reads
 * ErrorCode and SpecificError from the slave's reply. IsTransmissionStart produces a responder
 * from a received request. The caller passes the result bytes to HandleTransmission, which queues
 * the reply, and the next SendMessages call completes the transmission.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingStoreConfigurationTransmission : CanOpenTransmission
    {
        /// <summary>
        /// The request frame is just command byte 0x17 on masterCobId.
        /// </summary>
        public LayerSettingStoreConfigurationTransmission(ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            MasterCobId = masterCobId;
            SlaveCobId = slaveCobId;
            
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x17,
                Description = $"LSS Store Configuration Transmission START (-)",
            });
        }

        /// <summary>
        /// Only IsTransmissionStart uses this. Identifiers are assigned by the caller's object
        /// initializer after the received frame is logged.
        /// </summary>
        private LayerSettingStoreConfigurationTransmission(CanOpenMessage message) : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Both result bytes stay null until a reply is read or HandleTransmission supplies them.
        /// No value range is checked.
        /// </summary>
        public byte? ErrorCode { get; private set; }

        public byte? SpecificError { get; private set; }

        public ushort MasterCobId { get; private set; }

        public ushort SlaveCobId { get; private set; }


        #region Internal logic

        /// <summary>
        /// Set on the responder path so that ProcessMessage ignores input and SendMessages
        /// completes the transmission.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingStoreConfigurationTransmission transmission, ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4)
        {
            if (message == null || message.CanId != masterCobId || message.Byte0 != 0x17 || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            transmission = new LayerSettingStoreConfigurationTransmission(message)
            {
                IsSelfInitiated = false,
                MasterCobId = masterCobId,
                SlaveCobId = slaveCobId,
            };
            message.Description = $"LSS Store Configuration Transmission START (-)";
            return true;
        }

        /// <summary>
        /// The reply puts the error code in Byte1 and the specific error in Byte2. Both values are
        /// stored before the frame is queued, so the properties already show what will be sent.
        /// </summary>
        public void HandleTransmission(byte errorCode, byte specificError)
        {
            ErrorCode = errorCode;
            SpecificError = specificError;

            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = SlaveCobId,
                Byte0 = 0x17,
                Byte1 = (byte)ErrorCode,
                Byte2 = (byte)SpecificError,
                Description = $"LSS Store Configuration Transmission END (error code: {errorCode}, specific error: {specificError})",
            });

            IsCompleteAfterSend = true;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            // A reply needs command 0x17 on SlaveCobId with both result bytes present and must not
            // be a remote frame. Nothing is accepted after completion or once answering has begun.
            if (IsComplete || IsCompleteAfterSend || message == null || message.CanId != SlaveCobId || message.Byte0 != 0x17 || message.Byte1 == null || message.Byte2 == null || message.IsRemoteTransmissionRequest)
            {
                return false;
            }

            ErrorCode = (byte)message.Byte1;
            SpecificError = (byte)message.Byte2;
            
            IsComplete = true;

            AddReceivedMessageToLog(message);

            message.Description = $"LSS Store Configuration Transmission END (error code: {ErrorCode}, specific error: {SpecificError})";
            
            return true;
        }


        /// <summary>
        /// Completion follows the base send, so a responder finishes only after its reply was
        /// handed to the send step.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            if (IsCompleteAfterSend)
            {
                IsComplete = true;
            }
        }

        #endregion
    }
}
