/*
 * Polls device parameters on a dedicated thread. One shared instance gathers parameters from
 * registered monitor items and filters them down to readable parameters on online devices. It
 * starts an asynchronous read for each one through its device shell, then waits up to ten seconds
 * for the read callbacks before the next pass. StartMonitoring creates the thread and
 * StopMonitoring signals and joins it; callers and the loop share the item list, guarded by its
 * SyncRoot. Pause flags decide which items take part, and the monitor's state and errors are
 * published through a status reporter registered at construction.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Features.TransducerStructures;
    using Valrolor.Common;

    public class DeviceParameterMonitor : NotifyPropertyChangedItem, IStatusReporter
    {
        #region Fields
        /// <summary>
        /// Created during type initialisation; the private constructor registers it with
        /// StatusReporter.Current, so this is the only instance and the only one registered.
        /// </summary>
        private static readonly DeviceParameterMonitor CurrentDeviceParameterMonitor = new DeviceParameterMonitor();

        private bool _isPaused;

        private bool _isPausedTemporarily;

        /// <summary>
        /// The monitor thread clears this after every pass that finishes without an exception,
        /// whether or not the pass used it, so setting it lets roughly one pass through the regular
        /// pause.
        /// </summary>
        private bool _isSingleUpdateRequested;
        #endregion

        #region Constructors and Destructors        
        private DeviceParameterMonitor()
        {
            // The built-in item is the first entry and collects parameters added one by one
            // through Add(DeviceParameter).
            this.DeviceParameterMonitorItems = new List<IDeviceParameterMonitorItem>();
            this.DeviceParameterList = new DeviceParameterMonitorItem();
            this.DeviceParameterMonitorItems.Add(this.DeviceParameterList);

            this.Status = new StatusReporterStatus();
            this.Status.Add("Stop Requested", () => this.IsStopRequested);
            this.Status.Add("Is Paused", () => this.IsPaused);
            this.Status.Add("Is Paused Temporarily", () => this.IsPausedTemporarily);
            this.Status.Add("Is Single Update Requested", () => this.IsSingleUpdateRequested);
            this.Status.Add("Last Read Device Parameter", () => this.LastReadDeviceParameter);
            this.Status.Add("Monitor Thread", () => this.MonitorThread);
            // Loop exceptions and read timeouts go to "Errors" and per-read logs to
            // "ReadMessages", each buffer holding 500 entries.
            this.Status.AddMessageBuffer("Errors", 500, true);
            this.Status.AddMessageBuffer("ReadMessages", 500);
            StatusReporter.Current.Register(this);
        }
        #endregion

        #region Public Properties        
        public static DeviceParameterMonitor Current => CurrentDeviceParameterMonitor;

        public bool IsPaused
        {
            get => this._isPaused;

            set
            {
                // An unchanged value returns early, so no change notification is raised.
                if (Equals(value, this._isPaused))
                {
                    return;
                }

                this._isPaused = value;
                this.OnPropertyChanged<DeviceParameterMonitor>(x => x.IsPaused);
            }
        }

        public bool IsPausedTemporarily
        {
            get => this._isPausedTemporarily;
            set
            {
                if (Equals(value, this._isPausedTemporarily))
                {
                    return;
                }

                this._isPausedTemporarily = value;
                this.OnPropertyChanged<DeviceParameterMonitor>(x => x.IsPaused);
            }
        }

        public bool IsSingleUpdateRequested
        {
            get => this._isSingleUpdateRequested;

            set
            {
                if (Equals(value, this._isSingleUpdateRequested))
                {
                    return;
                }

                this._isSingleUpdateRequested = value;
                this.OnPropertyChanged<DeviceParameterMonitor>(x => x.IsSingleUpdateRequested);
            }
        }
        #endregion

        #region Properties        
        private string LastReadDeviceParameter { get; set; }

        private bool IsStopRequested { get; set; }

        private Thread MonitorThread { get; set; }

        private AutoResetEvent StopEvent { get; set; }

        private DeviceParameterMonitorItem DeviceParameterList { get; set; }

        private IList<IDeviceParameterMonitorItem> DeviceParameterMonitorItems { get; set; }
        #endregion

        #region Public Methods and Operators       
        /// <summary>
        /// Does nothing while a thread exists. StopEvent is recreated on every start because
        /// StopMonitoring disposes it and sets it to null.
        /// </summary>
        public void StartMonitoring()
        {
            if (this.MonitorThread != null)
            {
                return;
            }

            this.IsStopRequested = false;
            this.StopEvent = new AutoResetEvent(false);
            this.MonitorThread = new Thread(() =>
            {
                Thread.CurrentThread.Name = "DeviceParameterMonitor.MonitorThread";

                // An exception from a pass is logged and skips the 100 ms wait, so the next pass
                // starts at once.
                while (!this.IsStopRequested)
                {
                    try
                    {
                        this.executeMonitorLoop();
                        this.IsSingleUpdateRequested = false;

                        try
                        {
                            if (this.StopEvent != null && !this.IsStopRequested)
                            {
                                // Waits 100 ms between passes, but StopMonitoring setting the
                                // event ends the wait early.
                                this.StopEvent.WaitOne(100);
                            }
                        }
                        catch
                        {
                            //Ignore
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Status.AddMessage("Errors", ex, "Exception in monitor thread");
                    }
                }
            });

            this.MonitorThread.Start();
        }

        /// <summary>
        /// Join waits at most one second, and the fields are cleared afterwards whether or not the
        /// thread has ended, so a later StartMonitoring always creates a new thread.
        /// </summary>
        public void StopMonitoring()
        {
            if (this.MonitorThread == null)
            {
                return;
            }

            this.IsStopRequested = true;
            this.StopEvent.Set();
            this.MonitorThread.Join(1000);
            this.StopEvent.Dispose();
            this.StopEvent = null;
            this.MonitorThread = null;
        }

        public void Add(IDeviceParameterMonitorItem item)
        {
            if (item == null)
            {
                return;
            }

            // Uses the same SyncRoot lock as the snapshot in executeMonitorLoop, so the list never
            // changes while it is copied. Null and duplicate items are ignored.
            lock (((ICollection)this.DeviceParameterMonitorItems).SyncRoot)
            {
                if (!this.DeviceParameterMonitorItems.Contains(item))
                {
                    this.DeviceParameterMonitorItems.Add(item);
                }
            }
        }

        public void Remove(IDeviceParameterMonitorItem item)
        {
            if (item == null)
            {
                return;
            }

            lock (((ICollection)this.DeviceParameterMonitorItems).SyncRoot)
            {
                if (this.DeviceParameterMonitorItems.Contains(item))
                {
                    this.DeviceParameterMonitorItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Single parameters go into the built-in item, whose IgnorePausedFlag is false, so they
        /// obey both pause flags.
        /// </summary>
        public void Add(DeviceParameter deviceParameter) => this.DeviceParameterList.Add(deviceParameter);

        public void Remove(DeviceParameter deviceParameter) => this.DeviceParameterList.Remove(deviceParameter);
        #endregion

        #region Methods
        /// <summary>
        /// Runs one monitoring pass. It builds the list of parameters to read, starts all reads at
        /// once, then blocks until their callbacks have all arrived, a stop is requested, or ten
        /// seconds pass.
        /// </summary>
        private void executeMonitorLoop()
        {
            this.LastReadDeviceParameter = "DeviceParameterMonitor - " + DateTime.Now.ToLongTimeString() + ":";

            var monitorItemSource = new List<IDeviceParameterMonitorItem>();

            // Copies the items under the lock so that filtering and reading run without holding
            // it.
            lock (((ICollection)this.DeviceParameterMonitorItems).SyncRoot)
            {
                monitorItemSource.AddRange(this.DeviceParameterMonitorItems.ToList());
            }
            
            // An item contributes when not paused, when a single update is requested, or when it
            // ignores the pause flag, but IsPausedTemporarily excludes every item. For example,
            // with IsPaused true and no single update, only items with IgnorePausedFlag are read.
            // Null lists count as empty, Distinct merges parameters shared by items, and the last
            // filter keeps readable parameters on online devices whose model is not
            // reinitializing, excluding "xmldat".
            var monitorItems = monitorItemSource
                .Where(x => !this.IsPaused || this.IsSingleUpdateRequested || x.IgnorePausedFlag)
                .Where(x => !this.IsPausedTemporarily)
                .SelectMany(x => x.DeviceParameterMonitorList ?? new List<DeviceParameter>())
                .Distinct()
                .Where(x => x != null && x.IsReadable && x.DeviceShell.DeviceConnectionType == DeviceConnectionType.Online &&
                            x.DeviceShell.DeviceModel?.State != DeviceModelState.ReInitializing && !new List<string> { "xmldat" }.Contains(x.InternalName))
                .ToList();

            // add for each TransducerStructure-Parameter on monitorItems a corresponding TransducerStructure if it is not on there already
            List<DeviceParameter> addTransducerStructures = monitorItems.Where(TransducerStructure.IsTransducerStructureParameter).Select(x => x.DeviceShell)
                .Distinct().Select(x => TransducerStructure.GetTransducerStructureParameter(x.DeviceModel as IHydraulicDeviceModel)).ToList();

            // remove for each TransducerStructure on monitorItems the corresponding TransducerStructure-Parameter if it is on there (double monitoring might cause double structure creation after a RMC filter 
            // extension creation
            var transducerStructureParameters = monitorItems.Where(TransducerStructure.IsTransducerStructureParameter).ToList();

            // The swap happens only when both lists are non-empty: each device's transducer
            // structure is added once, then every transducer structure parameter is removed.
            if (transducerStructureParameters.Any() && addTransducerStructures.Any())
            {
                foreach (var deviceParameter in addTransducerStructures)
                {
                    if (!monitorItems.Contains(deviceParameter))
                    {
                        monitorItems.Add(deviceParameter);
                    }
                }

                transducerStructureParameters.ForEach(x => { monitorItems.Remove(x); });
            }

            // For each online, configurable shell, its "stswrd" parameter is added if it exists
            // and is not already listed. These additions obey the pause flags but have no
            // IgnorePausedFlag exception.
            DeviceShellDetector.Current.DeviceShells.ToList()
                .Where(x => x != null)
                .Where(x => x.DeviceConnectionType == DeviceConnectionType.Online && x.IsConfigurable)
                .Select(x => x.DeviceParameterList.Find("stswrd")).Where(x => x != null)
                .Where(x => (!this.IsPaused || this.IsSingleUpdateRequested) && !this.IsPausedTemporarily)
                .Where(x => !monitorItems.Contains(x)).ToList()
                .ForEach(x =>
                {
                    monitorItems.Add(x);
                });

            // Parameters without a CanOpenAddress are dropped, and an empty result ends the pass
            // before anything is logged.
            monitorItems = monitorItems.Where(x => x.CanOpenAddress != null).ToList();

            if (monitorItems.Count == 0)
            {
                return;
            }

            // readCount counts down in each read callback, and completeMonitorItems records which
            // reads finished, for the timeout report.
            var readCount = monitorItems.Count;
            var completeMonitorItems = new List<DeviceParameter>();
            
            this.Status.AddMessage("ReadMessages", "\r\n### Start new cycle with {0} items ###", readCount);

            monitorItems.ForEach(x =>
            {
                // Appends each name after the prefix, with a space after the first colon and
                // commas after that, e.g. "prefix: a, b".
                this.LastReadDeviceParameter = this.LastReadDeviceParameter + (!this.LastReadDeviceParameter.EndsWith(":") ? ", " : " ") + x.InternalName;

                // Only starts the read; completion is reported through the callback, which may
                // arrive on another thread.
                x.DeviceShell.Read(x, true, true, false, y =>
                {
                    // Locking on monitorItems serialises the counter and list updates when several
                    // callbacks run at the same time.
                    lock (monitorItems)
                    {
                        readCount--;
                        completeMonitorItems.Add(x);
                    }
                    
                    this.Status.AddMessage("ReadMessages", "Read {0} done ({1} items left)", x.InternalName, readCount);

                    if (x.LastUploadTransmission?.MessageLog != null)
                    {
                        foreach (var msg in x.LastUploadTransmission.MessageLog)
                        {
                            // Logs the first letter of the message type, the UTC transmission time
                            // to milliseconds, and the message.
                            this.Status.AddMessage("ReadMessages", "  [{0}] {1:hh:mm:ss.fff}: {2}", msg.Type.ToString().Substring(0, 1), 
                                msg.Message.TransmissionTimeStamp.ToUniversalTime(), msg.Message);
                        }
                    }
                    else
                    {
                        this.Status.AddMessage("ReadMessages", " -> no message log");
                    }
                }, null, z => { }, null);
            });
            
            var t = DateTime.UtcNow;

            // Polls every 100 ms. For example, with 5 reads of which 3 are done after ten seconds,
            // the loop exits with readCount 2 and the gap is logged below.
            while (readCount > 0 && !this.IsStopRequested && DateTime.UtcNow - t < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(100);
            }

            // Reads still outstanding are logged with the elapsed time and the count of unfinished
            // parameters; they are not waited for any further.
            if (readCount > 0)
            {
                var diff = monitorItems.Where(x => !completeMonitorItems.Contains(x)).ToList();
                this.Status.AddMessage("Errors", "Exit with read count {0} (time diff: {1}, diff count: {2})", readCount, DateTime.UtcNow - t, diff.Count);
            }
        }
        #endregion

        #region IStatusReporter 
        private StatusReporterStatus Status { get; set; }

        string IStatusReporter.Name => "Current Device Parameter Monitor";

        string IStatusReporter.Report()
            => this.Status.GetReportString();
        #endregion

        #region DeviceParameterMonitorItem
        /// <summary>
        /// The built-in monitor item, whose list is filled through Add and Remove and never ignores
        /// the pause flag.
        /// </summary>
        internal class DeviceParameterMonitorItem : IDeviceParameterMonitorItem
        {
            #region fields
            private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();
            #endregion

            #region public
            internal void Add(DeviceParameter deviceParameter)
            {
                if (deviceParameter == null)
                {
                    return;
                }

                lock (((ICollection)this._deviceParameterMonitorList).SyncRoot)
                {
                    if (!this._deviceParameterMonitorList.Contains(deviceParameter))
                    {
                        this._deviceParameterMonitorList.Add(deviceParameter);
                    }
                }
            }

            internal void Remove(DeviceParameter deviceParameter)
            {
                if (deviceParameter == null)
                {
                    return;
                }

                lock (((ICollection)this._deviceParameterMonitorList).SyncRoot)
                {
                    if (this._deviceParameterMonitorList.Contains(deviceParameter))
                    {
                        this._deviceParameterMonitorList.Remove(deviceParameter);
                    }
                }
            }
            #endregion
            #region IDeviceParameterMonitorItem
            bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

            IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
            {
                get
                {                    
                    lock (((ICollection)this._deviceParameterMonitorList).SyncRoot)
                    {
                        // Returns a copy made under the lock, so the monitor thread works on a
                        // snapshot.
                        return new List<DeviceParameter>(this._deviceParameterMonitorList);    
                    }
                }
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// A list of parameters whose own contents, from the first constructor argument, are kept apart
    /// from the parameters it hands to the monitor, from the second. The monitor reads only the
    /// second list.
    /// </summary>
    public class DeviceParameterMonitorItemList : List<DeviceParameter>, IDeviceParameterMonitorItem
    {
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        public DeviceParameterMonitorItemList(IList<DeviceParameter> deviceParameterList, IList<DeviceParameter> deviceParameterMonitorList)
        {
            // Both inputs are copied element by element, so later changes to the caller's lists do
            // not reach this object.
            deviceParameterList.ToList().ForEach(x => this.Add(x));
            deviceParameterMonitorList.ToList().ForEach(x => this._deviceParameterMonitorList.Add(x));
        }

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Returns the inner list itself rather than a copy, with no lock.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => this._deviceParameterMonitorList;
    }
}
