// Stand-in for the Ixxat VCI4 .NET API (the USB-to-CAN adapter's driver) over an in-process virtual CAN bus:
// the CAN sockets, controller, channel, reader, writer and message. Written from the callers in 008.
namespace Ixxat.Vci4.Bal.Can
{
    public enum CanOperatingModes
    {
        /// <summary>11-bit identifiers.</summary>
        Standard
    }

    public enum CanMsgFrameType
    {
        Data
    }

    /// <summary>A CAN bit rate; <see cref="AsInt16"/> is the rate in kbit/s (0 for <see cref="Empty"/>).</summary>
    public struct CanBitrate
    {
        private readonly short _kiloBitPerSecond;

        private CanBitrate(short kiloBitPerSecond)
        {
            _kiloBitPerSecond = kiloBitPerSecond;
        }

        public static CanBitrate Empty => default;
        public static CanBitrate Cia10KBit => new CanBitrate(10);
        public static CanBitrate Cia20KBit => new CanBitrate(20);
        public static CanBitrate Cia50KBit => new CanBitrate(50);
        public static CanBitrate Cia125KBit => new CanBitrate(125);
        public static CanBitrate Cia250KBit => new CanBitrate(250);
        public static CanBitrate Cia500KBit => new CanBitrate(500);
        public static CanBitrate Cia800KBit => new CanBitrate(800);
        public static CanBitrate Cia1000KBit => new CanBitrate(1000);

        /// <summary>The CiA rates, slowest first.</summary>
        public static CanBitrate[] CiaBitRates => new[] { Cia10KBit, Cia20KBit, Cia50KBit, Cia125KBit, Cia250KBit, Cia500KBit, Cia800KBit, Cia1000KBit };

        public short AsInt16 => _kiloBitPerSecond;

        public static bool operator ==(CanBitrate left, CanBitrate right) => left._kiloBitPerSecond == right._kiloBitPerSecond;

        public static bool operator !=(CanBitrate left, CanBitrate right) => !(left == right);

        public override bool Equals(object obj) => obj is CanBitrate other && this == other;

        public override int GetHashCode() => _kiloBitPerSecond;

        public override string ToString() => $"{_kiloBitPerSecond} kbit/s";
    }

    public struct CanLineStatus
    {
        internal CanLineStatus(byte busload, CanBitrate bitrate)
        {
            Busload = busload;
            Bitrate = bitrate;
        }

        /// <summary>Share of the last second the bus was busy, in percent.</summary>
        public byte Busload { get; }

        /// <summary>The rate the line was initialised with.</summary>
        public CanBitrate Bitrate { get; }
    }

    public interface ICanSocket : IDisposable
    {
        CanLineStatus LineStatus { get; }
    }

    public interface ICanControl : ICanSocket
    {
        /// <summary>Listens <paramref name="timeout"/> ms at each rate of <paramref name="bitrateTable"/> (line stopped);
        /// returns the index of the first rate at which frames were seen, or -1.</summary>
        int DetectBaud(ushort timeout, CanBitrate[] bitrateTable);
        void ResetLine();
        void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate);
        void StartLine();
        void StopLine();
    }

    public interface ICanChannel : ICanSocket
    {
        void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive);
        ICanMessageReader GetMessageReader();
        ICanMessageWriter GetMessageWriter();
        void Activate();
        void Deactivate();

        /// <summary>Frequency of the channel's timer in Hz.</summary>
        uint ClockFrequency { get; }

        /// <summary>Divisor of <see cref="ClockFrequency"/> giving one tick of the delayed-transmit time stamp.</summary>
        uint DelayedTXTimerDivisor { get; }

        uint MaxDelayedTXTicks { get; }
    }

    public interface ICanMessageReader : IDisposable
    {
        /// <summary>The assigned event is set when the receive FIFO holds at least this many messages.</summary>
        ushort Threshold { get; set; }
        void AssignEvent(AutoResetEvent messageEvent);
        bool ReadMessage(out ICanMessage message);
    }

    public interface ICanMessageWriter : IDisposable
    {
        ushort Threshold { get; set; }
        void SendMessage(ICanMessage message);
    }

    public interface ICanMessage
    {
        /// <summary>Received: microseconds since the channel was activated. To send: delay before sending, in delayed-transmit ticks.</summary>
        uint TimeStamp { get; set; }
        uint Identifier { get; set; }
        bool SelfReceptionRequest { get; set; }
        CanMsgFrameType FrameType { get; set; }
        bool ExtendedFrameFormat { get; set; }
        byte DataLength { get; set; }
        bool RemoteTransmissionRequest { get; set; }
        byte this[int index] { get; set; }
    }

    internal sealed class CanMessage : ICanMessage
    {
        private readonly byte[] _data = new byte[8];

        public uint TimeStamp { get; set; }
        public uint Identifier { get; set; }
        public bool SelfReceptionRequest { get; set; }
        public CanMsgFrameType FrameType { get; set; }
        public bool ExtendedFrameFormat { get; set; }
        public byte DataLength { get; set; }
        public bool RemoteTransmissionRequest { get; set; }

        public byte this[int index]
        {
            get => _data[index];
            set => _data[index] = value;
        }
    }
}
