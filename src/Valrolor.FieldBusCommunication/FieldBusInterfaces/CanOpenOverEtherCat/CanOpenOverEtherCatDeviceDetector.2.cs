using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.EtherCat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    /// <summary>
    /// Implementation of FieldBusDeviceDetector for CanOpen-over-EtherCat slave devices
    /// </summary>
    public class CanOpenOverEtherCatDeviceDetector : FieldBusDeviceDetector
    {
        /// <summary>
        /// Object used to lock when processing transmissions
        /// </summary>
        private readonly String _transmissionReceivedLock = String.Format("{0}.TransmissionReceived", typeof(CanOpenOverEtherCatDeviceDetector).FullName);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="canOpenOverEtherCatInterface">Interface</param>
        /// <exception cref="ArgumentNullException">canOpenOverEtherCatInterface is null</exception>
        public CanOpenOverEtherCatDeviceDetector(CanOpenOverEtherCatInterface canOpenOverEtherCatInterface)
            : base(canOpenOverEtherCatInterface)
        {
            // Validate 
            if (canOpenOverEtherCatInterface == null) { throw new ArgumentNullException("canOpenOverEtherCatInterface"); }

            // Register transmission received action
            FieldBusInterface.RegisterTransmissionReceivedAction<IFieldBusTransmission>(
                x =>
                {
                    // Callbacks can arrive on several threads; this lock serializes timestamp and
                    // transmission updates so two callbacks for the same address do not
                    // interleave.
                    lock (_transmissionReceivedLock)
                    {
                        // Only finished, non-timed-out transmissions count as proof that a device
                        // is still reachable.
                        if (!x.IsComplete || x.IsTimedOut) { return; }
                        // Transmissions addressed to the master itself carry no address or address
                        // 0 and must not refresh any slave.
                        if (x.InvolvedAddress == null || x.InvolvedAddress <= 0) { return; }

                        // Update last communication time stamp of all slave of submitted address
                        IList<CanOpenOverEtherCatDevice> devices;
                        // The device list is snapshotted under its own lock so the updates below
                        // run without holding it while other threads add or remove devices.
                        lock (FieldBusInterface.FieldBusDevices.SyncRoot)
                        {
                            devices = FieldBusInterface.FieldBusDevices.OfType<CanOpenOverEtherCatDevice>().ToList();
                        }
                        // Take(1) updates only the first device with this address, so if
                        // duplicates ever exist only one gets the timestamp.
                        devices.Where(y => y.Address == x.InvolvedAddress.Value).Take(1).ToList().ForEach(y => y.LastCommunicationTimeStamp = DateTime.UtcNow);
                        // Stores the transmission that proved the device alive, matched by the
                        // same first-device rule as the timestamp.
                        devices.Where(y => y.Address == x.InvolvedAddress.Value).Take(1).ToList().ForEach(y => y.LastTransmission = x);
                    }
                });
        }

        /// <summary>
        /// Gets the default scan mode
        /// </summary>
        protected override FieldBusScanMode DefaultScanMode { get { return FieldBusScanMode.CombinedNmtSdoScanMode; } }

        /// <summary>
        /// Gets the available scan modes
        /// </summary>
        public override IList<FieldBusScanMode> AvailableScanModes
        {
            get
            {
                // A new list is built on each read, so callers can change the returned list
                // without affecting the detector.
                return new List<FieldBusScanMode>()
                {
                    FieldBusScanMode.None,
                    FieldBusScanMode.CombinedNmtSdoScanMode
                };
            }
        }

        /// <summary>
        /// Gets the device detection frequency
        /// </summary>
        protected override TimeSpan DetectionFrequency
        {
            get
            {
                // Polls every second while no device has been found yet, then slows to five
                // seconds once the master reports at least one device.
                if (!MasterDeviceConfigurations.Any()) { return TimeSpan.FromMilliseconds(1000); }
                return TimeSpan.FromMilliseconds(5000);
            }
        }

        /// <summary>
        /// Gets the device monitoring frequency
        /// </summary>
        protected override TimeSpan MonitorFrequency { get; } = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Log message for number of devices
        /// </summary>
        private LogMessage NumberOfDevicesLogMessage { get; set; } = null;

        /// <summary>
        /// Gets the master device configurations
        /// </summary>
        internal List<EtherCatMasterDeviceConfiguration> MasterDeviceConfigurations { get; } = new List<EtherCatMasterDeviceConfiguration>();

        /// <summary>
        /// Executes the manual device detection
        /// </summary>
        /// <param name="address">Address, if applicable</param>
        /// <param name="timeout">Timeout, if applicable</param>
        public override void ExecuteManualDeviceDetection(object address, TimeSpan? timeout = null) { }

        /// <summary>
        /// Executes the device detection
        /// </summary>
        /// <param name="executeAction">Protocol specific action</param>
        protected override void ExecuteDeviceDetection(Func<Boolean> executeAction = null)
        {
            // The base action can veto this cycle; returning false skips both the count read and
            // the sleep.
            if (executeAction != null) { if (!executeAction.Invoke()) { return; } }

            // Add log message, if necessary
            if (NumberOfDevicesLogMessage == null)
            {
                // The message is created once per communication session and then updated in place;
                // OnStopCommunication resets it so the next session logs a fresh entry.
                NumberOfDevicesLogMessage = new LogMessage(String.Format(Properties.Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_00ParameterMessage, DateTime.Now.ToLongTimeString()));
                (FieldBusInterface as CanOpenOverEtherCatInterface).LogMessages.Add(NumberOfDevicesLogMessage);
            }

            // Read number of devices object (0xF020 00) from master
            if (ScanMode == FieldBusScanMode.CombinedNmtSdoScanMode)
            {
                // Asks the master (node 0x7F) for object 0xF020 sub 0x00 through the mailbox;
                // everything else in the cycle runs from the completion callback, so no slave
                // reads start before the count is known.
                FieldBusInterface.Add(
                    new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                        0,
                        new ServiceDataObjectUploadTransmission(
                            nodeId: 0x7F,
                            index: 0xF020, 
                            subIndex: 0x00, 
                            txCobId: (FieldBusInterface as CanOpenOverEtherCatInterface).CobIdConfiguration.TransmitServiceDataCobId, 
                            rxCobId: (FieldBusInterface as CanOpenOverEtherCatInterface).CobIdConfiguration.ReceiveServiceDataCobId,
                            completeAction: x =>
                            {
                                // Succesfully read?
                                if (x.IsComplete && (x as ServiceDataObjectUploadTransmission).AbortCode == null)
                                {
                                    // Verify data
                                    var data = (x as ServiceDataObjectUploadTransmission).Data.ToList();

                                    // Fill up missing data
                                    while (data.Count < 4) { data.Add(0); }

                                    // Number of devices
                                    Int32 numberOfDevices = (Int32)BitConverter.ToUInt32(data.Take(4).ToArray(), 0);

                                    // Update log message
                                    NumberOfDevicesLogMessage?.UpdateMessage(String.Format(Properties.Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_00ParameterSuccessMessage, numberOfDevices, DateTime.Now.ToLongTimeString()));

                                    // The list is changed under its SyncRoot because the snapshot
                                    // methods below read it from other threads.
                                    lock (((ICollection)MasterDeviceConfigurations).SyncRoot)
                                    {
                                        // Remove all no longer existing configurations
                                        var remove = MasterDeviceConfigurations.Where(y => y.DeviceNumber > numberOfDevices);
                                        // Log messages are removed before their configurations so
                                        // no orphaned entries stay in the log. The query is lazy,
                                        // so it must be materialized before the Remove calls
                                        // change the list.
                                        remove.Select(y => y.LogMessage).ToList().ForEach(y => (FieldBusInterface as CanOpenOverEtherCatInterface).LogMessages.Remove(y));
                                        // ToList copies the matches first; removing from
                                        // MasterDeviceConfigurations while enumerating the lazy
                                        // query would throw.
                                        remove.ToList().ForEach(y => MasterDeviceConfigurations.Remove(y));

                                        // Add all now (possibly disconnected) slaves
                                        for (Int32 index = (MasterDeviceConfigurations.Select(y => y.DeviceNumber).LastOrDefault() + 1); index <= numberOfDevices; index++)
                                        {
                                            // Log message
                                            LogMessage logMessage = new LogMessage(String.Format(Properties.Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_XXParameterMessage, index, DateTime.Now.ToLongTimeString()));
                                            (FieldBusInterface as CanOpenOverEtherCatInterface).LogMessages.Add(logMessage);

                                            // Numbering continues after the last existing
                                            // DeviceNumber. For example, with devices 1 and 2 kept
                                            // and a count of 4, entries 3 and 4 are added. The
                                            // cast to Byte wraps for counts above 255.
                                            MasterDeviceConfigurations.Add(new EtherCatMasterDeviceConfiguration((Byte)index, FieldBusInterface as CanOpenOverEtherCatInterface, logMessage));
                                        }
                                    }
                                }
                                else
                                {
                                    // Update log message
                                    NumberOfDevicesLogMessage?.UpdateMessage(String.Format(Properties.Resources.CanOpenOverEtherCatDeviceDetector_ReadF020_00ParameterFailMessage, (x as ServiceDataObjectUploadTransmission).AbortCode, DateTime.Now.ToLongTimeString()), false, true);

                                    // A failed read or an abort code means the master's device
                                    // list can no longer be trusted, so every configuration and
                                    // its log entry is dropped.
                                    lock (((ICollection)MasterDeviceConfigurations).SyncRoot)
                                    {
                                        // Remove all remaining configurations
                                        MasterDeviceConfigurations.Select(y => y.LogMessage).ToList().ForEach(y => (FieldBusInterface as CanOpenOverEtherCatInterface).LogMessages.Remove(y));
                                        // ensureStaticDeviceInfoFromMaster and
                                        // readAlStateFromMaster below then see an empty list, and
                                        // synchronizeDevices removes all devices.
                                        MasterDeviceConfigurations.Clear();
                                    }
                                }

                                // Execute remaining instant manual device action
                                ensureStaticDeviceInfoFromMaster(true);

                                // Read al state from slaves    
                                readAlStateFromMaster();
                            })
                        { Description = "0xF020#00 (Number of Devices from Mailbox)", TimeOutPeriod = TimeSpan.FromMilliseconds(1000) },
                        1));
            }

            // Throttles the detection loop so the queued count read has time to complete before
            // the next cycle.
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Executes the device monitoring
        /// </summary>
        /// <param name="executeAction">Execute action from base class, if any</param>
        protected override void ExecuteDeviceMonitoring(Func<Boolean> executeAction = null)
        {
            // Do not monitor if manual scanning is configured
            if (ScanMode != FieldBusScanMode.CombinedNmtSdoScanMode) { return; }
            // Runs after the scan mode check, so the base action is never invoked when monitoring
            // is disabled.
            if (executeAction != null) { if (!executeAction.Invoke()) { return; } }

            // Read al state from slaves
            readAlStateFromMaster();
        }

        /// <summary>
        /// Triggered when the master link communication is stopped
        /// </summary>
        internal void OnStopCommunication()
        {
            // Forces a new count log message on the next detection cycle after a restart.
            NumberOfDevicesLogMessage = null;

            // Clear dynamic information
            lock (((ICollection)MasterDeviceConfigurations).SyncRoot)
            {
                // Clearing leaves the entries' log messages in LogMessages, unlike the failure
                // path in ExecuteDeviceDetection.
                MasterDeviceConfigurations.Clear();
            }
        }

        /// <summary>
        /// Ensures that all static device information has been read from the master
        /// </summary>
        /// <param name="retry">True to retrieve missing information, false otherwise</param>
        private void ensureStaticDeviceInfoFromMaster(Boolean retry)
        {
            // Cloning to prevent exceptions due to change to collection while executing code below
            List<EtherCatMasterDeviceConfiguration> clone;
            // Only the copy is taken under the lock; the transmissions are queued outside it so
            // the completion callback can take the same lock without waiting on this loop.
            lock (((ICollection)MasterDeviceConfigurations).SyncRoot)
            {
                clone = MasterDeviceConfigurations.ToList();
            }

            // Ensure static device info of all (possibly new) slaves
            foreach (var masterDeviceconfiguration in clone)
            {
                // With retry true, each Create call decides whether to queue a read for
                // information that is still missing; a transmission is added for each field of
                // every slave.
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadNodeNumberTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadNameTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadVendorIdTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadProductCodeTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadRevisionNumberTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadSerialNumberTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadMailBoxOutSizeTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadMailBoxInSizeTransmission(retry));
                FieldBusInterface.Add(masterDeviceconfiguration.CreateReadMasterDeviceTypeTransmission(retry));
            }
        }

        /// <summary>
        /// Reads AL state from master
        /// </summary>
        private void readAlStateFromMaster()
        {
            // Cloning to prevent exceptions due to change to collection while executing code below
            List<EtherCatMasterDeviceConfiguration> clone;
            // Snapshot again so that configurations added or removed during this loop do not
            // disturb the enumeration.
            lock (((ICollection)MasterDeviceConfigurations).SyncRoot)
            {
                clone = MasterDeviceConfigurations.ToList();
            }

            // Ensure AL state of all slaves
            foreach (var masterDeviceconfiguration in clone)
            {
                // The slave device type is read only after the AL state read completes, chaining
                // the two requests per slave.
                FieldBusInterface.Add(
                    masterDeviceconfiguration.CreateReadALStateTransmission(
                        completeAction: () => { FieldBusInterface.Add(masterDeviceconfiguration.CreateReadSlaveDeviceTypeTransmission()); }));
            }

            // Synchronize the overall monitoring of the master
            synchronizeDevices();
        }

        /// <summary>
        /// Synchronize the overall monitoring of the master
        /// </summary>
        private void synchronizeDevices()
        {
            // Cloning to prevent exceptions due to change to collection while executing code below
            List<EtherCatMasterDeviceConfiguration> masterDeviceConfigurations;
            // Both collections are copied under their own locks, one after the other, so neither
            // lock is held while devices are added or removed.
            IList<CanOpenOverEtherCatDevice> canOpenOverEtherCatDevices;
            // The two locks are never held at the same time here, which avoids lock-order
            // deadlocks with the transmission callback.
            lock (FieldBusInterface.FieldBusDevices.SyncRoot)
            {
                canOpenOverEtherCatDevices = FieldBusInterface.FieldBusDevices.OfType<CanOpenOverEtherCatDevice>().ToList();
            }
            lock (((ICollection)MasterDeviceConfigurations).SyncRoot)
            {
                // Only valid configurations are kept, so the invalid-configuration pass below
                // never matches anything from this snapshot.
                masterDeviceConfigurations = MasterDeviceConfigurations.Where(x => x.IsMasterConfigurationValid).ToList();
            }

            // Remove all device without corresponding master configuration
            canOpenOverEtherCatDevices.Where(x => !masterDeviceConfigurations.Select(y => y.NodeNumber).Contains(x.Address)).ToList()
                .ForEach(x =>
                {
                    // The lookup is always null here because the filter already ensured no
                    // configuration has this NodeNumber; the message gets a null log entry.
                    EtherCatMasterDeviceConfiguration deviceConfiguration = masterDeviceConfigurations.FirstOrDefault(y => y.NodeNumber == x.Address);
                    // A device whose node number no longer appears in any valid configuration is
                    // removed from the interface.
                    FieldBusInterface.Status.AddMessage("DeviceConnection", "Device with no longer existing master configuration detected {0} ({1})", x.Address, deviceConfiguration?.LogMessage);
                    FieldBusInterface.Remove(x);
                });

            // Remove all device with invalid master configurations
            canOpenOverEtherCatDevices.Where(x => masterDeviceConfigurations.Any(y => !y.IsMasterConfigurationValid && y.NodeNumber == x.Address)).ToList()
                .ForEach(x =>
                {
                    // Finds the configuration matched by the filter above, if any, so its log
                    // message can be attached to the status entry.
                    EtherCatMasterDeviceConfiguration deviceConfiguration = masterDeviceConfigurations.FirstOrDefault(y => y.NodeNumber == x.Address);
                    FieldBusInterface.Status.AddMessage("DeviceConnection", "Device with invalid master configuration detected {0} ({1})", x.Address, deviceConfiguration?.LogMessage);
                    FieldBusInterface.Remove(x);
                });

            // Add all device (still) without corresponding device
            masterDeviceConfigurations.Where(x => x.IsMasterConfigurationValid && !canOpenOverEtherCatDevices.Any(y => y.Address == x.NodeNumber)).ToList()
                .ForEach(x =>
                {
                    // A valid configuration with no device creates one; an invalid device type
                    // only marks the device as IsUnknown and does not prevent it from being added.
                    FieldBusInterface.Status.AddMessage("DeviceConnection", "New device with {0} master configuration detected {1} ({2})", x.IsDeviceTypeValid ? "valid" : "invalid", x.NodeNumber.Value, x.LogMessage);
                    // The .Value accesses assume IsMasterConfigurationValid guarantees these
                    // identity fields are filled; otherwise InvalidOperationException is thrown.
                    FieldBusInterface.Add(
                    new CanOpenOverEtherCatDevice(x, FieldBusInterface as CanOpenOverEtherCatInterface)
                    {
                        LastCommunicationTimeStamp = DateTime.UtcNow,
                        IsUnknown = !x.IsDeviceTypeValid,
                        Name = x.Name,
                        VendorId = x.VendorId.Value,
                        ProductCode = x.ProductCode.Value,
                        RevisionNumber = x.RevisionNumber.Value,
                        SerialNumber = x.SerialNumber.Value
                    });
                });
        }
    }
}
