// Stand-in for a CANopen-over-EtherCAT gateway reached over a TCP socket (EtherCAT master with its slaves): it takes
// EtherCAT frames (2-byte frame header, 6-byte mailbox header, 2-byte CoE header, 8 CAN SDO bytes; no length prefix),
// answers SDO requests to mailbox address 0 from the master's object dictionary (0xF020 slave list, 0x8000+n
// slave configuration, 0xA000+n AL state) and hands those to a slave's station address to the simulated node.
using System.Net;
using System.Net.Sockets;

namespace SimulatedHydraulicDevice
{
    public sealed class EtherCatGatewaySimulator : IDisposable
    {
        /// <summary>Station address of the first slave; slave n (1-based) has FirstStationAddress + n - 1.</summary>
        private const int FirstStationAddress = 1001;
        private const int MailboxSize = 128;

        private readonly TcpListener _listener;
        private readonly SimulatedCanOpenNode[] _slaves;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _disposed;

        public EtherCatGatewaySimulator(IPAddress address, int port, params SimulatedCanOpenNode[] slaves)
        {
            _listener = new TcpListener(address, port);
            _slaves = slaves ?? new SimulatedCanOpenNode[0];
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (!_disposed)
                {
                    try
                    {
                        var client = _listener.AcceptTcpClient();
                        lock (_clients)
                        {
                            _clients.Add(client);
                        }
                        new Thread(() => Serve(client)) { IsBackground = true, Name = "EtherCatGatewaySimulator client" }.Start();
                    }
                    catch (SocketException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }) { IsBackground = true, Name = "EtherCatGatewaySimulator" }.Start();
        }

        public void Dispose()
        {
            _disposed = true;
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(x => x.Close());
            }
        }

        private void Serve(TcpClient client)
        {
            // One SDO channel per mailbox address and connection: 0 = the master, then the slaves' station addresses
            var master = new SdoServer(MasterDictionary());
            var channels = new Dictionary<int, Func<byte[], IList<byte[]>>> { [0] = request => master.Process(request) };
            for (var n = 0; n < _slaves.Length; n++)
            {
                channels[FirstStationAddress + n] = _slaves[n].CreateSdoChannel();
            }
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                var stream = client.GetStream();
                for (int read; (read = stream.Read(chunk, 0, chunk.Length)) > 0;)
                {
                    buffer.AddRange(chunk.Take(read));
                    while (buffer.Count >= 2 && buffer.Count >= 2 + (buffer[0] | ((buffer[1] & 7) << 8)))
                    {
                        var length = buffer[0] | ((buffer[1] & 7) << 8);
                        var frame = buffer.Skip(2).Take(length).ToArray();
                        var isMailbox = buffer[1] >> 4 == 5;
                        buffer.RemoveRange(0, 2 + length);
                        for (var offset = 0; isMailbox && offset + 6 <= frame.Length;)
                        {
                            // Mailbox header: length, address, channel/priority, type (3 = CoE); CoE header: type 2 = SDO request
                            var mailboxLength = frame[offset] | (frame[offset + 1] << 8);
                            var address = frame[offset + 2] | (frame[offset + 3] << 8);
                            var data = frame.Skip(offset + 6).Take(mailboxLength).ToArray();
                            if ((frame[offset + 5] & 0x0F) == 3 && data.Length >= 2 && data[1] >> 4 == 2 && channels.TryGetValue(address, out var channel))
                            {
                                foreach (var response in channel(data.Skip(2).ToArray()))
                                {
                                    var reply = new byte[] { 16, 0x50, 10, 0, (byte)address, (byte)(address >> 8), 0, 3, 0, 0x30 }.Concat(response).ToArray();
                                    stream.Write(reply, 0, reply.Length);
                                }
                            }
                            offset += 6 + mailboxLength;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>The master's object dictionary as the slaves are configured now (read-only).</summary>
        private ObjectDictionary MasterDictionary()
        {
            var dictionary = new ObjectDictionary();
            Action<int, int, string, object> add = (index, subIndex, type, value) =>
            {
                var entry = new ObjectEntry { Type = type, ReadLevel = 0, ElementSize = type == "u08" || type == "chr" ? 1 : type == "u16" ? 2 : 4 };
                entry.Value = entry.Default = ObjectDictionary.Encode(entry, value);
                dictionary.Entries[ObjectDictionary.Key(index, subIndex)] = entry;
            };
            add(0xF020, 0, "u08", _slaves.Length);
            for (var n = 1; n <= _slaves.Length; n++)
            {
                var slave = _slaves[n - 1];
                add(0xF020, n, "u16", FirstStationAddress + n - 1);
                add(0x8000 + n - 1, 3, "chr", slave.GetValue(0x1008, 0));
                add(0x8000 + n - 1, 4, "u32", slave.GetValue(0x1000, 0));
                for (byte identity = 1; identity <= 4; identity++)
                {
                    add(0x8000 + n - 1, 4 + identity, "u32", slave.GetValue(0x1018, identity));
                }
                add(0x8000 + n - 1, 0x21, "u16", MailboxSize);
                add(0x8000 + n - 1, 0x22, "u16", MailboxSize);
                add(0xA000 + n - 1, 1, "u16", 0x08);    // AL state Operational
            }
            return dictionary;
        }
    }
}
