/*
 * Runs one CANopen-over-EtherCAT connection through a socket client interface. The constructor
 * keeps the configured IPv4 address but connects the socket to the same network with the last
 * octet set to 254. Starting first pings that socket address: on failure it runs exitAction and
 * clears IsActive; otherwise it starts two threads. A control thread keeps the socket interface
 * started and runs device detection about every 100 ms. A send/receive thread passes received
 * datagrams to pending transmissions and sends their outgoing frames. Both threads loop while
 * CommunicationState is Starting or Started; stopping wakes them through their AutoResetEvents,
 * joins them, then clears the queue and removes all devices.
 */
using Valrolor.Common;
using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication.EtherCat;
using Valrolor.FieldBusCommunication.Properties;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    public class CanOpenOverEtherCatInterface : FieldBusInterface
    {
        /// <summary>
        /// Backing fields for the start, stop and start/stop-thread locks, each created on the
        /// first read of its property.
        /// </summary>
        private LockItem _startLock;

        private LockItem _stopLock;

        private LockItem _startStopThreadLock;

        /// <summary>
        /// The detector holds this interface; the control thread drives it through
        /// DetectAndMonitorDevices, and stopping calls OnStopCommunication.
        /// </summary>
        private readonly CanOpenOverEtherCatDeviceDetector _deviceDetector;
        private IDataCollection<LogMessage> _logMessages;

        internal CanOpenOverEtherCatInterface(IPEndPoint ipEndPoint, EtherCatOverSocketProtocolType etherCatOverSocketProtocolType)
        {
            _deviceDetector = new CanOpenOverEtherCatDeviceDetector(this);

            CobIdConfiguration = new CobIdConfiguration(this);

            UniqueId = createName(ipEndPoint, etherCatOverSocketProtocolType);
            ConfiguredIpAddress = ipEndPoint.Address;

            var ipAddressAsStringArray = String.Join(".", ipEndPoint.Address.ToString().Split('.').Take(3).ToArray()) + ".254";
            var ipAddress = IPAddress.Parse(ipAddressAsStringArray);

            EtherCatOverEthernetInterface = new EtherCatOverSocketClientInterface(new IPEndPoint(ipAddress, ipEndPoint.Port), etherCatOverSocketProtocolType);

            // The delegate is stored, so the text is rebuilt from the detector's current master
            // configurations each time it is invoked, one three-line block per configuration.
            Status.Add("Master Device Configurations", () => String.Join("\r\n", this._deviceDetector.MasterDeviceConfigurations.Select(x =>
            {
                return
                    "" + x.LogMessage.ToString() +
                    "\r\nLast Master Time Stamp " + x.LastMasterCommunicationTimeStampUTC.ToLongTimeString() +
                    "\r\nLast Client Time Stamp " + x.LastClientCommunicationTimeStampUTC.ToLongTimeString();
            })));
        }

        /// <summary>
        /// Its IPEndPoint holds the derived .254 address, not ConfiguredIpAddress, so TypeName and
        /// both names show the socket address.
        /// </summary>
        public IEtherCatOverEthernetInterface EtherCatOverEthernetInterface { get; set; }

        public override string TypeName
        {
            get { return this.EtherCatOverEthernetInterface.IPEndPoint.ToString(); }
        }

        public override string LocalizedName
        {
            get { return String.Format("{0} ({1})", EtherCatOverEthernetInterface.IPEndPoint.Address, EtherCatOverEthernetInterface.ProtocolType); }
        }

        public override string LocalizedDescription
        {
            // The port is printed as four hex digits, for example port 4000 gives 0x0FA0.
            get { return String.Format("{0}:0x{1:X4} ({2})", EtherCatOverEthernetInterface.IPEndPoint.Address, EtherCatOverEthernetInterface.IPEndPoint.Port, EtherCatOverEthernetInterface.ProtocolType); }
        }

        public override FieldBusDeviceDetector DeviceDetector
        {
            get { return _deviceDetector; }
        }

        public CobIdConfiguration CobIdConfiguration { get; private set; }

        /// <summary>
        /// The address passed to the constructor; the provider pairs it with the socket port to
        /// find and save this interface's configuration item.
        /// </summary>
        public IPAddress ConfiguredIpAddress { get; set; }

        public IDataCollection<LogMessage> LogMessages
        {
            // Created on first access; StartCommunicationInBackground clears it so it holds only
            // the current run's messages.
            get { return _logMessages ?? (_logMessages = CollectionFactory.Create<LogMessage>()); }
        }

        protected override LockItem StartLock
        {
            get { return _startLock ?? (_startLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.FieldBusInterfaces.CanOpenOverEtherCat.CanOpenOverEtherCatInterface.StartLock")); }
        }

        protected override LockItem StopLock
        {
            get { return _stopLock ?? (_stopLock = new LockItem("Valrolor.FieldBusCommunication.CanOpenOverEtherCat.CanOpenOverEtherCatInterface.StopLock")); }
        }

        protected override LockItem StartStopThreadLock
        {
            get { return _startStopThreadLock ?? (_startStopThreadLock = new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat.CanOpenOverEtherCatInterface.StartStopThread")); }
        }

        private bool? IsConfiguredIpAddressPingable { get; set; }

        /// <summary>
        /// Set by executePingTest; the send/receive thread's first loop checks whether either ping
        /// flag has a value.
        /// </summary>
        private bool? IsEtherCatIpAddressPingable { get; set; }

        private Thread ControlThread { get; set; }

        /// <summary>
        /// Lets StopCommunicationInBackground wake the control thread out of its 100 ms wait
        /// instead of waiting for the timeout.
        /// </summary>
        private AutoResetEvent ControlResetEvent { get; set; }

        private Thread SendReceiveThread { get; set; }

        /// <summary>
        /// Lets StopCommunicationInBackground wake the send/receive thread out of its 100 ms wait
        /// instead of waiting for the timeout.
        /// </summary>
        private AutoResetEvent SendReceiveResetEvent { get; set; }

        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(this.GetType(), ">> Start communication in background"));

            // The base gets an empty action, so the caller's exitAction runs exactly once, on
            // whichever path this method takes.
            base.StartCommunicationInBackground(() => {});

            LogMessages.Clear();

            LogMessages.Add(new LogMessage(Resources.CanOpenOverEtherCatInterface_CommunicationStartingMessage, false, false));

            // A failed ping ends the start here, and neither thread is created.
            if(!executePingTest())
            {
                if (exitAction != null)
                {
                    exitAction();
                }

                // IsActive is set on a new thread, so this method returns without waiting for
                // whatever that setter triggers.
                new Thread(() => { this.IsActive = false; }).Start();

                Logger.Add(new LogEntry(this.GetType(), "<< Start communication in background (failed ping)"));

                return;
            }

            // The event exists before the thread starts, so the thread's first wait already has an
            // event that stopping can signal.
            ControlResetEvent = new AutoResetEvent(false);
            ControlThread = new Thread(() =>
            {
                Thread.CurrentThread.Name = "CanOpenOverEtherCatInterface.ControlThread";

                Logger.Add(new LogEntry(this.GetType(), string.Format(">> Control thread start ({0})", CommunicationState)));
                var loggedStartedMessage = false;
                // The outer loop re-enters the inner loop after an exception, so one failing pass
                // does not end the thread while communication is still Starting or Started.
                while (CommunicationState == CommunicationState.Starting ||
                       CommunicationState == CommunicationState.Started)
                {
                    try
                    {
                        while (CommunicationState == CommunicationState.Starting ||
                               CommunicationState == CommunicationState.Started)
                        {
                            // On Fail, the thread logs the port error and clears IsActive instead
                            // of restarting the socket.
                            if (EtherCatOverEthernetInterface.State == EtherCatOverEthernetInterfaceState.Fail)
                            {
                                LogMessages.Add(new LogMessage(string.Format(Resources.CanOpenOverEtherCatInterface_UnableToOpenPortErrorMessage, EtherCatOverEthernetInterface.IPEndPoint.Port, EtherCatOverEthernetInterface.IPEndPoint.Address),
                                    false, true));
                                IsActive = false;
                            }
                            else
                            {
                                if (EtherCatOverEthernetInterface.State == EtherCatOverEthernetInterfaceState.Stopped)
                                {
                                    // A stopped socket is restarted, and each start gets a new
                                    // Session value.
                                    EtherCatOverEthernetInterface.Start();

                                    Session = Guid.NewGuid().ToString();
                                }
                                else if (EtherCatOverEthernetInterface.State == EtherCatOverEthernetInterfaceState.Started)
                                {
                                    if(!loggedStartedMessage)
                                    {
                                        // The socket must still be Started 500 ms later before the
                                        // started message is logged, and it is logged at most once
                                        // per thread run.
                                        Thread.Sleep(500);

                                        if (EtherCatOverEthernetInterface.State == EtherCatOverEthernetInterfaceState.Started)
                                        {
                                            LogMessages.Add(new LogMessage(Resources.CanOpenOverEtherCatInterface_CommunicationStartedMessage, false, false));

                                            loggedStartedMessage = true;
                                        }
                                    }

                                    _deviceDetector.DetectAndMonitorDevices();
                                }

                                // Waits at most 100 ms between passes; Set from stopping ends the
                                // wait early.
                                if ((CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started) && 
                                    ControlResetEvent != null)
                                {
                                    // ### 1/10 second ###
                                    ControlResetEvent?.WaitOne(100);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddError(new LogEntry(this.GetType(), "<< Control thread error occurred", ex));

                        // ### 1/10 second ###
                        ControlResetEvent?.WaitOne(100);
                    }
                }

                // On exit the Session is replaced and the socket interface is stopped, so the
                // socket is stopped from this thread.
                Session = Guid.NewGuid().ToString();

                EtherCatOverEthernetInterface.Stop();

                Logger.Add(new LogEntry(this.GetType(), "<< Control thread exit"));
            });

            ControlThread.Start();

            SendReceiveResetEvent = new AutoResetEvent(false);
            SendReceiveThread = new Thread(() =>
            {
                Thread.CurrentThread.Name = "CanOpenOverEtherCatInterface.SendReceiveThread";

                Logger.Add(new LogEntry(this.GetType(), string.Format(">> Send / receive thread start ({0})", CommunicationState)));

                // Idles in 100 ms steps while this condition holds before the processing loop
                // begins.
                while (CommunicationState == CommunicationState.Starting ||
                       CommunicationState == CommunicationState.Started &&
                       !(IsConfiguredIpAddressPingable.HasValue || IsEtherCatIpAddressPingable.HasValue))
                {
                    SendReceiveResetEvent?.WaitOne(100);
                }

                while (CommunicationState == CommunicationState.Starting ||
                       CommunicationState == CommunicationState.Started)
                {
                    try
                    {
                        while (CommunicationState == CommunicationState.Starting ||
                               CommunicationState == CommunicationState.Started)
                        {
                            if (EtherCatOverEthernetInterface.State == EtherCatOverEthernetInterfaceState.Started)
                            {
                                processTransmissions();
                            }

                            // Sleeps only when no transmissions are pending, so queued work is
                            // processed pass after pass without delay.
                            if ((CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started) && 
                                TransmissionQueue.PendingTransmissions.Count == 0 && 
                                SendReceiveResetEvent != null)
                            {
                                SendReceiveResetEvent.WaitOne(100);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddError(new LogEntry(this.GetType(), "<< Send / receive thread error occurred", ex));

                        // ### 1/10 second ###
                        SendReceiveResetEvent?.WaitOne(100);
                    }
                }

                Logger.Add(new LogEntry(this.GetType(), "<< Send / receive thread exit"));
            });

            SendReceiveThread.Start();

            if (exitAction != null)
            {
                exitAction();
            }

            Logger.Add(new LogEntry(this.GetType(), "<< Start communication in background"));
        }

        /// <summary>
        /// Stops the send/receive thread first and then the control thread, which stops the socket
        /// as it exits. Each join waits up to 10 s before Abort, and devices and the queue are
        /// cleared only after both threads are gone.
        /// </summary>
        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            var logMessage = new LogMessage(Resources.CanOpenOverEtherCatInterface_CommunicationStoppingMessage, false, false);
            // The same LogMessage is kept and changed to the stopped text at the end, so the log
            // shows one entry for the whole stop.
            LogMessages.Add(logMessage);

            Logger.Add(new LogEntry(this.GetType(), ">> Stop communication in background"));

            SendReceiveResetEvent?.Set();

            if(SendReceiveThread != null && SendReceiveThread.IsAlive && SendReceiveThread.Join(10000) == false)
            {
                SendReceiveThread.Abort();
            }

            SendReceiveResetEvent?.Dispose();
            SendReceiveResetEvent = null;
            SendReceiveThread = null;

            ControlResetEvent?.Set();

            if (ControlThread != null && ControlThread.IsAlive && ControlThread.Join(10000) == false)
            {
                ControlThread.Abort();
            }

            ControlResetEvent?.Dispose();
            ControlResetEvent = null;
            ControlThread = null;

            // The base gets an empty action so the caller's exitAction runs once, after all
            // cleanup below.
            base.StopCommunicationInBackground(() => {});

            _deviceDetector.OnStopCommunication();
            TransmissionQueue.Clear();

            Logger.Add(new LogEntry(this.GetType(), "Remove all devices"));

            RemoveAll();

            logMessage.UpdateMessage(Resources.CanOpenOverEtherCatInterface_CommunicationStoppedMessage, false, false);

            if (exitAction != null)
            {
                exitAction();
            }

            Logger.Add(new LogEntry(this.GetType(), "<< Stop communication in background"));
        }

        /// <summary>
        /// Pings the socket address (the derived .254 one), records the result in
        /// IsEtherCatIpAddressPingable, and updates one log message in place with success or
        /// failure.
        /// </summary>
        private bool executePingTest()
        {
            var ipAddress = EtherCatOverEthernetInterface.IPEndPoint.Address;

            var message = new LogMessage(String.Format(Resources.CanOpenOverEtherCatInterface_TryToPingMessage, ipAddress), false, false);
            LogMessages.Add(message);

            if (executePingTest(ipAddress))
            {
                message.UpdateMessage(Resources.CanOpenOverEtherCatInterface_EtherCatIpPingSuccessMessage, false, false);

                IsEtherCatIpAddressPingable = true;
            }
            else
            {
                message.UpdateMessage(String.Format(Resources.CanOpenOverEtherCatInterface_EtherCatIpPingFailMessage, ipAddress), false, true);

                IsEtherCatIpAddressPingable = false;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a reply arrives with status Success. The request uses a 5000 ms
        /// timeout, a 32-byte payload, TTL 64 and don't-fragment. The caller blocks on the event
        /// for at most 5000 ms; if SendAsync throws, the event is set at once and the result stays
        /// false.
        /// </summary>
        private static bool executePingTest(IPAddress address)
        {
            var result = false;

            var resetEvent = new AutoResetEvent(false);

            var ping = new Ping();

            ping.PingCompleted += (s, a) =>
            {
                if ((a.Reply != null) && (a.Reply.Status == IPStatus.Success))
                {
                    result = true;
                }

                resetEvent.Set();
            };

            try
            {
                ping.SendAsync(address, 5000, Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"), new PingOptions(64, true));
            }
            catch
            {
                resetEvent.Set();
            }

            resetEvent.WaitOne(5000);

            return result;
        }

        /// <summary>
        /// One pass of the send/receive thread. All received frames are timestamped and their
        /// datagrams are dispatched to pending transmissions. Then, under the queue lock, each
        /// pending transmission sends its outgoing frames. Completed transmissions are collected
        /// and removed after the loop, because the loop is enumerating PendingTransmissions.
        /// Timeouts are checked last.
        /// </summary>
        private void processTransmissions()
        {
            var etherCatFrames = new List<EtherCatFrame>();

            foreach (var transmission in EtherCatOverEthernetInterface.Receive())
            {
                transmission.TransmissionTimeStamp = DateTime.Now;
                etherCatFrames.Add(transmission);
            }

            etherCatFrames.ForEach(x =>
            {
                Logger.Add(new LogEntry(EtherCatOverEthernetInterface.GetType(), String.Format("{0}: {1}", UniqueId, x)));
                x.Telegram.ToList().ForEach(y => {
                    this.processReceivedMessage(y); 
                });
            });

            var completedTransmissions = new List<IEtherCatTransmission>();

            lock (TransmissionQueue.PendingTransmissions.SyncRoot)
            {
                foreach (var transmission in TransmissionQueue.PendingTransmissions.OfType<IEtherCatTransmission>())
                {
                    // Both stamps are set on first encounter, giving timeout handling a starting
                    // point even before anything is sent.
                    if (transmission.LastCommunicationTimeStamp == DateTime.MinValue)
                    {
                        transmission.LastCommunicationTimeStamp = DateTime.UtcNow;
                    }

                    if (transmission.StartTimeStamp == DateTime.MinValue)
                    {
                        transmission.StartTimeStamp = DateTime.UtcNow;
                    }

                    List<EtherCatFrame> messsages = new List<EtherCatFrame>();

                    // The transmission hands over its frames through the callback; only frames
                    // that carry at least one datagram are sent.
                    transmission.SendMessages(message => { messsages.Add(message); });

                    foreach (var message in messsages)
                    {
                        if (message.Telegram.Any())
                        {
                            message.TransmissionTimeStamp = DateTime.Now;
                            message.Telegram.OfType<EtherCatMailboxDatagram>().ToList().ForEach(datagram =>
                            {
                                datagram.TransmissionTimeStamp = DateTime.Now;
                            });

                            Logger.AddDetail(new LogEntry(this.GetType(), string.Format("Send message {0} (from {1})", message, transmission.GetType().Name)));

                            EtherCatOverEthernetInterface.Send(message);

                            // We must properly apply a delay between transmits since the ability to receive it unknown.

                            Thread.Sleep(FieldBusGateway.Current.CanOpenMessageDelayInMilliseconds);

                            // Updated after each send that goes out, so a transmission that keeps
                            // sending is measured from its latest frame.
                            transmission.LastCommunicationTimeStamp = DateTime.UtcNow;
                        }
                    }

                    if (transmission.IsComplete)
                    {
                        transmission.EndTimeStamp = DateTime.UtcNow;

                        completedTransmissions.Add(transmission);

                        ProcessCompleteTransmission(transmission);

                        // Completing a block upload or download adds an extra 100 ms pause, on top
                        // of the per-frame delay, while the queue lock is still held.
                        if (transmission is ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission ||
                            transmission is ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
            }

            completedTransmissions.ForEach(x => TransmissionQueue.Remove(x));

            TransmissionQueue.HandleTimedOutTransmissions();
        }

        /// <summary>
        /// Offers a datagram to pending transmissions in queue order; the first one whose
        /// ProcessMessage returns true takes it, and the break ensures that at most one does. A
        /// transmission completed by the datagram is removed right away, which is safe because the
        /// break leaves the foreach at once.
        /// </summary>
        private void processReceivedMessage(IEtherCatDatagram message)
        {
            lock (TransmissionQueue.PendingTransmissions.SyncRoot)
            {
                foreach (var transmission in TransmissionQueue.PendingTransmissions.OfType<IEtherCatTransmission>())
                {
                    if (transmission.ProcessMessage(message))
                    {
                        Logger.AddDetail(new LogEntry(this.GetType(), string.Format("Process received message {0} (continue {1})", message, transmission.GetType().Name)));

                        SetLastCommunicationTimeStamp(transmission);

                        if (transmission.IsComplete)
                        {
                            transmission.EndTimeStamp = DateTime.UtcNow;

                            TransmissionQueue.RemovePendingTransmission(transmission);

                            ProcessCompleteTransmission(transmission);
                        }

                        break;
                    }
                }
            }
        }

        private static string createName(IPEndPoint ipEndPoint, EtherCatOverSocketProtocolType etherCatOverSocketProtocolType)
        {
            return $"{ipEndPoint} - Type {etherCatOverSocketProtocolType}";
        }
    }
}
