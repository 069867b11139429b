/*
 * Keeps a singleton list of device shells in step with the field bus gateway's device list by
 * means of a background thread. StartDeviceDetection subscribes to gateway collection changes and
 * starts a thread that, on each pass, sleeps 100 ms, runs SynchDevices, then waits up to one
 * second or until the reset event is signalled by a collection change or RaiseSync. SynchDevices,
 * Add and Remove all work under the SyncRoot of DeviceShells; AddSorted gives each new shell a
 * SortIndex that follows the shells' comparison order. Shells without a DeviceModel are watched
 * through PropertyChanged and move into InitializedDeviceShells once a model appears.
 * StopDeviceDetection ends the thread, then unregisters, disposes and clears all shells.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class DeviceShellDetector : NotifyPropertyChangedItem, IStatusReporter
    {
        /// <summary>
        /// Created eagerly as the only instance, so the constructor's registration with the status
        /// reporter happens when the type is first used.
        /// </summary>
        private static readonly DeviceShellDetector _current = new DeviceShellDetector();
        /// <summary>
        /// Set by StopDeviceDetection and checked by the detection loop at the start of each pass.
        /// </summary>
        bool _isStopRequested = false;
        /// <summary>
        /// Backing fields for the lazily created collections exposed below.
        /// </summary>
        private IDataCollection<DeviceShell> _deviceShells;
        private IDataCollection<DeviceShell> _initializedDeviceShells;

        private DeviceShellDetector()
        {
            Valrolor.Common.StatusReporter.Current.Register(this);
            Status = new StatusReporterStatus();
            Status.Add("Detection Thread", () => DetectionThread);
            // Buffer names are the keys later passed to Status.AddMessage; this class writes only
            // to "DeviceShells".
            Status.AddMessageBuffer("Errors", 500, true);
            Status.AddMessageBuffer("DeviceShells", 100, true);
        }

        public static DeviceShellDetector Current => _current;

        #region Public Properties

        public bool IsDeviceDetectionStarted { get; private set; }

        /// <summary>
        /// Created on first access; its SyncRoot is the lock that every method changing shells
        /// takes.
        /// </summary>
        public IDataCollection<DeviceShell> DeviceShells => _deviceShells ?? (_deviceShells = CollectionFactory.Create<DeviceShell>());

        /// <summary>
        /// Holds the subset of DeviceShells whose DeviceModel is set, filled either in AddSorted or
        /// when OnDeviceShellPropertyChanged sees the model arrive.
        /// </summary>
        public IDataCollection<DeviceShell> InitializedDeviceShells => _initializedDeviceShells ?? (_initializedDeviceShells = CollectionFactory.Create<DeviceShell>());

        #endregion

        #region Private Properties

        private Thread DetectionThread { get; set; }

        private AutoResetEvent DetectionResetEvent { get; set; }

        #endregion

        #region Public Methods

        public void StartDeviceDetection()
        {
            // A second start while running does nothing.
            if (IsDeviceDetectionStarted)
            {
                return;
            }

            _isStopRequested = false;

            // A fresh, unsignalled event for each start, so the first pass waits the full second
            // unless something signals it.
            DetectionResetEvent = new AutoResetEvent(false);
            // Set before the thread starts, so a second start cannot create another thread and a
            // stop right after this start still stops it.
            IsDeviceDetectionStarted = true;
            (FieldBusGateway.Current.FieldBusDevices as INotifyCollectionChanged).CollectionChanged += FieldBusGateway_DeviceCollectionChanged;

            DetectionThread = new Thread(() =>
            {
                Thread.CurrentThread.Name = "DeviceShellDetectorThread";

                while (!_isStopRequested)
                {
                    // Each pass without signals therefore takes about 1.1 s plus the time of
                    // SynchDevices.
                    Thread.Sleep(100);

                    SynchDevices();

                    // The AutoResetEvent resets itself after releasing the wait, so several Set
                    // calls between two waits collapse into one early pass.
                    DetectionResetEvent.WaitOne(1000);
                }
            });
            DetectionThread.Start();
        }

        public void StopDeviceDetection()
        {
            if (!IsDeviceDetectionStarted)
            {
                return;
            }

            (FieldBusGateway.Current.FieldBusDevices as INotifyCollectionChanged).CollectionChanged -= FieldBusGateway_DeviceCollectionChanged;

            // The flag is set before the event so that the woken wait returns straight into a loop
            // check that sees the stop request.
            _isStopRequested = true;
            DetectionResetEvent.Set();
            // The wait for the detection thread lasts until its current pass ends, so the event is
            // not disposed while the thread still uses it.
            DetectionThread.Join();
            DetectionResetEvent.Dispose();
            DetectionResetEvent = null;
            DetectionThread = null;

            // Shells are removed under the same lock SynchDevices uses, so no pass can re-add them
            // while they are being disposed.
            lock (((ICollection)DeviceShells).SyncRoot)
            {
                Status.AddMessage("DeviceShells", "Remove all device shells because of stop (count: {0})", DeviceShells.Count);

                // Iterates a copy so each shell can be unregistered and disposed before the list
                // itself is cleared.
                DeviceShells.ToList().ForEach(x =>
                {
                    StatusReporter.Current.UnRegister(x);
                    x.Dispose();
                });
                DeviceShells.Clear();
            }

            IsDeviceDetectionStarted = false;
        }

        /// <summary>
        /// Add a device shell.
        /// The device shell list is sorted by SortIndex.
        /// </summary>
        /// <param name="deviceShell">the device shell for add.</param>
        public void Add(DeviceShell deviceShell)
        {
            lock (((ICollection)DeviceShells).SyncRoot)
            {
                // AddSorted ignores a shell that is already in the list, so repeated adds are
                // harmless.
                AddSorted(deviceShell);
            }
        }

        public void Remove(DeviceShell deviceShell)
        {
            lock (((ICollection)DeviceShells).SyncRoot)
            {
                // Only shells that had no DeviceModel when added got this handler in AddSorted, so
                // only those need it detached.
                if (deviceShell.DeviceModel == null)
                {
                    deviceShell.PropertyChanged -= OnDeviceShellPropertyChanged;
                }

                if (InitializedDeviceShells.Contains(deviceShell))
                {
                    InitializedDeviceShells.Remove(deviceShell);
                }

                if (DeviceShells.Contains(deviceShell))
                {
                    StatusReporter.Current.UnRegister(deviceShell);
                    Status.AddMessage("DeviceShells", "Remove device shell with id {0}", deviceShell.UniqueId);

                    DeviceShells.Remove(deviceShell);
                    // After removal, the first remaining shell at the same interface and address
                    // loses its IsAdditional flag and becomes the main shell for that address.
                    deviceShell.IsRemoved = true;
                    (from x in DeviceShells
                     where x.FieldBusInterface == deviceShell.FieldBusInterface && x.Address == deviceShell.Address
                     select x).Take(1).ToList().ForEach(x => { x.IsAdditional = false; });

                    // The removed shell's field bus devices are also detached from their
                    // interfaces; devices with a null interface are skipped by the
                    // null-conditional call.
                    if ((from x in deviceShell.FieldBusDevices where x.FieldBusInterface != null select x).Any())
                    {
                        deviceShell.FieldBusDevices.ToList().ForEach(x =>
                         {
                             x.FieldBusInterface?.Remove(x);
                         });
                    }

                    deviceShell.Dispose();
                }
            }
        }

        internal void RaiseSync()
        {
            if (IsDeviceDetectionStarted)
            {
                // Wakes the detection thread so the next SynchDevices pass runs at once instead of
                // after the one-second timeout.
                DetectionResetEvent.Set();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The insert position comes from CompareTo order: previous is the last shell comparing
        /// less than the new one. The new shell takes the SortIndex found one place after previous
        /// in SortIndex order, and every shell from there on is shifted up by one. Example: A, B, C
        /// with SortIndex 0, 1, 2 and a new shell ranking between A and B gives previous = A, i =
        /// 1, so the new shell gets 1, B becomes 2 and C becomes 3.
        /// </summary>
        private void AddSorted(DeviceShell deviceShell)
        {
            if (!DeviceShells.Contains(deviceShell))
            {
                if (DeviceShells.Any())
                {
                    DeviceShell previous = null;
                    foreach (var current in DeviceShells.OrderBy(x => x).ToList())
                    {
                        if (current.CompareTo(deviceShell) >= 0)
                        {
                            break;
                        }
                        previous = current;
                    }

                    var deviceShellsSortedBySortIndex = DeviceShells.OrderBy(x => x.SortIndex).ToList();

                    var i = previous == null ? 0 : deviceShellsSortedBySortIndex.IndexOf(previous) + 1;
                    // No smaller shell exists, so the new shell goes first and the loop below
                    // shifts every existing shell up by one.
                    if (i == 0)
                    {
                        deviceShell.SortIndex = 0;
                    }
                    else if (i >= deviceShellsSortedBySortIndex.Count)
                    {
                        // Appended after the highest index, e.g. max 2 gives 3; the shift loop
                        // then does not run.
                        deviceShell.SortIndex = deviceShellsSortedBySortIndex.Max(x => x.SortIndex) + 1;
                    }
                    else
                    {
                        deviceShell.SortIndex = deviceShellsSortedBySortIndex[i].SortIndex;
                    }

                    for (; i < deviceShellsSortedBySortIndex.Count; i++)
                    {
                        deviceShellsSortedBySortIndex[i].SortIndex++;
                    }
                }
                else
                {
                    deviceShell.SortIndex = 0;
                }

                DeviceShells.Add(deviceShell);
                StatusReporter.Current.Register(deviceShell);
                // A shell with a UniqueId is logged as offline by id; otherwise it is logged by
                // its current device address and interface.
                if (deviceShell.UniqueId is not null)
                {
                    Status.AddMessage("DeviceShells", "Add device shell for offline device with id {0}", deviceShell.UniqueId);
                }
                else
                {
                    Status.AddMessage("DeviceShells", "Add device shell for device with address {0} (field bus interface {1})", deviceShell.CurrentFieldBusDevice?.Address, deviceShell.FieldBusInterface?.UniqueId);
                }

                // Shells without a model are watched until one arrives.
                if (deviceShell.DeviceModel != null)
                {
                    InitializedDeviceShells.Add(deviceShell);
                }
                else
                {
                    deviceShell.PropertyChanged += OnDeviceShellPropertyChanged;
                }
            }
        }

        private void OnDeviceShellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            DeviceShell deviceShell = sender as DeviceShell;
            // The handler removes itself on the first non-null DeviceModel, so a shell is added to
            // InitializedDeviceShells only once this way.
            if (deviceShell != null && args.PropertyName == "DeviceModel" && deviceShell.DeviceModel != null)
            {
                deviceShell.PropertyChanged -= OnDeviceShellPropertyChanged;
                InitializedDeviceShells.Add(deviceShell);
            }
        }

        /// <summary>
        /// Any change to the gateway's device collection just wakes the detection thread; the
        /// actual sync runs there, not on the thread raising the event.
        /// </summary>
        private void FieldBusGateway_DeviceCollectionChanged(object sender, EventArgs args)
        {
            if (IsDeviceDetectionStarted)
            {
                DetectionResetEvent.Set();
            }
        }

        /// <summary>
        /// Runs on the detection thread on each pass. The steps run in order: drop shells whose
        /// devices vanished, create shells for unclaimed devices, merge shells with the same id,
        /// clear stale additional flags, then drop one offline duplicate of an online shell.
        /// </summary>
        private void SynchDevices()
        {
            IList<IFieldBusDevice> fieldBusDevices;
            // Takes a snapshot under the gateway's lock so the rest of the pass compares against a
            // stable list without holding both locks at once.
            lock (FieldBusGateway.Current.FieldBusDevices.SyncRoot)
            {
                fieldBusDevices = FieldBusGateway.Current.FieldBusDevices.ToList();
            }

            lock (((ICollection)DeviceShells).SyncRoot)
            {
                // Remove disconnected online device shells from device shell list
                DeviceShells.ToList().ForEach(x =>
                {
                    // For every device the gateway no longer lists, when the shell's Remove
                    // returns true the shell is dropped from both lists and unregistered.
                    x.FieldBusDevices.Where(y => !fieldBusDevices.Contains(y)).ToList().ForEach(y =>
                    {
                        if (x.Remove(y))
                        {
                            x.PropertyChanged -= OnDeviceShellPropertyChanged;
                            InitializedDeviceShells.Remove(x);
                            StatusReporter.Current.UnRegister(x);
                            Status.AddMessage("DeviceShells", "Remove disconnected device shell with id {0}", x.UniqueId);
                            DeviceShells.Remove(x);
                        }
                    });
                    // Only shells that were actually removed above are disposed; shells that lost
                    // a device but stayed keep living.
                    if (!DeviceShells.Contains(x))
                    {
                        x.Dispose();
                    }
                });

                // Add field bus device to device shell list and create new device shell with device type unknown
                fieldBusDevices.Where(x => !DeviceShells.SelectMany(y => y.FieldBusDevices).Contains(x)).ToList().ForEach(x =>
                {
                    // The flag passed is true when another shell already has a current device at
                    // the same interface and address as the new device.
                    AddSorted(new DeviceShell(x, DeviceShells.Any(y => y.CurrentFieldBusDevice != null && y.CurrentFieldBusDevice.FieldBusInterface == x.FieldBusInterface && y.CurrentFieldBusDevice.Address == x.Address)));
                });

                // Merge initialized device shells with the same unique id (more than one device has been plugged to the field bus interface)
                (from x in DeviceShells
                 where x.IsInitialized && !x.IsAdditional
                 group x by x.UniqueId into x
                 where x.Count() > 1
                 select x).ToList().ForEach(x =>
                 {
                     // Within each group the shell with the lowest Index survives; the field bus
                     // devices of all the others are moved onto it, and those others are
                     // unregistered and removed from the list.
                     x.OrderBy(y => y.Index).Skip(1).SelectMany(y => y.FieldBusDevices).ToList().ForEach(y =>
                     {
                         x.OrderBy(z => z.Index).First().Add(y);
                     });
                     x.OrderBy(y => y.Index).Skip(1).ToList().ForEach(y =>
                     {
                         StatusReporter.Current.UnRegister(y);
                         Status.AddMessage("DeviceShells", "Remove device shell with id {0} (device shell with the id already exists)", y.UniqueId);
                         DeviceShells.Remove(y);
                     });
                 });

                // Remove additional device shells without a current field bus device
                (from x in DeviceShells
                 where x.IsAdditional && x.CurrentFieldBusDevice == null
                 select x).ToList().ForEach(x =>
                 {
                     StatusReporter.Current.UnRegister(x);
                     Status.AddMessage("DeviceShells", "Remove disconnected additional device shell with id {0}", x.UniqueId);
                     DeviceShells.Remove(x);
                 });

                // Reset is additional of device shells without an additional field bus device
                (from x in DeviceShells
                 where x.IsAdditional
                 select x).ToList().ForEach(x =>
                 {
                     // IsAdditional stays true only while some other shell still has a current
                     // device at the same interface and address.
                     x.IsAdditional = DeviceShells.Any(y => y != x && y.CurrentFieldBusDevice != null && y.CurrentFieldBusDevice.FieldBusInterface == x.CurrentFieldBusDevice.FieldBusInterface && y.CurrentFieldBusDevice.Address == x.CurrentFieldBusDevice.Address);
                 });

                // Remove an initialized offline device shell at the same field bus interface and address as an initialized online device shell
                foreach (var onlineDeviceShell in DeviceShells.Where(x => x.DeviceConnectionType == DeviceConnectionType.Online && x.IsInitialized))
                {
                    // Matches an initialized offline shell at the same interface and address but
                    // with a different UniqueId.
                    DeviceShell offlineDeviceShell = (from x in DeviceShells
                                                      where x.FieldBusInterface != null  // Field bus interface of online and offline device shell
                                                            && (x.FieldBusInterface == onlineDeviceShell.FieldBusInterface)
                                                            && (x.Address == onlineDeviceShell.Address          // field bus device address of online and offline device shell
                                                                 && x.UniqueId != onlineDeviceShell.UniqueId
                                                               )
                                                            && x.DeviceConnectionType == DeviceConnectionType.Offline
                                                            && x.IsInitialized
                                                      select x).FirstOrDefault();

                    if (offlineDeviceShell != null)
                    {
                        // Remove takes the same lock again, which the reentrant lock allows; the
                        // loop breaks because Remove changes DeviceShells while it is being
                        // enumerated, so any further duplicates wait for a later pass.
                        Remove(offlineDeviceShell);
                        break;
                    }
                }
            }
        }
        #endregion

        #region Private IStatusReporter Members
        /// <summary>
        /// Holds the status of the detection thread
        /// </summary>
        private StatusReporterStatus Status { get; set; }

        /// <summary>
        /// used to reference this class in StatusReporter
        /// </summary>
        string IStatusReporter.Name { get => "Device Shell Detector"; }

        /// <summary>
        /// returns the overall status of this detection thread
        /// </summary>
        string IStatusReporter.Report()
        {
            // Returns the status text built from the detection-thread entry and the message
            // buffers set up in the constructor.
            return Status.GetReportString();
        }

        #endregion
    }
}
