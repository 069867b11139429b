// Stand-in for the Ixxat VCI4 .NET API (the USB-to-CAN adapter's driver) over an in-process virtual CAN bus:
// the bus itself. Simulated nodes and tests put frames on it and watch it; the virtual adapter is one node on it.
using System.Collections.Concurrent;
using System.Diagnostics;
using Ixxat.Vci4.Bal.Can;

namespace Ixxat.Vci4.Simulation
{
    public sealed class VirtualCanFrame
    {
        private readonly byte[] _data;

        public VirtualCanFrame(uint identifier, byte[] data, bool remoteTransmissionRequest = false)
        {
            if (data != null && data.Length > 8)
            {
                throw new ArgumentException("A CAN frame carries at most 8 bytes", nameof(data));
            }
            Identifier = identifier;
            _data = data == null ? new byte[0] : (byte[])data.Clone();
            RemoteTransmissionRequest = remoteTransmissionRequest;
        }

        public uint Identifier { get; }

        /// <summary>0..8 bytes (a copy); for a remote transmission request its length is the requested length.</summary>
        public byte[] Data => (byte[])_data.Clone();

        public bool RemoteTransmissionRequest { get; }

        /// <summary>Set on frames of the virtual adapter whose message asked to be received back.</summary>
        internal bool SelfReceptionRequest { get; set; }

        /// <summary>Bits the frame occupies on the bus (standard frame with interframe space, no stuff bits).</summary>
        internal int BitCount => 47 + (RemoteTransmissionRequest ? 0 : 8 * _data.Length);
    }

    public sealed class VirtualCanBus
    {
        private readonly BlockingCollection<KeyValuePair<object, VirtualCanFrame>> _queue = new BlockingCollection<KeyValuePair<object, VirtualCanFrame>>();

        private VirtualCanBus()
        {
            new Thread(Deliver) { IsBackground = true, Name = "VirtualCanBus.Delivery" }.Start();
        }

        /// <summary>The bus behind the single virtual USB-to-CAN adapter the DeviceManager lists.</summary>
        public static VirtualCanBus Current { get; } = new VirtualCanBus();

        /// <summary>The rate the nodes on the bus use. Null (the default): they follow whatever rate the adapter's line
        /// runs at. Otherwise the adapter exchanges frames only while its line runs at this rate, and DetectBaud finds it.</summary>
        public CanBitrate? Bitrate { get; set; }

        /// <summary>Raised for every frame put on the bus, in order, on the bus's own delivery thread; arg 1 = the transmitter.
        /// A frame counts as acknowledged (and so is echoed to a sending adapter channel that asked for it) when this has a handler.</summary>
        public event Action<object, VirtualCanFrame> FrameTransmitted;

        /// <summary>Raised after <see cref="FrameTransmitted"/> for the virtual adapter: transmitter, frame, acknowledged.</summary>
        internal event Action<object, VirtualCanFrame, bool> FrameDelivered;

        /// <summary>Queues the frame for delivery; it is delivered later on the bus's own thread.</summary>
        public void Transmit(object transmitter, VirtualCanFrame frame)
        {
            _queue.Add(new KeyValuePair<object, VirtualCanFrame>(transmitter, frame ?? throw new ArgumentNullException(nameof(frame))));
        }

        private void Deliver()
        {
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                var listeners = FrameTransmitted;
                try
                {
                    listeners?.Invoke(item.Key, item.Value);
                }
                catch (Exception e)
                {
                    // A failing node must not stop the bus for the others
                    Trace.TraceError($"VirtualCanBus: frame 0x{item.Value.Identifier:X3} handler failed: {e}");
                }
                FrameDelivered?.Invoke(item.Key, item.Value, listeners != null);
            }
        }
    }
}
