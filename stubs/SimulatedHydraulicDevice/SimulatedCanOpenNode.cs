// Stand-in for a hydraulic valve (a CANopen node, CiA 301/305) on the in-process virtual CAN bus: boot-up,
// heartbeat, node guarding, NMT node control, SDO server, LSS slave, store/restore parameters and access levels
// (password at 0x3000), with its object dictionary read from a device description in the firmware XML format.
using System.Diagnostics;
using System.IO.Compression;
using Ixxat.Vci4.Bal.Can;
using Ixxat.Vci4.Simulation;

namespace SimulatedHydraulicDevice
{
    public sealed class SimulatedCanOpenNode : IDisposable
    {
        private const byte Unconfigured = 0xFF;
        private const int NodeIdKey = 0x3002 << 8, BitRateKey = 0x3003 << 8;

        /// <summary>LSS bit timing table 0 (CiA 305), index to bit/s; 0 = reserved.</summary>
        private static readonly int[] BitTimingTable = { 1000000, 800000, 500000, 250000, 125000, 0, 50000, 20000, 10000 };

        private readonly object _sync = new object();
        private readonly VirtualCanBus _bus;
        private SdoServer _sdoServer;
        private readonly Dictionary<int, byte[]> _stored;
        private readonly uint?[] _selective = new uint?[4];
        private readonly uint[] _remoteSlave = new uint[6];
        private readonly Stopwatch _sinceHeartbeat = new Stopwatch();
        private int _accessLevel = 2, _fastscanPosition;
        private byte? _pendingNodeId;
        private int? _pendingBitRate;
        private bool _lssConfigurationState, _toggle, _started, _disposed;

        public SimulatedCanOpenNode(byte nodeId, VirtualCanBus bus = null, string deviceDescriptionXml = null)
        {
            if (deviceDescriptionXml == null)
            {
                using (var reader = new StreamReader(typeof(SimulatedCanOpenNode).Assembly.GetManifestResourceStream("SimulatedHydraulicDevice.DeviceDescription.xml")))
                {
                    deviceDescriptionXml = reader.ReadToEnd();
                }
            }
            Dictionary = ObjectDictionary.FromDescription(deviceDescriptionXml);
            if (Dictionary.Entries.TryGetValue(0x4000 << 8, out var firmwareXml))
            {
                // The device serves its own description gzipped at 0x4000:00
                using (var output = new MemoryStream())
                {
                    using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    {
                        var text = System.Text.Encoding.ASCII.GetBytes(deviceDescriptionXml);
                        gzip.Write(text, 0, text.Length);
                    }
                    firmwareXml.Value = firmwareXml.Default = output.ToArray();
                }
            }
            Dictionary.AccessLevel = () => _accessLevel;
            Dictionary.BeforeWrite = BeforeWrite;
            _bus = bus ?? VirtualCanBus.Current;
            _sdoServer = new SdoServer(Dictionary);
            SetNodeId(nodeId);
            BitRate = Dictionary.Entries.TryGetValue(BitRateKey, out var bitRate) ? BitConverter.ToInt32(bitRate.Value, 0) : 0;
            _stored = Dictionary.Entries.ToDictionary(x => x.Key, x => x.Value.Value);
        }

        /// <summary>The active node id (0xFF: not configured, the node then answers LSS only).</summary>
        public byte NodeId { get; private set; }

        /// <summary>The active bit rate in bit/s (0x3003, set by LSS activate bit timing or by a stored value at reset).</summary>
        public int BitRate { get; private set; }

        /// <summary>NMT state as the heartbeat reports it: 0x04 stopped, 0x05 operational, 0x7F pre-operational.</summary>
        public byte NetworkManagementState { get; private set; } = 0x7F;

        internal ObjectDictionary Dictionary { get; }

        /// <summary>Attaches the node to the bus, sends the boot-up message and starts the heartbeat (period from 0x1017).</summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
                _bus.FrameTransmitted += OnFrameTransmitted;
                BootUp();
            }
            new Thread(() =>
            {
                while (!_disposed)
                {
                    // The heartbeat time is checked only every 10 ms in this stub, so a heartbeat
                    // can come up to about 10 ms later than the 0x1017 period, while a CiA 301
                    // heartbeat producer sends at that period.
                    Thread.Sleep(10);
                    lock (_sync)
                    {
                        var period = Dictionary.Entries.TryGetValue(0x1017 << 8, out var time) ? BitConverter.ToUInt16(time.Value, 0) : 0;
                        if (!_disposed && NodeId != Unconfigured && period > 0 && _sinceHeartbeat.ElapsedMilliseconds >= period)
                        {
                            Send((uint)(0x700 + NodeId), NetworkManagementState);
                            _sinceHeartbeat.Restart();
                        }
                    }
                }
            }) { IsBackground = true, Name = $"SimulatedCanOpenNode {NodeId} heartbeat" }.Start();
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _bus.FrameTransmitted -= OnFrameTransmitted;
            }
        }

        /// <summary>The value of an object: long (integers), float (f32), string (chr) or byte[] (data blocks).</summary>
        public object GetValue(ushort index, byte subIndex)
        {
            lock (_sync)
            {
                var entry = Dictionary.Find(index, subIndex);
                return ObjectDictionary.Decode(entry, entry.Value);
            }
        }

        /// <summary>Sets a value as the device's firmware would (no access or range check); takes the types GetValue returns.</summary>
        public void SetValue(ushort index, byte subIndex, object value)
        {
            lock (_sync)
            {
                var entry = Dictionary.Find(index, subIndex);
                entry.Value = ObjectDictionary.Encode(entry, value);
            }
        }

        /// <summary>A further SDO channel on the same dictionary (CANopen over EtherCAT): request in, responses out.</summary>
        internal Func<byte[], IList<byte[]>> CreateSdoChannel()
        {
            var server = new SdoServer(Dictionary);
            return request =>
            {
                lock (_sync)
                {
                    return server.Process(request);
                }
            };
        }

        private void OnFrameTransmitted(object transmitter, VirtualCanFrame frame)
        {
            if (transmitter == this)
            {
                return;
            }
            var data = frame.Data;
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                if (frame.Identifier == 0x000 && data.Length >= 2 && NodeId != Unconfigured && (data[1] == 0 || data[1] == NodeId))
                {
                    NodeControl(data[0]);
                }
                else if (frame.Identifier == 0x7E5 && !frame.RemoteTransmissionRequest)
                {
                    LayerSetting(data.Concat(new byte[8]).Take(8).ToArray());
                }
                else if (NodeId == Unconfigured)
                {
                    return;
                }
                else if (frame.Identifier == 0x600u + NodeId && !frame.RemoteTransmissionRequest && NetworkManagementState != 0x04)
                {
                    foreach (var response in _sdoServer.Process(data))
                    {
                        Send(0x580u + NodeId, response);
                    }
                }
                else if (frame.Identifier == 0x700u + NodeId && frame.RemoteTransmissionRequest)
                {
                    Send(0x700u + NodeId, (byte)((_toggle ? 0x80 : 0) | NetworkManagementState));   // node guarding
                    _toggle = !_toggle;
                }
            }
        }

        private void NodeControl(byte command)
        {
            switch (command)
            {
                case 0x01: NetworkManagementState = 0x05; break;
                case 0x02: NetworkManagementState = 0x04; break;
                case 0x80: NetworkManagementState = 0x7F; break;
                case 0x81:
                    // Reset node: all values back to the stored ones (defaults unless saved), then reset communication
                    foreach (var stored in _stored)
                    {
                        Dictionary.Entries[stored.Key].Value = stored.Value;
                    }
                    _accessLevel = 2;
                    ResetCommunication();
                    break;
                case 0x82: ResetCommunication(); break;
            }
        }

        private void ResetCommunication()
        {
            foreach (var stored in _stored.Where(x => x.Key >> 8 >= 0x1000 && x.Key >> 8 < 0x2000))
            {
                Dictionary.Entries[stored.Key].Value = stored.Value;
            }
            SetNodeId(_pendingNodeId ?? (_stored.TryGetValue(NodeIdKey, out var id) ? id[0] : NodeId));
            _pendingNodeId = null;
            if (_stored.TryGetValue(BitRateKey, out var bitRate))
            {
                SetBitRate(BitConverter.ToInt32(bitRate, 0));
            }
            _lssConfigurationState = false;
            _sdoServer = new SdoServer(Dictionary);     // transfers in progress end with the reset
            BootUp();
        }

        private void BootUp()
        {
            NetworkManagementState = 0x7F;
            _toggle = false;
            if (NodeId != Unconfigured)
            {
                Send((uint)(0x700 + NodeId), 0x00);
            }
            _sinceHeartbeat.Restart();
        }

        private void SetNodeId(byte nodeId)
        {
            NodeId = nodeId;
            foreach (var item in new[] { (0x100B, (long)nodeId), (0x1014, 0x80L + nodeId), (0x3002, (long)nodeId) })
            {
                if (nodeId != Unconfigured && Dictionary.Entries.TryGetValue(item.Item1 << 8, out var entry))
                {
                    entry.Value = ObjectDictionary.Encode(entry, item.Item2);
                }
            }
        }

        private void SetBitRate(int bitRate)
        {
            BitRate = bitRate;
            if (Dictionary.Entries.TryGetValue(BitRateKey, out var entry))
            {
                entry.Value = BitConverter.GetBytes(bitRate);
            }
            var rate = CanBitrate.CiaBitRates.Where(x => x.AsInt16 * 1000 == bitRate).ToList();
            if (_bus.Bitrate != null && rate.Any())
            {
                _bus.Bitrate = rate[0];     // the bus runs at the rate its node now uses
            }
        }

        private byte[] BeforeWrite(ushort index, byte subIndex, byte[] data)
        {
            var value = BitConverter.ToUInt32(data.Concat(new byte[4]).ToArray(), 0);
            var range = subIndex == 2 ? new[] { 0x1000, 0x1FFF } : subIndex == 3 ? new[] { 0x6000, 0x9FFF } : subIndex == 4 ? new[] { 0x2000, 0x5FFF } : new[] { 0, 0xFFFF };
            var keys = Dictionary.Entries.Keys.Where(x => x >> 8 >= range[0] && x >> 8 <= range[1]).ToList();
            switch (index)
            {
                case 0x3000:
                    // Password: the codes the configuration software writes, read back as the access level
                    _accessLevel = value == 0 || value == 2 ? 2 : value == 0x0815 ? 4 : value == 0x7031622 ? 7
                        : value == 0x3A6DFF37 ? 0xA : value == 0x30091998 ? 0xD : throw new SdoAbortException(0x06090030);
                    return BitConverter.GetBytes(_accessLevel);
                case 0x1010:
                    if (value != 0x65766173)    // "save"
                    {
                        throw new SdoAbortException(0x08000020);
                    }
                    // Volatile (ram) and constant (rom) objects are not stored
                    keys.Where(x => Dictionary.Entries[x].Style != "ram" && Dictionary.Entries[x].Style != "rom").ToList().ForEach(x => _stored[x] = Dictionary.Entries[x].Value);
                    return null;
                case 0x1011:
                    if (value != 0x64616F6C)    // "load": the defaults apply from the next reset
                    {
                        throw new SdoAbortException(0x08000020);
                    }
                    keys.ForEach(x => _stored[x] = Dictionary.Entries[x].Default);
                    return null;
                default:
                    return data;
            }
        }

        private void LayerSetting(byte[] d)
        {
            var value = BitConverter.ToUInt32(d, 1);
            var identity = Enumerable.Range(1, 4).Select(x => Dictionary.Entries.TryGetValue((0x1018 << 8) | x, out var e) ? BitConverter.ToUInt32(e.Value, 0) : 0u).ToArray();
            switch (d[0])
            {
                case 0x04:
                    _lssConfigurationState = d[1] == 1;
                    if (!_lssConfigurationState && NodeId == Unconfigured && _pendingNodeId.HasValue && _pendingNodeId != Unconfigured)
                    {
                        ResetCommunication();   // a node without node id starts once it has one
                    }
                    break;
                case 0x40: case 0x41: case 0x42: case 0x43:
                    if (d[0] == 0x40)
                    {
                        Array.Clear(_selective, 0, 4);
                    }
                    _selective[d[0] - 0x40] = value;
                    if (d[0] == 0x43 && _selective.Select((x, i) => x == identity[i]).All(x => x))
                    {
                        _lssConfigurationState = true;
                        Send(0x7E4, 0x44);
                    }
                    break;
                case 0x11:
                    if (_lssConfigurationState)
                    {
                        var valid = (d[1] >= 1 && d[1] <= 127) || d[1] == Unconfigured;
                        _pendingNodeId = valid ? d[1] : _pendingNodeId;
                        Send(0x7E4, 0x11, (byte)(valid ? 0 : 1), 0);
                    }
                    break;
                case 0x13:
                    if (_lssConfigurationState)
                    {
                        var valid = d[1] == 0 && d[2] < BitTimingTable.Length && BitTimingTable[d[2]] != 0;
                        _pendingBitRate = valid ? BitTimingTable[d[2]] : _pendingBitRate;
                        Send(0x7E4, 0x13, (byte)(valid ? 0 : 1), 0);
                    }
                    break;
                case 0x15:
                    if (_lssConfigurationState && _pendingBitRate.HasValue)
                    {
                        // This stub ignores the switch delay that CiA 305 carries in bytes 1 and 2
                        // of activate bit timing and changes the rate at once. A node following
                        // the standard stops sending, waits that delay, switches, and waits the
                        // delay again before it sends.
                        SetBitRate(_pendingBitRate.Value);
                    }
                    break;
                case 0x17:
                    if (_lssConfigurationState)
                    {
                        if (_pendingNodeId.HasValue)
                        {
                            _stored[NodeIdKey] = new[] { _pendingNodeId.Value };
                        }
                        if (_pendingBitRate.HasValue)
                        {
                            _stored[BitRateKey] = BitConverter.GetBytes(_pendingBitRate.Value);
                        }
                        Send(0x7E4, 0x17, 0, 0);
                    }
                    break;
                case 0x46: case 0x47: case 0x48: case 0x49: case 0x4A: case 0x4B:
                    _remoteSlave[d[0] - 0x46] = value;
                    if (d[0] == 0x4B && _remoteSlave[0] == identity[0] && _remoteSlave[1] == identity[1]
                        && identity[2] >= _remoteSlave[2] && identity[2] <= _remoteSlave[3] && identity[3] >= _remoteSlave[4] && identity[3] <= _remoteSlave[5])
                    {
                        Send(0x7E4, 0x4F);
                    }
                    break;
                case 0x4C:
                    if (NodeId == Unconfigured)
                    {
                        Send(0x7E4, 0x50);
                    }
                    break;
                case 0x51:
                    // Fastscan: only a node without node id in waiting state takes part
                    if (NodeId != Unconfigured || _lssConfigurationState)
                    {
                        break;
                    }
                    if (d[5] == 0x80)
                    {
                        _fastscanPosition = 0;
                        Send(0x7E4, 0x4F);
                    }
                    else if (d[5] < 32 && d[6] < 4 && d[6] == _fastscanPosition && ((value ^ identity[d[6]]) >> d[5]) == 0)
                    {
                        Send(0x7E4, 0x4F);
                        if (d[5] == 0)
                        {
                            _fastscanPosition = d[7];
                            _lssConfigurationState = d[7] < d[6];   // the last part matched: all four did
                        }
                    }
                    break;
                case 0x5A: case 0x5B: case 0x5C: case 0x5D:
                    if (_lssConfigurationState)
                    {
                        Send(0x7E4, new[] { d[0] }.Concat(BitConverter.GetBytes(identity[d[0] - 0x5A])).ToArray());
                    }
                    break;
                case 0x5E:
                    if (_lssConfigurationState)
                    {
                        Send(0x7E4, 0x5E, NodeId);
                    }
                    break;
            }
        }

        private void Send(uint identifier, params byte[] data)
        {
            if (identifier == 0x7E4 || (identifier >= 0x580 && identifier < 0x600))
            {
                data = data.Concat(new byte[8]).Take(8).ToArray();
            }
            _bus.Transmit(this, new VirtualCanFrame(identifier, data));
        }
    }
}
