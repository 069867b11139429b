/*
 * Connects to an EtherCAT-over-Ethernet peer as a TCP or UDP socket client and turns its bytes
 * into EtherCatFrame objects. Start launches a background data handler thread and then an
 * asynchronous connect. Once connected, receiveCallback appends each chunk to ReceivedBytes and
 * signals _dataHandlerWakeup, and the handler thread cuts whole frames off the front of that
 * buffer into _receivedEtherCatFrames, which Receive drains. Socket errors move State to Fail,
 * raising PropertyChanged, except while stopped or stopping. Stop wakes and joins the thread
 * before closing the socket, then resets the flags so Start can run again.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using Valrolor.Common.Logging;

    public class EtherCatOverSocketClientInterface : IEtherCatOverEthernetInterface
    {
        /// <summary>
        /// _isStarted keeps Start and Stop from running twice. _isStopRequested is volatile because
        /// the handler thread and socket callbacks read it while Stop sets it.
        /// </summary>
        private bool _isStarted;

        private volatile bool _isStopRequested;

        private AutoResetEvent _dataHandlerWakeup;

        private Thread _dataHandlerThread;

        /// <summary>
        /// Finished frames waiting for Receive. Every access locks this collection, because the
        /// handler thread adds frames while the caller's thread drains them.
        /// </summary>
        private ObservableCollection<EtherCatFrame> _receivedEtherCatFrames = new ObservableCollection<EtherCatFrame>();

        private EtherCatOverEthernetInterfaceState _state;

        public EtherCatOverSocketClientInterface(IPEndPoint ipEndPoint, EtherCatOverSocketProtocolType etherCatOverSocketProtocolType)
        {
            if (ipEndPoint == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }

            IPEndPoint = ipEndPoint;
            // TcpSocket and any unlisted value both give a TCP stream socket; only UdpSocket gives
            // a datagram socket.
            switch (etherCatOverSocketProtocolType)
            {
                case EtherCatOverSocketProtocolType.TcpSocket:
                    ProtocolType = ProtocolType.Tcp;
                    SocketType = SocketType.Stream;
                    break;

                case EtherCatOverSocketProtocolType.UdpSocket:
                    ProtocolType = ProtocolType.Udp;
                    SocketType = SocketType.Dgram;
                    break;

                default:
                    ProtocolType = ProtocolType.Tcp;
                    SocketType = SocketType.Stream;
                    break;
            }

            // Raw bytes not yet parsed into frames. The receive callback appends to this list and
            // the handler thread removes from it, and both sides lock it.
            ReceivedBytes = new List<byte>();
        }

        public IPEndPoint IPEndPoint { get; private set; }

        public ProtocolType ProtocolType { get; private set; }

        private SocketType SocketType { get; set; }

        private Socket Client { get; set; }

        private List<byte> ReceivedBytes { get; set; }

        /// <summary>
        /// Reached only through Start, which turns any exception here into State Fail. The handler
        /// thread is started before the connect is issued.
        /// </summary>
        private void start()
        {
            if ((!_isStarted) && (!_isStopRequested))
            {
                State = EtherCatOverEthernetInterfaceState.Starting;
                _isStarted = true;

                _dataHandlerWakeup = new AutoResetEvent(false);

                _dataHandlerThread = new Thread(() => {

                    Thread.CurrentThread.Name = "EtherCatOverSocketClientInterface.DataHandlerThread";

                    // A restart begins with no frames or bytes left over from the previous run.
                    lock (_receivedEtherCatFrames)
                    {
                        _receivedEtherCatFrames.Clear();
                    }
                    ReceivedBytes.Clear();

                    while (!_isStopRequested)
                    {
                        handleReceivedBytes();
                        // The thread blocks only when the buffer is empty. If a partial frame
                        // remains, the loop calls handleReceivedBytes again without waiting.
                        if ((!_isStopRequested) && (ReceivedBytes.Count == 0))
                        {
                            _dataHandlerWakeup.WaitOne();
                        }
                    }
                });
                _dataHandlerThread.Start();

                Client = new Socket(AddressFamily.InterNetwork, SocketType, ProtocolType);
                // The connect completes on a socket callback. State stays Starting until
                // EndConnect succeeds, and a failed connect only sets Fail, without retrying.
                Client.BeginConnect(IPEndPoint.Address, IPEndPoint.Port, result =>
                {
                    try
                    {
                        Client.EndConnect(result);
                    }
                    catch
                    {
                        if ((_isStarted) && (!_isStopRequested))
                        {
                            State = EtherCatOverEthernetInterfaceState.Fail;
                        }
                        return;
                    }

                    while (!_dataHandlerThread.IsAlive);

                    // The empty loop above spins until the handler thread is running, so State
                    // becomes Started only after that.
                    State = EtherCatOverEthernetInterfaceState.Started;

                    // One buffer, sized to the socket's receive buffer, is passed as the async
                    // state and reused for every receive in the chain.
                    var buffer = new byte[Client.ReceiveBufferSize];
                    Client.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, receiveCallback, buffer);
                }, null);
            }
        }

        /// <summary>
        /// The handler thread is woken and joined before its event is disposed, so it is no longer
        /// waiting on the event when it goes away.
        /// </summary>
        private void stop()
        {
            if ((_isStarted) && (!_isStopRequested))
            {
                State = EtherCatOverEthernetInterfaceState.Stopping;
                _isStopRequested = true;

                _dataHandlerWakeup.Set();
                _dataHandlerThread.Join();
                _dataHandlerWakeup.Dispose();
                _dataHandlerWakeup = null;
                _dataHandlerThread = null;

                // Errors while shutting down the socket are swallowed. Callbacks that fail because
                // of this close see _isStopRequested set and do not report Fail.
                try
                {
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Close();
                    Client.Dispose();
                }
                catch
                {
                }
                Client = null;

                _isStarted = false;
                _isStopRequested = false;
                State = EtherCatOverEthernetInterfaceState.Stopped;
            }
        }

        /// <summary>
        /// Copies the frame's byte list into an array for BeginSend. ProcessingState becomes Send
        /// once the send is queued, before it completes. An exception, whether thrown at once or
        /// later by EndSend, is logged and sets Fail.
        /// </summary>
        private void send(EtherCatFrame etherCatFrame)
        {
            Logger.AddDetail(new LogEntry(GetType(), String.Format("Sending EtherCAT frame:  {0}", etherCatFrame)));

            var frameBytes = etherCatFrame.ToByteArray();
            var frameByteArray = new byte[frameBytes.Count];

            for (var index = 0; index < frameBytes.Count; index++)
            {
                frameByteArray[index] = frameBytes[index];
            }

            try
            {
                Client.BeginSend(frameByteArray, 0, frameByteArray.Length, SocketFlags.None, result =>
                {
                    try
                    {
                        Client.EndSend(result);
                    }
                    catch (Exception ex)
                    {
                        Logger.AddError(new LogEntry(GetType(), "-->> Sending EtherCAT frame failed", ex));

                        if ((_isStarted) && (!_isStopRequested))
                        {
                            State = EtherCatOverEthernetInterfaceState.Fail;
                        }
                    }
                }, null);

                etherCatFrame.ProcessingState = FieldBusMessageState.Send;
            }
            catch (Exception ex)
            {
                Logger.AddError(new LogEntry(GetType(), "-->> Sending EtherCAT frame failed", ex));

                if ((_isStarted) && (!_isStopRequested))
                {
                    State = EtherCatOverEthernetInterfaceState.Fail;
                }
            }
        }

        /// <summary>
        /// Runs on a socket callback for each completed receive. A missing socket, a receive
        /// exception, or zero bytes read (the peer closed the connection) ends the receive chain
        /// and sets Fail, unless a stop is under way.
        /// </summary>
        private void receiveCallback(IAsyncResult result)
        {
            var bytesRead = 0;
            try
            {
                if (Client == null)
                {
                    if ((_isStarted) && (!_isStopRequested))
                    {
                        State = EtherCatOverEthernetInterfaceState.Fail;
                    }
                    return;
                }
                bytesRead = Client.EndReceive(result);
            }
            catch
            {
                if ((_isStarted) && (!_isStopRequested))
                {
                    State = EtherCatOverEthernetInterfaceState.Fail;
                }
                return;
            }

            if (bytesRead == 0)
            {
                if ((_isStarted) && (!_isStopRequested))
                {
                    State = EtherCatOverEthernetInterfaceState.Fail;
                }
                return;
            }

            // The buffer comes back as the async state, and only its first bytesRead bytes are
            // new.
            var buffer = result.AsyncState as byte[];
            lock (ReceivedBytes)
            {
                for (var count = 0; count < Math.Min(bytesRead, buffer.Length); count++)
                {
                    ReceivedBytes.Add(buffer[count]);
                }
            }
            try
            {
                // Wakes the handler thread, then re-arms the receive on the same buffer, which may
                // now be overwritten because its bytes were already copied.
                _dataHandlerWakeup.Set();

                Client.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, receiveCallback, buffer);
            }
            catch
            {
                if ((_isStarted) && (!_isStopRequested))
                {
                    State = EtherCatOverEthernetInterfaceState.Fail;
                }
            }
        }

        /// <summary>
        /// This method may contain more received EtherCAT frames. They are
        ///  re-assembled if the EtherCAT frame was split to several packages.
        /// </summary>
        private void handleReceivedBytes()
        {
            // Parses a snapshot so the lock is not held during parsing. Each byte dropped from the
            // snapshot is also dropped from the front of ReceivedBytes, which keeps the two
            // aligned while new bytes are appended at the end.
            var remainingBytes = new List<byte>();
            remainingBytes.Clear();

            lock(ReceivedBytes)
            {
                if (ReceivedBytes.Count > 0)
                {
                    remainingBytes.AddRange(ReceivedBytes);
                }
            }

            if (_isStopRequested)
            {
                return;
            }

            // Loops while more than two bytes remain. Example: 20 buffered bytes holding an 8-byte
            // frame lose those 8 bytes, and the loop parses the remaining 12.
            while (remainingBytes.Count > 2)
            {
                var etherCatFrame = new EtherCatFrame(remainingBytes);
                etherCatFrame.ProcessingState = FieldBusMessageState.Received;

                Logger.AddDetail(new LogEntry(GetType(), String.Format("Received EtherCAT frame:  {0}", etherCatFrame)));

                // An Unknown header type means the buffer does not start at a recognised frame.
                // One byte is dropped and parsing retries at the next offset.
                if (etherCatFrame.Header.Type == EtherCatProtocolType.Unknown)
                {
                    Logger.AddDetail(new LogEntry(GetType(), String.Format("-->> Received EtherCAT frame ignored because of type: {0}", etherCatFrame.Header.Type)));
                    remainingBytes.RemoveAt(0);
                    lock (ReceivedBytes)
                    {
                        ReceivedBytes.RemoveAt(0);
                    }
                    continue;
                }

                // The length of the frame's ToByteArray is taken as the number of bytes it
                // consumed. If that exceeds what is buffered, for example 12 needed with 5 held,
                // the bytes stay and wait for the next receive.
                var frameBytes = etherCatFrame.ToByteArray();
                if (frameBytes.Count > remainingBytes.Count)
                {
                    break;
                }
                remainingBytes.RemoveRange(0, frameBytes.Count);

                lock (ReceivedBytes)
                {
                    ReceivedBytes.RemoveRange(0, frameBytes.Count);
                }

                lock (_receivedEtherCatFrames)
                {
                    // Frames are added on the handler thread, so CollectionChanged on
                    // ReceivedEtherCatFrames is raised on that thread.
                    _receivedEtherCatFrames.Add(etherCatFrame);
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, on whichever thread set it,
        /// including socket callbacks.
        /// </summary>
        public EtherCatOverEthernetInterfaceState State
        {
            get { return _state; }
            private set
            {
                if (value != _state)
                {
                    _state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        private ReadOnlyObservableCollection<EtherCatFrame> _receivedEtherCatFramesReference;
        /// <summary>
        /// A read-only view over the same collection, created on first access. It shows the frames
        /// until Receive clears them.
        /// </summary>
        public ReadOnlyObservableCollection<EtherCatFrame> ReceivedEtherCatFrames
        {
            get
            {
                if (_receivedEtherCatFramesReference == null)
                {
                    _receivedEtherCatFramesReference = new ReadOnlyObservableCollection<EtherCatFrame>(_receivedEtherCatFrames);
                }
                return _receivedEtherCatFramesReference;
            }
        }

        /// <summary>
        /// Start processing of the interface.
        /// </summary>
        public void Start()
        {
            try
            {
                start();
            }
            catch
            {
                State = EtherCatOverEthernetInterfaceState.Fail;
            }
        }

        /// <summary>
        /// Stop processing of the interface.
        /// </summary>
        public void Stop()
        {
            stop();
        }

        /// <summary>
        /// Send the specified EtherCAT frame.
        /// </summary>
        /// <param name="etherCatFrame"></param>
        public void Send(EtherCatFrame etherCatFrame)
        {
            send(etherCatFrame);
        }

        /// <summary>
        /// Receive all already received finished EtherCAT frames.
        /// </summary>
        public IList<EtherCatFrame> Receive()
        {
            // Copy and clear happen under one lock, so no frame the handler thread adds between
            // the two steps is lost.
            var receivedEtherCatFrames = new List<EtherCatFrame>();
            lock (_receivedEtherCatFrames)
            {
                receivedEtherCatFrames.AddRange(ReceivedEtherCatFrames);
                _receivedEtherCatFrames.Clear();
            }

            return receivedEtherCatFrames;
        }

        #region INotifyPropertyChanged

        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Pass the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        protected void OnPropertyChanged(String propertyName)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // check and the call is not invoked as null.
            var handler = _propertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Occurs when a property is set.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value);
            }
            remove
            {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value);
            }
        }
        #endregion

        #region IDisposable
        // To detect redundant calls
        private bool disposedValue = false;

        /// <summary>
        /// Disposing only stops the interface, and disposedValue makes any later Dispose call do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    stop();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
