/*
 * Carries the six-frame identify-remote-slave exchange, in which each frame holds one 32-bit
 * value: vendor id, product code, revision low and high, and serial low and high, tagged by
 * command bytes 0x46 to 0x4B on the master CAN id. A locally started instance fills all six values
 * in its constructor, queues all six frames and completes once SendMessages has run. An instance
 * seen on the bus is built by IsTransmissionStart from the 0x46 frame. ProcessMessage then feeds
 * it the later frames, filling the remaining values strictly in order and completing on the sixth.
 * Values are packed and unpacked with BitConverter, so bytes follow host byte order.
 */
using System;
using System.Linq;
using System.Text;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingIdentifyRemoteSlaveTransmission : CanOpenTransmission
    {
        public LayerSettingIdentifyRemoteSlaveTransmission(
            uint vendorId,
            uint productCode,
            uint revisionNumberLow,
            uint revisionNumberHigh,
            uint serialNumberLow,
            uint serialNumberHigh,
            ushort masterCobId = 0x7E5,
            Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            VendorId = vendorId;
            ProductCode = productCode;
            RevisionNumberLow = revisionNumberLow;
            RevisionNumberHigh = revisionNumberHigh;
            SerialNumberLow = serialNumberLow;
            SerialNumberHigh = serialNumberHigh;
            MasterCobId = masterCobId;

            // GetBytes returns four bytes in host order. On a little-endian host, vendor id
            // 0x12345678 becomes 78 56 34 12, so Byte1 carries the least significant byte. .Value
            // cannot fail because the property was just set from a plain uint.
            var vendorIdBytes = BitConverter.GetBytes(VendorId.Value);

            // Frames are queued from 1/6 to 6/6, and that order matters: a receiving instance of
            // this class accepts them only in that sequence.
            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x46,
                    Byte1 = vendorIdBytes.First(),
                    Byte2 = vendorIdBytes.Skip(1).First(),
                    Byte3 = vendorIdBytes.Skip(2).First(),
                    Byte4 = vendorIdBytes.Skip(3).First(),
                    Description = $"LSS Identify Remote Slave Transmission 1/6 (vendor id: {vendorId})"
                });

            var productCodeBytes = BitConverter.GetBytes(ProductCode.Value);

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x47,
                    Byte1 = productCodeBytes.First(),
                    Byte2 = productCodeBytes.Skip(1).First(),
                    Byte3 = productCodeBytes.Skip(2).First(),
                    Byte4 = productCodeBytes.Skip(3).First(),
                    Description = $"LSS Identify Remote Slave Transmission 2/6 (product code: {productCode})"
                });

            var revisionNumberLowBytes = BitConverter.GetBytes(RevisionNumberLow.Value);

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x48,
                    Byte1 = revisionNumberLowBytes.First(),
                    Byte2 = revisionNumberLowBytes.Skip(1).First(),
                    Byte3 = revisionNumberLowBytes.Skip(2).First(),
                    Byte4 = revisionNumberLowBytes.Skip(3).First(),
                    Description = $"LSS Identify Remote Slave Transmission 3/6 (revision number low: {revisionNumberLow})"
                });

            var revisionNumberHighBytes = BitConverter.GetBytes(RevisionNumberHigh.Value);

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x49,
                    Byte1 = revisionNumberHighBytes.First(),
                    Byte2 = revisionNumberHighBytes.Skip(1).First(),
                    Byte3 = revisionNumberHighBytes.Skip(2).First(),
                    Byte4 = revisionNumberHighBytes.Skip(3).First(),
                    Description = $"LSS Identify Remote Slave Transmission 4/6 (revision number high: {revisionNumberHigh})"
                });

            var serialNumberLowBytes = BitConverter.GetBytes(SerialNumberLow.Value);

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x4A,
                    Byte1 = serialNumberLowBytes.First(),
                    Byte2 = serialNumberLowBytes.Skip(1).First(),
                    Byte3 = serialNumberLowBytes.Skip(2).First(),
                    Byte4 = serialNumberLowBytes.Skip(3).First(),
                    Description = $"LSS Identify Remote Slave Transmission 5/6 (serial number low: {serialNumberLow})"
                });

            var serialNumberHighBytes = BitConverter.GetBytes(SerialNumberHigh.Value);

            AddPendingSendMessage(
                new CanOpenMessage
                {
                    CanId = MasterCobId,
                    Byte0 = 0x4B,
                    Byte1 = serialNumberHighBytes.First(),
                    Byte2 = serialNumberHighBytes.Skip(1).First(),
                    Byte3 = serialNumberHighBytes.Skip(2).First(),
                    Byte4 = serialNumberHighBytes.Skip(3).First(),
                    Description = $"LSS Identify Remote Slave Transmission 6/6 (serial number hight: {serialNumberHigh})"
                });

            // A locally started exchange expects no reply. Every value is already set, so
            // ProcessMessage falls through all its branches and returns false, and completion
            // comes only from SendMessages.
            IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Used only by IsTransmissionStart. It passes null, so an instance built from a received
        /// frame has no completion callback, and it logs that first frame as received.
        /// </summary>
        private LayerSettingIdentifyRemoteSlaveTransmission(
            CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// A null value means the matching frame has not arrived yet. ProcessMessage uses the first
        /// null property, from ProductCode on, to decide which command byte it will accept next.
        /// </summary>
        public uint? VendorId { get; private set; }

        public uint? ProductCode { get; private set; }

        public uint? RevisionNumberLow { get; private set; }

        public uint? RevisionNumberHigh { get; private set; }

        public uint? SerialNumberLow { get; private set; }

        public uint? SerialNumberHigh { get; private set; }

        public ushort MasterCobId { get; private set; }

        /// <summary>
        /// Set only by the public constructor, so a received instance never completes through
        /// SendMessages.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// Recognises only the first frame: command 0x46 on the given master id, with four data
        /// bytes, and not a remote request. Later frames go to ProcessMessage on the returned
        /// instance. For null or any other frame it returns false with a null out value.
        /// </summary>
        public static bool IsTransmissionStart(
            CanOpenMessage message,
            out LayerSettingIdentifyRemoteSlaveTransmission transmission,
            ushort masterCobId = 0x7E5)
        {
            if (message != null
                && message.CanId == masterCobId
                && message.Byte0 == 0x46
                && message.Byte1 != null
                && message.Byte2 != null
                && message.Byte3 != null
                && message.Byte4 != null
                && !message.IsRemoteTransmissionRequest)
            {
                // Rebuilds the order GetBytes produced, so ToUInt32 turns 78 56 34 12 back into
                // 0x12345678 when both ends share byte order.
                byte[] bytes = new byte[] { message.Byte1.Value, message.Byte2.Value, message.Byte3.Value, message.Byte4.Value };

                // The initializer runs after the private constructor has logged the frame.
                transmission = new LayerSettingIdentifyRemoteSlaveTransmission(message)
                {
                    IsSelfInitiated = false,
                    VendorId = BitConverter.ToUInt32(bytes, 0),
                    MasterCobId = masterCobId
                };

                message.Description = $"LSS Identify Remote Slave Transmission 1/6 (vendor id: {transmission.VendorId})";

                return true;
            }
            else
            {
                transmission = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the frame fills the next missing value. A frame for another step,
        /// a duplicate of a filled step, or a frame on another CAN id returns false and changes
        /// nothing. For example, once ProductCode is set, a second 0x47 frame reaches the
        /// RevisionNumberLow branch, fails the 0x48 test and is rejected.
        /// </summary>
        public override bool ProcessMessage(
            CanOpenMessage message)
        {
            if (IsComplete
                || message == null
                || message.CanId != MasterCobId
                || message.Byte0 == null
                || message.Byte1 == null
                || message.Byte2 == null
                || message.Byte3 == null
                || message.Byte4 == null
                || message.IsRemoteTransmissionRequest)
            {
                return false;
            }

            byte[] bytes = new byte[] { message.Byte1.Value, message.Byte2.Value, message.Byte3.Value, message.Byte4.Value };

            // The else-if chain picks the step from the first null property, so only one command
            // byte is acceptable at any moment.
            if (ProductCode == null)
            {
                if (message.Byte0 == 0x47)
                {
                    ProductCode = BitConverter.ToUInt32(bytes, 0);

                    AddReceivedMessageToLog(message);

                    message.Description = $"LSS Identify Remote Slave Transmission 2/6 (product code: {ProductCode})";

                    return true;
                }
            }
            else if (RevisionNumberLow == null)
            {
                if (message.Byte0 == 0x48)
                {
                    RevisionNumberLow = BitConverter.ToUInt32(bytes, 0);

                    AddReceivedMessageToLog(message);

                    message.Description = $"LSS Identify Remote Slave Transmission 3/6 (revision number low: {RevisionNumberLow})";

                    return true;
                }
            }
            else if (RevisionNumberHigh == null)
            {
                if (message.Byte0 == 0x49)
                {
                    RevisionNumberHigh = BitConverter.ToUInt32(bytes, 0);

                    AddReceivedMessageToLog(message);

                    message.Description = $"LSS Identify Remote Slave Transmission 4/6 (revision number high: {RevisionNumberHigh})";

                    return true;
                }
            }
            else if (SerialNumberLow == null)
            {
                if (message.Byte0 == 0x4A)
                {
                    SerialNumberLow = BitConverter.ToUInt32(bytes, 0);

                    AddReceivedMessageToLog(message);

                    message.Description = $"LSS Identify Remote Slave Transmission 5/6 (serial number low: {SerialNumberLow})";

                    return true;
                }
            }
            else if (SerialNumberHigh == null)
            {
                if (message.Byte0 == 0x4B)
                {
                    SerialNumberHigh = BitConverter.ToUInt32(bytes, 0);
                    // Only the sixth value completes a received exchange.
                    IsComplete = true;

                    AddReceivedMessageToLog(message);

                    message.Description = $"LSS Identify Remote Slave Transmission 6/6 (serial number high: {SerialNumberHigh})";

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// IsComplete is set after base.SendMessages returns, so a locally started exchange
        /// completes once its queued frames have been handed to sendAction. A received instance,
        /// with IsCompleteAfterSend false, is unaffected.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
