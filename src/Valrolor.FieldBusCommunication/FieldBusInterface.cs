namespace Valrolor.FieldBusCommunication
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;

    using Common;
    using Common.Logging;

    /// <summary>
    /// Represents a specific field bus interface which implements the functionality to handle a field bus.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public abstract class FieldBusInterface
        : FieldBusItemBase, IFieldBusInterface, IStatusReporter, IIdentifiable
    {
        #region Fields

        /// <summary>
        /// Actions are keyed by the exact transmission type or by an interface it implements;
        /// several registrations for one key are combined into a single multicast delegate.
        /// </summary>
        private readonly Dictionary<Type, Action<IFieldBusTransmission>> _transmissionReceivingActions = new Dictionary<Type, Action<IFieldBusTransmission>>();
        private readonly Dictionary<Type, Action<IFieldBusTransmission>> _transmissionReceivedActions = new Dictionary<Type, Action<IFieldBusTransmission>>();
        /// <summary>
        /// Maps each typed caller delegate to the one wrapper made for it, so unregistering removes
        /// that same wrapper from the multicast delegate. Registering the same action twice reuses
        /// one wrapper, and a single unregister then removes one of the two entries.
        /// </summary>
        private readonly Dictionary<object, Action<IFieldBusTransmission>> _receivingWrappers = new Dictionary<object, Action<IFieldBusTransmission>>();
        private readonly Dictionary<object, Action<IFieldBusTransmission>> _receivedWrappers = new Dictionary<object, Action<IFieldBusTransmission>>();
        /// <summary>
        /// Completed transmissions wait here until the complete events thread drains them. A
        /// transmission already queued is not added a second time.
        /// </summary>
        private readonly IList<IFieldBusTransmission> _completeTransmissions = new List<IFieldBusTransmission>();

        /// <summary>
        /// The flags start as true and are reset to true on stop, so outside the Started state the
        /// getters report full access regardless of these fields.
        /// </summary>
        private bool _hasControl = true;
        private bool _hasReadWriteAccess = true;

        private LocalizedString? _localizedWarningMessage;
        private LocalizedString? _localizedErrorMessage;

        private IDataCollection<IFieldBusDevice> _fieldBusDevices;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldBusInterface"/> class.
        /// </summary>
        protected FieldBusInterface()
        {
            // The queue is built before the status entries because the status getters and the Add
            // method rely on it existing.
            this.TransmissionQueue = new FieldBusTransmissionQueue(this);

            this.Status = new StatusReporterStatus();
            this.Status.Add("Is Active", () => this.IsActive);
            this.Status.Add("Has Control", () => this.HasControl);
            this.Status.Add("Has Read Write Access", () => this.HasReadWriteAccess);
            this.Status.Add("Communication State", () => this.CommunicationState);
            this.Status.Add("Control Thread", () => this.ExecuteCompleteEventsThread);
            // Buffer sizes cap how many messages are kept: 500 errors and 100 device connection
            // entries.
            this.Status.AddMessageBuffer("Errors", 500, true);
            this.Status.AddMessageBuffer("DeviceConnection", 100, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public abstract string TypeName { get; }

        /// <summary>
        /// Gets the localized name.
        /// </summary>
        /// <value>The localized name.</value>
        public abstract string LocalizedName { get; }

        /// <summary>
        /// Gets the field bus device detector.
        /// </summary>
        /// <value>The field bus device detector.</value>
        /// <threadsafety static="true" instance="true" />
        public abstract FieldBusDeviceDetector DeviceDetector { get; }

        /// <summary>
        /// Gets the unique id.
        /// </summary>
        /// <value>The unique id.</value>
        /// <threadsafety static="true" instance="true" />
        public string UniqueId { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this field bus provider is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        /// <threadsafety static="true" instance="true" />
        public bool IsActive
        {
            // The value is persisted through application settings and defaults to true when
            // nothing is stored yet.
            get => ApplicationSettings.Get<FieldBusInterface, bool>(this, x => x.IsActive, true);
            set
            {
                // Storing the value comes first and then the change is raised, so listeners read
                // the new value before communication starts or stops.
                ApplicationSettings.Set<FieldBusInterface, bool>(this, x => x.IsActive, value);
                this.OnPropertyChanged<FieldBusInterface>(x => x.IsActive);

                if (value)
                {
                    this.StartCommunication();
                }
                else
                {
                    this.StopCommunication();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has control.
        /// </summary>
        /// <value><c>true</c> if this instance has control; otherwise, <c>false</c>.</value>
        /// <threadsafety static="true" instance="true" />
        public bool HasControl
        {
            // Reports true whenever communication is not Started; the stored flag matters only
            // while Started.
            get => this._hasControl || this.CommunicationState != CommunicationState.Started;

            protected set
            {
                if (value != this._hasControl)
                {
                    this._hasControl = value;
                    this.OnPropertyChanged<FieldBusInterface>(x => x.HasControl);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has read write access.
        /// </summary>
        /// <value><c>true</c> if this instance has read write access; otherwise, <c>false</c>.</value>
        /// <threadsafety static="true" instance="true" />
        public bool HasReadWriteAccess
        {
            get => this._hasReadWriteAccess || this.CommunicationState != CommunicationState.Started;

            protected set
            {
                if (value != this._hasReadWriteAccess)
                {
                    this._hasReadWriteAccess = value;
                    this.OnPropertyChanged<FieldBusInterface>(x => x.HasReadWriteAccess);
                }
            }
        }

        /// <summary>
        /// Gets the localized warning message.
        /// </summary>
        /// <value>The localized warning message.</value>
        /// <threadsafety static="true" instance="true" />
        public LocalizedString? LocalizedWarningMessage
        {
            get => this._localizedWarningMessage;

            protected set
            {
                // Only a null to null transition is suppressed; setting the same non-null message
                // twice still raises the change.
                if (this._localizedWarningMessage is null && value is null)
                {
                    return;
                }

                this._localizedWarningMessage = value;
                this.OnPropertyChanged<FieldBusInterface>(x => x.LocalizedWarningMessage);
            }
        }

        /// <summary>
        /// Gets the localized error message.
        /// </summary>
        /// <value>The localized error message.</value>
        /// <threadsafety static="true" instance="true" />
        public LocalizedString? LocalizedErrorMessage
        {
            get => this._localizedErrorMessage;

            protected set
            {
                if (this._localizedErrorMessage is null && value is null)
                {
                    return;
                }

                this._localizedErrorMessage = value;
                this.OnPropertyChanged<FieldBusInterface>(x => x.LocalizedErrorMessage);
            }
        }

        /// <summary>
        /// Gets the localized description.
        /// </summary>
        /// <value>The localized description.</value>
        /// <threadsafety static="true" instance="true" />
        public virtual string LocalizedDescription => this.LocalizedName;

        /// <summary>
        /// Gets the transmission queue.
        /// </summary>
        /// <value>The transmission queue.</value>
        /// <threadsafety static="true" instance="true" />
        public FieldBusTransmissionQueue TransmissionQueue { get; private set; }

        /// <summary>
        /// Gets the field bus devices.
        /// </summary>
        /// <value>The field bus devices.</value>
        /// <threadsafety static="true" instance="true" />
        public virtual IDataCollection<IFieldBusDevice> FieldBusDevices => this._fieldBusDevices ?? (this._fieldBusDevices = CollectionFactory.Create<IFieldBusDevice>());

        /// <summary>
        /// Gets or sets the session.
        /// </summary>
        /// <value>The session.</value>
        internal string Session { get; set; }

        private Thread ExecuteCompleteEventsThread { get; set; }

        private AutoResetEvent ExecuteCompleteEventsResetEvent { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the specified field bus device.
        /// </summary>
        /// <param name="fieldBusDevice">The field bus device.</param>
        protected internal virtual void Add(IFieldBusDevice fieldBusDevice)
        {
            lock (this.FieldBusDevices.SyncRoot)
            {
                // Devices are accepted only while starting or started and no stop is pending, so
                // late detections during shutdown are dropped. Null and duplicate devices are
                // ignored.
                if (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                {
                    if (!this.IsStopCommunicationPending && fieldBusDevice != null && !this.FieldBusDevices.Contains(fieldBusDevice))
                    {
                        this.Status.AddMessage("DeviceConnection", "Add device {0}", fieldBusDevice.Address);
                        this.FieldBusDevices.Add(fieldBusDevice);
                        Logger.Add(new LogEntry(this.GetType(), $"-> Add device {fieldBusDevice}"));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the specified field bus device.
        /// </summary>
        /// <param name="fieldBusDevice">The field bus device.</param>
        public virtual void Remove(IFieldBusDevice fieldBusDevice)
        {
            lock (this.FieldBusDevices.SyncRoot)
            {
                if (fieldBusDevice != null && this.FieldBusDevices.Contains(fieldBusDevice))
                {
                    Logger.Add(new LogEntry(this.GetType(), $"<- Remove device {fieldBusDevice}"));
                    this.Status.AddMessage("DeviceConnection", "Remove device {0}", fieldBusDevice.Address);
                    this.FieldBusDevices.Remove(fieldBusDevice);
                }
            }
        }

        /// <summary>
        /// Removes all device interfaces.
        /// </summary>
        /// <threadsafety static="true" instance="true" />
        public void RemoveAll()
        {
            Logger.Add(new LogEntry(this.GetType(), "Remove all devices"));

            lock (this.FieldBusDevices.SyncRoot)
            {
                this.Status.AddMessage("DeviceConnection", "Remove all devices (count: {0})", this.FieldBusDevices.Count);
                this.FieldBusDevices.Clear();
            }
        }

        /// <summary>
        /// Adds the specified transmission.
        /// </summary>
        /// <param name="transmission">The transmission.</param>
        /// <threadsafety static="true" instance="true" />
        public virtual void Add(IFieldBusTransmission transmission)
        {
            // When not started the transmission is never queued; its complete action still runs on
            // a fresh thread so callers waiting on completion are released and the caller is not
            // blocked.
            if (this.CommunicationState == CommunicationState.Started)
            {
                this.TransmissionQueue.Add(transmission);
            }
            else
            {
                if (transmission != null)
                {
                    if (transmission.CompleteAction != null)
                    {
                        new Thread(() => transmission.CompleteAction(transmission)).Start();
                    }
                }
            }
        }

        /// <summary>
        /// Registers a transmission receiving action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void RegisterTransmissionReceivingAction<T>(Action<T> action)
            where T : class, IFieldBusTransmission
        {
            Action<IFieldBusTransmission> wrapper;
            lock (((ICollection)this._receivingWrappers).SyncRoot)
            {
                // A new wrapper casts with "as", so a transmission that is not a T reaches the
                // action as null.
                wrapper = this._receivingWrappers.ContainsKey(action) ? this._receivingWrappers[action] : transmssion => action(transmssion as T);

                if (!this._receivingWrappers.ContainsKey(action))
                {
                    this._receivingWrappers.Add(action, wrapper);
                }
            }

            // Each action table is guarded by its own lock object, which raising also takes, so
            // raising and registering never modify a table concurrently.
            lock (((ICollection)this._transmissionReceivingActions).SyncRoot)
            {
                if (this._transmissionReceivingActions.ContainsKey(typeof(T)))
                {
                    this._transmissionReceivingActions[typeof(T)] += wrapper;
                }
                else
                {
                    this._transmissionReceivingActions.Add(typeof(T), wrapper);
                }
            }
        }

        /// <summary>
        /// Registers a transmission receiving action.
        /// </summary>
        /// <param name="transmissionType">Type of the transmission.</param>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void RegisterTransmissionReceivingAction(Type transmissionType, Action<IFieldBusTransmission> action)
        {
            lock (((ICollection)this._transmissionReceivingActions).SyncRoot)
            {
                if (this._transmissionReceivingActions.ContainsKey(transmissionType))
                {
                    this._transmissionReceivingActions[transmissionType] += action;
                }
                else
                {
                    this._transmissionReceivingActions.Add(transmissionType, action);
                }
            }
        }

        /// <summary>
        /// Registers a transmission received action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void RegisterTransmissionReceivedAction<T>(Action<T> action)
            where T : class, IFieldBusTransmission
        {
            Action<IFieldBusTransmission> wrapper;
            lock (((ICollection)this._receivingWrappers).SyncRoot)
            {
                wrapper = this._receivedWrappers.ContainsKey(action) ? this._receivedWrappers[action] : transmssion => action(transmssion as T);

                if (!this._receivedWrappers.ContainsKey(action))
                {
                    this._receivedWrappers.Add(action, wrapper);
                }
            }

            lock (((ICollection)this._transmissionReceivedActions).SyncRoot)
            {
                if (this._transmissionReceivedActions.ContainsKey(typeof(T)))
                {
                    this._transmissionReceivedActions[typeof(T)] += wrapper;
                }
                else
                {
                    this._transmissionReceivedActions.Add(typeof(T), wrapper);
                }
            }
        }

        /// <summary>
        /// Registers a transmission received action.
        /// </summary>
        /// <param name="transmissionType">Type of the transmission.</param>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void RegisterTransmissionReceivedAction(Type transmissionType, Action<IFieldBusTransmission> action)
        {
            lock (((ICollection)this._transmissionReceivedActions).SyncRoot)
            {
                if (this._transmissionReceivedActions.ContainsKey(transmissionType))
                {
                    this._transmissionReceivedActions[transmissionType] += action;
                }
                else
                {
                    this._transmissionReceivedActions.Add(transmissionType, action);
                }
            }
        }

        /// <summary>
        /// Unregisters a transmission receiving action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void UnregisterTransmissionReceivingAction<T>(Action<T> action)
            where T : class, IFieldBusTransmission
        {
            // Only actions registered through the generic overload are found in the wrapper table;
            // an action registered twice loses one of its two entries.
            lock (((ICollection)this._transmissionReceivingActions).SyncRoot)
            lock (((ICollection)this._receivingWrappers).SyncRoot)
            {
                if (this._receivingWrappers.ContainsKey(action) && this._transmissionReceivingActions.ContainsKey(typeof(T)))
                {
                    this._transmissionReceivingActions[typeof(T)] -= this._receivingWrappers[action];
                    this._receivingWrappers.Remove(action);
                }
            }
        }

        /// <summary>
        /// Unregisters a transmission receiving action.
        /// </summary>
        /// <param name="transmissionType">Type of the transmission.</param>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void UnregisterTransmissionReceivingAction(Type transmissionType, Action<IFieldBusTransmission> action)
        {
            lock (((ICollection)this._transmissionReceivingActions).SyncRoot)
            {
                if (this._transmissionReceivingActions.ContainsKey(transmissionType))
                {
                    this._transmissionReceivingActions[transmissionType] -= action;
                }
            }
        }

        /// <summary>
        /// Unregisters a transmission received action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void UnregisterTransmissionReceivedAction<T>(Action<T> action)
            where T : class, IFieldBusTransmission
        {
            lock (((ICollection)this._transmissionReceivedActions).SyncRoot)
            lock (((ICollection)this._receivingWrappers).SyncRoot)
            {
                if (this._receivedWrappers.ContainsKey(action) && this._transmissionReceivedActions.ContainsKey(typeof(T)))
                {
                    this._transmissionReceivedActions[typeof(T)] -= this._receivedWrappers[action];
                    this._receivedWrappers.Remove(action);
                }
            }
        }

        /// <summary>
        /// Unregisters a transmission received action.
        /// </summary>
        /// <param name="transmissionType">Type of the transmission.</param>
        /// <param name="action">The action.</param>
        /// <threadsafety static="true" instance="true" />
        public void UnregisterTransmissionReceivedAction(Type transmissionType, Action<IFieldBusTransmission> action)
        {
            lock (((ICollection)this._transmissionReceivedActions).SyncRoot)
            {
                if (this._transmissionReceivedActions.ContainsKey(transmissionType))
                {
                    this._transmissionReceivedActions[transmissionType] -= action;
                }
            }
        }

        /// <summary>
        /// Starts the communication in background.
        /// </summary>
        /// <param name="exitAction">The exit action.</param>
        /// <exception cref="System.Exception"></exception>
        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            // The event lets ProcessCompleteTransmission wake the worker at once instead of
            // waiting out its 100 ms poll.
            this.ExecuteCompleteEventsResetEvent = new AutoResetEvent(false);
            this.ExecuteCompleteEventsThread = new Thread(() =>
            {
                Logger.Add(new LogEntry(this.GetType(), $">> Execute complete events thread start ({this.CommunicationState})"));

                try
                {
                    Thread.CurrentThread.Name = "FieldBusInterface.ExecuteCompleteEventsThread";

                    // The outer loop restarts the inner one after an exception, so one failing
                    // callback cannot end the worker while communication runs.
                    while (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                    {
                        try
                        {
                            while (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                            {
                                List<IFieldBusTransmission> completeTransmissions;

                                lock (((ICollection)this._completeTransmissions).SyncRoot)
                                {
                                    // The list is copied and cleared under the lock, and callbacks
                                    // then run without it, so a callback may queue new
                                    // transmissions without deadlocking.
                                    completeTransmissions = this._completeTransmissions.ToList();
                                    this._completeTransmissions.Clear();
                                }

                                completeTransmissions.ForEach(x =>
                                {
                                    if (x.CompleteAction != null)
                                    {
                                        // Complete actions and the time stamp apply only to
                                        // transmissions of the current session; older sessions are
                                        // dropped silently.
                                        if (x.Session == this.Session)
                                        {
                                            try
                                            {
                                                x.CompleteAction?.Invoke(x);
                                            }
                                            catch
                                            {
                                                // Ignore. Thread has to be kept running.
                                            }

                                            x.CompleteTimeStamp = DateTime.UtcNow;
                                        }
                                    }

                                    try
                                    {
                                        this.raiseTransmissionActions(this._transmissionReceivedActions, x);
                                    }
                                    catch
                                    {
                                        // Ignore. Thread has to be kept running.
                                    }
                                });

                                // The count is read without the lock; a transmission added just
                                // after the read is still picked up, because the Set call wakes
                                // the wait or the 100 ms timeout expires.
                                if (this._completeTransmissions.Count == 0)
                                {
                                    if (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                                    {
                                        this.ExecuteCompleteEventsResetEvent.WaitOne(100);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.AddError(new LogEntry(this.GetType(), "Error in execute complete events thread occurred (thread will continue)", exception));
                            this.Status.AddMessage("Errors", exception, "Exception in execute complete events thread");
                        }
                    }

                    Logger.Add(new LogEntry(this.GetType(), "<< Execute complete events thread exit"));
                }
                catch (Exception exception)
                {
                    Logger.AddError(new LogEntry(this.GetType(), "<< Execute complete events thread exit with error", exception));
                }
            });

            this.ExecuteCompleteEventsThread.Start();
        }

        /// <summary>
        /// Stops the communication in background.
        /// </summary>
        /// <param name="exitAction">The exit action.</param>
        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            this.DeviceDetector.RemoveAllPauseRequester();

            this.ExecuteCompleteEventsResetEvent?.Set();
            if (this.ExecuteCompleteEventsThread != null)
            {
                if (this.ExecuteCompleteEventsThread.IsAlive)
                {
                    // Waits up to 10 seconds for the worker to see the state change and exit;
                    // after that the thread is aborted.
                    if (!this.ExecuteCompleteEventsThread.Join(10000))
                    {
                        this.ExecuteCompleteEventsThread.Abort();
                    }
                }
            }

            // The event is disposed only after the worker has ended, because the worker waits on
            // it.
            this.ExecuteCompleteEventsResetEvent?.Dispose();
            this.ExecuteCompleteEventsResetEvent = null;
            this.ExecuteCompleteEventsThread = null;

            this.HasControl = true;
            this.HasReadWriteAccess = true;
        }

        /// <summary>
        /// Sets the last communication time stamp.
        /// </summary>
        /// <param name="transmission">The transmission.</param>
        protected void SetLastCommunicationTimeStamp(IFieldBusTransmission transmission)
        {
            transmission.LastCommunicationTimeStamp = DateTime.UtcNow;

            if (transmission.InvolvedAddress != null)
            {
                // Every device with a matching address is updated, since the address need not be
                // unique in the list.
                var device = this.FieldBusDevices.Where(x => x.Address == transmission.InvolvedAddress).ToList();
                device.ForEach(x => x.LastCommunicationTimeStamp = DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Processes a complete transmission.
        /// </summary>
        /// <param name="transmission">The transmission.</param>
        /// <threadsafety instance="true" />
        protected internal virtual void ProcessCompleteTransmission(IFieldBusTransmission transmission)
        {
            Logger.AddDetail(new LogEntry(this.GetType(), $"Process complete transmission {transmission.GetType().Name}"));

            lock (((ICollection)this._completeTransmissions).SyncRoot)
            {
                if (!this._completeTransmissions.Contains(transmission))
                {
                    this._completeTransmissions.Add(transmission);
                }
            }

            // If communication was never started or has already stopped, the event is null or
            // disposed and no worker needs waking.
            try
            {
                this.ExecuteCompleteEventsResetEvent?.Set();
            }
            catch (ObjectDisposedException)
            {
                // The worker has already ended.
            }
        }

        /// <summary>
        /// Raises the transmission receiving actions.
        /// </summary>
        /// <param name="transmission">The transmission.</param>
        protected void RaiseTransmissionReceivingActions(IFieldBusTransmission transmission)
        {
            this.raiseTransmissionActions(this._transmissionReceivingActions, transmission);
        }

        /// <summary>
        /// Raises the transmission received actions.
        /// </summary>
        /// <param name="transmission">The transmission.</param>
        protected void RaiseTransmissionReceivedActions(IFieldBusTransmission transmission)
        {
            this.raiseTransmissionActions(this._transmissionReceivedActions, transmission);
        }

        private void raiseTransmissionActions(Dictionary<Type, Action<IFieldBusTransmission>> transmissionActions, IFieldBusTransmission transmission)
        {
            // Ignore receiving actions from older sessions
            if (transmission.Session != this.Session)
            {
                return;
            }

            // Actions run while the table lock is held, so an action that registers or unregisters
            // from another thread blocks until it returns.
            lock (((ICollection)transmissionActions).SyncRoot)
            {
                // Actions for the exact runtime type run first and then those for each interface
                // it implements; base classes are not matched.
                if (transmissionActions.ContainsKey(transmission.GetType()))
                {
                    transmissionActions[transmission.GetType()]?.Invoke(transmission);
                }

                foreach (Type type in transmission.GetType().GetInterfaces())
                {
                    if (transmissionActions.ContainsKey(type))
                    {
                        transmissionActions[type]?.Invoke(transmission);
                    }
                }
            }
        }

        #endregion

        #region IStatusReporter Members

        /// <summary>
        /// Gets the status reporter status instance.
        /// </summary>
        /// <value>The status.</value>
        public StatusReporterStatus Status { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string IStatusReporter.Name => $"{this.GetType().Name}: {this.LocalizedName} ({this.TypeName})";

        /// <summary>
        /// Reports this state.
        /// </summary>
        string IStatusReporter.Report()
        {
            return this.Status.GetReportString();
        }

        #endregion
    }
}
