/*
 * Carries out one LSS serial-number inquiry, either as the asking side or as the answering side.
 * The public constructor queues the request on the master identifier, and ProcessMessage takes the
 * four-byte reply from the slave identifier into SerialNumber. IsTransmissionStart builds the
 * answering side from a received request. Its caller then supplies the number to
 * HandleTransmission, which queues the reply, and the following SendMessages call marks it
 * complete. IsCompleteAfterSend keeps the answering side from treating further frames as replies.
 */
using System;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingInquireIdentitySerialNumberTransmission : CanOpenTransmission
    {
        /// <summary>
        /// The request frame holds only the command byte 0x5d. The reply is expected on slaveCobId,
        /// so both identifiers must agree with the peer.
        /// </summary>
        public LayerSettingInquireIdentitySerialNumberTransmission(ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            MasterCobId = masterCobId;
            SlaveCobId = slaveCobId;
            
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x5d,
                Description = $"LSS Inquire Identity Serial Number Transmission START (-)",
            });
        }

        /// <summary>
        /// Reserved for IsTransmissionStart and given no completion action. The received frame is
        /// logged before the object initializer assigns the identifiers.
        /// </summary>
        private LayerSettingInquireIdentitySerialNumberTransmission(CanOpenMessage message) : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Stays null until a reply is decoded or HandleTransmission stores the value to send.
        /// </summary>
        public uint? SerialNumber { get; private set; }

        public ushort MasterCobId { get; private set; }

        public ushort SlaveCobId { get; private set; }


        #region Internal logic

        /// <summary>
        /// Once true, ProcessMessage refuses all input, and the next SendMessages ends the
        /// transmission.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// Only a non-remote frame on masterCobId with first byte 0x5d starts an answering
        /// transmission. Any other frame, including null, yields false and a null transmission.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingInquireIdentitySerialNumberTransmission transmission, ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4)
        {
            if (message == null || message.CanId != masterCobId || message.Byte0 != 0x5d || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            transmission = new LayerSettingInquireIdentitySerialNumberTransmission(message)
            {
                IsSelfInitiated = false,
                MasterCobId = masterCobId,
                SlaveCobId = slaveCobId,
            };
            message.Description = $"LSS Inquire Identity Serial Number Transmission START (-)";
            return true;
        }

        /// <summary>
        /// The four bytes come from BitConverter in host order. On little-endian hardware
        /// 0x0A0B0C0D becomes 0D 0C 0B 0A in Byte1 to Byte4.
        /// </summary>
        public void HandleTransmission(uint serialNumber)
        {
            SerialNumber = serialNumber;

            var bytes = BitConverter.GetBytes(SerialNumber.Value);
            
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = SlaveCobId,
                Byte0 = 0x5d,
                Byte1 = bytes.First(),
                Byte2 = bytes.Skip(1).First(),
                Byte3 = bytes.Skip(2).First(),
                Byte4 = bytes.Skip(3).First(),
                Description = $"LSS Inquire Identity Serial Number Transmission END (serial number: {serialNumber})",
            });

            IsCompleteAfterSend = true;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            // A reply counts only if it is non-remote, arrives on SlaveCobId with command 0x5d,
            // and has all four data bytes. After completion or after HandleTransmission, nothing
            // is accepted.
            if (IsComplete || IsCompleteAfterSend || message == null || message.CanId != SlaveCobId || message.Byte0 != 0x5d || message.Byte1 == null || message.Byte2 == null ||
                message.Byte3 == null || message.Byte4 == null || message.IsRemoteTransmissionRequest)
            {
                return false;
            }

            // The null checks above make these casts succeed, and the order mirrors the one
            // HandleTransmission writes.
            var bytes = new byte[]
            {
                (byte)message.Byte1,
                (byte)message.Byte2,
                (byte)message.Byte3,
                (byte)message.Byte4,
            };

            SerialNumber = BitConverter.ToUInt32(bytes, 0);

            IsComplete = true;

            AddReceivedMessageToLog(message);

            message.Description = $"LSS Inquire Identity Serial Number Transmission END (serial number: {SerialNumber})";
            
            return true;
        }


        /// <summary>
        /// The base send runs first, so the answering side is marked complete only after its reply
        /// was processed by the send step.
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
