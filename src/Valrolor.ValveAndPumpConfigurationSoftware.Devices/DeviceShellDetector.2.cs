/*
 * Keeps a list of device shells in step with the field bus gateway's device list on a background
 * thread. It exposes that list as three views: every shell, the shells whose device model is set,
 * and a scroll order that can be rotated left or right. StartDeviceDetection subscribes to gateway
 * list changes and starts a worker that runs SynchDevices about once a second, or sooner when the
 * gateway list changes or RaiseSync is called. StopDeviceDetection ends the worker and disposes
 * the shells it holds. Add, Remove, the scroll methods, stopping and the worker's sync all lock
 * DeviceShells.SyncRoot, so they do not interleave with each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class DeviceShellDetector : NotifyPropertyChangedItem, IStatusReporter
    {
        #region Fields

        /// <summary>
        /// Singleton
        /// </summary>
        private static readonly DeviceShellDetector _current = new DeviceShellDetector();

        /// <summary>
        /// Set by StopDeviceDetection and read by the worker loop at the top of each pass; it is
        /// reset to false on each start so a stopped detector can be started again.
        /// </summary>
        private bool _isStopRequested;

        /// <summary>
        /// Backing fields for the three views; each is created by CollectionFactory on first access
        /// of its property, so reads through the properties do not return null.
        /// </summary>
        private IDataCollection<DeviceShell> _deviceShells;
        private IDataCollection<DeviceShell> _initializedDeviceShells;
        private IDataCollection<DeviceShell> _scrollableDeviceShells;

        #endregion Fields

        /// <summary>
        /// Private constructor because of singleton
        /// </summary>
        private DeviceShellDetector()
        {
            StatusReporter.Current.Register(this);
            Status = new StatusReporterStatus();
            // A lambda is passed rather than the current value, so the thread entry is read when
            // the lambda is called, not fixed at construction.
            Status.Add("Detection Thread", () => DetectionThread);
            Status.AddMessageBuffer("Errors", 500, useCircularBuffer: true);
            Status.AddMessageBuffer("DeviceShells", 100, useCircularBuffer: true);
        }

        #region Properties

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static DeviceShellDetector Current
        {
            get { return _current; }
        }

        /// <summary>
        /// True from a start until the matching stop completes; it turns repeated Start or Stop
        /// calls into no-ops and keeps the signalling methods from touching the wait handle while
        /// none exists.
        /// </summary>
        public bool IsDeviceDetectionStarted { get; private set; }

        public IDataCollection<DeviceShell> DeviceShells
        {
            get { return _deviceShells ?? (_deviceShells = CollectionFactory.Create<DeviceShell>()); }
        }

        /// <summary>
        /// Holds shells whose DeviceModel is set: AddSorted adds them directly when a model is
        /// already present, otherwise OnDeviceShellPropertyChanged adds them later when the model
        /// arrives.
        /// </summary>
        public IDataCollection<DeviceShell> InitializedDeviceShells
        {
            get { return _initializedDeviceShells ?? (_initializedDeviceShells = CollectionFactory.Create<DeviceShell>()); }
        }

        /// <summary>
        /// Same shells as DeviceShells but in a rotatable order used by ScrollLeft and ScrollRight;
        /// AddSorted inserts new shells so the ring stays in sort order relative to its current
        /// rotation.
        /// </summary>
        public IDataCollection<DeviceShell> ScrollableDeviceShells
        {
            get { return _scrollableDeviceShells ?? (_scrollableDeviceShells = CollectionFactory.Create<DeviceShell>()); }
        }

        private Thread DetectionThread { get; set; }

        /// <summary>
        /// Signalled to cut the worker's one-second wait short; it exists only between a start and
        /// a stop.
        /// </summary>
        private AutoResetEvent DetectionResetEvent { get; set; }

        #endregion Properties

        #region Methods

        public void StartDeviceDetection()
        {
            if (IsDeviceDetectionStarted) { return; }

            _isStopRequested = false;

            DetectionResetEvent = new AutoResetEvent(false);

            IsDeviceDetectionStarted = true;

            (FieldBusGateway.Current.FieldBusDevices as INotifyCollectionChanged).CollectionChanged += FieldBusGateway_DeviceCollectionChanged;

            // Each pass sleeps 100 ms, syncs, then waits up to 1000 ms for a signal. An
            // AutoResetEvent stays set until a wait consumes it, so a signal arriving during a
            // sync makes the next wait return at once and no gateway change is missed. The 100 ms
            // sleep keeps a burst of signals from running syncs back to back.
            DetectionThread = new Thread(() =>
                {
                    Thread.CurrentThread.Name = "DeviceShellDetectorThread";

                    while (_isStopRequested == false)
                    {
                        Thread.Sleep(100);

                        SynchDevices();

                        DetectionResetEvent.WaitOne(1000);
                    }
                });

            DetectionThread.Start();
        }

        public void StopDeviceDetection()
        {
            if (IsDeviceDetectionStarted == false) { return; }

            (FieldBusGateway.Current.FieldBusDevices as INotifyCollectionChanged).CollectionChanged -= FieldBusGateway_DeviceCollectionChanged;

            // The gateway handler was detached above, before the event is disposed below, so
            // gateway changes raised after the detach no longer reach the event.
            _isStopRequested = true;

            // Wakes the worker so it sees the stop flag; Join waits until the thread has ended.
            DetectionResetEvent.Set();
            DetectionThread.Join();

            DetectionResetEvent.Dispose();
            DetectionResetEvent = null;

            DetectionThread = null;

            // Shells are cleared only after Join, so the worker cannot be syncing them at the same
            // time; each is unregistered from the status reporter and disposed before the list is
            // emptied.
            lock (DeviceShells.SyncRoot)
            {
                Status.AddMessage("DeviceShells", "Remove all device shells because of stop (count: {0})", DeviceShells.Count);

                ScrollableDeviceShells.Clear();
                DeviceShells.ToList().ForEach(x =>
                    {
                        StatusReporter.Current.UnRegister(x);
                        x.Dispose();
                    });
                DeviceShells.Clear();
            }

            // Cleared last, so a Start called after this creates a fresh event and thread.
            IsDeviceDetectionStarted = false;
        }

        public void Add(DeviceShell deviceShell)
        {
            lock (DeviceShells.SyncRoot)
            {
                AddSorted(deviceShell);
            }
        }

        public void Remove(DeviceShell deviceShell)
        {
            lock (DeviceShells.SyncRoot)
            {
                // A shell is subscribed to OnDeviceShellPropertyChanged only while its model is
                // still null, so the handler is detached only in that case.
                if (deviceShell.DeviceModel == null)
                {
                    deviceShell.PropertyChanged -= OnDeviceShellPropertyChanged;
                }

                if (InitializedDeviceShells.Contains(deviceShell)) { InitializedDeviceShells.Remove(deviceShell); }

                if (DeviceShells.Contains(deviceShell))
                {
                    StatusReporter.Current.UnRegister(deviceShell);

                    Status.AddMessage("DeviceShells", "Remove device shell with id {0}", deviceShell.UniqueId);

                    ScrollableDeviceShells.Remove(deviceShell);
                    DeviceShells.Remove(deviceShell);

                    deviceShell.IsRemoved = true;
                    // After this shell is gone, the first remaining shell on the same interface
                    // and address has its additional flag cleared, so one surviving shell at that
                    // address is no longer marked additional.
                    DeviceShells.Where(x => x.FieldBusInterface == deviceShell.FieldBusInterface && x.Address == deviceShell.Address).Take(1).ToList().ForEach(x => x.IsAdditional = false);

                    if (deviceShell.FieldBusDevices.Any(x => x.FieldBusInterface != null))
                    {
                        deviceShell.FieldBusDevices.ToList().ForEach(x => x.FieldBusInterface.Remove(x));
                    }

                    deviceShell.Dispose();
                }
            }
        }

        public void ScrollLeft(DeviceShell selectedDeviceShell)
        {
            lock (DeviceShells.SyncRoot)
            {
                if (ScrollableDeviceShells.Count == 0) { return; }

                // Both branches end with the last shell moved to the front. For [A,B,C] with C
                // selected, A and B are each moved behind C in turn, giving [C,A,B]; otherwise C
                // is moved to index 0, also giving [C,A,B].
                if (ScrollableDeviceShells.Last() == selectedDeviceShell)
                {
                    // ToList copies the shells first, so removing and re-adding them does not
                    // disturb the enumeration.
                    ScrollableDeviceShells.Take(ScrollableDeviceShells.Count - 1).ToList().ForEach(x =>
                        {
                            ScrollableDeviceShells.Remove(x);
                            ScrollableDeviceShells.Add(x);
                        });
                }
                else
                {
                    DeviceShell deviceShell = ScrollableDeviceShells.Last();
                    ScrollableDeviceShells.Remove(deviceShell);
                    ScrollableDeviceShells.Insert(0, deviceShell);
                }
            }
        }

        public void ScrollRight(DeviceShell selectedDeviceShell)
        {
            lock (DeviceShells.SyncRoot)
            {
                if (ScrollableDeviceShells.Count == 0) { return; }

                // Both branches end with the first shell moved to the end. For [A,B,C] with A
                // selected, C then B are each moved to index 0, giving [B,C,A]; otherwise A is
                // moved to the end, also giving [B,C,A].
                if (ScrollableDeviceShells.First() == selectedDeviceShell)
                {
                    ScrollableDeviceShells.Skip(1).Reverse().ToList().ForEach(x =>
                        {
                            ScrollableDeviceShells.Remove(x);
                            ScrollableDeviceShells.Insert(0, x);
                        });

                }
                else
                {
                    DeviceShell deviceShell = ScrollableDeviceShells.First();
                    ScrollableDeviceShells.Remove(deviceShell);
                    ScrollableDeviceShells.Add(deviceShell);
                }
            }

        }

        /// <summary>
        /// Lets other code in this assembly request an immediate sync pass instead of waiting for
        /// the one-second timeout; ignored while detection is stopped.
        /// </summary>
        internal void RaiseSync()
        {
            if (IsDeviceDetectionStarted == false) { return; }

            DetectionResetEvent.Set();
        }

        private void AddSorted(DeviceShell deviceShell)
        {
            // Duplicate adds are ignored, so a shell appears at most once in DeviceShells and in
            // the ring.
            if (DeviceShells.Contains(deviceShell)) { return; }

            int index = 0;

            if (ScrollableDeviceShells.Any())
            {
                // Sorts the current ring plus the new shell with DeviceShell's default ordering to
                // find the shell just before it; when the new shell sorts first, its predecessor
                // wraps to the largest shell.
                var list = ScrollableDeviceShells.ToList()
                                                 .Concat(new[] { deviceShell })
                                                 .OrderBy(x => x)
                                                 .ToList();

                int idx = list.IndexOf(deviceShell) - 1;
                DeviceShell previous = list[idx == -1 ? list.Count - 1 : idx];

                // The new shell goes right after its predecessor in the ring. With ring [A,B,C]
                // and a new shell Z sorting before A, the predecessor is C, the ring's last, so Z
                // goes to index 0 giving [Z,A,B,C]; with the rotated ring [C,A,B], C is at index 0
                // and not last, so Z goes to index 1 giving [C,Z,A,B].
                index = ((previous == ScrollableDeviceShells.Last()) && (idx == -1)) ? 0 : ScrollableDeviceShells.ToList().IndexOf(previous) + 1;

                // Keeps the index within 0..Count, the range Insert accepts.
                index = Math.Max(0, Math.Min(ScrollableDeviceShells.Count, index));
            }

            ScrollableDeviceShells.Insert(index, deviceShell);
            DeviceShells.Add(deviceShell);

            StatusReporter.Current.Register(deviceShell);

            // A shell with a UniqueId is logged by that id, otherwise by its current device
            // address and interface id read through null-conditional access.
            if (deviceShell.UniqueId != null)
            {
                Status.AddMessage("DeviceShells", "Add device shell for offline device with id {0}", deviceShell.UniqueId);
            }
            else
            {
                Status.AddMessage("DeviceShells", "Add device shell for device with address {0} (field bus interface {1})",
                                                  deviceShell.CurrentFieldBusDevice?.Address,
                                                  deviceShell.FieldBusInterface?.UniqueId);
            }

            if (deviceShell.DeviceModel != null)
            {
                InitializedDeviceShells.Add(deviceShell);
            }
            else
            {
                deviceShell.PropertyChanged += OnDeviceShellPropertyChanged;
            }
        }

        /// <summary>
        /// Runs on whichever thread raises the shell's PropertyChanged. Once DeviceModel becomes
        /// non-null it unsubscribes, so this handler adds each shell to InitializedDeviceShells at
        /// most once.
        /// </summary>
        private void OnDeviceShellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            DeviceShell deviceShell = sender as DeviceShell;

            if (deviceShell != null)
            {
                if ((args.PropertyName == "DeviceModel") && (deviceShell.DeviceModel != null))
                {
                    deviceShell.PropertyChanged -= OnDeviceShellPropertyChanged;
                    InitializedDeviceShells.Add(deviceShell);
                }
            }
        }

        /// <summary>
        /// Any change to the gateway's device list only wakes the worker early; the change details
        /// are not used because SynchDevices rebuilds from a full snapshot.
        /// </summary>
        private void FieldBusGateway_DeviceCollectionChanged(object sender, EventArgs args)
        {
            if (IsDeviceDetectionStarted == false) { return; }

            DetectionResetEvent.Set();
        }

        private void SynchDevices()
        {
            IList<IFieldBusDevice> fieldBusDevices;

            // Copies the gateway list under its own lock and releases that lock before taking
            // DeviceShells.SyncRoot, so the sync works on a stable snapshot and does not hold both
            // locks at once.
            lock (FieldBusGateway.Current.FieldBusDevices.SyncRoot)
            {
                fieldBusDevices = FieldBusGateway.Current.FieldBusDevices.ToList();
            }

            lock (DeviceShells.SyncRoot)
            {
                // Step 1: each device a shell holds that is no longer in the snapshot is passed to
                // the shell's Remove; when that returns true, the shell itself is dropped from all
                // three views, unsubscribed and disposed.
                DeviceShells.ToList().ForEach(x =>
                    {
                        x.FieldBusDevices.Where(y => fieldBusDevices.Contains(y) == false)
                                         .ToList()
                                         .ForEach(y =>
                                             {
                                                 if (x.Remove(y))
                                                 {
                                                     StatusReporter.Current.UnRegister(x);

                                                     Status.AddMessage("DeviceShells", "Remove disconnected device shell with id {0}", x.UniqueId);

                                                     ScrollableDeviceShells.Remove(x);
                                                     DeviceShells.Remove(x);
                                                     InitializedDeviceShells.Remove(x);
                                                     x.PropertyChanged -= OnDeviceShellPropertyChanged;
                                                     x.Dispose();
                                                 }
                                             });
                    });

                // Step 2: each snapshot device not held by any shell gets a new shell. The second
                // constructor argument is true when an existing shell's current device is on the
                // same interface and address. It is evaluated per device after the previous
                // AddSorted, so a second new device at the same address also sees the shell just
                // created for the first.
                fieldBusDevices.Where(x => DeviceShells.SelectMany(y => y.FieldBusDevices).Contains(x) == false)
                               .ToList()
                               .ForEach(x => AddSorted(new DeviceShell(x, DeviceShells.Any(y => (y.CurrentFieldBusDevice != null) &&
                                                                                                 (y.CurrentFieldBusDevice.FieldBusInterface == x.FieldBusInterface) &&
                                                                                                 (y.CurrentFieldBusDevice.Address == x.Address)))));

                // Step 3: initialized, non-additional shells sharing a UniqueId are merged. The
                // one with the lowest Index receives the field bus devices of the others, which
                // are then dropped from DeviceShells and the ring; shells with Index 2 and 5 leave
                // only the Index 2 shell, now holding both device sets.
                DeviceShells.Where(x => x.IsInitialized && x.IsAdditional == false)
                            .GroupBy(x => x.UniqueId)
                            .Where(x => x.Count() > 1)
                            .ToList()
                            .ForEach(x =>
                                {
                                    x.OrderBy(y => y.Index)
                                     .Skip(1)
                                     .SelectMany(y => y.FieldBusDevices)
                                     .ToList()
                                     .ForEach(y => x.OrderBy(z => z.Index).First().Add(y));

                                    x.OrderBy(y => y.Index)
                                     .Skip(1)
                                     .ToList()
                                     .ForEach(y =>
                                         {
                                             StatusReporter.Current.UnRegister(y);
                                             Status.AddMessage("DeviceShells", "Remove device shell with id {0} (device shell with the id already exists)", y.UniqueId);

                                             ScrollableDeviceShells.Remove(y);
                                             DeviceShells.Remove(y);
                                         });
                                });

                // Step 4: additional shells that have lost their current device are dropped; this
                // must run before step 5, which reads CurrentFieldBusDevice of each remaining
                // additional shell.
                DeviceShells.Where(x => x.IsAdditional && (x.CurrentFieldBusDevice == null))
                            .ToList()
                            .ForEach(x =>
                                {
                                    StatusReporter.Current.UnRegister(x);

                                    Status.AddMessage("DeviceShells", "Remove disconnected additional device shell with id {0}", x.UniqueId);

                                    ScrollableDeviceShells.Remove(x);
                                    DeviceShells.Remove(x);
                                });

                // Step 5: an additional shell stays additional only while some other shell's
                // current device is on the same interface and address.
                DeviceShells.Where(x => x.IsAdditional)
                            .ToList()
                            .ForEach(x => x.IsAdditional = DeviceShells.Any(y => (y != x) && (y.CurrentFieldBusDevice != null) &&
                                                                                          (y.CurrentFieldBusDevice.FieldBusInterface == x.CurrentFieldBusDevice.FieldBusInterface) &&
                                                                                          (y.CurrentFieldBusDevice.Address == x.CurrentFieldBusDevice.Address)));

                // Step 6: for each online, initialized shell, an initialized offline shell on the
                // same interface and address but with a different UniqueId is removed through
                // Remove, whose lock is re-entered on this thread.
                foreach (DeviceShell offlineDeviceShell in DeviceShells.Where(x => (x.DeviceConnectionType == DeviceConnectionType.Online) && x.IsInitialized))
                {
                    DeviceShell deviceShell = DeviceShells.FirstOrDefault(x => (x.FieldBusInterface != null) &&
                                                                               (x.FieldBusInterface == offlineDeviceShell.FieldBusInterface) && (x.Address == offlineDeviceShell.Address) &&
                                                                               (x.UniqueId != offlineDeviceShell.UniqueId) &&
                                                                               (x.DeviceConnectionType == DeviceConnectionType.Offline) && x.IsInitialized);

                    if (deviceShell != null)
                    {
                        Remove(deviceShell);

                        // Remove changes DeviceShells while it is being enumerated, so the loop
                        // stops after one removal; any further match is handled on the worker's
                        // next pass.
                        break;
                    }
                }
            }
        }

        #endregion Methods

        #region IStatusReporter

        /// <summary>
        /// Created in the constructor; holds the thread entry and the two message buffers that
        /// Report renders.
        /// </summary>
        private StatusReporterStatus Status { get; set; }

        string IStatusReporter.Name
        {
            get { return "Device Shell Detector"; }
        }

        string IStatusReporter.Report()
        {
            return Status.GetReportString();
        }

        #endregion IStatusReporter
    }
}
