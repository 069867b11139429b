/*
 * Listens on a local endpoint as an EtherCAT-over-Ethernet server over TCP or UDP and parses
 * incoming bytes into EtherCatFrame objects per peer. For TCP, each accepted socket gets its own
 * buffer in Clients, and its bytes collect in ReceivedBytes under that socket. For UDP, one shared
 * Buffer receives datagrams, which are keyed in ReceivedBytes by the sender's EndPoint. A
 * background handler thread, woken through _dataHandlerWakeup, cuts whole frames from each peer's
 * bytes, tags each with its peer in ClientReference and queues it for Receive. Send uses that
 * reference to answer one peer, or sends to all known peers when it is null.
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

    public class EtherCatOverSocketServerInterface : IEtherCatOverEthernetInterface
    {
        /// <summary>
        /// Volatile because the handler thread and socket callbacks read it while Stop writes it.
        /// </summary>
        private bool _isStarted;

        private volatile bool _isStopRequested;

        private AutoResetEvent _dataHandlerWakeup;

        private Thread _dataHandlerThread;

        private ObservableCollection<EtherCatFrame> _receivedEtherCatFrames = new ObservableCollection<EtherCatFrame>();

        private EtherCatOverEthernetInterfaceState _state;

        public EtherCatOverSocketServerInterface(IPEndPoint ipEndPoint, EtherCatOverSocketProtocolType etherCatOverSocketProtocolType)
        {
            if (ipEndPoint == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }

            IPEndPoint = ipEndPoint;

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

            // Clients maps each accepted TCP socket to its receive buffer. ReceivedBytes maps a
            // peer (a TCP Socket or a UDP sender EndPoint) to its unparsed bytes, and its keys
            // become the frames' ClientReference values.
            Clients = new Dictionary<Socket, byte[]>();
            ReceivedBytes = new Dictionary<object, List<byte>>();
        }

        public IPEndPoint IPEndPoint { get; private set; }

        public ProtocolType ProtocolType { get; private set; }

        private SocketType SocketType { get; set; }

        private Socket Listener { get; set; }

        /// <summary>
        /// The single receive buffer shared by every UDP datagram; it is only used in UDP mode.
        /// </summary>
        private byte[] Buffer { get; set; }

        private Dictionary<Socket, byte[]> Clients { get; set; }

        private Dictionary<object, List<byte>> ReceivedBytes { get; set; }

        /// <summary>
        /// Start calls this directly, so a failing Bind or Listen throws to the caller instead of
        /// setting Fail.
        /// </summary>
        private void start()
        {
            if ((!_isStarted) && (!_isStopRequested))
            {
                State = EtherCatOverEthernetInterfaceState.Starting;

                _isStarted = true;

                _dataHandlerWakeup = new AutoResetEvent(false);

                _dataHandlerThread = new Thread(() => {

                    Thread.CurrentThread.Name = "EtherCatOverSocketServerInterface.DataHandlerThread";

                    lock (_receivedEtherCatFrames)
                    {
                        _receivedEtherCatFrames.Clear();
                    }

                    // ReceivedBytes is cleared here rather than in Stop, so a restart drops bytes
                    // left by earlier peers.
                    ReceivedBytes.Clear();

                    while (!_isStopRequested)
                    {
                        handleReceivedBytes();
                        // ReceivedBytes.Count counts peers, not bytes. The thread blocks only
                        // while no peer has an entry; otherwise it calls handleReceivedBytes again
                        // at once.
                        if ((!_isStopRequested) && (ReceivedBytes.Count == 0))
                        {
                            _dataHandlerWakeup.WaitOne();
                        }
                    }
                });
                _dataHandlerThread.Start();

                Listener = new Socket(AddressFamily.InterNetwork, SocketType, ProtocolType);
                // TCP, and the default case, listen with a backlog of 100 and keep one accept
                // pending at a time, re-armed in acceptClientCallback.
                Listener.Bind(IPEndPoint);
                switch (ProtocolType)
                {
                    case ProtocolType.Tcp:
                        Listener.Listen(100);
                        Listener.BeginAccept(acceptClientCallback, null);
                        break;

                    case ProtocolType.Udp:
                        Buffer = new byte[Listener.ReceiveBufferSize];
                        // The endpoint passed by reference is only a placeholder, and the
                        // completed receive reports the actual sender through it.
                        EndPoint remoteEP = new IPEndPoint(IPEndPoint.Address, 0);
                        Listener.BeginReceiveFrom(Buffer, 0, Buffer.Length, SocketFlags.None, ref remoteEP, receiveUdpCallback, null);
                        break;

                    default:
                        Listener.Listen(100);
                        Listener.BeginAccept(acceptClientCallback, null);
                        break;
                }

                // Started is set as soon as the listener is armed, before any peer connects or
                // sends.
                State = EtherCatOverEthernetInterfaceState.Started;
            }
        }

        /// <summary>
        /// The handler thread is woken and joined before its event is disposed. Failures while
        /// closing sockets are swallowed, and callbacks that fail because of these closes see
        /// _isStopRequested and do not report Fail.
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

                try
                {
                    Listener.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                Listener.Close();
                Listener = null;

                // Loops over a copy of the keys. Clients is cleared afterwards, while
                // ReceivedBytes keeps its entries until the next start.
                foreach (var client in new List<Socket>(Clients.Keys))
                {
                    try
                    {
                        client.Close();
                        client.Dispose();
                    }
                    catch
                    {
                    }
                }
                Clients.Clear();

                _isStarted = false;
                _isStopRequested = false;
                State = EtherCatOverEthernetInterfaceState.Stopped;
            }
        }

        /// <summary>
        /// Runs for each accepted TCP connection. A failed EndAccept, including the one caused by
        /// closing the listener, ends the accept chain.
        /// </summary>
        private void acceptClientCallback(IAsyncResult result)
        {
            Socket client = null;
            try
            {
                client = Listener.EndAccept(result);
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

            // The empty loop above spins until the handler thread is running. Each client gets its
            // own buffer, sized to its receive buffer, stored in Clients and looked up again in
            // receiveTcpCallback.
            var buffer = new byte[client.ReceiveBufferSize];
            lock (Clients)
            {
                Clients.Add(client, buffer);
            }

            try
            {
                // The client socket is the async state, so the callback knows whose bytes arrived.
                // The next accept is armed only after this receive starts, so an exception here
                // also stops accepting further clients.
                client.BeginReceive(Clients[client], 0, Clients[client].Length, SocketFlags.None, receiveTcpCallback, client);
                Listener.BeginAccept(acceptClientCallback, null);
            }
            catch
            {
                if ((_isStarted) && (!_isStopRequested))
                {
                    State = EtherCatOverEthernetInterfaceState.Fail;
                }
                return;
            }
        }

        /// <summary>
        /// Copies the frame's bytes into an array and routes by socket type; any other socket type
        /// sends nothing.
        /// </summary>
        private void send(EtherCatFrame etherCatFrame)
        {
            var frameBytes = etherCatFrame.ToByteArray();
            var frameByteArray = new byte[frameBytes.Count];

            for (var index = 0; index < frameBytes.Count; index++)
            {
                frameByteArray[index] = frameBytes[index];
            }

            switch (SocketType)
            {
                case SocketType.Stream:
                    sendTcp(etherCatFrame, frameByteArray);
                    break;

                case SocketType.Dgram:
                    sendUdp(etherCatFrame, frameByteArray);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// A Socket in ClientReference, as handleReceivedBytes sets for TCP peers, is the only one
        /// answered, and any other non-null reference sends nothing. With no reference, the frame
        /// goes to every connected client, and the first BeginSend that throws sets Fail and skips
        /// the remaining clients.
        /// </summary>
        private void sendTcp(EtherCatFrame etherCatFrame, byte[] bytes)
        {
            if (etherCatFrame.ClientReference != null)
            {
                try
                {
                    var client = etherCatFrame.ClientReference as Socket;
                    if (client != null)
                    {
                        client.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, result =>
                        {
                            client.EndSend(result);
                        }, null);
                    }
                }
                catch
                {
                    if ((_isStarted) && (!_isStopRequested))
                    {
                        State = EtherCatOverEthernetInterfaceState.Fail;
                    }
                }
            }
            else
            {
                foreach (var client in Clients.Keys)
                {
                    try
                    {
                        client.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, result =>
                        {
                            client.EndSend(result);
                        }, null);
                    }
                    catch
                    {
                        if ((_isStarted) && (!_isStopRequested))
                        {
                            State = EtherCatOverEthernetInterfaceState.Fail;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// An EndPoint in ClientReference is answered with SendTo. Any other non-null reference
        /// sends nothing. With no reference, the frame goes to every sender heard so far, but the
        /// first failure ends the loop.
        /// </summary>
        private void sendUdp(EtherCatFrame etherCatFrame, byte[] bytes)
        {
            if (etherCatFrame.ClientReference != null)
            {
                try
                {
                    var receivedReference = etherCatFrame.ClientReference as EndPoint;
                    if (receivedReference != null)
                    {
                        Listener.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, receivedReference, result =>
                        {
                            Listener.EndSendTo(result);
                        }, null);
                    }
                }
                catch
                {
                    if ((_isStarted) && (!_isStopRequested))
                    {
                        State = EtherCatOverEthernetInterfaceState.Fail;
                    }
                }
            }
            else
            {
                // Takes the keys under the lock so receiveUdpCallback can add senders while the
                // sends are issued. In UDP mode every key is an EndPoint, which the cast below
                // relies on.
                List<Object> receivedReferences;
                lock (ReceivedBytes)
                {
                    receivedReferences = new List<Object>(ReceivedBytes.Keys);
                }
                foreach (var receivedReference in receivedReferences)
                {
                    try
                    {
                        Listener.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, (EndPoint)receivedReference, result =>
                        {
                            Listener.EndSendTo(result);
                        }, null);
                    }
                    catch
                    {
                        if ((_isStarted) && (!_isStopRequested))
                        {
                            State = EtherCatOverEthernetInterfaceState.Fail;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each completed TCP receive, with the client socket as the async state. A socket
        /// that is no longer connected is removed from both maps. Zero bytes read, meaning the peer
        /// closed, removes the socket from Clients only.
        /// </summary>
        private void receiveTcpCallback(IAsyncResult result)
        {
            var client = result.AsyncState as Socket;

            if (!client.Connected)
            {
                Clients.Remove(client);
                lock (ReceivedBytes)
                {
                    ReceivedBytes.Remove(client);
                }
                return;
            }

            if ((client == null) ||
                (!Clients.ContainsKey(client)))
            {
                return;
            }

            var bytesRead = 0;
            try
            {
                bytesRead = client.EndReceive(result);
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
                lock (Clients)
                {
                    Clients.Remove(client);
                }
                return;
            }

            // Appends the new bytes to this client's list, creating the list on its first data. It
            // then wakes the handler thread and re-arms the receive on the same per-client buffer.
            var buffer = Clients[client];
            lock (ReceivedBytes)
            {
                if (!ReceivedBytes.ContainsKey(client))
                {
                    ReceivedBytes.Add(client, new List<byte>());
                }
                for (var count = 0; count < Math.Min(bytesRead, buffer.Length); count++)
                {
                    ReceivedBytes[client].Add(buffer[count]);
                }
            }
            _dataHandlerWakeup.Set();

            client.BeginReceive(Clients[client], 0, Clients[client].Length, SocketFlags.None, receiveTcpCallback, client);
        }

        /// <summary>
        /// Runs for each UDP datagram received into the shared Buffer. EndReceiveFrom writes the
        /// sender into tempRemoteEP, which becomes the ReceivedBytes key. IPEndPoint equality
        /// compares address and port, so datagrams from one sender share an entry.
        /// </summary>
        private void receiveUdpCallback(IAsyncResult result)
        {
            var bytesRead = 0;
            var receivedClient = new IPEndPoint(IPEndPoint.Address, 0);
            EndPoint tempRemoteEP = receivedClient;
            try
            {
                bytesRead = Listener.EndReceiveFrom(result, ref tempRemoteEP);
            }
            catch
            {
                if ((_isStarted) && (!_isStopRequested))
                {
                    State = EtherCatOverEthernetInterfaceState.Fail;
                }
                return;
            }

            // The datagram is copied out of the shared Buffer before the next receive reuses it.
            var receivedBytes = new List<byte>();

            for (var count = 0; count < Math.Min(bytesRead, Buffer.Length); count++)
            {
                receivedBytes.Add(Buffer[count]);
            }

            lock (ReceivedBytes)
            {
                // A new datagram replaces that sender's list instead of appending to it, so any
                // bytes left unparsed from its previous datagram are dropped.
                if (!ReceivedBytes.ContainsKey(tempRemoteEP))
                {
                    ReceivedBytes.Add(tempRemoteEP, receivedBytes);
                }
                else
                {
                    ReceivedBytes[tempRemoteEP] = receivedBytes;
                }
            }
            _dataHandlerWakeup.Set();

            // A fresh placeholder endpoint is passed by reference for the next receive in the
            // chain.
            receivedClient = new IPEndPoint(IPEndPoint.Address, 0);
            tempRemoteEP = receivedClient;
            Listener.BeginReceiveFrom(Buffer, 0, Buffer.Length, SocketFlags.None, ref tempRemoteEP, receiveUdpCallback, null);
        }

        /// <summary>
        /// Parses each peer's bytes separately, using a snapshot of the keys taken under the lock
        /// so callbacks can add or remove peers meanwhile. A peer removed after the snapshot yields
        /// an empty copy and is skipped.
        /// </summary>
        private void handleReceivedBytes()
        {
            List<Object> clients;
            lock (ReceivedBytes)
            {
                clients = new List<Object>(ReceivedBytes.Keys);
            }
            foreach (var client in clients)
            {
                // Parsing runs on a copy. Each byte dropped from the copy is also dropped from the
                // front of the shared list, so bytes appended meanwhile stay at its end.
                var remainingBytes = new List<byte>();
                remainingBytes.Clear();

                lock ( ReceivedBytes)
                {
                    if (ReceivedBytes.ContainsKey(client))
                    {
                        remainingBytes.AddRange(ReceivedBytes[client]);
                    }
                }

                if (_isStopRequested)
                {
                    return;
                }

                // A frame is tried only while more than two bytes remain. An Unknown header type
                // drops one byte and retries at the next offset; for example, three stray bytes
                // before a frame cost three passes.
                while (remainingBytes.Count > 2)
                {
                    var etherCatFrame = new EtherCatFrame(remainingBytes);
                    if (etherCatFrame.Header.Type == EtherCatProtocolType.Unknown)
                    {
                        remainingBytes.RemoveAt(0);
                        lock (ReceivedBytes)
                        {
                            if (ReceivedBytes.ContainsKey(client) && ReceivedBytes[client].Count > 0)
                            {
                                ReceivedBytes[client].RemoveAt(0);
                            }
                        }
                            continue;
                    }

                    // The length of the frame's ToByteArray is taken as the bytes it consumed. If
                    // that is more than is held, for example 12 needed with 5 buffered, the loop
                    // stops and waits for more data from this peer.
                    var frameBytes = etherCatFrame.ToByteArray();
                    if (frameBytes.Count > remainingBytes.Count)
                    {
                        break;
                    }

                    // The peer key travels with the frame, so Send can answer the same socket or
                    // endpoint.
                    etherCatFrame.ClientReference = client;

                    remainingBytes.RemoveRange(0, frameBytes.Count);

                    lock (ReceivedBytes)
                    {
                        if (ReceivedBytes.ContainsKey(client))
                        {
                            ReceivedBytes[client].RemoveRange(0, frameBytes.Count);
                        }
                    }

                    lock (_receivedEtherCatFrames)
                    {
                        _receivedEtherCatFrames.Add(etherCatFrame);
                    }
                }
            }
        }

        /// <summary>
        /// PropertyChanged fires only on an actual change, on the thread that set the value, which
        /// is often a socket callback.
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
        /// A read-only view created on first access. It shows the same frames until Receive clears
        /// them.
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
        /// Start processing the interface.
        /// </summary>
        public void Start()
        {
            start();
        }

        /// <summary>
        /// Stop processing the interface.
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
            // Copy and clear happen under one lock, so a frame the handler thread adds in between
            // is not lost.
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
            // The delegate is copied first, so a handler removed between the check and the call is
            // not invoked as null.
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
        /// Disposing only stops the interface, and later calls do nothing.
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
