// Stand-in for the Ixxat VCI4 .NET API (the USB-to-CAN adapter's driver) over an in-process virtual CAN bus:
// the one virtual USB-to-CAN adapter (one CAN controller, bus port 0) with its sockets, channels, readers and writers.
using System.Collections;
using System.Diagnostics;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;

namespace Ixxat.Vci4.Simulation
{
    /// <summary>
    /// Simulates the adapter's one controller as a node that the shared bus notifies of each
    /// delivered frame. Frames from other nodes bump a counter that DetectBaud samples across a
    /// sleep of timeout ms per table rate. While the line is started at a rate the bus accepts,
    /// each frame's bit count is logged with its time, and the frame goes to the channels
    /// registered by Activate. LineStatus turns the bits logged in the last second into a busload
    /// capped at 100: at 125 kbit/s, 1000 eight-byte frames of 111 bits give 111000 * 100 / 125000
    /// = 88 percent. Line state and the channel list are shared under one lock.
    /// </summary>
    internal sealed class VirtualUsbToCanAdapter : IVciDevice, IBalResource
    {
        private readonly object _sync = new object();
        private readonly List<CanChannel> _activeChannels = new List<CanChannel>();
        private readonly Queue<KeyValuePair<DateTime, int>> _recentFrameBits = new Queue<KeyValuePair<DateTime, int>>();
        private bool _lineStarted;
        private CanBitrate _lineBitrate;
        private long _framesFromOtherNodes;

        private VirtualUsbToCanAdapter(VirtualCanBus bus)
        {
            Bus = bus;
            Bus.FrameDelivered += OnFrameDelivered;
        }

        internal static VirtualUsbToCanAdapter Instance { get; } = new VirtualUsbToCanAdapter(VirtualCanBus.Current);

        internal VirtualCanBus Bus { get; }

        public object UniqueHardwareId => "HW000001";

        public string Description => "Virtual USB-to-CAN adapter";

        public byte BusPort => 0;

        public IBalObject OpenBusAccessLayer() => new BalObject(this);

        internal CanLineStatus LineStatus
        {
            get
            {
                lock (_sync)
                {
                    ForgetFramesOlderThanOneSecond();
                    var bitsPerSecond = _lineBitrate.AsInt16 * 1000;
                    var busload = bitsPerSecond == 0 ? 0 : Math.Min(100, _recentFrameBits.Sum(x => x.Value) * 100 / bitsPerSecond);
                    return new CanLineStatus((byte)busload, _lineBitrate);
                }
            }
        }

        private void ForgetFramesOlderThanOneSecond()
        {
            while (_recentFrameBits.Count > 0 && _recentFrameBits.Peek().Key < DateTime.UtcNow.AddSeconds(-1))
            {
                _recentFrameBits.Dequeue();
            }
        }

        /// <summary>Whether the controller at <paramref name="bitrate"/> can exchange frames with the nodes.</summary>
        private bool MatchesBus(CanBitrate bitrate) => Bus.Bitrate == null || Bus.Bitrate.Value == bitrate;

        internal void SetLine(bool started, CanBitrate? bitrate = null)
        {
            lock (_sync)
            {
                if (started && _lineBitrate == CanBitrate.Empty)
                {
                    throw new VciException("The line is not initialized");
                }
                _lineStarted = started;
                _lineBitrate = bitrate ?? _lineBitrate;
            }
        }

        internal int DetectBaud(ushort timeout, CanBitrate[] bitrateTable)
        {
            if (_lineStarted)
            {
                throw new VciException("Bit rate detection needs a stopped line");
            }
            for (int index = 0; index < bitrateTable.Length; index++)
            {
                var seenBefore = Interlocked.Read(ref _framesFromOtherNodes);
                Thread.Sleep(timeout);
                if (Interlocked.Read(ref _framesFromOtherNodes) != seenBefore && MatchesBus(bitrateTable[index]))
                {
                    return index;
                }
            }
            return -1;
        }

        private void SetActive(CanChannel channel, bool active)
        {
            lock (_sync)
            {
                _activeChannels.Remove(channel);
                if (active)
                {
                    _activeChannels.Add(channel);
                }
            }
        }

        private void Send(CanChannel channel, VirtualCanFrame frame)
        {
            lock (_sync)
            {
                // A stopped controller is off the bus, and at a rate other than the nodes' its frames are destroyed
                // by error frames: in both cases nothing reaches the bus (the frame is lost).
                if (!_lineStarted || !MatchesBus(_lineBitrate))
                {
                    return;
                }
            }
            Bus.Transmit(channel, frame);
        }

        private void OnFrameDelivered(object transmitter, VirtualCanFrame frame, bool acknowledged)
        {
            var sendingChannel = transmitter as CanChannel;
            if (sendingChannel == null)
            {
                Interlocked.Increment(ref _framesFromOtherNodes);
            }
            lock (_sync)
            {
                if (!_lineStarted || !MatchesBus(_lineBitrate))
                {
                    return;
                }
                ForgetFramesOlderThanOneSecond();
                _recentFrameBits.Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, frame.BitCount));
                foreach (var channel in _activeChannels)
                {
                    // Frames of other nodes reach every channel; an own frame comes back only to the channel that sent it,
                    // when its message asked for self reception and another node acknowledged it.
                    if (sendingChannel == null || (channel == sendingChannel && frame.SelfReceptionRequest && acknowledged))
                    {
                        channel.Receive(frame, sendingChannel != null);
                    }
                }
            }
        }

        private sealed class BalObject : IBalObject
        {
            private readonly VirtualUsbToCanAdapter _adapter;

            internal BalObject(VirtualUsbToCanAdapter adapter)
            {
                _adapter = adapter;
            }

            public IEnumerable Resources => new IBalResource[] { _adapter };

            public object OpenSocket(byte portNumber, Type socketType)
            {
                if (portNumber != _adapter.BusPort)
                {
                    throw new VciException($"No CAN controller at bus port {portNumber}");
                }
                if (socketType == typeof(ICanControl))
                {
                    return new CanControl(_adapter);
                }
                if (socketType == typeof(ICanChannel))
                {
                    return new CanChannel(_adapter);
                }
                if (socketType == typeof(ICanSocket))
                {
                    return new CanSocket(_adapter);
                }
                throw new VciException($"No socket of type {socketType}");
            }

            public void Dispose()
            {
            }
        }

        private class CanSocket : ICanSocket
        {
            internal CanSocket(VirtualUsbToCanAdapter adapter)
            {
                Adapter = adapter;
            }

            protected VirtualUsbToCanAdapter Adapter { get; }

            public CanLineStatus LineStatus => Adapter.LineStatus;

            public virtual void Dispose()
            {
            }
        }

        private sealed class CanControl : CanSocket, ICanControl
        {
            internal CanControl(VirtualUsbToCanAdapter adapter) : base(adapter)
            {
            }

            public int DetectBaud(ushort timeout, CanBitrate[] bitrateTable) => Adapter.DetectBaud(timeout, bitrateTable);

            public void ResetLine() => Adapter.SetLine(false, CanBitrate.Empty);

            public void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate) => Adapter.SetLine(false, bitrate);

            public void StartLine() => Adapter.SetLine(true);

            public void StopLine() => Adapter.SetLine(false);
        }

        private sealed class CanChannel : CanSocket, ICanChannel
        {
            private readonly Queue<ICanMessage> _receiveFifo = new Queue<ICanMessage>();
            private readonly Stopwatch _sinceActivation = new Stopwatch();
            private int _receiveFifoSize;

            internal CanChannel(VirtualUsbToCanAdapter adapter) : base(adapter)
            {
                Reader = new MessageReader(this);
            }

            public uint ClockFrequency => 80000000;

            public uint DelayedTXTimerDivisor => 80;

            public uint MaxDelayedTXTicks => 0xFFFF;

            private MessageReader Reader { get; }

            // The exclusive flag is not enforced: the virtual adapter admits any number of channels.
            public void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive) => _receiveFifoSize = receiveFifoSize;

            public ICanMessageReader GetMessageReader() => Reader;

            public ICanMessageWriter GetMessageWriter() => new MessageWriter(this);

            public void Activate()
            {
                _sinceActivation.Restart();
                Adapter.SetActive(this, true);
            }

            public void Deactivate() => Adapter.SetActive(this, false);

            public override void Dispose()
            {
                Deactivate();
                Reader.Dispose();
            }

            internal bool TryRead(out ICanMessage message)
            {
                lock (_receiveFifo)
                {
                    message = _receiveFifo.Count > 0 ? _receiveFifo.Dequeue() : null;
                    return message != null;
                }
            }

            /// <summary>Puts the message on the bus at once (a delay given in its time stamp is not waited for).</summary>
            internal void Send(ICanMessage message)
            {
                var data = new byte[message.DataLength];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = message[i];
                }
                Adapter.Send(this, new VirtualCanFrame(message.Identifier, data, message.RemoteTransmissionRequest) { SelfReceptionRequest = message.SelfReceptionRequest });
            }

            /// <summary>Called on the bus thread; a frame that finds the receive FIFO full is lost (overrun).</summary>
            internal void Receive(VirtualCanFrame frame, bool selfReception)
            {
                var data = frame.Data;
                var message = new CanMessage
                {
                    TimeStamp = (uint)(_sinceActivation.Elapsed.Ticks / 10),
                    Identifier = frame.Identifier,
                    SelfReceptionRequest = selfReception,
                    FrameType = CanMsgFrameType.Data,
                    DataLength = (byte)data.Length,
                    RemoteTransmissionRequest = frame.RemoteTransmissionRequest,
                };
                for (int i = 0; i < data.Length; i++)
                {
                    message[i] = data[i];
                }
                lock (_receiveFifo)
                {
                    if (_receiveFifo.Count >= _receiveFifoSize)
                    {
                        return;
                    }
                    _receiveFifo.Enqueue(message);
                    if (_receiveFifo.Count >= Reader.Threshold)
                    {
                        Reader.Signal();
                    }
                }
            }
        }

        private sealed class MessageReader : ICanMessageReader
        {
            private readonly CanChannel _channel;
            private AutoResetEvent _messageEvent;

            internal MessageReader(CanChannel channel)
            {
                _channel = channel;
            }

            public ushort Threshold { get; set; } = 1;

            public void AssignEvent(AutoResetEvent messageEvent) => _messageEvent = messageEvent;

            public bool ReadMessage(out ICanMessage message) => _channel.TryRead(out message);

            internal void Signal()
            {
                try
                {
                    _messageEvent?.Set();
                }
                catch (ObjectDisposedException)
                {
                    // The owner disposed the event while the channel was still active
                }
            }

            public void Dispose() => _messageEvent = null;
        }

        private sealed class MessageWriter : ICanMessageWriter
        {
            private readonly CanChannel _channel;

            internal MessageWriter(CanChannel channel)
            {
                _channel = channel;
            }

            public ushort Threshold { get; set; } = 1;

            public void SendMessage(ICanMessage message) => _channel.Send(message);

            public void Dispose()
            {
            }
        }
    }
}
