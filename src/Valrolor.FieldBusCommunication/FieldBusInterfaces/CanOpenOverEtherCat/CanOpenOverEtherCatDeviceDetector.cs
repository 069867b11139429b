/*
 * Finds CANopen-over-EtherCAT devices by asking the EtherCAT master, node 0x7F, how many devices
 * it knows. It reads the block objects 0xF020 onward through chained SDO uploads, then keeps a
 * list of per-device master configurations in step with the result. Each finished count queues
 * static-info reads and AL-state reads for every configuration, and then adds or removes field-bus
 * devices to match the valid configurations. Periodic monitoring repeats only the AL-state reads.
 * A transmission-received callback stamps the matching device with its latest completed
 * transmission. Shared lists are copied under their SyncRoot locks and worked on outside them.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    using Valrolor.FieldBusCommunication.CanOpen;
    using Valrolor.FieldBusCommunication.EtherCat;
    using Valrolor.FieldBusCommunication.Properties;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class CanOpenOverEtherCatDeviceDetector : FieldBusDeviceDetector
    {
        #region Private Fields

        /// <summary>
        /// Lock object for the transmission-received callback, so that the callback's device
        /// updates never run in parallel with each other.
        /// </summary>
        private readonly string _transmissionReceivedLock = $"{nameof(Valrolor)}.{nameof(FieldBusCommunication)}.{nameof(FieldBusInterfaces)}.{nameof(CanOpenOverEtherCat)}.{nameof(CanOpenOverEtherCatDeviceDetector)}.TransmissionReceived";

        #endregion

        #region Constructors

        public CanOpenOverEtherCatDeviceDetector(CanOpenOverEtherCatInterface canOpenOverEtherCatInterface) :
            base(canOpenOverEtherCatInterface)
        {
            if (canOpenOverEtherCatInterface == null)
            {
                throw new ArgumentNullException(nameof(canOpenOverEtherCatInterface));
            }

            var interfaceParent = FieldBusInterface;
            // Runs for every transmission the interface reports and keeps each device's
            // last-communication time and last transmission current.
            interfaceParent.RegisterTransmissionReceivedAction<IFieldBusTransmission>(x =>
            {
                lock (_transmissionReceivedLock)
                {
                    // Incomplete or timed-out transmissions say nothing about a live device, so
                    // they leave the timestamps untouched.
                    if (!x.IsComplete ||
                        x.IsTimedOut)
                    {
                        return;
                    }

                    if (x.InvolvedAddress.HasValue &&
                        x.InvolvedAddress > 0)
                    {
                        IList<CanOpenOverEtherCatDevice> devices;
                        // The device list is copied while the collection lock is held, so the
                        // property updates below run without holding that lock.
                        lock (interfaceParent.FieldBusDevices.SyncRoot)
                        {
                            devices = interfaceParent.FieldBusDevices.OfType<CanOpenOverEtherCatDevice>().ToList();
                        }

                        // Only the first device with the matching address is updated, so duplicate
                        // addresses get no timestamp past the first one.
                        devices.Where(y => y.Address == x.InvolvedAddress.Value).Take(1).ToList().ForEach(y => y.LastCommunicationTimeStamp = DateTime.UtcNow);
                        devices.Where(y => y.Address == x.InvolvedAddress.Value).Take(1).ToList().ForEach(y => y.LastTransmission = x);
                    }
                }
            });
        }

        #endregion

        #region Public Properties

        protected override FieldBusScanMode DefaultScanMode => FieldBusScanMode.CombinedNmtSdoScanMode;

        public override IList<FieldBusScanMode> AvailableScanModes => new List<FieldBusScanMode> { FieldBusScanMode.None, FieldBusScanMode.CombinedNmtSdoScanMode };

        #endregion

        #region Private Properties

        /// <summary>
        /// Monitoring, which covers the AL-state reads and device synchronization, runs every
        /// second.
        /// </summary>
        protected override TimeSpan MonitorFrequency { get; } = new TimeSpan(0, 0, 0, 0, 1000);

        /// <summary>
        /// Detection polls every second until at least one master configuration exists, then every
        /// five seconds.
        /// </summary>
        protected override TimeSpan DetectionFrequency
        {
            get
            {
                if (!this.MasterDeviceConfigurations.Any())
                {
                    return new TimeSpan(0, 0, 0, 0, 1000);
                }
                else
                {
                    return new TimeSpan(0, 0, 0, 0, 5000);
                }
            }
        }

        /// <summary>
        /// Created once per communication session and updated in place with each count result;
        /// OnStopCommunication resets it so the next session adds a new entry.
        /// </summary>
        private LogMessage NumberOfDevicesLogMessage { get; set; }

        /// <summary>
        /// Kept in ascending DeviceNumber order because entries are only appended in info order;
        /// OnNumberOfDevicesReadFinished relies on that order when it takes the last entry as the
        /// highest number.
        /// </summary>
        internal List<EtherCatMasterDeviceConfiguration> MasterDeviceConfigurations { get; } = new List<EtherCatMasterDeviceConfiguration>();

        #endregion

        #region Public Methods

        public override void ExecuteManualDeviceDetection(object address, TimeSpan? timeout = default)
        {
            // We don't need manual device detection for CanOpenOverEtherCatInterface
        }

        #endregion

        #region Protected Methods

        protected override void ExecuteDeviceDetection(Func<bool> executeAction = default)
        {
            // An executeAction that returns false skips this cycle entirely, including the sleep.
            if (executeAction != default &&
                !executeAction())
            {
                return;
            }

            if (this.NumberOfDevicesLogMessage == default)
            {
                this.NumberOfDevicesLogMessage = new LogMessage(string.Format(Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_00ParameterMessage, DateTime.Now.ToLongTimeString()));
                (this.FieldBusInterface as CanOpenOverEtherCatInterface)?.LogMessages.Add(this.NumberOfDevicesLogMessage);
            }

            if (this.ScanMode == FieldBusScanMode.CombinedNmtSdoScanMode)
            {
                var infos = new List<F02nItemInfo>();
                // Starts the read chain at block 0, index 0xF020, with an empty list; the rest of
                // the chain runs in transmission callbacks, not on this thread.
                this.ReadNumberOfDevices(0, infos);
            }

            // Blocks the detection thread for one second after queuing the first read.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Reads subindex 0 of block object 0xF020+blockIndex from node 0x7F and appends one info
        /// per counted device, with device numbers running across blocks. Each non-empty block
        /// triggers a read of the next block, so the chain ends at the first empty block, at
        /// 0xF02F, or at an abort. In every case it ends in one OnNumberOfDevicesReadFinished call.
        /// </summary>
        private void ReadNumberOfDevices(int blockIndex, List<F02nItemInfo> infos)
        {
            var index = (ushort)(0xF020 + blockIndex);
            this.FieldBusInterface.Add(new ServiceDataObjectUploadOverEtherCatMailboxTransmission(0,
                new ServiceDataObjectUploadTransmission(
                    0x7F,
                    index,
                    0x00,
                    (this.FieldBusInterface as CanOpenOverEtherCatInterface).CobIdConfiguration.TransmitServiceDataCobId,
                    (this.FieldBusInterface as CanOpenOverEtherCatInterface).CobIdConfiguration.ReceiveServiceDataCobId,
                    (x) =>
                    {
                        var abortCode = (x as ServiceDataObjectUploadTransmission).AbortCode;
                        // A transmission that ended without an abort code but is not complete is
                        // treated as an SDO timeout, so it goes down the failure path.
                        if (abortCode == default &&
                            !x.IsComplete)
                        {
                            abortCode = ServiceDataObjectAbortCode.SdoProtocolTimedOut;
                        }

                        if (abortCode == null)
                        {
                            var data = (x as ServiceDataObjectUploadTransmission).Data.ToList();
                            // Short responses are zero-padded to four bytes so that
                            // BitConverter.ToUInt32 can always read a full value.
                            while (data.Count < 4)
                            {
                                data.Add(0x0);
                            }

                            // The count is capped at 255, because a subindex is a byte and the
                            // loop below casts it.
                            var numberOfDevices = (int)Math.Min(BitConverter.ToUInt32(data.Take(4).ToArray(), 0), byte.MaxValue);
                            var numberOfDevicesInCurrentDescription = infos.Count;
                            // Example: 0xF020 reports 3, giving device numbers 1 to 3 at
                            // subindexes 1 to 3. 0xF021 then reports 2, giving device numbers 4
                            // and 5 at subindexes 1 and 2.
                            for (var subIndex = 1; subIndex <= numberOfDevices; subIndex++)
                            {
                                numberOfDevicesInCurrentDescription++;
                                infos.Add(new F02nItemInfo
                                {
                                    DeviceNumber = numberOfDevicesInCurrentDescription,
                                    Index = index,
                                    SubIndex = (byte)subIndex,
                                });
                            }

                            // Continues with the next block only while the current one held
                            // devices and the index is below 0xF02F, so at most 16 blocks are
                            // read.
                            if (numberOfDevices > 0 &&
                                index < 0xF02F)
                            {
                                this.ReadNumberOfDevices(blockIndex + 1, infos);
                            }
                            else
                            {
                                this.OnNumberOfDevicesReadFinished(default, infos);
                            }

                            return;
                        }

                        // A missing object or subindex is taken as the end of the block list, so
                        // the infos collected so far count as a success.
                        if (new[]
                            {
                                ServiceDataObjectAbortCode.ObjectDoesNotExistError,
                                ServiceDataObjectAbortCode.SubIndexDoesNotExistError,
                            }.Contains(abortCode))
                        {
                            abortCode = default;
                        }

                        // Any other abort code, including the timeout set above, reports failure,
                        // and OnNumberOfDevicesReadFinished discards every configuration.
                        this.OnNumberOfDevicesReadFinished(abortCode, infos);
                    }) { Description = $"0x{index:X4}#00 (Number of Devices from Mailbox)", TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 1000) }, 1));
        }

        /// <summary>
        /// On success, trims configurations whose device number exceeds the new total and appends
        /// configurations for infos beyond the current highest number. On failure, drops all of
        /// them. Either way it then queues static-info and AL-state reads.
        /// </summary>
        private void OnNumberOfDevicesReadFinished(ServiceDataObjectAbortCode abortCode, List<F02nItemInfo> infos)
        {
            var interfaceParent = (CanOpenOverEtherCatInterface)this.FieldBusInterface;
            if (abortCode == default)
            {
                var numberOfDevices = infos.Count;
                this.NumberOfDevicesLogMessage?.UpdateMessage(string.Format(Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_00ParameterSuccessMessage, numberOfDevices, DateTime.Now.ToLongTimeString()));
                lock (((ICollection)this.MasterDeviceConfigurations).SyncRoot)
                {
                    // This query is lazy, so it is turned into lists before removal to avoid
                    // changing the list while it is enumerated.
                    var itemsToDelete = this.MasterDeviceConfigurations.Where(y => y.DeviceNumber > numberOfDevices);
                    itemsToDelete.Select(y => y.LogMessage).ToList().ForEach(y => interfaceParent.LogMessages.Remove(y));
                    itemsToDelete.ToList().ForEach(y => this.MasterDeviceConfigurations.Remove(y));

                    var newItems = new List<F02nItemInfo>();
                    // The last entry is the highest device number because of append order, and it
                    // is zero when the list is empty. Example: existing 1 to 5 and a new count of
                    // 7 adds 6 and 7, while a new count of 3 deletes 4 and 5 and adds nothing.
                    var maxDeviceNumber = this.MasterDeviceConfigurations.Select(y => y.DeviceNumber).LastOrDefault();
                    foreach (var info in infos)
                    {
                        if (info.DeviceNumber > maxDeviceNumber)
                        {
                            newItems.Add(info);
                        }
                    }

                    foreach (var newItem in newItems)
                    {
                        var nodeNameLogMessage = new LogMessage(string.Format(Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_XXParameterMessage, newItem.Index, newItem.DeviceNumber, DateTime.Now.ToLongTimeString()));
                        interfaceParent.LogMessages.Add(nodeNameLogMessage);
                        this.MasterDeviceConfigurations.Add(new EtherCatMasterDeviceConfiguration(newItem, interfaceParent, nodeNameLogMessage));
                    }
                }
            }
            else
            {
                // The failure text is flagged through the third argument, and every configuration
                // is removed together with its log message, so synchronizeDevices will then remove
                // all devices.
                this.NumberOfDevicesLogMessage?.UpdateMessage(string.Format(Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_00ParameterFailMessage, abortCode, DateTime.Now.ToLongTimeString()), default, true);

                lock (((ICollection)this.MasterDeviceConfigurations).SyncRoot)
                {
                    this.MasterDeviceConfigurations.Select(y => y.LogMessage).ToList().ForEach(y => interfaceParent.LogMessages.Remove(y));
                    this.MasterDeviceConfigurations.Clear();
                }
            }

            // The static reads are queued with retry set, for every configuration that exists at
            // this point.
            this.ensureStaticDeviceInfoFromMaster(true);
            this.readAlStateFromMaster();
        }

        /// <summary>
        /// Queues only the AL-state cycle, and only in the combined scan mode, after the same
        /// executeAction gate that detection uses.
        /// </summary>
        protected override void ExecuteDeviceMonitoring(Func<bool> executeAction = default)
        {
            if (this.ScanMode != FieldBusScanMode.CombinedNmtSdoScanMode)
            {
                return;
            }

            if (executeAction != default &&
                !executeAction())
            {
                return;
            }

            this.readAlStateFromMaster();
        }

        #endregion

        #region Internal Methods

        internal void OnStopCommunication()
        {
            // Clearing the message here makes the next detection cycle create and log a fresh one.
            this.NumberOfDevicesLogMessage = default;
            lock (((ICollection)this.MasterDeviceConfigurations).SyncRoot)
            {
                this.MasterDeviceConfigurations.Clear();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Queues nine reads per configuration, covering node number, name, vendor, product,
        /// revision, serial, both mailbox sizes and master device type, and passes retry through to
        /// each.
        /// </summary>
        private void ensureStaticDeviceInfoFromMaster(bool retry)
        {
            var masterDeviceConfigurations = new List<EtherCatMasterDeviceConfiguration>();
            // The list is copied under its lock so that queuing transmissions does not hold the
            // lock.
            lock (((ICollection)this.MasterDeviceConfigurations).SyncRoot)
            {
                masterDeviceConfigurations = this.MasterDeviceConfigurations.ToList();
            }

            foreach (var masterDeviceconfiguration in masterDeviceConfigurations)
            {
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadNodeNumberTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadNameTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadVendorIdTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadProductCodeTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadRevisionNumberTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadSerialNumberTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadMailBoxOutSizeTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadMailBoxInSizeTransmission(retry));
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadMasterDeviceTypeTransmission(retry));
            }
        }

        private void readAlStateFromMaster()
        {
            var masterDeviceConfigurations = new List<EtherCatMasterDeviceConfiguration>();
            lock (((ICollection)this.MasterDeviceConfigurations).SyncRoot)
            {
                masterDeviceConfigurations = this.MasterDeviceConfigurations.ToList();
            }

            foreach (var masterDeviceconfiguration in masterDeviceConfigurations)
            {
                // The slave device-type read is queued from the AL-state read's callback, so it
                // always follows that read.
                this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadALStateTransmission(() =>
                    this.FieldBusInterface.Add(masterDeviceconfiguration.CreateReadSlaveDeviceTypeTransmission())));
            }

            // Synchronization runs right after the reads are handed to the interface, using
            // whatever the configurations hold at that moment.
            this.synchronizeDevices();
        }

        /// <summary>
        /// Brings the interface's device list in line with the master configurations that are
        /// currently valid, matching a device Address to a configuration NodeNumber.
        /// </summary>
        private void synchronizeDevices()
        {
            List<EtherCatMasterDeviceConfiguration> masterDeviceConfigurations;
            IList<CanOpenOverEtherCatDevice> canOpenOverEtherCatDevices;
            lock (this.FieldBusInterface.FieldBusDevices.SyncRoot)
            {
                canOpenOverEtherCatDevices = this.FieldBusInterface.FieldBusDevices.OfType<CanOpenOverEtherCatDevice>().ToList();
            }

            lock (((ICollection)this.MasterDeviceConfigurations).SyncRoot)
            {
                masterDeviceConfigurations = this.MasterDeviceConfigurations.Where(x => x.IsMasterConfigurationValid).ToList();
            }

            // Remove im FieldBusDevices invalid devices
            canOpenOverEtherCatDevices.Where(x =>
                    !masterDeviceConfigurations.Select(y => y.NodeNumber).Contains(x.Address))
                .ToList()
                .ForEach(x =>
                {
                    // Devices whose address matches no valid configuration's node number are
                    // logged and removed from the interface.
                    var foundDeviceconfiguration = masterDeviceConfigurations.FirstOrDefault(y => y.NodeNumber == x.Address);
                    this.FieldBusInterface.Status.AddMessage("DeviceConnection", "Device with no longer existing master configuration detected {0} ({1})", x.Address, foundDeviceconfiguration?.LogMessage);
                    this.FieldBusInterface.Remove(x);
                });

            // Removes devices whose matching configuration in the snapshot reports itself as not
            // valid.
            canOpenOverEtherCatDevices.Where(x =>
                    masterDeviceConfigurations.Any(y => !y.IsMasterConfigurationValid && x.Address == y.NodeNumber))
                .ToList()
                .ForEach(x =>
                {
                    var foundDeviceconfiguration = masterDeviceConfigurations.FirstOrDefault(y => x.Address == y.NodeNumber);
                    this.FieldBusInterface.Status.AddMessage("DeviceConnection", "Device with invalid master configuration detected {0} ({1})", x.Address, foundDeviceconfiguration?.LogMessage);
                    this.FieldBusInterface.Remove(x);
                });

            // Add new valid devices from master configuration
            masterDeviceConfigurations.Where(x =>
                    x.IsMasterConfigurationValid &&
                    !canOpenOverEtherCatDevices.Any(y => y.Address == x.NodeNumber))
                .ToList()
                .ForEach(x =>
                {
                    // Each valid configuration with no device at its node number becomes a new
                    // device. It is marked unknown when its device type is invalid and is stamped
                    // as just communicated.
                    this.FieldBusInterface.Status.AddMessage("DeviceConnection", "New device with {0} master configuration detected {1} ({2})", x.IsDeviceTypeValid ? "valid" : "invalid", x.NodeNumber.Value, x.LogMessage);
                    // The identity values are copied from the configuration by reading .Value on
                    // the nullable fields.
                    this.FieldBusInterface.Add(new CanOpenOverEtherCatDevice(x, this.FieldBusInterface as CanOpenOverEtherCatInterface)
                    {
                        LastCommunicationTimeStamp = DateTime.UtcNow,
                        IsUnknown = !x.IsDeviceTypeValid,
                        Name = x.Name,
                        VendorId = x.VendorId.Value,
                        ProductCode = x.ProductCode.Value,
                        RevisionNumber = x.RevisionNumber.Value,
                        SerialNumber = x.SerialNumber.Value,
                    });
                });
        }

        #endregion
    }
}
