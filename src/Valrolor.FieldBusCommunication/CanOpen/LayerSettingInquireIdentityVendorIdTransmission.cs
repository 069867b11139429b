/*
 * Exchanges an LSS vendor-id inquiry as either requester or responder. A transmission made by the
 * public constructor queues the request on the master identifier, and ProcessMessage later decodes
 * the slave's four-byte reply into VendorId. A transmission returned by IsTransmissionStart
 * answers a received request instead: HandleTransmission queues the reply, and the next
 * SendMessages call completes it. The private IsCompleteAfterSend flag ties HandleTransmission,
 * ProcessMessage and SendMessages together on the responder path.
 */
using System;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingInquireIdentityVendorIdTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Queues a request whose only payload is command byte 0x5a, sent on masterCobId.
        /// </summary>
        public LayerSettingInquireIdentityVendorIdTransmission(ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4, Action<ICanOpenTransmission> completeAction = null) : base(completeAction)
        {
            MasterCobId = masterCobId;
            SlaveCobId = slaveCobId;
            
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x5a,
                Description = $"LSS Inquire Identity Vendor Id Transmission START (-)",
            });
        }

        /// <summary>
        /// Called only from IsTransmissionStart. The frame is logged while the identifiers still
        /// hold their defaults, because the initializer sets them afterwards.
        /// </summary>
        private LayerSettingInquireIdentityVendorIdTransmission(CanOpenMessage message) : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Null until a reply arrives or HandleTransmission records the value being sent.
        /// </summary>
        public uint? VendorId { get; private set; }

        public ushort MasterCobId { get; private set; }

        public ushort SlaveCobId { get; private set; }


        #region Internal logic

        /// <summary>
        /// Marks the responder path. ProcessMessage then ignores every frame, and SendMessages
        /// finishes the transmission.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// Returns true only for a non-remote frame on masterCobId with first byte 0x5a. The new
        /// transmission is marked as not self-initiated, and the message's description is replaced.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingInquireIdentityVendorIdTransmission transmission, ushort masterCobId = 0x7e5, ushort slaveCobId = 0x7e4)
        {
            if (message == null || message.CanId != masterCobId || message.Byte0 != 0x5a || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            transmission = new LayerSettingInquireIdentityVendorIdTransmission(message)
            {
                IsSelfInitiated = false,
                MasterCobId = masterCobId,
                SlaveCobId = slaveCobId,
            };
            message.Description = $"LSS Inquire Identity Vendor Id Transmission START (-)";
            return true;
        }

        /// <summary>
        /// BitConverter splits the number in host byte order. On little-endian hardware 0x00000123
        /// becomes 23 01 00 00 in Byte1 to Byte4.
        /// </summary>
        public void HandleTransmission(uint vendorId)
        {
            VendorId = vendorId;

            var bytes = BitConverter.GetBytes(VendorId.Value);

            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = SlaveCobId,
                Byte0 = 0x5a,
                Byte1 = bytes.First(),
                Byte2 = bytes.Skip(1).First(),
                Byte3 = bytes.Skip(2).First(),
                Byte4 = bytes.Skip(3).First(),
                Description = $"LSS Inquire Identity Vendor Id Transmission END (serial number: {vendorId})",
            });

            IsCompleteAfterSend = true;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            // Rejects null, remote, foreign-identifier and wrong-command frames, frames missing
            // any of Byte1 to Byte4, and every frame once the transmission is complete or
            // answering.
            if (IsComplete || IsCompleteAfterSend || message == null || message.CanId != SlaveCobId || message.Byte0 != 0x5a || message.Byte1 == null || message.Byte2 == null ||
                message.Byte3 == null || message.Byte4 == null || message.IsRemoteTransmissionRequest)
            {
                return false;
            }

            // Uses the same byte order as HandleTransmission, so the requester decodes what a
            // same-order responder encoded.
            var bytes = new byte[]
            {
                (byte)message.Byte1,
                (byte)message.Byte2,
                (byte)message.Byte3,
                (byte)message.Byte4,
            };

            VendorId = BitConverter.ToUInt32(bytes, 0);

            IsComplete = true;

            AddReceivedMessageToLog(message);

            message.Description = $"LSS Inquire Identity Vendor Id Transmission END (serial number: {VendorId})";
            
            return true;
        }


        /// <summary>
        /// Waiting for the base call means a responder is not complete until its queued reply has
        /// passed through sending.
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
