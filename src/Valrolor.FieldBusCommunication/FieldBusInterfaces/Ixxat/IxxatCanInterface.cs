/*
 * Runs one port of an Ixxat VCI device as a CANopen interface, using two background threads
 * started by StartCommunicationInBackground. The control thread opens the control and socket
 * objects, picks or detects the bit rate, starts and stops the line, and runs device detection.
 * The send/receive thread opens a channel, reads frames, and writes the frames of pending queue
 * transmissions. The two threads meet at IsCanControlStarted under ControlLock, so queue
 * processing pauses while the line is restarted. A bit rate is checked by queuing a remote request
 * on the network management COB-ID and waiting for the send/receive thread to report a received
 * frame.
 */
using Ixxat.Vci4;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;
using Valrolor.Common;
using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication.CanOpen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
    /// <summary>
    /// CANopen interface for one port of an Ixxat VCI device; its identity comes from the device's
    /// hardware id and the port number.
    /// </summary>
    public class IxxatCanInterface : CanOpenInterface
    {
        #region Private Fields

        /// <summary>
        /// Fixed bit rates that active detection tries, in list order.
        /// UpdateBitRateDetectionBitRates moves each rate that worked to the front, so the next
        /// detection tries it first.
        /// </summary>
        private readonly IList<CanOpenBitRate> _bitRateDetectionBitRates;

        /// <summary>
        /// UTC time the current channel was opened. EnsureCanChannel reads it only while a channel
        /// exists, and by then a successful open has set it.
        /// </summary>
        private DateTime _lastTimeStamp = DateTime.MaxValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Prepares the per-node send gate, the device identity, the list of detection candidates
        /// and the status entries. No hardware is opened until communication starts.
        /// </summary>
        internal IxxatCanInterface(IVciDevice vciDevice, byte port)
        {
            // NextPossibleSendTime
            NextPossibleSendTime = new Dictionary<byte, DateTime>();
            // Node ids 1 to 127. A value of DateTime.MinValue lets a transmission for that node go
            // out at once.
            for (byte nodeId = 1; nodeId < 128; nodeId++)
            {
                NextPossibleSendTime.Add(nodeId, DateTime.MinValue);
            }

            // Initialize
            Port = port;
            VciDevice = vciDevice;
            UniqueId = CreateName(VciDevice, port);

            // Auto and unknown values are excluded, because active detection must start the line
            // with a concrete rate for each candidate.
            _bitRateDetectionBitRates = AvailableSelectableBitRates.Where(x => x != CanOpenBitRate.AutoActive && x != CanOpenBitRate.AutoPassive && x != CanOpenBitRate.Unknown).ToList();

            // The status entries are lambdas, so each read shows the current value rather than the
            // value at construction.
            Status.Add("Is Can Control Started", () => IsCanControlStarted);
            Status.Add("Is Initialization Error Occurred", () => InitializationErrorOccurred);
            Status.Add("Bit Rate", () => BitRate);
            Status.Add("Bus Load", () => BusLoad);
            Status.Add("Control Thread", () => ControlThread);
            Status.Add("Send Receive Thread", () => SendReceiveThread);

            // ProcessTransmissions writes one line per received and sent frame to this named
            // buffer.
            Status.AddMessageBuffer("CanOpenMessageBuffer", 500, false);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Passes straight through to the base property; UpdateDeviceState and EnsureCanControl
        /// read and write it from the control thread.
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

        public override string TypeName
        {
            get
            {
                // Taken from the VCI device description, so it can be the same for several ports
                // of one device.
                return VciDevice.Description;
            }
        }

        public override string LocalizedName
        {
            get
            {
                // Built again on each read from the device's hardware id and the port; it has the
                // same form as UniqueId.
                return CreateName(VciDevice, Port);
            }
        }

        public byte Port { get; internal set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Source of every bus access layer that EnsureCanControl, EnsureCanSocket and
        /// EnsureCanChannel open.
        /// </summary>
        internal IVciDevice VciDevice { get; set; }

        /// <summary>
        /// Earliest UTC time a node-bound transmission may be sent. ProcessTransmissions skips
        /// queue entries for a node whose time lies in the future, and pushes the time forward
        /// after some kinds of transmission complete.
        /// </summary>
        private Dictionary<byte, DateTime> NextPossibleSendTime { get; }

        /// <summary>
        /// Is given every frame sent, and filters each batch of read frames before they are
        /// dispatched. Sent frames request self reception, so they come back through the reader.
        /// StopIxxat clears it.
        /// </summary>
        private SelfReceptionMessageFilter SelfReceptionMessageFilter { get; } = new SelfReceptionMessageFilter();

        private Thread ControlThread { get; set; }

        private AutoResetEvent ControlResetEvent { get; set; }

        private Thread SendReceiveThread { get; set; }

        private AutoResetEvent SendReceiveResetEvent { get; set; }

        /// <summary>
        /// True only after StartLine has succeeded in StartIxxat, and until StopIxxat stops the
        /// line. The send/receive thread reads it under ControlLock to decide whether it may
        /// process the queue.
        /// </summary>
        private bool IsCanControlStarted { get; set; }

        /// <summary>
        /// Set when EnsureCanControl cannot open the bus access layer. A later success together
        /// with an unknown bit rate switches the rate to AutoActive.
        /// </summary>
        private bool InitializationErrorOccurred
        {
            get
            {
                return _initializationErrorOccurred;
            }
            set
            {
                if (value != _initializationErrorOccurred)
                {
                    _initializationErrorOccurred = value;
                    // Changes the user-facing error message only when the flag flips. A false
                    // value clears the message to null.
                    LocalizedErrorMessage = InitializationErrorOccurred ? new LocalizedString(() => Properties.Resources.IxxatCanInterface_InitializationErrorOccurred) : default(LocalizedString?);
                }
            }
        }
        private bool _initializationErrorOccurred;

        /// <summary>
        /// UTC time of the last frame counted as received by ProcessTransmissions. IsBitRateValid
        /// treats a time within the last second as proof that the bus works at the current rate.
        /// </summary>
        private DateTime LastMessageReceivedDateTimeUtc { get; set; }

        /// <summary>
        /// While true, ProcessTransmissions counts a batch as received only if it is exactly one
        /// frame matching the detection probe; any other valid frame is ignored for validation.
        /// </summary>
        private bool IsAutoActiveBitRateDetectionInProgress { get; set; }

        /// <summary>
        /// Signalled by the send/receive thread together with LastMessageReceivedDateTimeUtc.
        /// IsBitRateValid waits on it on the control thread.
        /// </summary>
        private AutoResetEvent MessageReceivedResetEvent { get; set; }

        protected override LockItem StartLock
        {
            get
            {
                // Lock items are created on first use; the string only names the lock.
                return _startLock ?? (_startLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.StartLock"));
            }
        }
        private LockItem _startLock;

        protected override LockItem StopLock
        {
            get
            {
                return _stopLock ?? (_stopLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.StopLock"));
            }
        }
        private LockItem _stopLock;

        protected override LockItem StartStopThreadLock
        {
            get
            {
                return _startStopThreadLock ?? (_startStopThreadLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.StartStopThread"));
            }
        }
        private LockItem _startStopThreadLock;

        /// <summary>
        /// Held by StartIxxat, StopIxxat and the send/receive thread around ProcessTransmissions,
        /// so no frame is read or written while the line is being reinitialised.
        /// </summary>
        private LockItem ControlLock
        {
            get
            {
                return _controlLock ?? (_controlLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterface.ControlLock"));
            }
        }
        private LockItem _controlLock;

        #endregion


        #region Private Method

        /// <summary>
        /// Starts both worker threads. They run until CommunicationState is neither Starting nor
        /// Started. The exit action is run here after both threads are started, not by the base
        /// class.
        /// </summary>
        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(GetType(), ">> Start communication in background"));

            // The base receives an empty action so the caller's exitAction runs only once, at the
            // end of this method.
            base.StartCommunicationInBackground(() => { });

            // Message received
            LastMessageReceivedDateTimeUtc = DateTime.MinValue;
            // Created before the threads start, because IsBitRateValid on the control thread calls
            // Reset and WaitOne on it without a null check.
            MessageReceivedResetEvent = new AutoResetEvent(false);

            // State
            IsBitRateDetectionPaused = false;

            // Created before the thread so StopCommunicationInBackground can wake it from its 100
            // ms waits.
            ControlResetEvent = new AutoResetEvent(false);
            // The control thread owns canControl and canSocket as locals. Only this thread opens,
            // uses and disposes them.
            ControlThread = new Thread(() =>
            {
                // Current thread
                Thread.CurrentThread.Name = "IxxatCanInterface.ControlThread";
                Logger.Add(new LogEntry(GetType(), string.Format(">> Control thread start ({0})", CommunicationState)));

                // Control
                ICanControl canControl = null;
                ICanSocket canSocket = null;

                // Process messages
                while (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                {
                    // After an exception the outer loop waits 100 ms and enters the inner loop
                    // again, keeping the control and socket it already has.
                    try
                    {
                        // Each pass opens any missing control or socket, updates bit rate and bus
                        // load, runs detection and removes devices, then waits up to 100 ms.
                        while (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                        {
                            // Ensure that can control and can socket are instantiated
                            EnsureCanControl(ref canControl);
                            EnsureCanSocket(ref canSocket);

                            // Update device state
                            UpdateDeviceState(canControl, canSocket);

                            // Detect devices
                            if (BitRate != CanOpenBitRate.AutoActive && BitRate != CanOpenBitRate.AutoPassive && BitRate != CanOpenBitRate.Unknown)
                            {
                                // Detection is skipped while the rate is auto or unknown. It gets
                                // a non-forced bit rate check, which answers from the last
                                // received frame when that frame is under a second old.
                                CanOpenDeviceDetector.DetectAndMonitorDevices(() => IsBitRateValid(false));
                            }

                            // Remove devices
                            CanOpenDeviceDetector.RemoveDevices();

                            // Wait until change
                            if (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                            {
                                // Returns early when StopCommunicationInBackground sets the event;
                                // otherwise the pass repeats about every 100 ms.
                                ControlResetEvent?.WaitOne(100);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.AddError(new LogEntry(GetType(), "<< Control thread error occurred", exception));
                        Status.AddMessage("Errors", exception, "Exception in control thread");

                        ControlResetEvent?.WaitOne(100);
                    }
                }

                // Stop
                StopIxxat(canControl);
                // The socket comes before the control in the steps that follow, and the line is
                // stopped before either is disposed.
                BusLoad = 0;

                // First dispose can socket
                DisposeCanSocket(ref canSocket);

                // Next dispose can control
                DisposeCanControl(ref canControl);

                // The control thread has released its VCI objects by this point.
                Logger.Add(new LogEntry(GetType(), "<< Control thread exit"));
            });
            ControlThread.Start();

            SendReceiveResetEvent = new AutoResetEvent(false);
            // The send/receive thread owns the channel, reader and writer as locals, so only it
            // reads and writes frames.
            SendReceiveThread = new Thread(() =>
            {
                // Current thread
                Thread.CurrentThread.Name = "IxxatCanInterface.SendReceiveThread";
                Logger.Add(new LogEntry(GetType(), string.Format(">> Send / receive thread start ({0})", CommunicationState)));

                // Can Channel
                ICanChannel canChannel = null;
                ICanMessageReader canMessageReader = null;
                ICanMessageWriter canMessageWriter = null;

                // Process messages
                while (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                {
                    try
                    {
                        // Each pass makes sure a channel exists, processes the queue under
                        // ControlLock, then waits only if the queue is empty.
                        while (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                        {
                            // Ensure that can channel is instantiated
                            EnsureCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);

                            // The check `!HasControl || IsCanControlStarted` lets processing go on
                            // when this instance does not hold control, and pauses it while
                            // StartIxxat or StopIxxat hold the lock or the line is stopped.
                            lock (ControlLock)
                            {
                                // Do not send messages while control not has started can control (or does not have control at all)
                                if (!HasControl || IsCanControlStarted)
                                {
                                    // Process transmissions
                                    ProcessTransmissions(canChannel, canMessageReader, canMessageWriter);
                                }
                            }

                            // Wait until change
                            if (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                            {
                                // Wait for messages in send queue or wait 10ms
                                if (TransmissionQueue.PendingTransmissions.Count == 0)
                                {
                                    // The channel's reader is tied to this event with a threshold
                                    // of one, so a single received frame ends the 10 ms wait
                                    // early, as does a stop request.
                                    SendReceiveResetEvent?.WaitOne(10);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.AddError(new LogEntry(GetType(), "<< Send / receive thread error occurred", exception));
                        Status.AddMessage("Errors", exception, "Exception in send receive thread");

                        // The longer 100 ms pause after an exception keeps a repeating failure
                        // from spinning the thread.
                        SendReceiveResetEvent?.WaitOne(100);
                    }
                }

                // Dispose can channel related objects
                DisposeCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);

                Logger.Add(new LogEntry(GetType(), "<< Send / receive thread exit"));
            });
            // Both threads run at the same time from here on; neither waits for the other to
            // finish opening its objects.
            SendReceiveThread.Start();

            // Exit action
            exitAction?.Invoke();

            Logger.Add(new LogEntry(GetType(), "<< Start communication in background"));
        }

        /// <summary>
        /// Stops the send/receive thread first, then the control thread, each with up to 10 s to
        /// leave on its own before Abort. Then it releases events, clears the queue and removes all
        /// devices.
        /// </summary>
        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(GetType(), ">> Stop communication in background"));

            // Property change is raised for both access flags, so bound views read them again as
            // the threads release their objects.
            OnPropertyChanged<FieldBusInterface>(x => x.HasReadWriteAccess);
            OnPropertyChanged<FieldBusInterface>(x => x.HasControl);

            // Stop send / receive thread
            SendReceiveResetEvent?.Set();
            // The event Set wakes the thread from its wait. The loop itself ends only once
            // CommunicationState is neither Starting nor Started.
            if (SendReceiveThread != null && SendReceiveThread.IsAlive && !SendReceiveThread.Join(10000))
            {
                SendReceiveThread.Abort();
            }
            // Disposed only after the thread has ended or been aborted, and then nulled so the
            // `?.` calls that use it skip it.
            SendReceiveResetEvent?.Dispose();
            SendReceiveResetEvent = null;
            SendReceiveThread = null;

            // Stop control thread
            ControlResetEvent?.Set();
            // The control thread stops the line and disposes the socket and control itself before
            // it exits, so the join also covers that cleanup.
            if (ControlThread != null && ControlThread.IsAlive && !ControlThread.Join(10000))
            {
                ControlThread.Abort();
            }
            ControlResetEvent?.Dispose();
            ControlResetEvent = null;
            ControlThread = null;

            // Stop message received
            LastMessageReceivedDateTimeUtc = DateTime.MinValue;
            // Released after both threads have stopped, so IsBitRateValid can no longer be waiting
            // on it.
            MessageReceivedResetEvent?.Dispose();
            MessageReceivedResetEvent = null;

            // The base again receives an empty action, so exitAction runs once at the end of this
            // method.
            base.StopCommunicationInBackground(() => { });

            // Transmission are aborted
            TransmissionQueue.Clear();

            // Removes all devices
            Logger.Add(new LogEntry(GetType(), "Remove all devices"));
            // Devices are removed after the threads have stopped, so detection on the control
            // thread cannot add them back.
            RemoveAll();

            // Exit action
            exitAction?.Invoke();

            Logger.Add(new LogEntry(GetType(), "<< Stop communication in background"));
        }

        /// <summary>
        /// Opens the control object for the port when it is missing. InitializationErrorOccurred is
        /// set only when the bus access layer itself fails to open; a failure after that only
        /// clears HasControl.
        /// </summary>
        private void EnsureCanControl(ref ICanControl canControl)
        {
            // An existing control means the interface is healthy, so any earlier initialisation
            // error is cleared.
            if (canControl != null)
            {
                // No action required
                InitializationErrorOccurred = false;
                return;
            }

            bool balOpened = false;
            try
            {
                using (IBalObject bal = VciDevice.OpenBusAccessLayer())
                {
                    // After a failed open, an unknown bit rate is replaced with AutoActive, so the
                    // next UpdateDeviceState runs detection instead of leaving the rate unknown.
                    if (InitializationErrorOccurred && BitRate == CanOpenBitRate.Unknown)
                    {
                        BitRate = CanOpenBitRate.AutoActive;
                    }
                    InitializationErrorOccurred = false;
                    // Set before OpenSocket, so a VciException from OpenSocket is told apart from
                    // one thrown by OpenBusAccessLayer.
                    balOpened = true;
                    canControl = bal.OpenSocket(Port, typeof(ICanControl)) as ICanControl;
                    // Without control, UpdateDeviceState only mirrors bit rate and bus load from
                    // the socket, and the send/receive thread processes the queue without waiting
                    // for a started line.
                    HasControl = true;

                    Logger.Add(new LogEntry(typeof(ICanControl), string.Format("{0}: Can control initialized", UniqueId)));
                }
            }
            catch (VciException e)
            {
                if (!balOpened)
                {
                    InitializationErrorOccurred = true;
                }

                // canControl stays null, so the next control pass tries again.
                Logger.AddError(new LogEntry(typeof(ICanControl), string.Format("{0}: Unable to initialize can control (BAL opened: {1})", UniqueId, balOpened), e));
                HasControl = false;
            }
        }

        /// <summary>
        /// Disposes the control and always clears HasControl, even when no control was open.
        /// </summary>
        private void DisposeCanControl(ref ICanControl canControl)
        {
            if (canControl != null)
            {
                canControl.Dispose();
                canControl = null;

                Logger.Add(new LogEntry(typeof(ICanControl), string.Format("{0}: Can control disposed", UniqueId)));
            }

            HasControl = false;
        }

        /// <summary>
        /// Opens the socket used to read line status. After a failure canSocket stays null and the
        /// next control pass tries again.
        /// </summary>
        private void EnsureCanSocket(ref ICanSocket canSocket)
        {
            if (canSocket != null)
            {
                // No action required
                return;
            }

            try
            {
                using (IBalObject bal = VciDevice.OpenBusAccessLayer())
                {
                    canSocket = bal.OpenSocket(Port, typeof(ICanSocket)) as ICanSocket;

                    Logger.Add(new LogEntry(typeof(ICanSocket), string.Format("{0}: Can socket initialized", UniqueId)));
                }
            }
            catch (VciException e)
            {
                Logger.AddError(new LogEntry(typeof(ICanSocket), string.Format("{0}: Unable to initialized can socket", UniqueId), e));
            }
        }

        /// <summary>
        /// Called by the control thread before DisposeCanControl when it exits.
        /// </summary>
        private void DisposeCanSocket(ref ICanSocket canSocket)
        {
            if (canSocket != null)
            {
                canSocket.Dispose();
                canSocket = null;

                Logger.Add(new LogEntry(typeof(ICanSocket), string.Format("{0}: Can socket disposed", UniqueId)));
            }
        }

        /// <summary>
        /// Opens a channel with its reader and writer. An existing channel is reused for one minute
        /// after it was opened, then disposed and opened again. A channel opened at time t is used
        /// while now is before t + 60 s.
        /// </summary>
        private void EnsureCanChannel(ref ICanChannel canChannel, ref ICanMessageReader canMessageReader, ref ICanMessageWriter canMessageWriter)
        {
            if (canChannel != null)
            {
                if (_lastTimeStamp + new TimeSpan(0, 1, 0) > DateTime.UtcNow)
                {
                    // No action required
                    return;
                }

                DisposeCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);
            }

            try
            {
                using (IBalObject bal = VciDevice.OpenBusAccessLayer())
                {
                    canChannel = bal.OpenSocket(Port, typeof(ICanChannel)) as ICanChannel;
                    // A null result from OpenSocket leaves read/write access off; IsBitRateValid
                    // then always returns false.
                    if (canChannel != null)
                    {
                        // Receive and transmit FIFO sizes of 1024 messages, opened without
                        // exclusive access.
                        canChannel.Initialize(1024, 1024, false);

                        canMessageReader = canChannel.GetMessageReader();
                        // A threshold of one message with the thread's own event lets a single
                        // received frame wake the send/receive thread.
                        canMessageReader.Threshold = 1;
                        canMessageReader.AssignEvent(SendReceiveResetEvent);

                        canMessageWriter = canChannel.GetMessageWriter();
                        canMessageWriter.Threshold = 1;

                        // HasReadWriteAccess is set only after Activate succeeds, and
                        // DisposeCanChannel uses it to decide whether Deactivate is needed.
                        canChannel.Activate();

                        HasReadWriteAccess = true;
                        // Starts the one-minute reuse window checked at the top of this method.
                        _lastTimeStamp = DateTime.UtcNow;

                        Logger.Add(new LogEntry(typeof(ICanChannel), string.Format("{0}: Can channel initialized", UniqueId)));
                    }
                    else
                    {
                        HasReadWriteAccess = false;
                    }
                }
            }
            catch (VciException e)
            {
                Logger.AddError(new LogEntry(typeof(ICanChannel), string.Format("{0}: Unable to initialize can channel", UniqueId), e));
                // Releases any reader, writer or channel already obtained, so the next pass starts
                // clean with all three null.
                DisposeCanChannel(ref canChannel, ref canMessageReader, ref canMessageWriter);
            }
        }

        /// <summary>
        /// Disposes the writer and reader before the channel. Deactivate is called only when the
        /// channel was activated. HasReadWriteAccess is always cleared at the end.
        /// </summary>
        private void DisposeCanChannel(ref ICanChannel canChannel, ref ICanMessageReader canMessageReader, ref ICanMessageWriter canMessageWriter)
        {
            // Message write
            if (canMessageWriter != null)
            {
                canMessageWriter.Dispose();
                canMessageWriter = null;
            }

            // Message reader
            if (canMessageReader != null)
            {
                canMessageReader.Dispose();
                canMessageReader = null;
            }

            // Channel
            if (canChannel != null)
            {
                if (HasReadWriteAccess)
                {
                    canChannel.Deactivate();
                }

                canChannel.Dispose();
                canChannel = null;

                Logger.Add(new LogEntry(typeof(ICanChannel), string.Format("{0}: Can channel disposed", UniqueId)));
            }

            HasReadWriteAccess = false;
        }

        /// <summary>
        /// Works from line status and the chosen bit rate. Without control it only copies bus load
        /// and bit rate from the socket. With control it may return to detection, then detects or
        /// starts the line as BitRate asks.
        /// </summary>
        private void UpdateDeviceState(ICanControl canControl, ICanSocket canSocket)
        {
            // This branch runs when the control could not be opened. The rate on the line is then
            // read from the socket rather than set.
            if (canControl == null)
            {
                if (canSocket != null)
                {
                    // Update bus load
                    BusLoad = canSocket.LineStatus.Busload;

                    // Update bit rate
                    BitRate = Convert(canSocket.LineStatus.Bitrate);
                }

                return;
            }
            else
            {
                // A rate found by detection that no longer works once all devices are gone sends
                // the interface back into the mode that found it. For example, a rate found in
                // passive mode returns to AutoPassive.
                if (BitRate != CanOpenBitRate.AutoActive && BitRate != CanOpenBitRate.AutoPassive)
                {
                    if ((BitRatePassiveDetected || BitRateActiveDetected) && FieldBusDevices.Count == 0 && !IsBitRateValid(false))
                    {
                        // No more devices and transmissions should work with current bit rate detected, start bit rate detection
                        if (BitRatePassiveDetected)
                        {
                            BitRate = CanOpenBitRate.AutoPassive;
                        }
                        else if (BitRateActiveDetected)
                        {
                            BitRate = CanOpenBitRate.AutoActive;
                        }
                    }
                }

                // Update bus load
                BusLoad = canControl.LineStatus.Busload;

                // Update bit rate on bit rate selected
                switch (BitRate)
                {
                    // In auto modes the line is probed each control pass until a rate is found,
                    // unless detection is paused.
                    case CanOpenBitRate.AutoActive:
                    case CanOpenBitRate.AutoPassive:
                        {
                            // The position of CanBitrate.Empty in CiaBitRates serves as the
                            // not-found index. DetectBaud runs only when the driver description
                            // does not start with VCI4, is null, or the mode is AutoPassive. With
                            // a VCI4 driver in AutoActive, the active loop below does all the
                            // detection.
                            if (!IsBitRateDetectionPaused)
                            {
                                // Passive detect current bit rate
                                try
                                {
                                    // Detect bit rate
                                    int detectedBitRateIndex = CanBitrate.CiaBitRates.Select(x => x.AsInt16).ToList().IndexOf(CanBitrate.Empty.AsInt16);

                                    // DetectBaud only works with devices from manufacturer Ixxat
                                    // This workaround enables DetectBaud also works with devices from other manufacturers
                                    if (FieldBusGateway.Current.IxxatDriverDescription?.StartsWith("VCI4") != true || BitRate == CanOpenBitRate.AutoPassive)
                                    {
                                        // The line is stopped first because DetectBaud needs a
                                        // socket that is not started.
                                        if (IsStarted)
                                        {
                                            // Temporary stop can control, Ixxat DetectBaud only works on sockets that are not started
                                            StopIxxat(canControl);
                                        }

                                        // Does do the actual bit rate detection
                                        detectedBitRateIndex = canControl.DetectBaud(100, CanBitrate.CiaBitRates);
                                    }

                                    // Result
                                    if (detectedBitRateIndex != CanBitrate.CiaBitRates.Select(x => x.AsInt16).ToList().IndexOf(CanBitrate.Empty.AsInt16))
                                    {
                                        // Restart used because bus was stopped in DetectBaud
                                        StartIxxat(canControl, CanBitrate.CiaBitRates[detectedBitRateIndex]);
                                        // Records which mode found the rate before BitRate is
                                        // overwritten with the concrete value; the fallback check
                                        // above uses these flags.
                                        BitRatePassiveDetected = this.BitRate == CanOpenBitRate.AutoPassive;
                                        BitRateActiveDetected = this.BitRate == CanOpenBitRate.AutoActive;

                                        CanOpenBitRate canOpenBitRate = Convert(CanBitrate.CiaBitRates[detectedBitRateIndex]);
                                        BitRate = canOpenBitRate;

                                        // Moves the found rate to the front of the active
                                        // detection list.
                                        UpdateBitRateDetectionBitRates(canOpenBitRate);

                                        Logger.Add(new LogEntry(GetType(), string.Format("Start can control with bit rate {0} (auto passive/active)", BitRate)));
                                    }
                                }
                                catch (VciException)
                                {
                                }

                                // When the bit rate is auto passive detect bit rate, stop it when scanning for the devices is not being done.
                                // Temporary changing bit rate while transmissions, are being processed, will lead a complete chaos.
                                if (BitRate == CanOpenBitRate.AutoPassive && DeviceDetector.ScanMode == FieldBusScanMode.None)
                                {
                                    // Passive mode ends here while no scan is running, so passive
                                    // detection never changes the line rate under running
                                    // transmissions.
                                    break;
                                }

                                // Active detect bit rate
                                IsAutoActiveBitRateDetectionInProgress = true;
                                // Each candidate starts the line at that rate and runs a forced
                                // check; on failure the line is stopped and the next rate is
                                // tried. If the list begins with 500 kbit after an earlier success
                                // there, 500 kbit is tried first.
                                foreach (CanOpenBitRate activeDetectedBitRate in _bitRateDetectionBitRates)
                                {
                                    // Ends the loop as soon as BitRate is concrete. This happens
                                    // on the first candidate when DetectBaud above already found a
                                    // rate in AutoActive mode.
                                    if (BitRate != CanOpenBitRate.AutoActive)
                                    {
                                        break;
                                    }

                                    // Requires Started, not Starting, so no candidate is probed
                                    // while communication is still starting or being stopped.
                                    if (CommunicationState != CommunicationState.Started)
                                    {
                                        break;
                                    }

                                    CanBitrate canBitRate = Convert(activeDetectedBitRate);
                                    // Exposes the candidate under test while this loop runs; it is
                                    // reset to null after the loop.
                                    BitRateDetectionBitRate = activeDetectedBitRate;

                                    Logger.Add(new LogEntry(GetType(), string.Format("Active detect bit rate with {0}", BitRateDetectionBitRate)));

                                    StartIxxat(canControl, canBitRate);
                                    // A forced check ignores earlier traffic and needs a fresh
                                    // reply within one second of sending the probe.
                                    if (!IsBitRateValid(true))
                                    {
                                        StopIxxat(canControl);
                                        continue;
                                    }

                                    // A rate found this way always counts as an active detection,
                                    // so the fallback above returns to AutoActive.
                                    BitRatePassiveDetected = false;
                                    BitRateActiveDetected = true;
                                    BitRate = activeDetectedBitRate;

                                    UpdateBitRateDetectionBitRates(activeDetectedBitRate);

                                    Logger.Add(new LogEntry(GetType(), string.Format("Start can control with bit rate {0} (auto active)", BitRate)));
                                    break;
                                }
                                // Cleared whether or not a rate was found, so ProcessTransmissions
                                // counts all valid frames again.
                                IsAutoActiveBitRateDetectionInProgress = false;
                                BitRateDetectionBitRate = null;
                            }
                            break;
                        }
                    case CanOpenBitRate.BitRate10KBit:
                    case CanOpenBitRate.BitRate20KBit:
                    case CanOpenBitRate.BitRate50KBit:
                    case CanOpenBitRate.BitRate125KBit:
                    case CanOpenBitRate.BitRate250KBit:
                    case CanOpenBitRate.BitRate500KBit:
                    case CanOpenBitRate.BitRate800KBit:
                    case CanOpenBitRate.BitRate1000KBit:
                        {
                            // Start only needed if not started
                            if (canControl.LineStatus.Bitrate != Convert(BitRate) || !IsCanControlStarted)
                            {
                                // Runs when the line's rate differs from the chosen one or the
                                // line is stopped. Changing from 250 to 500 kbit leaves the line
                                // at 250, so this restarts it at 500. A failed start leaves the
                                // line stopped, and the next pass tries again.
                                StartIxxat(canControl, Convert(BitRate));
                                BitRatePassiveDetected = false;
                                BitRateActiveDetected = false;

                                Logger.Add(new LogEntry(GetType(), string.Format("Start can control with bit rate {0} (manual)", BitRate)));
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Moves currentBitRate to the front when it sits further back. An index of 0 is already
        /// the front, and -1 (not in the list) changes nothing. With [10, 20, 50, 125, 250, ...]
        /// and 250 found, the list becomes [250, 10, 20, 50, 125, ...].
        /// </summary>
        private void UpdateBitRateDetectionBitRates(CanOpenBitRate currentBitRate)
        {
            if (_bitRateDetectionBitRates.IndexOf(currentBitRate) > 0)
            {
                _bitRateDetectionBitRates.Remove(currentBitRate);
                _bitRateDetectionBitRates.Insert(0, currentBitRate);
            }
        }

        /// <summary>
        /// Reports whether frames are being received at the current rate. When not forced, a frame
        /// within the last second is enough. Otherwise it queues a probe, which the send/receive
        /// thread sends, and waits up to 1000 ms for a received frame. A frame 0.4 s old passes at
        /// once; one 1.5 s old leads to a probe.
        /// </summary>
        private bool IsBitRateValid(bool forceBitRateValidation)
        {
            // Without an active channel no probe could be sent or received, so the rate counts as
            // invalid.
            if (!HasReadWriteAccess)
            {
                return false;
            }

            if (!forceBitRateValidation && LastMessageReceivedDateTimeUtc + new TimeSpan(0, 0, 1) > DateTime.UtcNow)
            {
                return true;
            }

            // Lost last message
            LastMessageReceivedDateTimeUtc = DateTime.MinValue;

            // The timestamp is cleared and the event is reset, so only a frame counted after the
            // probe is queued can satisfy the wait.
            MessageReceivedResetEvent.Reset();

            // Send detect devices at network management transmission
            Add(new RemoteTransmissionRequestTransmission(1, CobIdConfiguration.NetworkManagementCobId, null) { TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 100) });

            // Wait until message received
            if (MessageReceivedResetEvent.WaitOne(1000) && LastMessageReceivedDateTimeUtc > DateTime.MinValue)
            {
                // Both the event and the timestamp must show a receipt. The timestamp guards
                // against a signal that was left set.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restarts the line at bitRate while holding ControlLock. It replaces Session, clears the
        /// transmission queue, stops a running line, runs one init, start and stop cycle, waits 100
        /// ms, then inits and starts again.
        /// </summary>
        private void StartIxxat(ICanControl canControl, CanBitrate bitRate)
        {
            lock (ControlLock)
            {
                // Session
                Session = Guid.NewGuid().ToString();

                // Transmissions
                TransmissionQueue.Clear();

                // The queue is cleared first, so transmissions built for the previous rate are
                // dropped rather than sent at the new one.
                try
                {
                    // Only a started line is stopped; the flags are cleared here so a failure
                    // below leaves them false.
                    if (IsCanControlStarted)
                    {
                        Logger.Add(new LogEntry(canControl.GetType(), string.Format("{0}: Stop", UniqueId)));
                        canControl.StopLine();
                        IsCanControlStarted = false;
                        IsStarted = false;
                    }

                    // First initialize, start and stop once
                    canControl.ResetLine();
                    // The same rate is passed to both InitLine calls; only the second StartLine
                    // leaves the line running.
                    canControl.InitLine(CanOperatingModes.Standard, bitRate);
                    canControl.StartLine();
                    canControl.StopLine();

                    // Wait
                    Thread.Sleep(100);

                    // Initialize again with actual bit rate
                    IsCanControlStarted = false;
                    // The 100 ms sleep happens while ControlLock is held, so the send/receive
                    // thread waits through it as well.
                    IsStarted = false;
                    Logger.Add(new LogEntry(canControl.GetType(), string.Format("{0}: Start with bit rate {1}", UniqueId, Convert(bitRate))));
                    canControl.InitLine(CanOperatingModes.Standard, bitRate);
                    canControl.StartLine();
                    // Set only after StartLine returns. If a step after the first stop throws, both
                    // flags are false and the fixed-rate case retries on the next control pass.
                    IsCanControlStarted = true;
                    IsStarted = true;
                }
                catch (Exception e)
                {
                    Logger.AddError(new LogEntry(canControl.GetType(), string.Format("{0}: Unable to start with bit rate {1}", UniqueId, Convert(bitRate)), e));
                }
            }
        }

        /// <summary>
        /// Stops the line under ControlLock. It always clears the self-reception filter and
        /// replaces Session, but touches the hardware only when the line is started. If a step
        /// throws, the error is logged and both flags stay true.
        /// </summary>
        private void StopIxxat(ICanControl canControl)
        {
            lock (ControlLock)
            {
                // Self reception
                SelfReceptionMessageFilter.Clear();

                // Session
                Session = Guid.NewGuid().ToString();

                // Stop
                if (IsCanControlStarted)
                {
                    try
                    {
                        Logger.Add(new LogEntry(canControl.GetType(), string.Format("{0}: Stop", UniqueId)));
                        canControl.StopLine();

                        // Initialize with default bit rate to enable bit rate change while on 'AutoPassive'
                        canControl.ResetLine();
                        // The line is left initialised at 500 kbit and stopped, so a later
                        // StartIxxat or DetectBaud begins from a known state.
                        canControl.InitLine(CanOperatingModes.Standard, CanBitrate.Cia500KBit);
                        canControl.StartLine();
                        canControl.StopLine();

                        IsCanControlStarted = false;
                        IsStarted = false;
                    }
                    catch (Exception e)
                    {
                        Logger.AddError(new LogEntry(typeof(ICanControl), string.Format("{0}: Stop failed", UniqueId), e));
                    }
                }
            }
        }

        /// <summary>
        /// Makes one send/receive pass. It reads frames, records receipt for bit rate checks,
        /// dispatches filtered frames, sends pending transmissions, removes finished ones and times
        /// out the rest. Nothing happens if the channel, reader or writer is missing.
        /// </summary>
        private void ProcessTransmissions(ICanChannel canChannel, ICanMessageReader canMessageReader, ICanMessageWriter canMessageWriter)
        {
            if (canChannel == null || canMessageReader == null || canMessageWriter == null)
            {
                return;
            }

            // Process received messages
            List<CanOpenMessage> receivedMessages = ReadCanOpenMessages(canMessageReader);

            // Receipt is recorded only when at least one read frame has a valid CAN id.
            if (receivedMessages.Any(x => CobIdConfiguration.IsValidCanId(x.CanId)))
            {
                try
                {
                    // An incoming message, could be valid message for any node/device
                    if (IsAutoActiveBitRateDetectionInProgress)
                    {
                        RemoteTransmissionRequestTransmission remoteTransmissionRequestTransmission;
                        // During active detection, only a batch of exactly one frame that
                        // IsTransmissionStart matches as a remote request on the network
                        // management COB-ID counts. The probe itself is sent with self reception
                        // requested.
                        if (receivedMessages.Count == 1 && RemoteTransmissionRequestTransmission.IsTransmissionStart(receivedMessages[0], out remoteTransmissionRequestTransmission, CobIdConfiguration.NetworkManagementCobId))
                        {
                            LastMessageReceivedDateTimeUtc = DateTime.UtcNow;
                            MessageReceivedResetEvent?.Set();
                        }
                    }
                    else
                    {
                        // Outside active detection, any valid frame proves that traffic arrives at
                        // the current rate.
                        LastMessageReceivedDateTimeUtc = DateTime.UtcNow;
                        MessageReceivedResetEvent?.Set();
                    }
                }
                catch
                {
                }
            }

            // The filter runs before dispatch, so frames it matches are neither logged as received
            // nor passed to ProcessReceivedMessage.
            SelfReceptionMessageFilter.Filter(receivedMessages).ForEach(receivedMessage =>
            {
                Status.AddMessage("CanOpenMessageBuffer", "  [R| ] {0:hh:mm:ss.fff}: {1}", receivedMessage.TransmissionTimeStamp.ToUniversalTime(), receivedMessage);
                ProcessReceivedMessage(receivedMessage);
            });

            // Process send messages
            List<ICanOpenTransmission> completeTransmissions = new List<ICanOpenTransmission>();
            // The queue stays locked for the whole pass. Transmissions that complete are collected
            // and removed only after the loop, because the collection cannot change while it is
            // being enumerated.
            lock (TransmissionQueue.PendingTransmissions.SyncRoot)
            {
                // For each eligible transmission: timestamps are set, its frames are sent, child
                // AdditionalCanOpenDeviceTransmission entries see each sent frame, and completion
                // is handled.
                foreach (ICanOpenTransmission pendingTransmission in TransmissionQueue.PendingTransmissions.OfType<ICanOpenTransmission>())
                {
                    // Node guarding process image transmission
                    if ((pendingTransmission.InvolvedNodeId != null) && (NextPossibleSendTime[pendingTransmission.InvolvedNodeId.Value] > DateTime.UtcNow))
                    {
                        // Skip transmission if the node is not accessible at the moment
                        continue;
                    }

                    // A node's SDO server has one channel: a further SDO transfer waits until the started one has ended
                    if (pendingTransmission is IServiceDataObjectTransmission && pendingTransmission.StartTimeStamp == DateTime.MinValue && TransmissionQueue.PendingTransmissions.OfType<ICanOpenTransmission>()
                        .Any(x => x is IServiceDataObjectTransmission && x.InvolvedNodeId == pendingTransmission.InvolvedNodeId && x.StartTimeStamp != DateTime.MinValue && !x.IsComplete))
                    {
                        // Only a transfer that has not started is held back, so one already in
                        // progress keeps sending.
                        continue;
                    }

                    // Last communication
                    if (pendingTransmission.LastCommunicationTimeStamp == DateTime.MinValue)
                    {
                        // Both timestamps are set once, on the first pass that reaches this
                        // transmission; later passes keep the first values.
                        pendingTransmission.LastCommunicationTimeStamp = DateTime.UtcNow;
                    }

                    // Transmission time stamp
                    if (pendingTransmission.StartTimeStamp == DateTime.MinValue)
                    {
                        pendingTransmission.StartTimeStamp = DateTime.UtcNow;
                    }

                    // Send transmission messages
                    List<ICanMessage> canMessages = new List<ICanMessage>();
                    // Each frame the transmission produces is logged, stamped, added to the
                    // self-reception filter and converted. An exception while handling a frame
                    // drops only that frame.
                    pendingTransmission.SendMessages(x =>
                    {
                        try
                        {
                            Status.AddMessage("CanOpenMessageBuffer", "  [S|{0}] {1:hh:mm:ss.fff}: {2}", pendingTransmission.IsDetectDeviceTransmission ? "D" : "-", x.TransmissionTimeStamp.ToUniversalTime(), x);
                            x.TransmissionTimeStamp = DateTime.Now;
                            SelfReceptionMessageFilter.Add(x);
                            // Device detection frames get a delay of 0 and go out at once; all
                            // others use the 400 µs default of the frame conversion.
                            canMessages.Add(Convert(x, canChannel, pendingTransmission is CanOpenTransmission && ((CanOpenTransmission)pendingTransmission).IsDetectDeviceTransmission ? 0 : default(uint?)));
                            x.ProcessingState = FieldBusMessageState.Send;
                        }
                        catch
                        {
                        }
                    });

                    // Write messages to CAN bus
                    if (canMessages.Count > 1)
                    {
                        // Sending multiple messages at once could lead to concurrency issue's, if a received message was processed in that time.
                        // Add an delay, to avoid this.
                        canMessages.ForEach(x =>
                        {
                            // With several frames, each send is followed by a sleep of
                            // CanOpenMessageDelayInMilliseconds, the last one included. Three
                            // frames at 5 ms hold both locks for about 15 ms.
                            canMessageWriter.SendMessage(x);
                            // Add a delay to send microcontroller enough time to process the sent transmissions
                            Thread.Sleep(FieldBusGateway.Current.CanOpenMessageDelayInMilliseconds);
                        });
                    }
                    else
                    {
                        // A single message can be send without delay
                        canMessages.ForEach(x => canMessageWriter.SendMessage(x));
                    }

                    // Update last communication after sending
                    if (canMessages.Count > 0)
                    {
                        // Refreshed only when frames were actually written, so a transmission that
                        // sent nothing keeps its earlier time.
                        pendingTransmission.LastCommunicationTimeStamp = DateTime.UtcNow;
                    }

                    // Process additional device transmissions which are child transmissions of this transmission
                    TransmissionQueue.PendingTransmissions.OfType<AdditionalCanOpenDeviceTransmission>().Where(x => x.OriginalTransmission == pendingTransmission).ToList().ForEach(x => canMessages.ForEach(y => x.ProcessMessage(Convert(y))));

                    // Transmission is complete
                    if (pendingTransmission.IsComplete)
                    {
                        // End time stamp
                        pendingTransmission.EndTimeStamp = DateTime.UtcNow;

                        // Next possible send time
                        if (pendingTransmission.InvolvedNodeId != null)
                        {
                            // Only these kinds hold the node back after completion. Ending at time
                            // T with a delay of 5 ms means the node's next transmission waits
                            // until T + 5 ms.
                            if ((pendingTransmission is ServiceDataObjectBlockUploadTransmission) || (pendingTransmission is ServiceDataObjectBlockDownloadTransmission) || (pendingTransmission is ServiceDataObjectAbortTransmission) || (pendingTransmission is RemoteTransmissionRequestTransmission) || (pendingTransmission is NetworkManagementNodeGuardingTransmission))
                            {
                                // The node's gate is pushed from this transmission's end time, not
                                // from the current time.
                                NextPossibleSendTime[pendingTransmission.InvolvedNodeId.Value] = pendingTransmission.EndTimeStamp + TimeSpan.FromMilliseconds(FieldBusGateway.Current.CanOpenMessageDelayInMilliseconds);
                            }
                        }

                        // Finish transmission
                        completeTransmissions.Add(pendingTransmission);
                        // Runs while the queue lock is still held. The queue is then trimmed, and
                        // HandleTimedOutTransmissions runs after the lock is released.
                        ProcessCompleteTransmission(pendingTransmission);
                    }
                }
            }

            // Remove transmission from queue
            completeTransmissions.ForEach(x => TransmissionQueue.Remove(x));

            // Terminate transmissions and devices have no activity
            TransmissionQueue.HandleTimedOutTransmissions();
        }

        /// <summary>
        /// Drains the reader in a single pass. Frames in the four transmit process data ranges
        /// (base + 1 to base + 127) keep only the latest frame per identifier. All others are kept
        /// in arrival order. The result lists the kept frames first, then one frame per process
        /// data identifier.
        /// </summary>
        private List<CanOpenMessage> ReadCanOpenMessages(ICanMessageReader canMessageReader)
        {
            // Read with one thread, otherwise identifier that could be already read could be read again. Resulting in error messages in CAN Analyzer.
            ICanMessage canMessage;
            List<CanOpenMessage> canOpenMessages = new List<CanOpenMessage>();
            // Keyed by CAN identifier. Each value holds the newest frame with the local time it
            // was read.
            Dictionary<uint, KeyValuePair<ICanMessage, DateTime>> messagesToSort = new Dictionary<uint, KeyValuePair<ICanMessage, DateTime>>();
            // Identifiers below a base do not fall in that range, since the difference fails one
            // of the two bounds.
            while (canMessageReader.ReadMessage(out canMessage))
            {
                // Keep only the latest process data message per identifier
                if ((1 <= canMessage.Identifier - CobIdConfiguration.TransmitProcessData1CobId) && (canMessage.Identifier - CobIdConfiguration.TransmitProcessData1CobId <= 127))
                {
                    if (messagesToSort.ContainsKey(canMessage.Identifier))
                    {
                        // A later frame for the same identifier replaces the earlier one. Three
                        // frames with the same identifier leave only the third.
                        messagesToSort[canMessage.Identifier] = new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        messagesToSort.Add(canMessage.Identifier, new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                }
                else if ((1 <= canMessage.Identifier - CobIdConfiguration.TransmitProcessData2CobId) && (canMessage.Identifier - CobIdConfiguration.TransmitProcessData2CobId <= 127))
                {
                    if (messagesToSort.ContainsKey(canMessage.Identifier))
                    {
                        messagesToSort[canMessage.Identifier] = new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        messagesToSort.Add(canMessage.Identifier, new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                }
                else if ((1 <= canMessage.Identifier - CobIdConfiguration.TransmitProcessData3CobId) && (canMessage.Identifier - CobIdConfiguration.TransmitProcessData3CobId <= 127))
                {
                    if (messagesToSort.ContainsKey(canMessage.Identifier))
                    {
                        messagesToSort[canMessage.Identifier] = new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        messagesToSort.Add(canMessage.Identifier, new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                }
                else if ((1 <= canMessage.Identifier - CobIdConfiguration.TransmitProcessData4CobId) && (canMessage.Identifier - CobIdConfiguration.TransmitProcessData4CobId <= 127))
                {
                    if (messagesToSort.ContainsKey(canMessage.Identifier))
                    {
                        messagesToSort[canMessage.Identifier] = new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now);
                    }
                    else
                    {
                        messagesToSort.Add(canMessage.Identifier, new KeyValuePair<ICanMessage, DateTime>(canMessage, DateTime.Now));
                    }
                }
                else
                {
                    // Add message to be processed
                    CanOpenMessage canOpenMessage = Convert(canMessage);
                    // Received frames are stamped with local read time, while sent frames are
                    // logged in UTC.
                    canOpenMessage.TransmissionTimeStamp = DateTime.Now;
                    canOpenMessage.ProcessingState = FieldBusMessageState.Received;
                    canOpenMessages.Add(canOpenMessage);
                }
            }

            // Add the latest process data message per identifier
            canOpenMessages.AddRange(messagesToSort.Values.Select(x =>
            {
                // Process data frames carry the time they were read, stored in the dictionary,
                // rather than the time of this conversion.
                CanOpenMessage canOpenMessage = Convert(x.Key);
                canOpenMessage.TransmissionTimeStamp = x.Value;
                canOpenMessage.ProcessingState = FieldBusMessageState.Received;
                return canOpenMessage;
            }));

            return canOpenMessages;
        }

        /// <summary>
        /// Maps each concrete CANopen rate to the matching CiA timing. Auto, unknown and any other
        /// value map to CanBitrate.Empty.
        /// </summary>
        private static CanBitrate Convert(CanOpenBitRate canOpenBitRate)
        {
            switch (canOpenBitRate)
            {
                case CanOpenBitRate.BitRate10KBit: return CanBitrate.Cia10KBit;
                case CanOpenBitRate.BitRate20KBit: return CanBitrate.Cia20KBit;
                case CanOpenBitRate.BitRate50KBit: return CanBitrate.Cia50KBit;
                case CanOpenBitRate.BitRate125KBit: return CanBitrate.Cia125KBit;
                case CanOpenBitRate.BitRate250KBit: return CanBitrate.Cia250KBit;
                case CanOpenBitRate.BitRate500KBit: return CanBitrate.Cia500KBit;
                case CanOpenBitRate.BitRate800KBit: return CanBitrate.Cia800KBit;
                case CanOpenBitRate.BitRate1000KBit: return CanBitrate.Cia1000KBit;
                default: return CanBitrate.Empty;
            }
        }

        /// <summary>
        /// Compares by AsInt16, so a timing equal to a CiA rate matches even when it is a different
        /// instance. Anything else, Empty included, maps to Unknown.
        /// </summary>
        private static CanOpenBitRate Convert(CanBitrate canBitrate)
        {
            if (canBitrate.AsInt16 == CanBitrate.Cia10KBit.AsInt16) return CanOpenBitRate.BitRate10KBit;
            if (canBitrate.AsInt16 == CanBitrate.Cia20KBit.AsInt16) return CanOpenBitRate.BitRate20KBit;
            if (canBitrate.AsInt16 == CanBitrate.Cia50KBit.AsInt16) return CanOpenBitRate.BitRate50KBit;
            if (canBitrate.AsInt16 == CanBitrate.Cia125KBit.AsInt16) return CanOpenBitRate.BitRate125KBit;
            if (canBitrate.AsInt16 == CanBitrate.Cia250KBit.AsInt16) return CanOpenBitRate.BitRate250KBit;
            if (canBitrate.AsInt16 == CanBitrate.Cia500KBit.AsInt16) return CanOpenBitRate.BitRate500KBit;
            if (canBitrate.AsInt16 == CanBitrate.Cia800KBit.AsInt16) return CanOpenBitRate.BitRate800KBit;
            if (canBitrate.AsInt16 == CanBitrate.Cia1000KBit.AsInt16) return CanOpenBitRate.BitRate1000KBit;
            return CanOpenBitRate.Unknown;
        }

        /// <summary>
        /// Builds a standard data frame for the channel. DataLength counts each payload byte
        /// present, or all eight when FillCanMessagesTo8Bytes is set. With Byte0 to Byte3 set and
        /// no fill the length is 4; with fill it is 8, and bytes 4 to 7 are 0.
        /// </summary>
        private ICanMessage Convert(CanOpenMessage canOpenMessage, ICanChannel canChannel, uint? delayInMicroSeconds = null)
        {
            ICanMessage message = (ICanMessage)VciServer.Instance().MsgFactory.CreateMsg(typeof(ICanMessage));

            // The time stamp field holds the delayed-transmit tick count. A null delay means 400
            // µs; 0 means no delay.
            message.TimeStamp = GetDelayInTicks(canChannel, delayInMicroSeconds.GetValueOrDefault(400));
            message.Identifier = canOpenMessage.CanId;
            // Self reception is requested so each sent frame also comes back through the reader,
            // where the filter can match it.
            message.SelfReceptionRequest = true;
            message.FrameType = CanMsgFrameType.Data;
            message.ExtendedFrameFormat = false;
            message.DataLength = 0;
            message.RemoteTransmissionRequest = canOpenMessage.IsRemoteTransmissionRequest;

            // Not using (canOpenMessage.Byte0 != null) because it resulted on damaged values of the bytes. Happened on ARM CPU.
            if (canOpenMessage.Byte0.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[0] = canOpenMessage.Byte0.GetValueOrDefault();
            }

            if (canOpenMessage.Byte1.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[1] = canOpenMessage.Byte1.GetValueOrDefault();
            }

            if (canOpenMessage.Byte2.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[2] = canOpenMessage.Byte2.GetValueOrDefault();
            }

            if (canOpenMessage.Byte3.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[3] = canOpenMessage.Byte3.GetValueOrDefault();
            }

            if (canOpenMessage.Byte4.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[4] = canOpenMessage.Byte4.GetValueOrDefault();
            }

            if (canOpenMessage.Byte5.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[5] = canOpenMessage.Byte5.GetValueOrDefault();
            }

            if (canOpenMessage.Byte6.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[6] = canOpenMessage.Byte6.GetValueOrDefault();
            }

            if (canOpenMessage.Byte7.HasValue || canOpenMessage.FillCanMessagesTo8Bytes)
            {
                message.DataLength++;
                message[7] = canOpenMessage.Byte7.GetValueOrDefault();
            }

            return message;
        }

        /// <summary>
        /// Payload bytes beyond DataLength are null, so a two-byte frame gives Byte0 and Byte1 and
        /// leaves Byte2 to Byte7 empty. The identifier is cast to ushort.
        /// </summary>
        private static CanOpenMessage Convert(ICanMessage canMessage)
        {
            CanOpenMessage canOpenMessage = new CanOpenMessage
            {
                CanId = (ushort)canMessage.Identifier,
                Byte0 = canMessage.DataLength < 1 ? default(byte?) : canMessage[0],
                Byte1 = canMessage.DataLength < 2 ? default(byte?) : canMessage[1],
                Byte2 = canMessage.DataLength < 3 ? default(byte?) : canMessage[2],
                Byte3 = canMessage.DataLength < 4 ? default(byte?) : canMessage[3],
                Byte4 = canMessage.DataLength < 5 ? default(byte?) : canMessage[4],
                Byte5 = canMessage.DataLength < 6 ? default(byte?) : canMessage[5],
                Byte6 = canMessage.DataLength < 7 ? default(byte?) : canMessage[6],
                Byte7 = canMessage.DataLength < 8 ? default(byte?) : canMessage[7],
                IsRemoteTransmissionRequest = canMessage.RemoteTransmissionRequest,
            };
            return canOpenMessage;
        }

        private static string CreateName(IVciDevice vciDevice, int port)
        {
            // A Guid hardware id and any other id type are both turned into a string, with NUL
            // characters removed.
            string name = ((vciDevice.UniqueHardwareId as Guid?) != null ? ((vciDevice.UniqueHardwareId as Guid?).ToString().Replace("\0", "")) : (vciDevice.UniqueHardwareId.ToString().Replace("\0", "")));

            // The result looks like "<hardware id> - Port 1", used for both UniqueId and
            // LocalizedName.
            return string.Format("{0} - Port {1}", name, port);
        }

        /// <summary>
        /// Converts a delay in microseconds to delayed-transmit ticks of the channel. It returns 0
        /// for no channel or no delay, at least 1 for any other delay, and never more than
        /// MaxDelayedTXTicks.
        /// </summary>
        private static uint GetDelayInTicks(ICanChannel canChannel, uint delayMicroSeconds)
        {
            if (canChannel == null || delayMicroSeconds == 0)
            {
                return 0;
            }

            // Delayed-transmit ticks from the channel's timer divisor and clock. For example, a
            // divisor of 80 on an 80 000 000 Hz clock gives one tick per µs, so the default 400 µs
            // delay becomes 400 ticks.
            ulong ticks = (ulong)delayMicroSeconds * canChannel.ClockFrequency / ((ulong)canChannel.DelayedTXTimerDivisor * 1000 * 1000);
            // A short delay on a slow timer computes 0 ticks and is raised to 1, so a requested
            // delay still delays the frame.
            if (ticks == 0)
            {
                return 1;
            }

            // A delay that converts to more ticks than the channel supports is cut to
            // MaxDelayedTXTicks.
            return ticks <= canChannel.MaxDelayedTXTicks ? (uint)ticks : canChannel.MaxDelayedTXTicks;
        }

        #endregion
    }
}
