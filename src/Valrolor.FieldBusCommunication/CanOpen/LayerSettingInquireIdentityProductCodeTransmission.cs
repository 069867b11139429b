/*
 * Handles the product-code inquiry. The request carries command byte 0x5B on the master CAN id,
 * and the reply carries the same byte on the slave CAN id with a 32-bit product code in Byte1 to
 * Byte4. A locally started instance queues the request and completes when ProcessMessage decodes
 * the reply. An instance built by IsTransmissionStart from an observed request completes in one of
 * two ways: a reply arrives through ProcessMessage, or, after HandleTransmission, its own queued
 * reply has been sent. Values are packed and unpacked with BitConverter in host byte order.
 */
using System;
using System.Linq;
using System.Text;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingInquireIdentityProductCodeTransmission : CanOpenTransmission
    {
        public LayerSettingInquireIdentityProductCodeTransmission(
            ushort masterCobId = 0x7E5,
            ushort slaveCobId = 0x7E4,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            ProductCode = null;
            MasterCobId = masterCobId;
            SlaveCobId = slaveCobId;

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x5B,
                    Description = $"LSS Inquire Identity Product Code Transmission START (-)"
                });
        }

        private LayerSettingInquireIdentityProductCodeTransmission(
            CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public uint? ProductCode { get; private set; }

        public ushort MasterCobId { get; private set; }

        public ushort SlaveCobId { get; private set; }

        /// <summary>
        /// Set by HandleTransmission. It stops ProcessMessage from taking a reply and makes the
        /// next SendMessages complete the exchange.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        public static bool IsTransmissionStart(
            CanOpenMessage message,
            out LayerSettingInquireIdentityProductCodeTransmission transmission,
            ushort masterCobId = 0x7E5,
            ushort slaveCobId = 0x7E4)
        {
            // Only the request shape is checked; data bytes are ignored. For null or any other
            // frame it returns false with a null out value.
            if (message != null
                && message.CanId == masterCobId
                && message.Byte0 == 0x5B
                && !message.IsRemoteTransmissionRequest)
            {
                transmission = new LayerSettingInquireIdentityProductCodeTransmission(message)
                {
                    IsSelfInitiated = false,
                    MasterCobId = masterCobId,
                    SlaveCobId = slaveCobId
                };

                message.Description = $"LSS Inquire Identity Product Code Transmission START (-)";

                return true;
            }
            else
            {
                transmission = null;
                return false;
            }
        }

        public void HandleTransmission(uint productCode)
        {
            ProductCode = productCode;

            // On a little-endian host, product code 0x00012345 gives bytes 45 23 01 00, sent in
            // Byte1 to Byte4 in that order.
            var bytes = BitConverter.GetBytes(ProductCode.Value);

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = SlaveCobId,
                    Byte0 = 0x5B,
                    Byte1 = bytes.First(),
                    Byte2 = bytes.Skip(1).First(),
                    Byte3 = bytes.Skip(2).First(),
                    Byte4 = bytes.Skip(3).First(),
                    Description = $"LSS Inquire Identity Product Code Transmission END (product code: {productCode})",
                });

            IsCompleteAfterSend = true;
        }

        public override bool ProcessMessage(
            CanOpenMessage message)
        {
            // All four data bytes must be present. A reply is refused once the instance is
            // complete or has queued its own reply, so ProductCode is never overwritten by a later
            // frame.
            if (!IsComplete
                && !IsCompleteAfterSend
                && message != null
                && message.CanId == SlaveCobId
                && message.Byte0 == 0x5B
                && message.Byte1 != null
                && message.Byte2 != null
                && message.Byte3 != null
                && message.Byte4 != null
                && !message.IsRemoteTransmissionRequest)
            {
                // Reassembles the bytes in frame order, so ToUInt32 turns 45 23 01 00 back into
                // 0x00012345 when both ends share byte order.
                byte[] bytes = new byte[] { message.Byte1.Value, message.Byte2.Value, message.Byte3.Value, message.Byte4.Value };
                ProductCode = BitConverter.ToUInt32(bytes, 0);
                IsComplete = true;

                AddReceivedMessageToLog(message);

                message.Description = $"LSS Inquire Identity Product Code Transmission END (product code: {ProductCode})";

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
