/*
 * Tracks what is known about one device listed by the EtherCAT master, and builds the SDO upload
 * requests that fill that knowledge in, each wrapped for the EtherCAT mailbox. A caller gets a
 * transmission from one of the CreateRead methods and sends it. The completion callback then
 * writes the decoded value, or a failure flag and abort code, back into this object and rebuilds
 * the shared log line through UpdateLogMessage. For each gated item, the value, in-progress and
 * failed flags decide whether a create call returns a new request or null, so polling issues at
 * most one read of that item at a time. The AL state read has no such gating, and a rise in AL
 * state clears the slave's own device type and holds back its re-read for two calls.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    using System;
    using System.Linq;
    using Valrolor.FieldBusCommunication.CanOpen;
    using Valrolor.FieldBusCommunication.EtherCat;

    /// <summary>
    /// One instance serves one device number. Its read results have private setters and are written
    /// only by the callbacks of the transmissions it creates, so they appear only after the caller
    /// has sent those transmissions and they have finished.
    /// </summary>
    public class EtherCatMasterDeviceConfiguration
    {
        /// <summary>
        /// Starts at DateTime.MinValue so the 30-second re-read window in
        /// CreateReadSlaveDeviceTypeTransmission is already open on the first call. It is stamped
        /// when a slave read is issued, not when that read completes.
        /// </summary>
        private DateTime LastSlaveDeviceTypeReadTimeUtc { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Copies where the device was listed from the F02n item; no reads start here, and every
        /// value stays null until a transmission completes.
        /// </summary>
        public EtherCatMasterDeviceConfiguration(F02nItemInfo f02nItemInfo, CanOpenOverEtherCatInterface fieldBusInterface, LogMessage logMessage)
        {
            // Narrowed to a byte, which wraps values above 255 in an unchecked context;
            // DeviceNumber then selects the per-device 0x8000 and 0xA000 entries.
            this.DeviceNumber = (byte)f02nItemInfo.DeviceNumber;
            this.NodeNumberIndex = f02nItemInfo.Index;
            this.NodeNumberSubIndex = f02nItemInfo.SubIndex;
            this.FieldBusInterface = fieldBusInterface;
            this.LogMessage = logMessage;
        }

        /// <summary>
        /// Keeps the low four bits of the AL state, e.g. 0x12 &amp; 0x0F = 2; bit 0x10 is tested
        /// separately by getAlStateAsString.
        /// </summary>
        private ushort Type12EtherCatALStateALMask => 0x00F;

        /// <summary>
        /// True only when node number, name, product code, AL state and device type are all known
        /// and the AL state passes IsALStateValid; vendor id, revision, serial number and mailbox
        /// sizes are not required. DeviceType waits for both the master and slave reads to settle,
        /// so this stays false until the slave read has also finished or failed.
        /// </summary>
        public bool IsMasterConfigurationValid =>
            this.NodeNumber.HasValue &&
            (this.Name != null) &&
            this.ProductCode.HasValue &&
            this.ALState.HasValue &&
            this.DeviceType.HasValue &&
            this.IsALStateValid;

        /// <summary>
        /// Uses lifted nullable operators: a null ALState gives null, and null &gt; 1 is false, so
        /// an unknown state counts as invalid. A masked value of 1 is rejected and 2 or more is
        /// accepted, e.g. 0x11 → 1 is invalid and 0x14 → 4 is valid.
        /// </summary>
        public bool IsALStateValid => (this.ALState & this.Type12EtherCatALStateALMask) > 1;

        /// <summary>
        /// Compares only the low 16 bits, e.g. 0x00050198 &amp; 0xFFFF = 0x198 = 408 passes, while
        /// 0x00050191 (401) fails. A null DeviceType gives false through the lifted comparison.
        /// </summary>
        public bool IsDeviceTypeValid => ((this.DeviceType & 0xFFFF) == 408);

        /// <summary>
        /// Set from the first four bytes of the node number response, after which
        /// CreateReadNodeNumberTransmission stops issuing reads. It is also the mailbox address of
        /// the slave device-type read and the number printed on the log line.
        /// </summary>
        public int? NodeNumber { get; private set; }

        /// <summary>
        /// Decoded by toVisibleString from the whole response, up to its first zero byte.
        /// </summary>
        public string Name { get; private set; }

        public int? VendorId { get; private set; }

        public int? ProductCode { get; private set; }

        public int? RevisionNumber { get; private set; }

        public int? SerialNumber { get; private set; }

        /// <summary>
        /// The mailbox sizes have no abort code fields, so their failures show up in neither the
        /// log text nor isError.
        /// </summary>
        public int? MailBoxOutSize { get; private set; }

        public int? MailBoxInSize { get; private set; }

        /// <summary>
        /// Device type as held by the master at subindex 4 of this device's 0x8000-range entry; it
        /// is one of the two sources merged by DeviceType.
        /// </summary>
        public int? MasterDeviceType { get; private set; }

        /// <summary>
        /// Device type read from the device itself through the mailbox. It wins over
        /// MasterDeviceType when both exist, and it is cleared whenever the AL state callback sees
        /// a rise.
        /// </summary>
        public int? SlaveDeviceType { get; private set; }

        /// <summary>
        /// Waits until each source is either known or marked failed, then prefers the slave value.
        /// </summary>
        public int? DeviceType
        {
            get
            {
                // A source counts as settled once it holds a value or its last read failed. A read
                // that has never run, or is still in flight, is not settled.
                bool masterComplete = (this.MasterDeviceType != null) || this.MasterDeviceTypeReadFailed;
                bool slaveComplete = (this.SlaveDeviceType != null) || this.SlaveDeviceTypeReadFailed;

                // Example: the master read returned a value but the slave read is still pending,
                // so null is returned rather than the master value alone.
                if (!masterComplete || !slaveComplete)
                {
                    return null;
                }

                // When both sources settled by failure, neither holds a value, so there is nothing
                // to return.
                if (this.MasterDeviceTypeReadFailed && this.SlaveDeviceTypeReadFailed)
                {
                    return null;
                }
                else
                {
                    // Slave value first: with slave 0x198 and master 0x191 the result is 0x198. If
                    // the slave read failed, its value is null and the master value is returned.
                    return this.SlaveDeviceType ?? this.MasterDeviceType;
                }
            }
        }

        /// <summary>
        /// Raw 32-bit value from the master's 0xA000-range entry. A failed read sets it to null, so
        /// the next successful read has no previous value and is not treated as a rise.
        /// </summary>
        public int? ALState { get; private set; }

        public byte DeviceNumber { get; }

        public CanOpenOverEtherCatInterface FieldBusInterface { get; }

        public LogMessage LogMessage { get; }

        /// <summary>
        /// Stamped by the completion callbacks of the master-side reads and printed, in local time,
        /// at the start of each log line. Until one of those callbacks runs it keeps its default
        /// value.
        /// </summary>
        public DateTime LastMasterCommunicationTimeStampUTC { get; set; }

        /// <summary>
        /// Within this class, only the master device-type callback stamps this.
        /// </summary>
        public DateTime LastClientCommunicationTimeStampUTC { get; set; }

        /// <summary>
        /// Set when the matching read completes with an abort or incomplete, and cleared on
        /// success. While set, that item's Create method returns null unless retry is true.
        /// </summary>
        private bool NodeNumberReadFailed { get; set; }

        private bool NameReadFailed { get; set; }

        private bool VendorIdReadFailed { get; set; }

        private bool ProductCodeReadFailed { get; set; }

        private bool RevisionNumberReadFailed { get; set; }

        private bool SerialNumberReadFailed { get; set; }

        private bool MailBoxOutSizeReadFailed { get; set; }

        private bool MailBoxInSizeReadFailed { get; set; }

        /// <summary>
        /// Counts as a settled result for DeviceType, so after a failed master read the slave value
        /// can stand alone.
        /// </summary>
        private bool MasterDeviceTypeReadFailed { get; set; }

        /// <summary>
        /// The slave read is gated by the 30-second timer instead of a retry argument. This flag
        /// also drives the " | FAIL" suffix of the log line.
        /// </summary>
        private bool SlaveDeviceTypeReadFailed { get; set; }

        /// <summary>
        /// Set just before a request is built and cleared at the start of its completion callback.
        /// While set, the Create method returns null, so no second read of the same item is queued.
        /// </summary>
        private bool NodeNumberReadIsInProgress { get; set; }

        private bool NameReadIsInProgress { get; set; }

        private bool VendorIdReadIsInProgress { get; set; }

        private bool ProductCodeReadIsInProgress { get; set; }

        private bool RevisionNumberReadIsInProgress { get; set; }

        private bool SerialNumberReadIsInProgress { get; set; }

        private bool MailBoxOutSizeReadIsInProgress { get; set; }

        private bool MailBoxInSizeReadIsInProgress { get; set; }

        private bool MasterDeviceTypeReadIsInProgress { get; set; }

        private bool SlaveDeviceTypeReadIsInProgress { get; set; }

        /// <summary>
        /// Number of further CreateReadSlaveDeviceTypeTransmission calls that must return null. The
        /// AL state callback sets it to 2 on a rise, and each call lowers it by one.
        /// </summary>
        private int ALStateSwitchCounter { get; set; } = 0;

        /// <summary>
        /// Taken from the F02n item's Index; unlike the other items, the node number's location
        /// does not depend on DeviceNumber.
        /// </summary>
        private ushort NodeNumberIndex { get; }

        /// <summary>
        /// The node number of each device sits in the 0xF02n entry and subindex that listed the
        /// device.
        /// </summary>
        private byte NodeNumberSubIndex { get; }

        /// <summary>
        /// Device n maps to entry 0x8000 + n - 1, e.g. device 3 → 0x8002. The name and the other
        /// identity fields share that entry and differ only by subindex. A DeviceNumber of 0 gives
        /// 0x7FFF, because the sum is computed as an int before the cast.
        /// </summary>
        private ushort NameIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        private byte NameSubIndex => 3;

        private ushort VendorIdIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        private byte VendorIdSubIndex => 5;

        private ushort ProductCodeIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        private byte ProductCodeSubIndex => 6;

        private ushort RevisionNumberIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        private byte RevisionNumberSubIndex => 7;

        private ushort SerialNumberIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        private byte SerialNumberSubIndex => 8;

        private ushort MailBoxOutSizeIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        /// <summary>
        /// The mailbox sizes sit at subindices 33 and 34 of the same per-device entry.
        /// </summary>
        private byte MailBoxOutSizeSubIndex => 33;

        private ushort MailBoxInSizeIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        private byte MailBoxInSizeSubIndex => 34;

        /// <summary>
        /// Same offset in the 0xA000 range, e.g. device 3 → 0xA002.
        /// </summary>
        private ushort ALStateIndex => (ushort)(0xA000 + this.DeviceNumber - 1);

        private ushort MasterDeviceTypeIndex => (ushort)(0x8000 + this.DeviceNumber - 1);

        private byte MasterDeviceTypeSubIndex => 0x4;

        private byte ALStateSubIndex => 1;

        /// <summary>
        /// Null means no abort is recorded for that item. In UpdateLogMessage each non-null code
        /// appends an abort message and raises an error flag.
        /// </summary>
        private ServiceDataObjectAbortCode NodeNumberAbortCode { get; set; }

        private ServiceDataObjectAbortCode NameAbortCode { get; set; }

        private ServiceDataObjectAbortCode VendorIdAbortCode { get; set; }

        private ServiceDataObjectAbortCode ProductCodeAbortCode { get; set; }

        private ServiceDataObjectAbortCode RevisionNumberAbortCode { get; set; }

        private ServiceDataObjectAbortCode SerialNumberAbortCode { get; set; }

        private ServiceDataObjectAbortCode MasterDeviceTypeAbortCode { get; set; }

        private ServiceDataObjectAbortCode SlaveDeviceTypeAbortCode { get; set; }

        private ServiceDataObjectAbortCode ALStateAbortCode { get; set; }

        /// <summary>
        /// Returns null when the node number is already known, a read is in flight, or the last
        /// read failed and retry is false. Otherwise it marks the read in progress and returns a
        /// new mailbox-wrapped upload. The caller must send the returned object for the callback to
        /// run and clear that flag.
        /// </summary>
        public IFieldBusTransmission CreateReadNodeNumberTransmission(bool retry)
        {
            if (this.NodeNumber.HasValue || this.NodeNumberReadIsInProgress)
            {
                return null;
            }

            if (this.NodeNumberReadFailed && !retry)
            {
                return null;
            }

            // Set before the request is built, so a second call made before this request completes
            // returns null at the first check.
            this.NodeNumberReadIsInProgress = true;

            // The inner SDO upload uses the interface's transmit and receive COB-IDs. Its callback
            // judges the outcome only from IsComplete and AbortCode.
            ServiceDataObjectUploadTransmission nodeNumberReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.NodeNumberIndex,
                    this.NodeNumberSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        // Cleared first so that both the success and failure branches leave the
                        // item free for a later call.
                        this.NodeNumberReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        // Success needs both a complete transfer and no abort code. An incomplete
                        // transfer without an abort code takes the failure branch.
                        if (x.IsComplete && ((x as ServiceDataObjectUploadTransmission).AbortCode == null))
                        {
                            this.NodeNumberReadFailed = false;

                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            // Short responses are zero-padded, so on a little-endian host the
                            // bytes 0x05 0x00 become 0x05 0x00 0x00 0x00 = 5. Any bytes past the
                            // fourth are dropped by Take(4).
                            this.NodeNumber = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                            this.NodeNumberAbortCode = null;
                        }
                        else
                        {
                            this.NodeNumberReadFailed = true;
                            this.NodeNumber = null;
                            // A failure with no abort code from the device is recorded as
                            // SdoProtocolTimedOut. The log therefore still shows an abort message,
                            // and UpdateLogMessage flags it as critical for this item.
                            this.NodeNumberAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        // Rebuilds the log on every outcome so the shared LogMessage reflects the
                        // newest state.
                        this.UpdateLogMessage();
                    })
                {
                    // Example: index 0xF020, subindex 1 and device 3 give "0xF020#01 (Node Number
                    // of #3 from Mailbox)".
                    Description = string.Format("0x{0:X4}#{1:X2} (Node Number of #{2} from Mailbox)", this.NodeNumberIndex, this.NodeNumberSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            // Addressed to the master itself (address 0), not to the device being described.
            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    nodeNumberReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Same gating as the node-number read, keyed on Name being non-null; the name comes from
        /// subindex 3 of the device's 0x8000-range entry.
        /// </summary>
        public IFieldBusTransmission CreateReadNameTransmission(bool retry)
        {
            if ((this.Name != null) || this.NameReadIsInProgress)
            {
                return null;
            }

            if (this.NameReadFailed && !retry)
            {
                return null;
            }

            this.NameReadIsInProgress = true;

            ServiceDataObjectUploadTransmission nameReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.NameIndex,
                    this.NameSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.NameReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.NameReadFailed = false;

                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            // The whole response is decoded, not just four bytes. "AB" is padded
                            // to "AB\0\0" and becomes "AB". An empty response becomes an empty but
                            // non-null name, which stops further name reads.
                            this.Name = toVisibleString(responseData.ToArray());
                            this.NameAbortCode = null;
                        }
                        else
                        {
                            this.NameReadFailed = true;
                            this.Name = null;
                            // A failure with no abort code from the device is recorded here as
                            // InvalidBlockSize, whereas the other reads record
                            // SdoProtocolTimedOut.
                            this.NameAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.InvalidBlockSize;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Name of #{2} from Mailbox)", this.NameIndex, this.NameSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    nameReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Vendor id from subindex 5, returning null under the same three conditions as the other
        /// identity reads.
        /// </summary>
        public IFieldBusTransmission CreateReadVendorIdTransmission(bool retry)
        {
            if (this.VendorId.HasValue || this.VendorIdReadIsInProgress)
            {
                return null;
            }

            if (this.VendorIdReadFailed && !retry)
            {
                return null;
            }

            this.VendorIdReadIsInProgress = true;

            ServiceDataObjectUploadTransmission productCodeReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.VendorIdIndex,
                    this.VendorIdSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.VendorIdReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.VendorIdReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            // Example: response bytes 0x9A 0x02 pad to 0x9A 0x02 0x00 0x00 and
                            // read back as 0x029A = 666 on a little-endian host.
                            this.VendorId = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                            this.VendorIdAbortCode = null;
                        }
                        else
                        {
                            // The failure flag makes later calls without retry return null, and
                            // the stored abort code turns on isError in the log.
                            this.VendorIdReadFailed = true;
                            this.VendorId = null;
                            this.VendorIdAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Vendor Id of #{2} from Mailbox)", this.VendorIdIndex, this.VendorIdSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    productCodeReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Product code from subindex 6; it is one of the values required by
        /// IsMasterConfigurationValid.
        /// </summary>
        public IFieldBusTransmission CreateReadProductCodeTransmission(bool retry)
        {
            if (this.ProductCode.HasValue || this.ProductCodeReadIsInProgress)
            {
                return null;
            }

            if (this.ProductCodeReadFailed && !retry)
            {
                return null;
            }

            this.ProductCodeReadIsInProgress = true;

            ServiceDataObjectUploadTransmission productCodeReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.ProductCodeIndex,
                    this.ProductCodeSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.ProductCodeReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.ProductCodeReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            // The field is a signed int, so a four-byte value whose top bit is set
                            // comes out negative.
                            this.ProductCode = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                            this.ProductCodeAbortCode = null;
                        }
                        else
                        {
                            this.ProductCodeReadFailed = true;
                            this.ProductCode = null;
                            this.ProductCodeAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Product Code of #{2} from Mailbox)", this.ProductCodeIndex, this.ProductCodeSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    productCodeReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Revision number from subindex 7, built and parsed the same way as the product code.
        /// </summary>
        public IFieldBusTransmission CreateReadRevisionNumberTransmission(bool retry)
        {
            if (this.RevisionNumber.HasValue || this.RevisionNumberReadIsInProgress)
            {
                return null;
            }

            if (this.RevisionNumberReadFailed && !retry)
            {
                return null;
            }

            this.RevisionNumberReadIsInProgress = true;

            ServiceDataObjectUploadTransmission revisionNumberReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.RevisionNumberIndex,
                    this.RevisionNumberSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.RevisionNumberReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.RevisionNumberReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            this.RevisionNumber = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                            this.RevisionNumberAbortCode = null;
                        }
                        else
                        {
                            this.RevisionNumberReadFailed = true;
                            this.RevisionNumber = null;
                            this.RevisionNumberAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Revision Number of #{2} from Mailbox)", this.RevisionNumberIndex, this.RevisionNumberSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    revisionNumberReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Serial number from subindex 8. It is not required by IsMasterConfigurationValid, but
        /// while it is missing UpdateLogMessage sets isError.
        /// </summary>
        public IFieldBusTransmission CreateReadSerialNumberTransmission(bool retry)
        {
            if (this.SerialNumber.HasValue || this.SerialNumberReadIsInProgress)
            {
                return null;
            }

            if (this.SerialNumberReadFailed && !retry)
            {
                return null;
            }

            this.SerialNumberReadIsInProgress = true;

            ServiceDataObjectUploadTransmission serialNumberReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.SerialNumberIndex,
                    this.SerialNumberSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.SerialNumberReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.SerialNumberReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            this.SerialNumber = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                            this.SerialNumberAbortCode = null;
                        }
                        else
                        {
                            this.SerialNumberReadFailed = true;
                            this.SerialNumber = null;
                            this.SerialNumberAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Serial Number of #{2} from Mailbox)", this.SerialNumberIndex, this.SerialNumberSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    serialNumberReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Mailbox output size from subindex 33. Unlike the identity reads it stores no abort code,
        /// so a failure only sets the failed flag and leaves the log text unchanged.
        /// </summary>
        public IFieldBusTransmission CreateReadMailBoxOutSizeTransmission(bool retry)
        {
            if (this.MailBoxOutSize.HasValue || this.MailBoxOutSizeReadIsInProgress)
            {
                return null;
            }

            if (this.MailBoxOutSizeReadFailed && !retry)
            {
                return null;
            }

            this.MailBoxOutSizeReadIsInProgress = true;

            ServiceDataObjectUploadTransmission productCodeReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.MailBoxOutSizeIndex,
                    this.MailBoxOutSizeSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.MailBoxOutSizeReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.MailBoxOutSizeReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            // No abort code is set or cleared here; UpdateLogMessage neither
                            // prints nor checks the mailbox sizes.
                            this.MailBoxOutSize = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                        }
                        else
                        {
                            this.MailBoxOutSizeReadFailed = true;
                            this.MailBoxOutSize = null;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Mailbox Out Size of #{2} from Mailbox)", this.MailBoxOutSizeIndex, this.MailBoxOutSizeSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    productCodeReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Mailbox input size from subindex 34, handled the same way as the output size.
        /// </summary>
        public IFieldBusTransmission CreateReadMailBoxInSizeTransmission(bool retry)
        {
            if (this.MailBoxInSize.HasValue || this.MailBoxInSizeReadIsInProgress)
            {
                return null;
            }

            if (this.MailBoxInSizeReadFailed && !retry)
            {
                return null;
            }

            this.MailBoxInSizeReadIsInProgress = true;

            ServiceDataObjectUploadTransmission productCodeReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.MailBoxInSizeIndex,
                    this.MailBoxInSizeSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.MailBoxInSizeReadIsInProgress = false;
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.MailBoxInSizeReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            this.MailBoxInSize = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                        }
                        else
                        {
                            this.MailBoxInSizeReadFailed = true;
                            this.MailBoxInSize = null;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Mailbox In Size of #{2} from Mailbox)", this.MailBoxInSizeIndex, this.MailBoxInSizeSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    productCodeReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Device type as recorded by the master at subindex 4 of the device's entry. Together with
        /// the slave read, it settles DeviceType.
        /// </summary>
        public IFieldBusTransmission CreateReadMasterDeviceTypeTransmission(bool retry)
        {
            if (this.MasterDeviceType.HasValue || this.MasterDeviceTypeReadIsInProgress)
            {
                return null;
            }

            if (this.MasterDeviceTypeReadFailed && !retry)
            {
                return null;
            }

            this.MasterDeviceTypeReadIsInProgress = true;

            ServiceDataObjectUploadTransmission deviceTypeReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.MasterDeviceTypeIndex,
                    this.MasterDeviceTypeSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.MasterDeviceTypeReadIsInProgress = false;
                        // This callback stamps the client timestamp rather than the master one, so
                        // this read does not move the time shown in the log.
                        this.LastClientCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.MasterDeviceTypeReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            this.MasterDeviceType = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                            this.MasterDeviceTypeAbortCode = null;
                        }
                        else
                        {
                            this.MasterDeviceTypeReadFailed = true;
                            this.MasterDeviceType = null;
                            // A failure here still settles the master side of DeviceType, which
                            // then uses the slave value if that read succeeded.
                            this.MasterDeviceTypeAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        this.UpdateLogMessage();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (Device Type of #{2} from Mailbox)", this.MasterDeviceTypeIndex, this.MasterDeviceTypeSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    deviceTypeReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Requests object 0x1000 subindex 0, which the description labels as the device type, from
        /// the device itself through the mailbox, addressed by its node number. The checks run in a
        /// fixed order. The switch counter is consumed first, so while it is positive each call
        /// returns null and counts down, even when the AL state is invalid.
        /// </summary>
        public IFieldBusTransmission CreateReadSlaveDeviceTypeTransmission()
        {
            // When switching into or out of Pre-op we need to do a separated read. (CiA 311 requirement)
            // In these cases the read is delayed for the specified settling period (for pre-op to init transition)
            // or one plc cycle (e.g. operational to Pre-op)
            if (this.ALStateSwitchCounter > 0)
            {
                // Example: after a rise the counter is 2, so the next two calls return null (2→1,
                // then 1→0) and the third may issue the read.
                this.ALStateSwitchCounter = this.ALStateSwitchCounter - 1;
                return null;
            }

            // No request is made while the masked AL state is below 2 or unknown.
            if (!this.IsALStateValid)
            {
                return null;
            }

            if (this.SlaveDeviceType.HasValue || this.SlaveDeviceTypeReadIsInProgress)
            {
                return null;
            }

            // Compares the current ticks with the last issue time plus 30 s. Because the field
            // starts at MinValue, the first check is always due.
            bool dueForSlaveDeviceTypeReRead = DateTime.UtcNow.Ticks > (this.LastSlaveDeviceTypeReadTimeUtc + TimeSpan.FromSeconds(30)).Ticks;
            // A failed read is retried at most once per 30 seconds, measured from when it was last
            // issued. A read that has not failed is not held back by the timer.
            if (this.SlaveDeviceTypeReadFailed && !dueForSlaveDeviceTypeReRead)
            {
                return null;
            }

            // The node number is the mailbox address used below, so without it no request can be
            // built. In that case the in-progress flag and the timer are left untouched.
            if (!this.NodeNumber.HasValue)
            {
                return null;
            }

            // Stamped when the request is issued, before the result is known, so the 30-second
            // window runs from the request.
            this.LastSlaveDeviceTypeReadTimeUtc = DateTime.UtcNow;
            this.SlaveDeviceTypeReadIsInProgress = true;

            ServiceDataObjectUploadTransmission deviceTypeReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    0x1000,
                    0,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.SlaveDeviceTypeReadIsInProgress = false;

                        // If an AL state rise was seen while this read was in flight, its result
                        // is dropped and the item is reset, so a value read across the state
                        // change is never kept. The log is not updated on this path.
                        if (this.ALStateSwitchCounter > 0)
                        {
                            // Invalidate any "complete" transfer that may have been overtaken by a pre-operational transmission
                            this.SlaveDeviceType = null;
                            this.SlaveDeviceTypeAbortCode = null;
                            this.SlaveDeviceTypeReadFailed = false;
                            this.SlaveDeviceTypeReadIsInProgress = false;
                            return;
                        }

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            this.SlaveDeviceTypeReadFailed = false;
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            this.SlaveDeviceType = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);
                            this.SlaveDeviceTypeAbortCode = null;
                        }
                        else
                        {
                            this.SlaveDeviceTypeReadFailed = true;
                            this.SlaveDeviceType = null;
                            this.SlaveDeviceTypeAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        // The slave read does not stamp LastMasterCommunicationTimeStampUTC, so
                        // the log keeps the time of the last master-side read.
                        this.UpdateLogMessage();
                    })
                {
                    // The timeout here is 1000 ms, twice the 500 ms used by the master-side reads.
                    Description = string.Format("0x1000#00 (devtyp of {0} from Device)", this.NodeNumber.Value),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 1000),
                };

            // Addressed to the device's node number rather than 0, which is why NodeNumber had to
            // be checked above.
            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    this.NodeNumber.Value,
                    deviceTypeReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Always returns a new request: there is no value, in-progress or failure gating, so a
        /// caller can poll it repeatedly and several can be in flight at once. The optional
        /// completeAction runs on success and on failure alike.
        /// </summary>
        public IFieldBusTransmission CreateReadALStateTransmission(Action completeAction = null)
        {
            ServiceDataObjectUploadTransmission aLStateReadTransmission =
                new ServiceDataObjectUploadTransmission(
                    127,
                    this.ALStateIndex,
                    this.ALStateSubIndex,
                    this.FieldBusInterface.CobIdConfiguration.TransmitServiceDataCobId,
                    this.FieldBusInterface.CobIdConfiguration.ReceiveServiceDataCobId,
                    x =>
                    {
                        this.LastMasterCommunicationTimeStampUTC = DateTime.UtcNow;

                        if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                        {
                            var responseData = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                            // Pad buffer to 4 bytes
                            while (responseData.Count < 4)
                            {
                                responseData.Add(0);
                            }

                            // Example: bytes 0x02 0x00 give 2, which is Pre-Operational after
                            // masking.
                            var newALState = BitConverter.ToInt32(responseData.Take(4).ToArray(), 0);

                            // We check for upward transition from init/bootstrap to pre-op through the al state bus
                            if (this.ALState.HasValue && (this.ALState.Value < 2) && (newALState >= 2))
                            {
                                // Invalidate any "complete" transfer of slave info in case we do a read transfer
                                // whilst the slave is still init/boot strap then pre-op almost simulateously
                                this.SlaveDeviceType = null;
                                this.SlaveDeviceTypeAbortCode = null;
                                this.SlaveDeviceTypeReadFailed = false;
                                // Clearing the in-progress flag lets a new slave read be created
                                // once the counter runs out. If the earlier request's callback
                                // arrives while the counter is still positive, it discards its own
                                // result.
                                this.SlaveDeviceTypeReadIsInProgress = false;

                                // Wait at least 1 plc cycle so we can get the new al state back to the client
                                this.ALStateSwitchCounter = 2;
                            }

                            // The raw value, including bit 0x10, is stored only after the test
                            // above. That test compares the full previous and new values, not
                            // masked ones, so 0x11 after 1 also counts as a rise.
                            this.ALState = newALState;

                            this.ALStateAbortCode = null;
                        }
                        else
                        {
                            // After a failure, IsALStateValid is false and slave reads stop until
                            // a later read succeeds; that later success is not treated as a rise
                            // because there is no previous value.
                            this.ALState = null;
                            this.ALStateAbortCode = (x as ServiceDataObjectUploadTransmission).AbortCode ?? ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        this.UpdateLogMessage();

                        // Runs after UpdateLogMessage, so the action sees the updated values and
                        // log.
                        completeAction?.Invoke();
                    })
                {
                    Description = string.Format("0x{0:X4}#{1:X2} (AL State of #{2} from Mailbox)", this.ALStateIndex, this.ALStateSubIndex, this.DeviceNumber),
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 500), // Spec says maximum 100ms delay.
                };

            IFieldBusTransmission transmission =
                new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                    0, // This is for requests issued to the master from the master.
                    aLStateReadTransmission,
                    1);

            return transmission;
        }

        /// <summary>
        /// Builds one text line from the current values, appends a message for each recorded abort
        /// or validity problem, and passes the text with two flags to LogMessage.UpdateMessage.
        /// Aborts on the node number and the AL state set isCriticalError. The other recorded
        /// aborts, and missing required values, set isError.
        /// </summary>
        internal void UpdateLogMessage()
        {
            // Each optional column shows the value, a "?" when only an abort code is present, or
            // nothing while the read has not finished, e.g. a Name of "AB" gives "\tAB". With no
            // node number, 1000 + DeviceNumber is printed instead, so device 3 shows "0x3EB
            // (1003)". The device type column shows the low 16 bits after "CiA".
            var message = string.Format(
                "[{0:hh:mm:ss}] 0x{1:X3} ({1}){2}{3}{4}{5}{6}{7}{8}{9}",
                this.LastMasterCommunicationTimeStampUTC.ToLocalTime(),                                                                          // 0: time
                this.NodeNumber ?? (1000 + this.DeviceNumber),                                                                                 // 1: node number
                this.Name != null ? "\t" + this.Name : this.NameAbortCode != null ? "\t?" : string.Empty,                             // 2: name
                this.VendorId != null ? ", " + string.Format("{0}", this.VendorId) : this.VendorIdAbortCode != null ? ", ?" : string.Empty,                                            //3:vendor id
                this.ProductCode != null ? "/" + string.Format("{0}", this.ProductCode) : this.ProductCodeAbortCode != null ? "/?" : string.Empty,     // 4: product code
                this.RevisionNumber != null ? "/" + string.Format("{0}", this.RevisionNumber) : this.RevisionNumberAbortCode != null ? "/?" : string.Empty, // 5: revision number
                this.SerialNumber != null ? "/" + string.Format("{0}", this.SerialNumber) : this.SerialNumberAbortCode != null ? "/?" : string.Empty,   // 6: Serial number
                this.ALState != null ? ", " + this.getAlStateAsString() : this.ALStateAbortCode != null ? ", ?" : string.Empty,                  // 7: al state value
                this.DeviceType != null ? ", CiA" + (this.DeviceType & 0xFFFF) : this.MasterDeviceTypeAbortCode != null ? ", ?" : string.Empty,  // 8: master device type
                !this.SlaveDeviceTypeReadFailed ? (this.SlaveDeviceType == null ? string.Empty : " | OK") : " | FAIL");                         // 9: error indicator for slave device type

            // The mailbox sizes are not part of this check, so their absence never marks the line
            // as an error.
            var isError = (this.NodeNumber == null) ||
                          (this.Name == null) ||
                          (this.VendorId == null) ||
                          (this.ProductCode == null) ||
                          (this.RevisionNumber == null) ||
                          (this.SerialNumber == null) ||
                          (this.ALState == null) ||
                          (this.DeviceType == null);

            bool isCriticalError = false;

            // A node number abort is critical. isError is already true here, because the failed
            // read left NodeNumber null.
            if (this.NodeNumberAbortCode != null)
            {
                isCriticalError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.NodeNumberIndex,
                    this.NodeNumberSubIndex,
                    this.NodeNumberAbortCode);
            }

            if (this.NameAbortCode != null)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.NameIndex,
                    this.NameSubIndex,
                    this.NameAbortCode);
            }

            if (this.VendorIdAbortCode != null)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.VendorIdIndex,
                    this.VendorIdSubIndex,
                    this.VendorIdAbortCode);
            }

            if (this.ProductCodeAbortCode != null)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.ProductCodeIndex,
                    this.ProductCodeSubIndex,
                    this.ProductCodeAbortCode);
            }

            if (this.RevisionNumberAbortCode != null)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.RevisionNumberIndex,
                    this.RevisionNumberSubIndex,
                    this.RevisionNumberAbortCode);
            }

            if (this.SerialNumberAbortCode != null)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.SerialNumberIndex,
                    this.SerialNumberSubIndex,
                    this.SerialNumberAbortCode);
            }

            // An AL state abort is critical. The validity message in the else branch is used only
            // when a state was read and its masked value is below 2.
            if (this.ALStateAbortCode != null)
            {
                isCriticalError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.ALStateIndex,
                    this.ALStateSubIndex,
                    this.ALStateAbortCode);
            }
            else if ((this.ALState != null) && !this.IsALStateValid)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_ALStateErrorMessage);
            }

            // A master device-type abort takes precedence. Otherwise, a device type whose low 16
            // bits are not 408 is reported only while the AL state is valid.
            if (this.MasterDeviceTypeAbortCode != null)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_SDOAbortMessage,
                    this.MasterDeviceTypeIndex,
                    this.MasterDeviceTypeSubIndex,
                    this.MasterDeviceTypeAbortCode);
            }
            else if ((this.DeviceType != null) && !this.IsDeviceTypeValid && this.IsALStateValid)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_DeviceTypeErrorMessage);
            }

            // Slave detection errors are reported only while the AL state is valid, so an abort
            // recorded earlier is not shown once the masked state falls below 2.
            if ((this.SlaveDeviceTypeAbortCode != null) && this.IsALStateValid)
            {
                isError = true;
                message += string.Format(
                    Properties.Resources.EtherCatMasterDeviceConfiguration_DeviceDetectionError,
                    this.SlaveDeviceTypeAbortCode);
            }

            // Passes the full text and both flags in one call, so LogMessage receives each rebuilt
            // line whole.
            this.LogMessage.UpdateMessage(message, isError, isCriticalError);
        }

        /// <summary>
        /// Formats the AL state for the log. A masked value of 1, 2, 3, 4 or 8 gets a name; any
        /// other value prints as its number followed by " ?". Bit 0x10 adds a transition note to
        /// named states.
        /// </summary>
        private string getAlStateAsString()
        {
            var returnValue = string.Empty;

            //// Transition to error at least partially successfully happened
            if ((this.ALState & 0x0010) != 0)
            {
                // Example: 0x14 sets this suffix and masks to 4, giving "4 Safe-Operational (state
                // transition not successful)".
                returnValue = " (state transition not successful)";
            }

            switch (this.ALState & (int)this.Type12EtherCatALStateALMask)
            {
                case 0x1: return "1 Init" + returnValue;
                case 0x2: return "2 Pre-Operational" + returnValue;
                case 0x3: return "3 Bootstrap" + returnValue;
                case 0x4: return "4 Safe-Operational" + returnValue;
                case 0x8: return "8 Operational" + returnValue;
            }

            // Unnamed values drop the 0x10 note, e.g. 0x15 masks to 5 and prints "5 ?".
            return (this.ALState & (int)this.Type12EtherCatALStateALMask).ToString() + " ?";
        }

        /// <summary>
        /// Maps each byte to the char with the same code (0 to 255) and cuts the text at the first
        /// zero. This removes the zero padding added by the name callback and anything after a
        /// terminator; when no zero is present, the whole text is kept.
        /// </summary>
        private static string toVisibleString(System.Collections.Generic.IList<byte> bytes)
        {
            var result = bytes.Aggregate(string.Empty, (current, b) => current + Convert.ToChar(b));
            var endPosition = result.IndexOf("\0", StringComparison.Ordinal);
            if (endPosition >= 0)
            {
                result = result.Substring(0, endPosition);
            }

            return result;
        }
    }
}
