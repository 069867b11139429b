/*
 * Runs a CANopen link over one port of an Ixxat VCI device using two background threads, which
 * StartCommunicationInBackground creates and StopCommunicationInBackground joins. The control
 * thread keeps an ICanControl and an ICanSocket open, reads bus load and line bit rate, picks the
 * bit rate by passive or active detection or from the manual setting, and lets the device detector
 * scan and drop devices. The send/receive thread keeps an ICanChannel with its reader and writer
 * open and, under ControlLock, reads frames, hands them on and sends queued transmissions.
 * IsBitRateValid joins the threads: the control thread queues a probe and waits on
 * MessageReceivedResetEvent, which the send/receive thread sets when a frame with a valid CAN id
 * arrives.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Ixxat.Vci3;
    using Ixxat.Vci3.Bal;
    using Ixxat.Vci3.Bal.Can;
    using Valrolor.Common;
    using Valrolor.Common.Logging;
    using Valrolor.FieldBusCommunication.CanOpen;
    using Valrolor.FieldBusCommunication.Properties;

    /// <summary>
    /// CANopen interface based on an Ixxat device port.
    /// </summary>
    public class IxxatCanInterface : CanOpenInterface
    {
        #region private properties

        /// <summary>
        /// UTC time at which EnsureCanChannel last opened the channel; once this is more than one
        /// minute old, the next pass disposes the channel and opens it again.
        /// </summary>
        private DateTime _lastTimeStamp = DateTime.MaxValue;

        private bool _initializationErrorOccurred;

        /// <summary>
        /// Each frame this interface sends is added here, and frames are sent with self-reception
        /// requested, so ProcessTransmissions runs every received batch through this filter before
        /// processing it; StopIxxat empties it.
        /// </summary>
        private SelfReceptionMessageFilter SelfReceptionMessageFilter { get; } = new SelfReceptionMessageFilter();

        /// <summary>
        /// Backing fields for the locks below, each created on first read of its property.
        /// </summary>
        private LockItem _startLock;

        private LockItem _stopLock;

        private LockItem _startStopThreadLock;

        private LockItem _controlLock;

        /// <summary>
        /// Fixed bit rates that active detection tries in list order; the constructor leaves out
        /// AutoActive, AutoPassive and Unknown, and UpdateBitRateDetectionBitRates moves each rate
        /// that was found to the front.
        /// </summary>
        private readonly IList<CanOpenBitRate> _bitRateDetectionBitRates;

        /// <summary>
        /// Earliest UTC time a transmission involving a given node id may be sent; keys are exactly
        /// node ids 1 to 127, as filled in by the constructor.
        /// </summary>
        private Dictionary<byte, DateTime> NextPossibleSendTime { get; }

        #endregion private properties

        #region internal constructors

        /// <summary>
        /// Builds the per-node send times, fixes port, device and UniqueId, copies the candidate
        /// bit rates and registers status values; no thread or device handle is opened here.
        /// </summary>
        internal IxxatCanInterface(IVciDevice vciDevice, byte port)
        {
            // initialize next possible send time for all slave devices...
            this.NextPossibleSendTime = new Dictionary<byte, DateTime>();
            // Every node starts at DateTime.MinValue, so no transmission is held back until one of
            // the listed transmission types completes for that node.
            for (byte x = 1; x < 128; x++)
            {
                this.NextPossibleSendTime.Add(x, DateTime.MinValue);
            }

            this.Port = port;
            this.VciDevice = vciDevice;

            // UniqueId is fixed here, while LocalizedName builds the same text again on every
            // read.
            this.UniqueId = CreateName(this.VciDevice, this.Port);

            // Only concrete bit rates are kept, because each candidate is converted to an Ixxat
            // rate and used to start the line during active detection.
            this._bitRateDetectionBitRates = AvailableSelectableBitRates.Where(x => x != CanOpenBitRate.AutoActive && x != CanOpenBitRate.AutoPassive && x != CanOpenBitRate.Unknown).ToList();

            // Status values are delegates, so every status read shows the current value and not
            // the value at construction.
            this.Status.Add("Is Can Control Started", () => this.IsCanControlStarted);

            this.Status.Add("Is Initialization Error Occurred", () => this.InitializationErrorOccurred);

            this.Status.Add("Bit Rate", () => this.BitRate);

            this.Status.Add("Bus Load", () => this.BusLoad);

            this.Status.Add("Control Thread", () => this.ControlThread);

            this.Status.Add("Send Receive Thread", () => this.SendReceiveThread);

            // Both threads write sent and received frames into this buffer by this name, using
            // "[S|...]" and "[R| ]" as prefixes.
            this.Status.AddMessageBuffer("CanOpenMessageBuffer", 500, false);
        }

        #endregion internal constructors

        #region public properties

        /// <summary>
        /// Gets or sets the bit rate.
        /// </summary>
        public override CanOpenBitRate BitRate
        {
            get
            {
                return base.BitRate;
            }

            set
            {
                base.BitRate = value;
            }
        }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        public override string TypeName
        {
            get
            {
                return this.VciDevice.Description;
            }
        }

        /// <summary>
        /// Gets the localized name of the interface.
        /// </summary>
        public override string LocalizedName
        {
            get
            {
                // Built from VciDevice and Port on each call, so it follows later changes to
                // either through their setters.
                return CreateName(this.VciDevice, this.Port);
            }
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        public byte Port { get; internal set; }

        /// <summary>
        /// Gets the start lock used by the methods Start() and StartInBackground().
        /// </summary>
        protected override LockItem StartLock
        {
            get
            {
                // The null-coalescing assignment creates the lock on first read and then returns
                // the same instance.
                return this._startLock ?? (this._startLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.StartLock"));
            }
        }

        /// <summary>
        /// Gets the stop lock used by the methods Start() and StartInBackground().
        /// </summary>
        protected override LockItem StopLock
        {
            get
            {
                return this._stopLock ?? (this._stopLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.StopLock"));
            }
        }

        /// <summary>
        /// Gets the start stop thread lock used by the methods Start() and StartInBackground().
        /// </summary>
        protected override LockItem StartStopThreadLock
        {
            get
            {
                return this._startStopThreadLock ?? (this._startStopThreadLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.StartStopThread"));
            }
        }

        /// <summary>
        /// Held by StartIxxat and StopIxxat on the control thread and around ProcessTransmissions
        /// on the send/receive thread, so no frame is read or sent while the line is being
        /// reinitialized.
        /// </summary>
        private LockItem ControlLock
        {
            get
            {
                return this._controlLock ?? (this._controlLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.ControlLock"));
            }
        }

        #endregion public properties

        #region internal properties

        internal IVciDevice VciDevice { get; set; }

        #endregion internal properties

        #region private properties

        /// <summary>
        /// Thread and wake-up event pairs for the two loops; StopCommunicationInBackground sets,
        /// joins, disposes and clears each pair.
        /// </summary>
        private Thread ControlThread { get; set; }

        private AutoResetEvent ControlResetEvent { get; set; }

        private Thread SendReceiveThread { get; set; }

        private AutoResetEvent SendReceiveResetEvent { get; set; }

        /// <summary>
        /// Set true only when StartIxxat completes its final StartLine; while it is false and
        /// HasControl is true, the send/receive thread does not process transmissions.
        /// </summary>
        private bool IsCanControlStarted { get; set; }

        /// <summary>
        /// Setting this flag also sets or clears LocalizedErrorMessage, but only when the value
        /// changes, so setting it again to the same value leaves the message untouched.
        /// </summary>
        private bool InitializationErrorOccurred
        {
            get
            {
                return this._initializationErrorOccurred;
            }

            set
            {
                if (value != this._initializationErrorOccurred)
                {
                    this._initializationErrorOccurred = value;
                    this.LocalizedErrorMessage =
                        this.InitializationErrorOccurred ? new LocalizedString(() => Resources.IxxatCanInterface_InitializationErrorOccurred)
                        : (LocalizedString?)null;
                }
            }
        }

        /// <summary>
        /// Set by ProcessTransmissions when a frame with a valid CAN id arrives; IsBitRateValid
        /// treats a frame less than one second old as proof of a working bit rate.
        /// </summary>
        private DateTime LastMessageReceivedDateTimeUtc { get; set; }

        /// <summary>
        /// Signalled together with LastMessageReceivedDateTimeUtc so that IsBitRateValid can block
        /// until the send/receive thread sees traffic.
        /// </summary>
        private AutoResetEvent MessageReceivedResetEvent { get; set; }

        #endregion

        #region protected methods

        /// <summary>
        /// Starts communication.
        /// </summary>
        /// <param name="exitAction">The exit action.</param>
        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            // The base start gets an empty exit action, so the caller's exitAction runs here only
            // after both threads have been started.
            Logger.Add(new LogEntry(this.GetType(), ">> Start communication in background"));

            base.StartCommunicationInBackground(
                delegate
                {
                });

            // These values are reset before the threads start, because the control thread reads
            // them on its first pass.
            this.LastMessageReceivedDateTimeUtc = DateTime.MinValue;
            this.MessageReceivedResetEvent = new AutoResetEvent(false);
            this.IsBitRateDetectionPaused = false;

            this.ControlResetEvent = new AutoResetEvent(false);
            // Control thread: it keeps the control and socket open, updates line state and bit
            // rate and drives device detection every 100 ms until the state leaves Starting and
            // Started.
            this.ControlThread = new Thread(delegate ()
            {
                Thread.CurrentThread.Name = "IxxatCanInterface.ControlThread";

                Logger.Add(new LogEntry(this.GetType(), string.Format(">> Control thread start ({0})", this.CommunicationState)));

                ICanControl canControl = null;
                ICanSocket canSocket = null;

                // The outer loop exists so that an exception from any step is logged and the inner
                // loop resumes after a 100 ms wait, as long as the state is still Starting or
                // Started.
                while (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                {
                    try
                    {
                        while (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                        {
                            // Each pass reopens the control or socket if it is null, so a failed
                            // open is retried roughly every 100 ms.
                            this.EnsureCanControl(ref canControl);
                            this.EnsureCanSocket(ref canSocket);

                            this.UpdateDeviceState(canControl, canSocket);

                            // Device detection runs only with a concrete bit rate; it gets
                            // IsBitRateValid(false) as its check, so a frame from the last second
                            // avoids a new probe.
                            if (this.BitRate != CanOpenBitRate.AutoActive && this.BitRate != CanOpenBitRate.AutoPassive && this.BitRate != CanOpenBitRate.Unknown)
                            {
                                this.CanOpenDeviceDetector.DetectAndMonitorDevices(() => this.IsBitRateValid(false));
                            }

                            // Called on every pass, whatever the bit rate, including while
                            // detection is running.
                            this.CanOpenDeviceDetector.RemoveDevices();

                            if (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                            {
                                // Waits up to 100 ms; StopCommunicationInBackground sets this
                                // event to end the wait at once.
                                this.ControlResetEvent?.WaitOne(100);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.AddError(new LogEntry(this.GetType(), "<< Control thread error occurred", exception));

                        this.Status.AddMessage("Errors", exception, "Exception in control thread");

                        this.ControlResetEvent?.WaitOne(100);
                    }
                }

                // After the loop ends, the line is stopped and bus load is cleared before the
                // socket and then the control are disposed.
                this.StopIxxat(canControl);

                this.BusLoad = 0;

                this.DisposeCanSocket(ref canSocket);
                this.DisposeCanControl(ref canControl);

                Logger.Add(new LogEntry(this.GetType(), "<< Control thread exit"));
            });
            this.ControlThread.Start();

            this.SendReceiveResetEvent = new AutoResetEvent(false);
            // Send/receive thread: it keeps the channel open and, under ControlLock, reads
            // received frames and sends pending transmissions.
            this.SendReceiveThread = new Thread(delegate ()
            {
                Thread.CurrentThread.Name = "IxxatCanInterface.SendReceiveThread";

                Logger.Add(new LogEntry(this.GetType(), string.Format(">> Send / receive thread start ({0})", this.CommunicationState)));

                ICanChannel canChannel = null;
                ICanMessageReader canMessageReader = null;
                ICanMessageWriter canMessageWriter = null;

                while (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                {
                    try
                    {
                        while (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                        {
                            // With a live channel this returns at once, except once a minute, when
                            // the channel is closed and opened again.
                            this.EnsureCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);

                            lock (this.ControlLock)
                            {
                                // With control the thread waits until StartIxxat has started the
                                // line; without control it uses the channel as it is.
                                if (!this.HasControl || this.IsCanControlStarted)
                                {
                                    this.ProcessTransmissions(canChannel, canMessageReader, canMessageWriter);
                                }
                            }

                            if (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                            {
                                // The thread waits only when nothing is queued, for up to 10 ms,
                                // and the reader wakes it early because EnsureCanChannel assigns
                                // this event to the reader with threshold 1.
                                if (this.TransmissionQueue.PendingTransmissions.Count == 0)
                                {
                                    this.SendReceiveResetEvent?.WaitOne(10);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.AddError(new LogEntry(this.GetType(), "<< Send / receive thread error occurred", exception));

                        this.Status.AddMessage("Errors", exception, "Exception in send receive thread");

                        // A longer wait after an error keeps a repeating failure from looping
                        // tightly.
                        this.SendReceiveResetEvent?.WaitOne(100);
                    }
                }

                this.DisposeCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);

                Logger.Add(new LogEntry(this.GetType(), "<< Send / receive thread exit"));
            });
            this.SendReceiveThread.Start();

            if (exitAction != null)
            {
                exitAction();
            }

            Logger.Add(new LogEntry(this.GetType(), "<< Start communication in background"));
        }

        /// <summary>
        /// Stops communication.
        /// </summary>
        /// <param name="exitAction">The exit action.</param>
        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(this.GetType(), ">> Stop communication in background"));

            // Listeners are told HasReadWriteAccess and HasControl may change before the threads
            // that reset them are stopped.
            this.OnPropertyChanged<FieldBusInterface>(x => x.HasReadWriteAccess);
            this.OnPropertyChanged<FieldBusInterface>(x => x.HasControl);

            // Wakes the send/receive thread from its wait so it rechecks the communication state;
            // it gets up to ten seconds to exit before Abort is called.
            this.SendReceiveResetEvent?.Set();

            if (this.SendReceiveThread != null && this.SendReceiveThread.IsAlive)
            {
                if (!this.SendReceiveThread.Join(10000))
                {
                    this.SendReceiveThread.Abort();
                }
            }

            // The event is disposed only after the thread has exited or been aborted, because the
            // thread and the channel reader both signal it.
            this.SendReceiveResetEvent?.Dispose();

            this.SendReceiveResetEvent = null;
            this.SendReceiveThread = null;

            // The control thread is stopped after the send/receive thread, so that by the time it
            // stops the line and disposes the control, no thread is sending frames.
            this.ControlResetEvent?.Set();

            if (this.ControlThread != null && this.ControlThread.IsAlive)
            {
                if (!this.ControlThread.Join(10000))
                {
                    this.ControlThread.Abort();
                }
            }

            this.ControlResetEvent?.Dispose();

            this.ControlResetEvent = null;
            this.ControlThread = null;

            // Probe state is cleared so the next start begins without a stale received time or
            // event.
            this.LastMessageReceivedDateTimeUtc = DateTime.MinValue;
            this.MessageReceivedResetEvent?.Dispose();
            this.MessageReceivedResetEvent = null;

            // As in the start method, the base runs with an empty exit action so the caller's
            // exitAction runs last, after the queue and devices are cleared.
            base.StopCommunicationInBackground(
                delegate
                {
                });

            // Pending transmissions are discarded and all devices removed, so a later start begins
            // with an empty queue and no devices.
            this.TransmissionQueue.Clear();

            Logger.Add(new LogEntry(this.GetType(), "Remove all devices"));

            this.RemoveAll();

            if (exitAction != null)
            {
                exitAction();
            }

            Logger.Add(new LogEntry(this.GetType(), "<< Stop communication in background"));
        }

        #endregion protected methods

        #region private methods

        /// <summary>
        /// Opens the control socket through a short-lived bus access layer when none exists; an
        /// existing control only clears the initialization error flag.
        /// </summary>
        private void EnsureCanControl(ref ICanControl canControl)
        {
            if (canControl != null)
            {
                this.InitializationErrorOccurred = false;
                return;
            }

            // Records whether the bus access layer opened, so that only a failure to open it, not
            // a failure after it opened, sets InitializationErrorOccurred.
            var balOpened = false;

            try
            {
                // The bus access layer object is disposed at the end of the using block, while the
                // opened control socket is kept through the ref parameter.
                using (IBalObject balObject = this.VciDevice.OpenBusAccessLayer())
                {
                    // After a failed initialization with an Unknown bit rate, a successful open
                    // switches to AutoActive so that UpdateDeviceState runs active detection.
                    if (this.InitializationErrorOccurred && this.BitRate == CanOpenBitRate.Unknown)
                    {
                        this.BitRate = CanOpenBitRate.AutoActive;
                    }

                    this.InitializationErrorOccurred = false;

                    balOpened = true;

                    canControl = balObject.OpenSocket(0, typeof(ICanControl)) as ICanControl;

                    this.HasControl = true;

                    Logger.Add(new LogEntry(typeof(ICanControl), string.Format("{0}: Can control initialized", this.UniqueId)));
                }
            }
            catch (VciException vciException)
            {
                if (!balOpened)
                {
                    this.InitializationErrorOccurred = true;
                }

                Logger.AddError(new LogEntry(typeof(ICanControl), string.Format("{0}: Unable to initialize can control (BAL opened: {1})", this.UniqueId, balOpened), vciException));

                // The control stays null, so the control thread tries again on its next pass.
                this.HasControl = false;
            }
        }

        /// <summary>
        /// Disposes the control if one exists and always clears HasControl, even when there was no
        /// control.
        /// </summary>
        private void DisposeCanControl(ref ICanControl canControl)
        {
            if (canControl != null)
            {
                canControl.Dispose();
                canControl = null;

                Logger.Add(new LogEntry(typeof(ICanControl), string.Format("{0}: Can control disposed", this.UniqueId)));
            }

            this.HasControl = false;
        }

        /// <summary>
        /// The socket is opened only once; UpdateDeviceState uses it for bus load and bit rate when
        /// no control could be opened, and a failure is only logged, so it is retried next pass.
        /// </summary>
        private void EnsureCanSocket(ref ICanSocket canSocket)
        {
            if (canSocket != null)
            {
                return;
            }

            try
            {
                using (IBalObject balObject = this.VciDevice.OpenBusAccessLayer())
                {
                    canSocket = balObject.OpenSocket(0, typeof(ICanSocket)) as ICanSocket;

                    Logger.Add(new LogEntry(typeof(ICanSocket), string.Format("{0}: Can socket initialized", this.UniqueId)));
                }
            }
            catch (VciException vciException)
            {
                Logger.AddError(new LogEntry(typeof(ICanSocket), string.Format("{0}: Unable to initialized can socket", this.UniqueId), vciException));
            }
        }

        private void DisposeCanSocket(ref ICanSocket canSocket)
        {
            if (canSocket != null)
            {
                canSocket.Dispose();
                canSocket = null;

                Logger.Add(new LogEntry(typeof(ICanSocket), string.Format("{0}: Can socket disposed", this.UniqueId)));
            }
        }

        /// <summary>
        /// Keeps the channel, reader and writer together: all three are opened here and released
        /// together by DisposeCanChannel.
        /// </summary>
        private void EnsureCanChannel(ref ICanChannel canChannel, ref ICanMessageReader canMessageReader, ref ICanMessageWriter canMessageWriter)
        {
            if (canChannel != null)
            {
                // A channel opened less than one minute ago is reused; an older one is disposed
                // and opened again below.
                if (this._lastTimeStamp + new TimeSpan(0, 1, 0) > DateTime.UtcNow)
                {
                    return;
                }

                this.DisposeCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);
            }

            try
            {
                using (IBalObject balObject = this.VciDevice.OpenBusAccessLayer())
                {
                    canChannel = balObject.OpenSocket(0, typeof(ICanChannel)) as ICanChannel;

                    if (canChannel != null)
                    {
                        // Receive and transmit FIFOs get 1024 entries each, and the channel must
                        // be initialized before the reader and writer are taken from it.
                        canChannel.Initialize(1024, 1024, false);

                        canMessageReader = canChannel.GetMessageReader();
                        // With threshold 1 the reader signals SendReceiveResetEvent as soon as one
                        // frame is waiting, which ends the send/receive thread's 10 ms wait early.
                        canMessageReader.Threshold = 1;
                        canMessageReader.AssignEvent(this.SendReceiveResetEvent);

                        canMessageWriter = canChannel.GetMessageWriter();
                        canMessageWriter.Threshold = 1;

                        // The channel is activated only after reader and writer are set up;
                        // HasReadWriteAccess then records that it is active, and DisposeCanChannel
                        // relies on this flag.
                        canChannel.Activate();

                        this.HasReadWriteAccess = true;

                        this._lastTimeStamp = DateTime.UtcNow;

                        Logger.Add(new LogEntry(typeof(ICanChannel), string.Format("{0}: Can channel initialized", this.UniqueId)));
                    }
                    else
                    {
                        // OpenSocket did not return an ICanChannel, so read/write access is
                        // reported as unavailable and the next pass tries again.
                        this.HasReadWriteAccess = false;
                    }
                }
            }
            catch (VciException vciException)
            {
                Logger.AddError(new LogEntry(typeof(ICanChannel), string.Format("{0}: Unable to initialize can channel", this.UniqueId), vciException));

                // Releases anything opened before the failure and clears HasReadWriteAccess, so
                // the next pass starts again from null.
                this.DisposeCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);
            }
        }

        /// <summary>
        /// Writer and reader are disposed before their channel; Deactivate is called only while
        /// HasReadWriteAccess shows the channel was activated.
        /// </summary>
        private void DisposeCanChannel(ref ICanChannel canChannel, ref ICanMessageReader canMessageReader, ref ICanMessageWriter canMessageWriter)
        {
            if (canMessageWriter != null)
            {
                canMessageWriter.Dispose();
                canMessageWriter = null;
            }

            if (canMessageReader != null)
            {
                canMessageReader.Dispose();
                canMessageReader = null;
            }

            if (canChannel != null)
            {
                if (this.HasReadWriteAccess)
                {
                    canChannel.Deactivate();
                }

                canChannel.Dispose();
                canChannel = null;

                Logger.Add(new LogEntry(typeof(ICanChannel), string.Format("{0}: Can channel disposed", this.UniqueId)));
            }

            this.HasReadWriteAccess = false;
        }

        /// <summary>
        /// Reads bus load and decides whether and at which bit rate to start the line; without a
        /// control it can only mirror the line status seen through the socket.
        /// </summary>
        private void UpdateDeviceState(ICanControl canControl, ICanSocket canSocket)
        {
            if (canControl == null)
            {
                // Without control, bus load and bit rate are only copied from the socket's line
                // status, and an unmatched line rate turns BitRate into Unknown.
                if (canSocket != null)
                {
                    this.BusLoad = canSocket.LineStatus.Busload;
                    this.BitRate = Convert(canSocket.LineStatus.Bitrate);
                }

                return;
            }

            // If a concrete rate was found by detection but the bus has no devices and no frames
            // answer, BitRate goes back to the auto mode that found it so detection runs again.
            if (this.BitRate != CanOpenBitRate.AutoPassive && this.BitRate != CanOpenBitRate.AutoActive)
            {
                if (this.BitRatePassiveDetected || this.BitRateActiveDetected)
                {
                    if (this.FieldBusDevices.Count == 0 && !this.IsBitRateValid(false))
                    {
                        if (this.BitRatePassiveDetected)
                        {
                            this.BitRate = CanOpenBitRate.AutoPassive;
                        }
                        else if (this.BitRateActiveDetected)
                        {
                            this.BitRate = CanOpenBitRate.AutoActive;
                        }
                    }
                }
            }

            this.BusLoad = canControl.LineStatus.Busload;

            switch (this.BitRate)
            {
                case CanOpenBitRate.AutoActive:
                case CanOpenBitRate.AutoPassive:
                    {
                        // While detection is paused, the auto modes leave the line untouched.
                        if (!this.IsBitRateDetectionPaused)
                        {
                            try
                            {
                                // The position of the empty rate in the CiA table is the "nothing
                                // detected" value, so a skipped or fruitless detection leaves the
                                // line alone.
                                var index = CanBitrate.CiaBitRates.Select(x => x.AsInt16).ToList().IndexOf(CanBitrate.Empty.AsInt16);

                                // DetectBaud is skipped only when the driver description starts
                                // with "VCI4" and the mode is AutoActive; in that case only the
                                // active scan below runs.
                                if (FieldBusGateway.Current.IxxatDriverDescription?.StartsWith("VCI4") != true || this.BitRate == CanOpenBitRate.AutoPassive)
                                {
                                    index = canControl.DetectBaud(100, CanBitrate.CiaBitRates);
                                }

                                // A detected rate starts the line, records which auto mode found
                                // it and replaces BitRate with the concrete rate, which ends
                                // detection for later passes.
                                if (index != CanBitrate.CiaBitRates.Select(x => x.AsInt16).ToList().IndexOf(CanBitrate.Empty.AsInt16))
                                {
                                    this.StartIxxat(canControl, CanBitrate.CiaBitRates[index]);

                                    // These two flags are computed before BitRate is overwritten,
                                    // because they must reflect the auto mode that was active
                                    // during detection.
                                    this.BitRatePassiveDetected = this.BitRate == CanOpenBitRate.AutoPassive;
                                    this.BitRateActiveDetected = this.BitRate == CanOpenBitRate.AutoActive;

                                    var bitRate = Convert(CanBitrate.CiaBitRates[index]);

                                    this.BitRate = bitRate;

                                    this.UpdateBitRateDetectionBitRates(bitRate);

                                    Logger.Add(new LogEntry(this.GetType(), string.Format("Start can control with bit rate {0} (auto passive/active)", this.BitRate)));
                                }
                            }
                            catch (VciTimeoutException)
                            {
                            }

                            // Passive auto mode with a passive scan mode ends here; any other
                            // AutoPassive case reaches the loop, whose first check ends it because
                            // BitRate is not AutoActive.
                            if (this.BitRate == CanOpenBitRate.AutoPassive && this.DeviceDetector.ScanMode == BitRateScanMode.Passive)
                            {
                                break;
                            }

                            // Active scan: each candidate starts the line and is confirmed by a
                            // forced probe; a failed probe stops the line and tries the next rate,
                            // and a working one becomes BitRate.
                            foreach (var bitRate in this._bitRateDetectionBitRates)
                            {
                                if (this.BitRate != CanOpenBitRate.AutoActive)
                                {
                                    break;
                                }

                                // Stops scanning when the state is no longer Started, so a stop
                                // request does not wait for all candidates; while still Starting
                                // the scan does not run.
                                if (this.CommunicationState != CommunicationState.Started)
                                {
                                    break;
                                }

                                var ixxatBitRate = Convert(bitRate);
                                // Exposes the candidate currently being tried; it is cleared to
                                // null after the loop, whether or not a rate was found.
                                this.BitRateDetectionBitRate = bitRate;

                                Logger.Add(new LogEntry(this.GetType(), string.Format("Active detect bit rate with {0}", this.BitRateDetectionBitRate)));

                                this.StartIxxat(canControl, ixxatBitRate);

                                // The forced probe queues a request and can wait up to one second,
                                // so a full scan without an answer takes about one second per
                                // candidate plus the restart delays.
                                if (!this.IsBitRateValid(true))
                                {
                                    this.StopIxxat(canControl);
                                    continue;
                                }
                                else
                                {
                                    this.BitRatePassiveDetected = false;
                                    this.BitRateActiveDetected = true;

                                    this.BitRate = bitRate;

                                    this.UpdateBitRateDetectionBitRates(bitRate);

                                    Logger.Add(new LogEntry(this.GetType(), string.Format("Start can control with bit rate {0} (auto active)", this.BitRate)));

                                    break;
                                }
                            }

                            this.BitRateDetectionBitRate = null;
                        }
                    }

                    break;
                // Manual rates restart the line only when the line runs at a different rate or is
                // not started; for example, a change from 250 to 500 kbit/s makes the line report
                // 250, which differs from 500, so StartIxxat runs once.
                case CanOpenBitRate.BitRate10KBit:
                case CanOpenBitRate.BitRate20KBit:
                case CanOpenBitRate.BitRate50KBit:
                case CanOpenBitRate.BitRate125KBit:
                case CanOpenBitRate.BitRate250KBit:
                case CanOpenBitRate.BitRate500KBit:
                case CanOpenBitRate.BitRate800KBit:
                case CanOpenBitRate.BitRate1000KBit:
                    {
                        if (canControl.LineStatus.Bitrate != Convert(this.BitRate) || !IsCanControlStarted)
                        {
                            StartIxxat(canControl, Convert(this.BitRate));
                            // Clearing both detection flags keeps the revert block above from
                            // switching a manual rate back to an auto mode.
                            this.BitRatePassiveDetected = false;
                            this.BitRateActiveDetected = false;

                            Logger.Add(new LogEntry(this.GetType(), string.Format("Start can control with bit rate {0} (manual)", this.BitRate)));
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves the found rate to the front so the next active scan tries it first; for example, a
        /// rate at index 3 goes to index 0 and those at 0 to 2 shift to 1 to 3, while index 0 or a
        /// missing rate leaves the list unchanged.
        /// </summary>
        private void UpdateBitRateDetectionBitRates(CanOpenBitRate currentBitRate)
        {
            var index = this._bitRateDetectionBitRates.IndexOf(currentBitRate);
            if (index > 0)
            {
                this._bitRateDetectionBitRates.Remove(currentBitRate);
                this._bitRateDetectionBitRates.Insert(0, currentBitRate);
            }
        }

        /// <summary>
        /// Decides whether frames are flowing at the current rate; it needs an open channel, and
        /// without forceBitRateValidation a valid frame from the last second is enough.
        /// </summary>
        private bool IsBitRateValid(bool forceBitRateValidation)
        {
            if (!this.HasReadWriteAccess)
            {
                return false;
            }

            if (!forceBitRateValidation)
            {
                if (this.LastMessageReceivedDateTimeUtc + new TimeSpan(0, 0, 1) > DateTime.UtcNow)
                {
                    return true;
                }
            }

            // The received time and event are cleared first, so only a frame arriving after this
            // probe can count.
            this.LastMessageReceivedDateTimeUtc = DateTime.MinValue;
            this.MessageReceivedResetEvent.Reset();

            // The probe is a remote transmission request on the network management COB-ID with a
            // 100 ms timeout period, queued for the send/receive thread.
            var addTransmission = new RemoteTransmissionRequestTransmission(1, this.CobIdConfiguration.NetworkManagementCobId, null) { TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 100) };

            this.Add(addTransmission);

            // Waits up to one second for ProcessTransmissions to set the event; any frame with a
            // valid CAN id counts, not only an answer to this probe.
            if (this.MessageReceivedResetEvent.WaitOne(1000) && this.LastMessageReceivedDateTimeUtc > DateTime.MinValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restarts the line at the given rate under ControlLock; a new Session and an emptied
        /// queue mean transmissions queued at the old rate are dropped.
        /// </summary>
        private void StartIxxat(ICanControl canControl, CanBitrate bitRate)
        {
            lock (this.ControlLock)
            {
                this.Session = Guid.NewGuid().ToString();

                this.TransmissionQueue.Clear();

                try
                {
                    if (this.IsCanControlStarted)
                    {
                        Logger.Add(new LogEntry(canControl.GetType(), string.Format("{0}: Stop", this.UniqueId)));

                        canControl.StopLine();

                        this.IsCanControlStarted = false;
                    }

                    // The line is reset, initialized, started and stopped once, then after a 100
                    // ms pause initialized and started again; only this second start marks the
                    // control as started.
                    canControl.ResetLine();
                    canControl.InitLine(CanOperatingModes.Standard, bitRate);
                    canControl.StartLine();
                    canControl.StopLine();

                    Thread.Sleep(100);

                    this.IsCanControlStarted = false;
                    Logger.Add(new LogEntry(canControl.GetType(), string.Format("{0}: Start with bit rate {1}", this.UniqueId, Convert(bitRate))));

                    canControl.InitLine(CanOperatingModes.Standard, bitRate);
                    canControl.StartLine();

                    this.IsCanControlStarted = true;
                }
                catch (Exception exception)
                {
                    // Any exception from these steps is logged and not rethrown, and
                    // IsCanControlStarted keeps whatever value it had when the failing step ran.
                    Logger.AddError(new LogEntry(canControl.GetType(), string.Format("{0}: Unable to start with bit rate {1}", this.UniqueId, Convert(bitRate)), exception));
                }
            }
        }

        /// <summary>
        /// Stops the line under ControlLock; the self-reception filter is emptied and a new Session
        /// set even when the line was not started.
        /// </summary>
        private void StopIxxat(ICanControl canControl)
        {
            lock (this.ControlLock)
            {
                this.SelfReceptionMessageFilter.Clear();

                this.Session = Guid.NewGuid().ToString();

                if (this.IsCanControlStarted)
                {
                    try
                    {
                        Logger.Add(new LogEntry(canControl.GetType(), string.Format("{0}: Stop", this.UniqueId)));

                        canControl.StopLine();

                        // After stopping, the line is reset, initialized at 500 kbit/s, started
                        // and stopped again, so it is left stopped; the flag is cleared only if
                        // every step succeeds.
                        canControl.ResetLine();
                        canControl.InitLine(CanOperatingModes.Standard, CanBitrate.Cia500KBit);
                        canControl.StartLine();
                        canControl.StopLine();

                        this.IsCanControlStarted = false;
                    }
                    catch (Exception exception)
                    {
                        Logger.AddError(new LogEntry(typeof(ICanControl), string.Format("{0}: Stop failed", this.UniqueId), exception));
                    }
                }
            }
        }

        /// <summary>
        /// One send/receive cycle: read frames, process the ones that pass the filter, send what
        /// pending transmissions produce, then remove completed and timed-out ones; it needs
        /// channel, reader and writer.
        /// </summary>
        private void ProcessTransmissions(ICanChannel canChannel, ICanMessageReader canMessageReader, ICanMessageWriter canMessageWriter)
        {
            if (canChannel == null || canMessageReader == null || canMessageWriter == null)
            {
                return;
            }

            var receivedMessages = this.ReadCanOpenMessages(canMessageReader);

            // Any frame with a valid CAN id marks the bit rate as working for IsBitRateValid;
            // exceptions while doing so are ignored so the received frames are still processed.
            if (receivedMessages.Any(x => this.CobIdConfiguration.IsValidCanId(x.CanId)))
            {
                try
                {
                    this.LastMessageReceivedDateTimeUtc = DateTime.UtcNow;
                    this.MessageReceivedResetEvent?.Set();
                }
                catch
                {
                }
            }

            // Only frames returned by the self-reception filter are logged and passed to
            // ProcessReceivedMessage.
            this.SelfReceptionMessageFilter.Filter(receivedMessages).ForEach(
                delegate (CanOpenMessage x)
                {
                    this.Status.AddMessage("CanOpenMessageBuffer", "  [R| ] {0:hh:mm:ss.fff}: {1}", x.TransmissionTimeStamp.ToUniversalTime(), x);

                    this.ProcessReceivedMessage(x);
                });

            var completedTransmissions = new List<ICanOpenTransmission>();

            // The pending list is locked while it is walked, and completed items are only
            // collected here, because removing them during the foreach would break the
            // enumeration.
            lock (this.TransmissionQueue.PendingTransmissions.SyncRoot)
            {
                foreach (ICanOpenTransmission pendingTransmission in this.TransmissionQueue.PendingTransmissions.OfType<ICanOpenTransmission>())
                {
                    {
                        // A transmission for a node whose next send time is still ahead is skipped
                        // in this cycle and stays queued.
                        if (pendingTransmission.InvolvedNodeId.HasValue)
                        {
                            if (this.NextPossibleSendTime[pendingTransmission.InvolvedNodeId.Value] > DateTime.UtcNow)
                            {
                                continue;
                            }
                        }

                        // The first time a transmission is seen, its last-communication and start
                        // times are set, which its timeout handling can then use.
                        if (pendingTransmission.LastCommunicationTimeStamp == DateTime.MinValue)
                        {
                            pendingTransmission.LastCommunicationTimeStamp = DateTime.UtcNow;
                        }

                        if (pendingTransmission.StartTimeStamp == DateTime.MinValue)
                        {
                            pendingTransmission.StartTimeStamp = DateTime.UtcNow;
                        }

                        var canMessages = new List<CanMessage>();

                        // Each message the transmission produces is logged, stamped, added to the
                        // self-reception filter and converted; a failure on one message is ignored
                        // and that message is left out.
                        pendingTransmission.SendMessages(
                            delegate (CanOpenMessage x)
                            {
                                try
                                {
                                    this.Status.AddMessage("CanOpenMessageBuffer", "  [S|{0}] {1:hh:mm:ss.fff}: {2}", pendingTransmission.IsDetectDeviceTransmission ? "D" : "-", x.TransmissionTimeStamp.ToUniversalTime(), x);

                                    x.TransmissionTimeStamp = DateTime.Now;

                                    this.SelfReceptionMessageFilter.Add(x);

                                    // Device detection transmissions get delay 0, which means no
                                    // transmit delay ticks, while all others use the 400 µs
                                    // default in Convert.
                                    canMessages.Add(
                                        this.Convert(x, canChannel, pendingTransmission is CanOpenTransmission &&
                                                                    ((CanOpenTransmission)pendingTransmission).IsDetectDeviceTransmission
                                                                        ? 0
                                                                        : (uint?)null));
                                    x.ProcessingState = FieldBusMessageState.Send;
                                }
                                catch
                                {
                                }
                            });

                        // Several frames are sent one at a time with the configured message delay
                        // between them; one frame or none goes through SendMessages in a single
                        // call.
                        if (canMessages.Count > 1)
                        {
                            canMessages.ForEach(
                                x =>
                                {
                                    canMessageWriter.SendMessage(x);

                                    Thread.Sleep(FieldBusGateway.Current.CanOpenMessageDelayInMilliseconds);
                                });
                        }
                        else
                        {
                            canMessageWriter.SendMessages(canMessages.ToArray());
                        }

                        // The last-communication time moves only when something was actually sent.
                        if (canMessages.Count > 0)
                        {
                            pendingTransmission.LastCommunicationTimeStamp = DateTime.UtcNow;
                        }

                        // Additional device transmissions that wrap this one get every frame just
                        // sent, converted back into a CANopen message.
                        this.TransmissionQueue.PendingTransmissions.OfType<AdditionalCanOpenDeviceTransmission>()
                            .Where(x => x.OriginalTransmission == pendingTransmission).ToList().ForEach(
                                x => { canMessages.ForEach(y => x.ProcessMessage(Convert(y))); });
                    }

                    if (pendingTransmission.IsComplete)
                    {
                        pendingTransmission.EndTimeStamp = DateTime.UtcNow;

                        if (pendingTransmission.InvolvedNodeId.HasValue)
                        {
                            // Only these transmission types delay the node afterwards; for
                            // example, a 5 ms message delay and an end time of 10:00:00.000 hold
                            // back that node's next transmission until 10:00:00.005.
                            if (pendingTransmission is ServiceDataObjectBlockUploadTransmission ||
                                pendingTransmission is ServiceDataObjectBlockDownloadTransmission ||
                                pendingTransmission is ServiceDataObjectAbortTransmission ||
                                pendingTransmission is RemoteTransmissionRequestTransmission ||
                                pendingTransmission is NetworkManagementNodeGuardingTransmission)
                            {
                                this.NextPossibleSendTime[pendingTransmission.InvolvedNodeId.Value] =
                                    pendingTransmission.EndTimeStamp +
                                    TimeSpan.FromMilliseconds(FieldBusGateway.Current.CanOpenMessageDelayInMilliseconds);
                            }
                        }

                        completedTransmissions.Add(pendingTransmission);

                        this.ProcessCompleteTransmission(pendingTransmission);
                    }
                }
            }

            // Completed transmissions are removed after the lock is released, then timed-out ones
            // are handled by the queue.
            completedTransmissions.ForEach(x => this.TransmissionQueue.Remove(x));

            this.TransmissionQueue.HandleTimedOutTransmissions();
        }

        /// <summary>
        /// Drains the reader; process data frames keep only the newest frame per identifier, with
        /// its receive time, while all other frames are kept in arrival order.
        /// </summary>
        private List<CanOpenMessage> ReadCanOpenMessages(ICanMessageReader canMessageReader)
        {
            CanMessage canMessage;

            var messages = new List<CanOpenMessage>();

            var processDataMessages = new Dictionary<uint /* cobId */, KeyValuePair<CanMessage, DateTime> /* message, receivedTime */>();

            while (canMessageReader.ReadMessage(out canMessage))
            {
                // Unsigned subtraction makes identifiers below the base wrap to large values, so
                // only identifiers 1 to 127 above the base match; for example, with a base of 384,
                // identifiers 385 to 511 fall in this range.
                var diff = canMessage.Identifier - this.CobIdConfiguration.TransmitProcessData1CobId;

                if (1u <= diff && diff <= 127u)
                {
                    // A later frame with the same identifier replaces the earlier one, so each
                    // process data object appears at most once per read.
                    if (processDataMessages.ContainsKey(canMessage.Identifier))
                    {
                        processDataMessages[canMessage.Identifier] = new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        processDataMessages.Add(canMessage.Identifier, new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                    continue;
                }

                diff = canMessage.Identifier - this.CobIdConfiguration.TransmitProcessData2CobId;

                if (1u <= diff && diff <= 127u)
                {
                    if (processDataMessages.ContainsKey(canMessage.Identifier))
                    {
                        processDataMessages[canMessage.Identifier] = new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        processDataMessages.Add(canMessage.Identifier, new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                    continue;
                }

                diff = canMessage.Identifier - this.CobIdConfiguration.TransmitProcessData3CobId;

                if (1u <= diff && diff <= 127u)
                {
                    if (processDataMessages.ContainsKey(canMessage.Identifier))
                    {
                        processDataMessages[canMessage.Identifier] = new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        processDataMessages.Add(canMessage.Identifier, new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                    continue;
                }

                diff = canMessage.Identifier - this.CobIdConfiguration.TransmitProcessData4CobId;

                if (1u <= diff && diff <= 127u)
                {
                    if (processDataMessages.ContainsKey(canMessage.Identifier))
                    {
                        processDataMessages[canMessage.Identifier] = new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        processDataMessages.Add(canMessage.Identifier, new KeyValuePair<CanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                    continue;
                }

                // Only non process data frames reach this point. The collected process data
                // frames are added to the result after the read pass.
                var receivedMessage = Convert(canMessage);

                // Non process data frames are stamped with the local time when they are read.
                receivedMessage.TransmissionTimeStamp = DateTime.Now;
                receivedMessage.ProcessingState = FieldBusMessageState.Received;

                messages.Add(receivedMessage);
            }

            // Process data frames are added after all other frames, each with the time its newest
            // frame was read.
            foreach (var processDataMessage in processDataMessages.Values)
            {
                var receivedMessage = Convert(processDataMessage.Key);

                receivedMessage.TransmissionTimeStamp = processDataMessage.Value;
                receivedMessage.ProcessingState = FieldBusMessageState.Received;

                messages.Add(receivedMessage);
            }

            return messages;
        }

        /// <summary>
        /// Maps the eight concrete CANopen rates to CiA rates; AutoActive, AutoPassive, Unknown and
        /// any other value give CanBitrate.Empty.
        /// </summary>
        private static CanBitrate Convert(CanOpenBitRate canOpenBitRate)
        {
            switch (canOpenBitRate)
            {
                case CanOpenBitRate.BitRate10KBit:
                    {
                        return CanBitrate.Cia10KBit;
                    }
                case CanOpenBitRate.BitRate20KBit:
                    {
                        return CanBitrate.Cia20KBit;
                    }
                case CanOpenBitRate.BitRate50KBit:
                    {
                        return CanBitrate.Cia50KBit;
                    }
                case CanOpenBitRate.BitRate125KBit:
                    {
                        return CanBitrate.Cia125KBit;
                    }
                case CanOpenBitRate.BitRate250KBit:
                    {
                        return CanBitrate.Cia250KBit;
                    }
                case CanOpenBitRate.BitRate500KBit:
                    {
                        return CanBitrate.Cia500KBit;
                    }
                case CanOpenBitRate.BitRate800KBit:
                    {
                        return CanBitrate.Cia800KBit;
                    }
                case CanOpenBitRate.BitRate1000KBit:
                    {
                        return CanBitrate.Cia1000KBit;
                    }
            }

            return CanBitrate.Empty;
        }

        /// <summary>
        /// Matches by AsInt16 against the eight CiA rates; any other value, including Empty, gives
        /// Unknown.
        /// </summary>
        private static CanOpenBitRate Convert(CanBitrate canBitrate)
        {
            if (canBitrate.AsInt16 == CanBitrate.Cia10KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate10KBit;
            }

            if (canBitrate.AsInt16 == CanBitrate.Cia20KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate20KBit;
            }

            if (canBitrate.AsInt16 == CanBitrate.Cia50KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate50KBit;
            }

            if (canBitrate.AsInt16 == CanBitrate.Cia125KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate125KBit;
            }

            if (canBitrate.AsInt16 == CanBitrate.Cia250KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate250KBit;
            }

            if (canBitrate.AsInt16 == CanBitrate.Cia500KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate500KBit;
            }

            if (canBitrate.AsInt16 == CanBitrate.Cia800KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate800KBit;
            }

            if (canBitrate.AsInt16 == CanBitrate.Cia1000KBit.AsInt16)
            {
                return CanOpenBitRate.BitRate1000KBit;
            }

            return CanOpenBitRate.Unknown;
        }

        /// <summary>
        /// Builds a standard data frame with self-reception requested; its TimeStamp field holds
        /// the transmit delay in ticks, with 400 µs when no delay is given and 0 meaning no delay.
        /// </summary>
        private CanMessage Convert(CanOpenMessage canOpenMessage, ICanChannel canChannel, uint? delayInMicroSeconds = null)
        {
            var canMessage = new CanMessage();

            canMessage.TimeStamp = GetDelayInTicks(canChannel, delayInMicroSeconds ?? 400);
            canMessage.Identifier = (uint)canOpenMessage.CanId;

            canMessage.SelfReceptionRequest = true;
            canMessage.FrameType = CanMsgFrameType.Data;
            canMessage.ExtendedFrameFormat = false;

            // DataLength counts the bytes that are set; for example, Byte0 to Byte3 set without
            // fill gives length 4, and with FillCanMessagesTo8Bytes the length is 8 with missing
            // bytes written as 0.
            canMessage.DataLength = 0;

            canMessage.RemoteTransmissionRequest = canOpenMessage.IsRemoteTransmissionRequest;

            if (canOpenMessage.Byte0.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[0] = canOpenMessage.Byte0.GetValueOrDefault();
            }

            if (canOpenMessage.Byte1.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[1] = canOpenMessage.Byte1.GetValueOrDefault();
            }

            if (canOpenMessage.Byte2.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[2] = canOpenMessage.Byte2.GetValueOrDefault();
            }

            if (canOpenMessage.Byte3.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[3] = canOpenMessage.Byte3.GetValueOrDefault();
            }

            if (canOpenMessage.Byte4.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[4] = canOpenMessage.Byte4.GetValueOrDefault();
            }

            if (canOpenMessage.Byte5.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[5] = canOpenMessage.Byte5.GetValueOrDefault();
            }

            if (canOpenMessage.Byte6.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[6] = canOpenMessage.Byte6.GetValueOrDefault();
            }

            if (canOpenMessage.Byte7.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                canMessage.DataLength++;
                canMessage[7] = canOpenMessage.Byte7.GetValueOrDefault();
            }

            return canMessage;
        }

        /// <summary>
        /// Bytes at positions below DataLength are copied and the rest are null; for example,
        /// DataLength 2 sets Byte0 and Byte1 and leaves Byte2 to Byte7 null.
        /// </summary>
        private static CanOpenMessage Convert(CanMessage canMessage)
        {
            var result = new CanOpenMessage { CanId = (ushort)canMessage.Identifier };

            result.Byte0 = canMessage.DataLength < 1 ? (byte?)null : canMessage[0];
            result.Byte1 = canMessage.DataLength < 2 ? (byte?)null : canMessage[1];
            result.Byte2 = canMessage.DataLength < 3 ? (byte?)null : canMessage[2];
            result.Byte3 = canMessage.DataLength < 4 ? (byte?)null : canMessage[3];
            result.Byte4 = canMessage.DataLength < 5 ? (byte?)null : canMessage[4];
            result.Byte5 = canMessage.DataLength < 6 ? (byte?)null : canMessage[5];
            result.Byte6 = canMessage.DataLength < 7 ? (byte?)null : canMessage[6];
            result.Byte7 = canMessage.DataLength < 8 ? (byte?)null : canMessage[7];

            result.IsRemoteTransmissionRequest = canMessage.RemoteTransmissionRequest;

            return result;
        }

        /// <summary>
        /// Produces "&lt;hardware id&gt; - Port &lt;port&gt;", with NUL characters removed from the
        /// hardware id text.
        /// </summary>
        private static string CreateName(IVciDevice vciDevice, int port)
        {
            return string.Format("{0} - Port {1}", vciDevice.UniqueHardwareId is Guid ? ((Guid?)vciDevice.UniqueHardwareId).ToString().Replace("\0", "") : vciDevice.UniqueHardwareId.ToString().Replace("\0", ""), port);
        }

        /// <summary>
        /// Converts a delay in microseconds into delayed-transmit ticks for the channel; a null
        /// channel or a zero delay returns 0.
        /// </summary>
        private static uint GetDelayInTicks(ICanChannel canChannel, uint delayMicroSeconds)
        {
            if (canChannel == null || delayMicroSeconds == 0)
            {
                return 0U;
            }

            // The delay is converted to ticks from the clock frequency and the timer divisor. For
            // example, divisor 1 at a 1 MHz clock gives 1 tick per µs, so 400 µs gives 400 ticks.
            ulong ticks = (ulong)delayMicroSeconds * ((ICanSocket)canChannel).ClockFrequency / ((ulong)((ICanSocket)canChannel).DelayedTXTimerDivisor * 1000 * 1000);

            // A nonzero delay that rounds down to 0 ticks becomes 1, so a requested delay is never
            // dropped.
            if (ticks == 0)
            {
                return 1U;
            }

            // Delays beyond what the device can count are capped at its maximum tick value, so the
            // cast to uint keeps a value the device accepts.
            if (ticks > ((ICanSocket)canChannel).MaxDelayedTXTicks)
            {
                ticks = ((ICanSocket)canChannel).MaxDelayedTXTicks;
            }

            return (uint)ticks;
        }

        #endregion private methods
    }
}
