/*
 * Keeps a CanOpenInterface's device list in step with what is heard on the bus, and sends the
 * requests that make devices answer. Each completed transmission goes through one handler that
 * takes a snapshot of the known devices, removes devices on boot-up, NMT stop or a changed value
 * from object 1018:04h, adds node ids not yet known, and refreshes timestamps.
 * ExecuteDeviceDetection probes every node id from 1 to 127, and ExecuteDeviceMonitoring probes
 * only known devices that have been silent for longer than MonitorFrequency. The handler and the
 * timestamp resets share the device list and timestamps with the base class, which presumably
 * decides when detection and monitoring run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
    /// <summary>
    /// A CanOpen detector whose device bookkeeping is driven by the transmissions the interface
    /// receives rather than by the results of its own probes.
    /// </summary>
    public class CanOpenDeviceDetector : FieldBusDeviceDetector
    {
        #region Fields

        /// <summary>
        /// Used only as the lock object for the received-transmission handler, so that
        /// transmissions are processed one at a time; string literals are interned, so every
        /// instance of this class locks the same object.
        /// </summary>
        private readonly string _transmissionReceivedLock = "Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenDeviceDetector.TransmissionReceived";

        #endregion

        #region Constructors

        /// <summary>
        /// Interval of 5000 ms between full detection runs.
        /// </summary>
        protected override TimeSpan DetectionFrequency { get; } = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 5000);

        /// <summary>
        /// Interval of 1000 ms between monitoring runs; ExecuteDeviceMonitoring also uses it as the
        /// silence threshold that selects the devices to probe.
        /// </summary>
        protected override TimeSpan MonitorFrequency { get; } = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 1000);

        /// <summary>
        /// Wires three handlers: two reset the run timestamps when ScanMode or the interface's
        /// BitRate changes, and one keeps the device list in step with received transmissions.
        /// </summary>
        public CanOpenDeviceDetector(CanOpenInterface canOpenInterface)
            : base(canOpenInterface)
        {
            if (canOpenInterface == null)
            {
                throw new ArgumentNullException("canOpenInterface");
            }

            // reset time stamps if impacting scan mode or bit rate are changed
            PropertyChanged += (s, a) =>
                {
                    // Setting both timestamps to DateTime.MinValue makes them as old as a DateTime
                    // can be, so the last run counts as long past under the new settings.
                    if (a.PropertyName == "ScanMode")
                    {
                        LastDetectionTimeStamp = DateTime.MinValue;
                        LastMonitorTimeStamp = DateTime.MinValue;
                    }
                };
            canOpenInterface.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "BitRate")
                    {
                        // A new bit rate puts the known timing out of date in the same way as a
                        // new scan mode, so it gets the same reset.
                        LastDetectionTimeStamp = DateTime.MinValue;
                        LastMonitorTimeStamp = DateTime.MinValue;
                    }
                };

            // Everything below runs for each ICanOpenTransmission that the interface hands to this
            // action.
            FieldBusInterface.RegisterTransmissionReceivedAction<ICanOpenTransmission>(
                x =>
                    {
                        lock (_transmissionReceivedLock)
                        {
                            // Only completed transmissions that did not time out count as evidence
                            // that a device exists, so unanswered probes never add or refresh a
                            // device.
                            if (!x.IsComplete || x.IsTimedOut)
                            {
                                return;
                            }

                            IList<CanOpenDevice> canOpenDevices;
                            // The device list is copied under its SyncRoot, so the loops below
                            // work on a stable snapshot while FieldBusInterface.Add and Remove
                            // change the real list.
                            lock (FieldBusInterface.FieldBusDevices.SyncRoot)
                            {
                                // Removals below also drop the device from this snapshot, so the
                                // later checks for unknown node ids see the removal and add the
                                // node again as a fresh device.
                                canOpenDevices = FieldBusInterface.FieldBusDevices.OfType<CanOpenDevice>().ToList();
                            }

                            // Emergency messages are ignored
                            if (x is EmergencyObjectWriteTransmission)
                            {
                                return;
                            }

                            // inspect the network management and service data object transmissions
                            if (x.InvolvedNodeId != null)
                            {
                                // Additional CanOpen device transmissions are ignored
                                if (x is AdditionalCanOpenDeviceTransmission)
                                {
                                    return;
                                }

                                // Boot-up transmissions cause removing inactive devices with that specific identifier
                                if (x is NetworkManagementBootUpTransmission)
                                {
                                    // After a boot-up every device stored for that node id is
                                    // removed. The handler does not return, so the "unknown
                                    // device" step further down adds a new device for the same
                                    // node. Example: node 5 sends boot-up; the old node-5 entry is
                                    // removed, and a new one is added with this transmission as
                                    // its InitialTransmission.
                                    canOpenDevices
                                        .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                        .ToList()
                                        .ForEach(
                                            y =>
                                                {
                                                    FieldBusInterface.Status.AddMessage("DeviceConnection", "Bootup message from device {0}", y.NodeId);
                                                    FieldBusInterface.Remove(y);

                                                    canOpenDevices.Remove(y);
                                                });
                                }

                                // Node control transmissions cause removing inactive devices with that specific identifier
                                if (x is NetworkManagementNodeControlTransmission)
                                {
                                    // stopped device need to be removed
                                    if (((NetworkManagementNodeControlTransmission)x)?.CommandSpecifier == NetworkManagementCommandSpecifier.Stop)
                                    {
                                        // An NMT stop removes all devices stored for the node id.
                                        // A removed device is not added again here, because this
                                        // branch always returns before reaching the add step.
                                        canOpenDevices
                                            .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                            .ToList()
                                            .ForEach(
                                                y =>
                                                    {
                                                        FieldBusInterface.Status.AddMessage("DeviceConnection", "NMT stop message from device {0}", y.NodeId);
                                                        FieldBusInterface.Remove(y);

                                                        canOpenDevices.Remove(y);
                                                    });
                                    }

                                    // use a new thread and pause before sending a new detection command due to devices NMT behavior
                                    new Thread(
                                        () =>
                                            {
                                                // allow the devices to update there states
                                                Thread.Sleep(500);

                                                ExecuteManualDeviceDetection(
                                                    ((NetworkManagementNodeControlTransmission)x).SlaveNodeId);
                                            }).Start();

                                    // Node-control transmissions end here, so they never create a
                                    // device or refresh a timestamp directly; only the answer to
                                    // the delayed probe can do that.
                                    return;
                                }

                                // Stays null unless the transmission is a successful 4-byte upload
                                // of 1018:04h, and is then used both for comparison and for a
                                // newly added device.
                                int? serialNumber = null;

                                // Read object 1018:04h "Serial number" transmissions with valid data will cause replacing the serial numbers of active devices with differing identifiers
                                if (x is ServiceDataObjectUploadTransmission && ((ServiceDataObjectUploadTransmission)x).AbortCode == null)
                                {
                                    var transmission = (ServiceDataObjectUploadTransmission)x;

                                    if (transmission.Index == 0x1018 && transmission.SubIndex == 0x04 && transmission.Data.Count == 4)
                                    {
                                        if (transmission.SubIndex == 0x04)
                                        {
                                            // The four bytes are read as UInt32 in the machine's
                                            // byte order and then cast to int; in the default
                                            // unchecked context 0xFFFFFFFF becomes -1.
                                            serialNumber = (int)BitConverter.ToUInt32(transmission.Data.Take(4).ToArray(), startIndex: 0);

                                            // A device whose known serial number differs from the
                                            // one just read is treated as a replaced unit.
                                            // Example: stored 1000, read 1001 gives a log message
                                            // and a removal, then the add step below creates a new
                                            // device with serial 1001.
                                            canOpenDevices
                                                .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                                .Where(y => y.SerialNumber.HasValue && y.SerialNumber != serialNumber)
                                                .ToList()
                                                .ForEach(
                                                    y =>
                                                        {
                                                            FieldBusInterface.Status.AddMessage("DeviceConnection", "Change of serial number detected from device {0} (old: {1}, new: {2})", y.NodeId, y.SerialNumber, serialNumber);
                                                            FieldBusInterface.Remove(y);

                                                            canOpenDevices.Remove(y);
                                                        });

                                            // Devices at this node id that have no serial number
                                            // yet take the value just read, without being removed.
                                            canOpenDevices
                                                .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                                .Where(y => !y.SerialNumber.HasValue)
                                                .ToList()
                                                .ForEach(y => y.SerialNumber = serialNumber);
                                        }
                                    }
                                }

                                // add unknown devices to the known devices collection
                                if (!canOpenDevices.Select(y => y.NodeId).Distinct().Contains(x.InvolvedNodeId.Value))
                                {
                                    // The node id is missing from the snapshot, either because it
                                    // was never seen or because a step above just removed it. The
                                    // new device starts with the current UTC time and has this
                                    // transmission as both its initial and its last one.
                                    FieldBusInterface.Status.AddMessage("DeviceConnection", "New device detected {0}", x.InvolvedNodeId.Value);

                                    FieldBusInterface.Add(
                                        new CanOpenDevice(x.InvolvedNodeId.Value, FieldBusInterface as CanOpenInterface)
                                            {
                                                LastCommunicationTimeStamp = DateTime.UtcNow,
                                                SerialNumber = serialNumber,
                                                InitialTransmission = x,
                                                LastTransmission = x
                                            });
                                }

                                if ((x as NetworkManagementNodeControlTransmission)?.CommandSpecifier == NetworkManagementCommandSpecifier.ResetNode
                                    || (x as NetworkManagementNodeControlTransmission)?.CommandSpecifier == NetworkManagementCommandSpecifier.ResetCommunication)
                                {
                                    // inactive devices might be impacted
                                    canOpenDevices
                                        .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                        .ToList()
                                        .ForEach(y => y.LastCommunicationTimeStamp = DateTime.MinValue);
                                }

                                // Only the first snapshot entry for the node id gets a fresh
                                // timestamp. A device created a few lines above is not in the
                                // snapshot, so it keeps the timestamp it was created with.
                                canOpenDevices
                                    .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                    .Take(1)
                                    .ToList()
                                    .ForEach(y => y.LastCommunicationTimeStamp = DateTime.UtcNow);

                                canOpenDevices
                                    .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                    .Take(1)
                                    .ToList()
                                    .ForEach(y => y.LastTransmission = x);

                                // Any further entries with the same node id have their
                                // LastTransmission cleared, so only one device per node carries
                                // the latest transmission.
                                canOpenDevices
                                    .Where(y => y.NodeId == x.InvolvedNodeId.Value)
                                    .Skip(1)
                                    .ToList()
                                    .ForEach(y => y.LastTransmission = null);
                            }
                        }
                    });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Combined NMT/SDO scanning is the mode used unless another one is chosen.
        /// </summary>
        protected override FieldBusScanMode DefaultScanMode => FieldBusScanMode.CombinedNmtSdoScanMode;

        /// <summary>
        /// A new list is built on each access, and it lists only None and CombinedNmtSdoScanMode.
        /// </summary>
        public override IList<FieldBusScanMode> AvailableScanModes => new List<FieldBusScanMode>
            {
                FieldBusScanMode.None,
                FieldBusScanMode.CombinedNmtSdoScanMode
            };

        #endregion

        /// <summary>
        /// Executes a manual device detection for a given device address
        /// </summary>
        /// <param name="address">device address</param>
        /// <param name="timeout">timeout delay (defaults to 250 milliseconds)</param>
        public override void ExecuteManualDeviceDetection(object address, TimeSpan? timeout = null)
        {
            // Unboxing needs the object to hold exactly a byte; a boxed int, for example, throws
            // InvalidCastException.
            var addressValue = (byte)address;

            // Sends a single read of 1018:04h to the node. Any answer reaches the
            // received-transmission handler, which adds the node or refreshes it, so this method
            // itself returns nothing about the result.
            FieldBusInterface.Add(new ServiceDataObjectUploadTransmission(
                addressValue, 0x1018, 0x04,
                ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.TransmitServiceDataCobId, ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.ReceiveServiceDataCobId, null)
                    {
                        TimeOutPeriod = timeout ?? TimeSpan.FromMilliseconds(250)
                    });
        }

        /// <summary>
        /// executeAction acts as a gate: when it is given and returns false, no requests are
        /// queued, but the final 250 ms pause still happens.
        /// </summary>
        protected override void ExecuteDeviceDetection(Func<bool> executeAction = null)
        {
            if (ScanMode == FieldBusScanMode.LssScanMode)
            {
                // no LSS based device detection is supported; nothing to do
                return;
            }


            // NMT scanning queues a remote transmission request on the NMT COB-ID for every node
            // id from 1 to 127, each with a 250 ms timeout.
            if (ScanMode == FieldBusScanMode.NmtScanMode)
            {
                // execute detection
                if (executeAction == null || executeAction())
                {
                    foreach (var address in Enumerable.Range(1, 127).Select(x => (byte)x))
                    {
                        FieldBusInterface.Add(new RemoteTransmissionRequestTransmission(
                            address, ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.NetworkManagementCobId)
                                {
                                    TimeOutPeriod = TimeSpan.FromMilliseconds(250)
                                });
                    }
                }
            }
            else if (ScanMode == FieldBusScanMode.SdoScanMode)
            {
                // execute detection
                if (executeAction == null || executeAction())
                {
                    // The SDO branch and the combined branch queue the same 127 reads of 1018:04h;
                    // they differ only in which scan mode selects them.
                    foreach (var address in Enumerable.Range(1, 127).Select(x => (byte)x))
                    {
                        FieldBusInterface.Add(new ServiceDataObjectUploadTransmission(
                            address, 0x1018, 0x04,
                            ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.TransmitServiceDataCobId, ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.ReceiveServiceDataCobId, null)
                                {
                                    TimeOutPeriod = TimeSpan.FromMilliseconds(250)
                                });
                    }
                }
            }
            else if (ScanMode == FieldBusScanMode.CombinedNmtSdoScanMode)
            {
                // execute detection
                if (executeAction == null || executeAction())
                {
                    foreach (var address in Enumerable.Range(1, 127).Select(x => (byte)x))
                    {
                        FieldBusInterface.Add(new ServiceDataObjectUploadTransmission(
                            address, 0x1018, 0x04,
                            ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.TransmitServiceDataCobId, ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.ReceiveServiceDataCobId, null)
                                {
                                    TimeOutPeriod = TimeSpan.FromMilliseconds(250)
                                });
                    }
                }
            }

            // blocks new detection execution
            Thread.Sleep(250);
        }

        /// <summary>
        /// Probes only devices already known, and only in the mode-specific way that the handler
        /// later turns back into fresh timestamps.
        /// </summary>
        protected override void ExecuteDeviceMonitoring(Func<bool> executeAction = null)
        {
            if (ScanMode == FieldBusScanMode.LssScanMode)
            {
                // no LSS based monitoring is supported; nothing to do
                return;
            }


            // In NMT mode, monitoring sends remote transmission requests with a 250 ms timeout to
            // the selected node ids.
            if (ScanMode == FieldBusScanMode.NmtScanMode)
            {
                // check all devices which saw no communication for a long time
                var addresses = ((CanOpenInterface)FieldBusInterface).FieldBusDevices.OfType<CanOpenDevice>()
                    .Where(x => x.LastCommunicationTimeStamp + MonitorFrequency < DateTime.UtcNow).Select(y => y.NodeId).Distinct().ToList();

                // exit if no monitoring transmissions are expected
                if (addresses.Any())
                {
                    foreach (var address in addresses)
                    {
                        // send an NMT request with TimeOutPeriod for each of the devices of concern
                        FieldBusInterface.Add(new RemoteTransmissionRequestTransmission(
                            address, ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.NetworkManagementCobId)
                                {
                                    TimeOutPeriod = TimeSpan.FromMilliseconds(250)
                                });
                    }

                    // The pause follows only when probes were sent, which gives the answers time
                    // to arrive and refresh the timestamps before anything else happens.
                    Thread.Sleep(250);
                }
            }
            else if (ScanMode == FieldBusScanMode.SdoScanMode)
            {
                // check all devices which saw no communication for a long time
                var addresses = ((CanOpenInterface)FieldBusInterface).FieldBusDevices.OfType<CanOpenDevice>()
                    .Where(x => x.LastCommunicationTimeStamp + MonitorFrequency < DateTime.UtcNow).Select(y => y.NodeId).Distinct().ToList();

                // exit if no monitoring transmissions are expected
                if (addresses.Any())
                {
                    foreach (var address in addresses)
                    {
                        // send an SDO request for each of the devices of concern
                        FieldBusInterface.Add(new ServiceDataObjectUploadTransmission(
                            address, 0x1018, 0x04,
                            ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.TransmitServiceDataCobId, ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.ReceiveServiceDataCobId, null));
                    }

                    Thread.Sleep(250);
                }
            }
            else if (ScanMode == FieldBusScanMode.CombinedNmtSdoScanMode)
            {
                // check all devices which saw no communication for a long time
                var addresses = ((CanOpenInterface)FieldBusInterface).FieldBusDevices.OfType<CanOpenDevice>()
                    .Where(x => x.LastCommunicationTimeStamp + MonitorFrequency < DateTime.UtcNow).Select(y => y.NodeId).Distinct().ToList();

                // exit if no monitoring transmissions are expected
                if (addresses.Any())
                {
                    foreach (var address in addresses)
                    {
                        // send an SDO request for each of the devices of concern
                        FieldBusInterface.Add(new ServiceDataObjectUploadTransmission(
                            address, 0x1018, 0x04,
                            ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.TransmitServiceDataCobId, ((CanOpenInterface)FieldBusInterface).CobIdConfiguration.ReceiveServiceDataCobId, null));
                    }

                    // As in the other branches, the 250 ms pause happens only when at least one
                    // device was probed.
                    Thread.Sleep(250);
                }
            }
        }
    }
}
