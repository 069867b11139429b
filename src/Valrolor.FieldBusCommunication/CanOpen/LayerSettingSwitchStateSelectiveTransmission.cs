/*
 * Models the layer setting services switch-state-selective exchange. Four master frames on
 * MasterCobId carry the vendor id, product code, revision number and serial number under command
 * bytes 0x40 to 0x43, and a slave answers with 0x44 on SlaveCobId. The public constructor queues
 * all four frames, so that instance ends when ProcessMessage sees the 0x44 reply. A received 0x40
 * frame goes through IsTransmissionStart, which builds an observing instance, and ProcessMessage
 * then fills the other three values strictly in order. If HandleTransmission is called before the
 * 0x43 frame arrives, the instance can answer with 0x44 itself when all four values match, and
 * SendMessages marks it complete once that reply has gone out.
 */
using System;
using System.Linq;
using System.Text;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class LayerSettingSwitchStateSelectiveTransmission : CanOpenTransmission
    {
        /// <summary>
        /// The four frames are queued in the order 0x40, 0x41, 0x42, 0x43. This constructor sets
        /// all four value properties, so ProcessMessage finds no null step for later master frames
        /// on this instance and reacts only to the slave's 0x44.
        /// </summary>
        public LayerSettingSwitchStateSelectiveTransmission(uint vendorId, uint productCode, uint revisionNumber, uint serialNumber, UInt16 masterCobId = 0x7e5, UInt16 slaveCobId = 0x7e4, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            VendorId = vendorId;
            ProductCode = productCode;
            RevisionNumber = revisionNumber;
            SerialNumber = serialNumber;
            MasterCobId = masterCobId;
            SlaveCobId = slaveCobId;

            // BitConverter splits each value in the machine's byte order, which is little-endian
            // on common hardware, and Byte1 takes the first byte. On such hardware a vendor id of
            // 0x12345678 is sent as 78 56 34 12.
            var vendorIdByteList = BitConverter.GetBytes(VendorId.Value);
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x40,
                Byte1 = vendorIdByteList.First(),
                Byte2 = vendorIdByteList.Skip(1).First(),
                Byte3 = vendorIdByteList.Skip(2).First(),
                Byte4 = vendorIdByteList.Skip(3).First(),
                Description = $"LSS Switch State Selective Transmission 1/4 (vendor id: {vendorId})",
            });

            var productCodeByteList = BitConverter.GetBytes(ProductCode.Value);
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x41,
                Byte1 = productCodeByteList.First(),
                Byte2 = productCodeByteList.Skip(1).First(),
                Byte3 = productCodeByteList.Skip(2).First(),
                Byte4 = productCodeByteList.Skip(3).First(),
                Description = $"LSS Switch State Selective Transmission 2/4 (product code: {productCode})",
            });

            var revisionNumberByteList = BitConverter.GetBytes(RevisionNumber.Value);
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x42,
                Byte1 = revisionNumberByteList.First(),
                Byte2 = revisionNumberByteList.Skip(1).First(),
                Byte3 = revisionNumberByteList.Skip(2).First(),
                Byte4 = revisionNumberByteList.Skip(3).First(),
                Description = $"LSS Switch State Selective Transmission 3/4 (revision number: {revisionNumber})",
            });

            var serialNumberByteList = BitConverter.GetBytes(SerialNumber.Value);
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = MasterCobId,
                Byte0 = 0x43,
                Byte1 = serialNumberByteList.First(),
                Byte2 = serialNumberByteList.Skip(1).First(),
                Byte3 = serialNumberByteList.Skip(2).First(),
                Byte4 = serialNumberByteList.Skip(3).First(),
                Description = $"LSS Switch State Selective Transmission 4/4 (serial number: {serialNumber})",
            });
        }

        /// <summary>
        /// Used only by IsTransmissionStart. It logs the triggering 0x40 frame as the first
        /// received message and leaves the values to be filled afterwards.
        /// </summary>
        private LayerSettingSwitchStateSelectiveTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// On an observing instance these stay null until their frame is parsed. ProcessMessage
        /// uses the first one still null to decide which command byte it expects next.
        /// </summary>
        public uint? VendorId { get; private set; }

        public uint? ProductCode { get; private set; }

        public uint? RevisionNumber { get; private set; }

        public uint? SerialNumber { get; private set; }

        public UInt16 MasterCobId { get; private set; }

        public UInt16 SlaveCobId { get; private set; }

        /// <summary>
        /// Set by HandleTransmission. Without it, a completed 0x43 frame is only logged and no 0x44
        /// reply is queued.
        /// </summary>
        bool SendResponse { get; set; }

        /// <summary>
        /// The received values must equal all four of these before the reply is queued. A single
        /// mismatch leaves the instance open until a 0x44 arrives on SlaveCobId.
        /// </summary>
        uint ExpectedVendorId { get; set; }

        uint ExpectedProductCode { get; set; }

        uint ExpectedRevisionNumber { get; set; }

        uint ExpectedSerialNumber { get; set; }

        /// <summary>
        /// Set when the 0x44 reply is queued. It blocks ProcessMessage from taking more frames and
        /// makes the next SendMessages call set IsComplete.
        /// </summary>
        bool IsCompleteAfterSend { get; set; }

        /// <summary>
        /// Recognises only the opening frame: Byte0 0x40 on masterCobId, with Byte1 to Byte4
        /// present and no remote request. Any other frame, including null, yields false and a null
        /// transmission. The cob ids passed here are stored on the new instance, and later
        /// ProcessMessage calls match against them.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingSwitchStateSelectiveTransmission transmission, UInt16 masterCobId = 0x7e5, UInt16 slaveCobId = 0x7e4)
        {
            if ((message != null)
                && (message.CanId == masterCobId)
                && (message.Byte0 == 0x40)
                && (message.Byte1 != null)
                && (message.Byte2 != null)
                && (message.Byte3 != null)
                && (message.Byte4 != null)
                && (message.IsRemoteTransmissionRequest == false))
            {
                transmission = new LayerSettingSwitchStateSelectiveTransmission(message)
                {
                    IsSelfInitiated = false,
                };
                byte[] vendorIdByteList = new byte[4];
                vendorIdByteList[0] = message.Byte1.Value;
                vendorIdByteList[1] = message.Byte2.Value;
                vendorIdByteList[2] = message.Byte3.Value;
                vendorIdByteList[3] = message.Byte4.Value;
                // Rebuilds the vendor id in the same BitConverter byte order that the public
                // constructor uses to split it.
                transmission.VendorId = BitConverter.ToUInt32(vendorIdByteList, 0);

                transmission.MasterCobId = masterCobId;
                transmission.SlaveCobId = slaveCobId;
                // The description is written onto the caller's message object.
                message.Description = $"LSS Switch State Selective Transmission 1/4 (vendor id: {transmission.VendorId})";
                return true;
            }
            transmission = null;
            return false;
        }

        /// <summary>
        /// The comparison runs only when the 0x43 frame is processed. A call made after that point
        /// has no effect on this exchange.
        /// </summary>
        public void HandleTransmission(uint vendorId, uint productCode, uint revisionNumber, uint serialNumber)
        {
            ExpectedVendorId = vendorId;
            ExpectedProductCode = productCode;
            ExpectedRevisionNumber = revisionNumber;
            ExpectedSerialNumber = serialNumber;
            SendResponse = true;
        }

        /// <summary>
        /// Returns true only when the frame was taken into this exchange. Master frames are
        /// accepted one step at a time: while ProductCode is null only 0x41 counts, then only 0x42,
        /// then only 0x43. A repeated or out-of-order frame therefore returns false and changes
        /// nothing.
        /// </summary>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            if ((IsComplete == false)
                && (IsCompleteAfterSend == false)
                && (message != null)
                && (message.Byte0 != null)
                && (message.IsRemoteTransmissionRequest == false))
            {
                if (message.CanId == MasterCobId)
                {
                    // Every master step carries a full 32-bit value, so a frame missing any data
                    // byte is rejected before its command byte is checked.
                    if ((message.Byte1 == null)
                        || (message.Byte2 == null)
                        || (message.Byte3 == null)
                        || (message.Byte4 == null))
                    {
                        return false;
                    }

                    if (ProductCode == null)
                    {
                        if (message.Byte0 == 0x41)
                        {
                            var productCodeByteList = new byte[4];
                            productCodeByteList[0] = message.Byte1.Value;
                            productCodeByteList[1] = message.Byte2.Value;
                            productCodeByteList[2] = message.Byte3.Value;
                            productCodeByteList[3] = message.Byte4.Value;
                            ProductCode = BitConverter.ToUInt32(productCodeByteList, 0);

                            AddReceivedMessageToLog(message);
                            message.Description = $"LSS Switch State Selective Transmission 2/4 (product code: {ProductCode})";
                            return true;
                        }
                    }
                    else if (RevisionNumber == null)
                    {
                        if (message.Byte0 == 0x42)
                        {
                            var revisionNumberByteList = new byte[4];
                            revisionNumberByteList[0] = message.Byte1.Value;
                            revisionNumberByteList[1] = message.Byte2.Value;
                            revisionNumberByteList[2] = message.Byte3.Value;
                            revisionNumberByteList[3] = message.Byte4.Value;
                            RevisionNumber = BitConverter.ToUInt32(revisionNumberByteList, 0);

                            AddReceivedMessageToLog(message);
                            message.Description = $"LSS Switch State Selective Transmission 3/4 (revision number: {RevisionNumber})";
                            return true;
                        }
                    }
                    else if (SerialNumber == null)
                    {
                        if (message.Byte0 == 0x43)
                        {
                            var serialNumberByteList = new byte[4];
                            serialNumberByteList[0] = message.Byte1.Value;
                            serialNumberByteList[1] = message.Byte2.Value;
                            serialNumberByteList[2] = message.Byte3.Value;
                            serialNumberByteList[3] = message.Byte4.Value;
                            SerialNumber = BitConverter.ToUInt32(serialNumberByteList, 0);
                            // The reply goes on SlaveCobId and carries only Byte0 0x44. The
                            // received frame is logged and described whether or not a reply was
                            // queued.
                            if (SendResponse)
                            {
                                if ((VendorId == ExpectedVendorId) && (ProductCode == ExpectedProductCode) && (RevisionNumber == ExpectedRevisionNumber) && (SerialNumber == ExpectedSerialNumber))
                                {
                                    AddPendingSendMessage(new CanOpenMessage
                                    {
                                        CanId = SlaveCobId,
                                        Byte0 = 0x44,
                                        Description = $"LSS Switch State Selective Transmission END (-)",
                                    });
                                    IsCompleteAfterSend = true;
                                }
                            }

                            AddReceivedMessageToLog(message);
                            message.Description = $"LSS Switch State Selective Transmission 4/4 (serial number: {SerialNumber})";
                            return true;
                        }
                    }
                }
                else if (message.CanId == SlaveCobId)
                {
                    // Ends the exchange for both kinds of instance. The constructor's instance
                    // reaches this point when the slave answers, and an observing one when any
                    // node answers after all four values are known.
                    if ((VendorId != null) && (ProductCode != null) && (RevisionNumber != null) && (SerialNumber != null) && (message.Byte0 == 0x44))
                    {
                        IsComplete = true;
                        AddReceivedMessageToLog(message);
                        message.Description = $"LSS Switch State Selective Transmission END (-)";
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// IsComplete is raised after the base send so the queued 0x44 reply is handed out first.
        /// If no reply was queued, the state stays unchanged.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            if (IsCompleteAfterSend)
            {
                IsComplete = true;
            }
        }
    }
}
