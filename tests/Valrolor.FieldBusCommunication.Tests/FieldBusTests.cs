/*
 * Runs the field bus layer against simulated hardware: a virtual CAN bus with simulated CANopen
 * nodes behind an Ixxat interface, and an EtherCAT gateway simulator reached over a local socket.
 * The CanBus fixture starts the Ixxat provider once for the class and waits until its interface
 * has control. Each test instance then registers a receive action that records every incoming
 * transmission in _received. Tests send transmissions through Run, which adds them to an interface
 * and blocks until their completion callback fires, and they poll for asynchronous effects with
 * Until. Items and Received take snapshots under locks because the program's threads change those
 * lists meanwhile.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ixxat.Vci4.Bal.Can;
using Ixxat.Vci4.Simulation;
using SimulatedHydraulicDevice;
using Valrolor.Common;
using Valrolor.Tests;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.EtherCat;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat;
using Xunit;

// The tests share FieldBusGateway.Current and the one virtual CAN bus with its adapter.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valrolor.FieldBusCommunication.Tests
{
    /// <summary>The Ixxat provider started below the driver check, its interface on the virtual adapter at 500 kBit/s.</summary>
    public sealed class CanBus : IDisposable
    {
        /// <summary>
        /// Order matters here. The collection factory, the bus bit rate and the stored bit rate for
        /// the adapter's identity are all set before the provider starts. The constructor then
        /// polls for the first Ixxat interface, and for its read-write access and started CAN
        /// control, failing after Until's default 3 seconds.
        /// </summary>
        public CanBus()
        {
            CollectionFactory.Current = new ObservableCollectionFactory();
            VirtualCanBus.Current.Bitrate = CanBitrate.Cia500KBit;
            // The bit rate chosen for the adapter's interface before, as the settings keep it
            ApplicationSettings.Set<CanOpenInterface, CanOpenBitRate>(new Adapter(), x => x.BitRate, CanOpenBitRate.BitRate500KBit);
            Provider.StartCommunication();
            Interface = FieldBusTests.Until(() => FieldBusTests.Items(Provider.FieldBusInterfaces).OfType<IxxatCanInterface>().FirstOrDefault());
            FieldBusTests.Until(() => Interface.HasReadWriteAccess && Interface.Status.GetReportString().Contains("Is Can Control Started: True"));
        }

        private class Adapter : IIdentifiable
        {
            /// <summary>
            /// Matches the UniqueId the interface reports, so the setting stored above belongs to
            /// that interface; the bit rate test checks both.
            /// </summary>
            public string UniqueId => "HW000001 - Port 0";
        }

        public IxxatCanInterfaceProvider Provider { get; } = new IxxatCanInterfaceProvider();

        public IxxatCanInterface Interface { get; }

        /// <summary>
        /// Waits up to 15 seconds for the provider to stop and drop all its interfaces, then clears
        /// the virtual bus bit rate.
        /// </summary>
        public void Dispose()
        {
            Provider.StopCommunication();
            FieldBusTests.Until(() => Provider.CommunicationState == CommunicationState.Stopped && !FieldBusTests.Items(Provider.FieldBusInterfaces).Any(), 15000);
            VirtualCanBus.Current.Bitrate = null;
        }
    }

    public class FieldBusTests : IClassFixture<CanBus>, IDisposable
    {
        /// <summary>
        /// Identity values that the LSS selection and the detected devices are checked against; the
        /// simulated nodes answer with these values.
        /// </summary>
        private const uint Vendor = 40, Product = 0x198, Revision = 0x00010000, Serial = 1234567;
        private readonly IxxatCanInterface _interface;
        /// <summary>
        /// Filled from the interface's threads by _receive and read only through Received, both
        /// under a lock on this list.
        /// </summary>
        private readonly List<ICanOpenTransmission> _received = new List<ICanOpenTransmission>();
        private readonly Action<ICanOpenTransmission> _receive;

        /// <summary>
        /// xUnit builds a new instance for each test and hands it the shared CanBus fixture. Each
        /// test therefore registers its own receive action here and removes it again in Dispose.
        /// </summary>
        public FieldBusTests(CanBus bus)
        {
            _interface = bus.Interface;
            _receive = x => { lock (_received) { _received.Add(x); } };
            _interface.RegisterTransmissionReceivedAction(_receive);
        }

        public void Dispose() => _interface.UnregisterTransmissionReceivedAction(_receive);

        private CobIdConfiguration CobIds => _interface.CobIdConfiguration;

        private CanOpenDeviceDetector Detector => (CanOpenDeviceDetector)_interface.DeviceDetector;

        /// <summary>
        /// Calls probe every 20 ms until it returns something other than default(T) or the time
        /// runs out, then asserts on the last value. A bool probe waits for true and a reference
        /// probe for non-null. For example, Until(() =&gt; Device(0x12)) returns the device once
        /// detection adds it, or fails after 3000 ms.
        /// </summary>
        internal static T Until<T>(Func<T> probe, int milliseconds = 3000)
        {
            var watch = Stopwatch.StartNew();
            var value = probe();
            while (EqualityComparer<T>.Default.Equals(value, default(T)) && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
                value = probe();
            }
            Assert.NotEqual(default(T), value);
            return value;
        }

        /// <summary>
        /// The callback passed to create sets the event, so the wait ends when the interface
        /// completes the transmission, whether by answer, abort or timeout. The assertion fails if
        /// that takes longer than milliseconds.
        /// </summary>
        private static T Run<T>(FieldBusInterface fieldBusInterface, Func<Action<ICanOpenTransmission>, T> create, int milliseconds = 3000)
            where T : IFieldBusTransmission
        {
            var done = new ManualResetEventSlim();
            var transmission = create(x => done.Set());
            // Longer than the 100 ms reads get by default, so that a busy machine does not time them out
            transmission.TimeOutPeriod = TimeSpan.FromSeconds(1);
            fieldBusInterface.Add(transmission);
            Assert.True(done.Wait(milliseconds), $"{transmission.GetType().Name} did not complete");
            return transmission;
        }

        /// <summary>
        /// Runs the transmission on the fixture's Ixxat interface with the default wait.
        /// </summary>
        private T Run<T>(Func<Action<ICanOpenTransmission>, T> create) where T : IFieldBusTransmission => Run(_interface, create);

        /// <summary>
        /// Sets object 0x1017, the CANopen heartbeat producer time, before the node starts. A value
        /// of 0 leaves the node without heartbeats.
        /// </summary>
        private static SimulatedCanOpenNode Node(byte nodeId, long heartbeatMilliseconds)
        {
            var node = new SimulatedCanOpenNode(nodeId);
            node.SetValue(0x1017, 0, heartbeatMilliseconds);
            node.Start();
            return node;
        }

        /// <summary>The items as they are now (the program's threads change these collections under their SyncRoot).</summary>
        internal static List<T> Items<T>(IDataCollection<T> collection)
        {
            lock (collection.SyncRoot)
            {
                return collection.ToList();
            }
        }

        /// <summary>
        /// Null until the detector has added a device with that node id, which is why callers wait
        /// on it with Until, both for detection and for removal.
        /// </summary>
        private CanOpenDevice Device(byte nodeId) => Items(_interface.FieldBusDevices).OfType<CanOpenDevice>().FirstOrDefault(x => x.NodeId == nodeId);

        /// <summary>
        /// Copies the matching entries under the same lock the receive action takes.
        /// </summary>
        private List<T> Received<T>(byte nodeId) where T : ICanOpenTransmission
        {
            lock (_received)
            {
                return _received.OfType<T>().Where(x => x.InvolvedNodeId == nodeId).ToList();
            }
        }

        /// <summary>
        /// True only for an upload of 0x1018 sub-index 4 whose four data bytes, read by
        /// BitConverter, equal Serial. A null transmission gives false, so the check can serve as a
        /// poll condition before the device exists.
        /// </summary>
        private static bool AnsweredSerialNumber(IFieldBusTransmission transmission) => transmission is ServiceDataObjectUploadTransmission upload
            && upload.Index == 0x1018 && upload.SubIndex == 4 && upload.Data.Count == 4 && BitConverter.ToUInt32(upload.Data.ToArray(), 0) == Serial;

        [Fact]
        public void GatewayStartsTheCanOpenOverEtherCatProviderWithItsConfiguredInterfaceAndDevice()
        {
            var endPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 34980);
            var gateway = FieldBusGateway.Current;
            using (var node = new SimulatedCanOpenNode(0x30))
            using (var master = new EtherCatGatewaySimulator(IPAddress.Parse("127.0.0.254"), endPoint.Port, node))
            {
                master.Start();
                // Stores a TCP client interface configuration for the simulator's port, so the
                // gateway's CANopen over EtherCAT provider comes up with this interface when
                // communication starts.
                CanOpenOverEtherCatInterfaceConfigurationItem.EnsureConfigurationItem(endPoint, CanOpenOverEtherCatInterfaceType.TcpClientInterface);
                try
                {
                    gateway.StartCommunication();
                    // Detection through the simulator gets 15 seconds instead of the default 3.
                    var device = Until(() => Items(gateway.FieldBusDevices).OfType<CanOpenOverEtherCatDevice>().FirstOrDefault(), 15000);
                    Assert.Contains(gateway.CanOpenOverEtherCatProvider, gateway.FieldBusInterfaceProvider);
                    Assert.Same(device.FieldBusInterface, Assert.Single(gateway.FieldBusInterfaces));

                    // Stopping must empty the providers, interfaces and devices, not only change
                    // the state.
                    gateway.StopCommunication();
                    Until(() => gateway.CommunicationState == CommunicationState.Stopped && !Items(gateway.FieldBusInterfaceProvider).Any()
                        && !Items(gateway.FieldBusInterfaces).Any() && !Items(gateway.FieldBusDevices).Any(), 15000);
                }
                finally
                {
                    // Stops again in case an assertion ended the try early, then deletes the
                    // configuration item so that later gateway starts do not pick up this
                    // endpoint.
                    gateway.StopCommunication();
                    Until(() => gateway.CommunicationState == CommunicationState.Stopped, 15000);
                    CanOpenOverEtherCatInterfaceConfigurationItem.DeleteConfigurationItem(endPoint, CanOpenOverEtherCatInterfaceType.TcpClientInterface);
                }
            }
        }

        [Fact]
        public void IxxatInterfaceExchangesFramesWithTheBusAtItsFixedBitRate()
        {
            Assert.Equal("HW000001 - Port 0", _interface.UniqueId);
            Assert.Equal(CanOpenBitRate.BitRate500KBit, _interface.BitRate);
            using (Node(0x11, 0))
            {
                // The bus runs at 500 kBit/s: its frames reach the interface only while the line runs at that rate
                Until(() => Received<NetworkManagementBootUpTransmission>(0x11).Any());
                // A remote request on the node's network management COB-ID asks for its state.
                // Without heartbeats, the wait below also accepts a node guarding answer.
                Run(done => new RemoteTransmissionRequestTransmission(0x11, CobIds.NetworkManagementCobId, done));
                Until(() => Received<NetworkManagementHeartbeatTransmission>(0x11).Any() || Received<NetworkManagementNodeGuardingTransmission>(0x11).Any());
                Assert.True(_interface.HasControl && _interface.HasReadWriteAccess);
                Assert.Contains("Is Can Control Started: True", _interface.Status.GetReportString());
                Assert.Null(_interface.LocalizedErrorMessage);
            }
        }

        [Fact]
        public void DetectorFindsTheNodeManuallyAndByScanAndLosesItWhenItStops()
        {
            var node = Node(0x12, 0);
            try
            {
                // Waits for the running scan to find the node before scanning is switched off.
                Until(() => Device(0x12));
                Detector.ScanMode = FieldBusScanMode.None;
                // With scanning off and all devices removed, only the manual detection below can
                // bring the device back.
                _interface.RemoveAll();
                Detector.ExecuteManualDeviceDetection((byte)0x12, TimeSpan.FromSeconds(1));
                Until(() => AnsweredSerialNumber(Device(0x12)?.InitialTransmission));

                // After this removal the combined scan is switched back on, and rediscovery is
                // left to it, with up to 6 seconds.
                _interface.Remove(Device(0x12));
                Detector.ScanMode = FieldBusScanMode.CombinedNmtSdoScanMode;
                Until(() => AnsweredSerialNumber(Device(0x12)?.InitialTransmission), 6000);
            }
            finally
            {
                // Restored even when an assertion fails, since other tests wait for devices that
                // the scan finds.
                Detector.ScanMode = FieldBusScanMode.CombinedNmtSdoScanMode;
                node.Dispose();
            }
            // Once the node is disposed, the detector must drop the device within 8 seconds.
            Until(() => Device(0x12) == null, 8000);
        }

        [Fact]
        public void ServiceDataObjectsReadAndWriteTheNodesValuesAndReportAborts()
        {
            using (var node = Node(0x14, 1000))
            {
                var expedited = Run(done => new ServiceDataObjectUploadTransmission(0x14, 0x2200, 0, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, done));
                Assert.Equal(BitConverter.GetBytes(100), expedited.Data);
                // The 14-character answer is longer than the 4 bytes an expedited transfer
                // carries, so it arrives in segments.
                var segmented = Run(done => new ServiceDataObjectUploadTransmission(0x14, 0x100A, 0, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, done));
                Assert.Equal("CA56962-000001", Encoding.ASCII.GetString(segmented.Data.ToArray()));
                // Block uploads as 003 reads data blocks: the device copy at 0x4000 in blocks, a short one after the server's protocol switch
                foreach (var index in new ushort[] { 0x4000, 0x2203 })
                {
                    // Each block read is compared with the bytes the node itself holds at that
                    // index.
                    var block = Run(done => new ServiceDataObjectBlockUploadTransmission(0x14, index, 0, null, 0x7F, 28, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, done));
                    Assert.Equal((byte[])node.GetValue(index, 0), block.Data.ToArray());
                }

                // Writes -5 as four bytes. The node keeps the value as a long, hence -5L.
                Run(done => new ServiceDataObjectDownloadTransmission(0x14, 0x2200, 0, BitConverter.GetBytes(-5), ServiceDataObjectTransferType.Expedited, true, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, 8, done));
                Assert.Equal(-5L, node.GetValue(0x2200, 0));
                Run(done => new ServiceDataObjectDownloadTransmission(0x14, 0x6053, 0, Encoding.ASCII.GetBytes("Valve under test"), ServiceDataObjectTransferType.Segmented, true, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, 8, done));
                Assert.Equal("Valve under test", node.GetValue(0x6053, 0));
                // 16 bytes with values 20 through 35.
                var data = Enumerable.Range(20, 16).Select(x => (byte)x).ToArray();
                Run(done => new ServiceDataObjectBlockDownloadTransmission(0x14, 0x2203, 0, data, 0x7F, null, true, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, done));
                Assert.Equal(data, (byte[])node.GetValue(0x2203, 0));

                // The node answers this index with an abort instead of data, and the transmission
                // completes with IsAbortError and the abort code set.
                var missing = Run(done => new ServiceDataObjectUploadTransmission(0x14, 0x2299, 0, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, done));
                Assert.True(missing.IsAbortError);
                Assert.Equal(ServiceDataObjectAbortCode.ObjectDoesNotExistError, missing.AbortCode);
            }
        }

        [Fact]
        public void NodeControlChangesTheNodeStateSeenInItsHeartbeatAndResetBootsItUp()
        {
            using (var node = Node(0x13, 50))
            {
                // The producer state from the latest heartbeat, or null before the first one; with
                // 50 ms heartbeats it follows each state change quickly.
                Func<NetworkManagementProducerState?> heartbeat = () => Received<NetworkManagementHeartbeatTransmission>(0x13).LastOrDefault()?.ProducerState;
                // Commands go to the broadcast COB-ID with the node id in the message, so only
                // node 0x13 acts on them.
                Run(done => new NetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier.Start, 0x13, CobIds.NetworkManagementBroadcastCobId, done));
                Until(() => heartbeat() == NetworkManagementProducerState.Operational);
                // A segmented upload the reset below breaks off
                VirtualCanBus.Current.Transmit(this, new VirtualCanFrame(0x613, new byte[] { 0x40, 0x0A, 0x10, 0, 0, 0, 0, 0 }));
                Run(done => new NetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier.Stop, 0x13, CobIds.NetworkManagementBroadcastCobId, done));
                Until(() => heartbeat() == NetworkManagementProducerState.Stopped);

                // Counts the boot-ups before the reset, so the wait below needs a new one and not
                // the one from startup.
                var bootUps = Received<NetworkManagementBootUpTransmission>(0x13).Count;
                Run(done => new NetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier.ResetNode, 0x13, CobIds.NetworkManagementBroadcastCobId, done));
                Until(() => Received<NetworkManagementBootUpTransmission>(0x13).Count > bootUps);
                Until(() => heartbeat() == NetworkManagementProducerState.PreOperational);
                // After the reset the node still answers an SDO read.
                Assert.Equal(BitConverter.GetBytes(100), Run(done => new ServiceDataObjectUploadTransmission(0x13, 0x2200, 0, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, done)).Data);
            }
        }

        [Fact]
        public void LayerSettingServicesGiveTheNodeANewNodeId()
        {
            using (var node = Node(0x15, 1000))
            {
                // Waits until detection has found the node under its old id 0x15.
                Until(() => Device(0x15));
                // The selection addresses the node by vendor, product, revision and serial number.
                // Completion shows that a node matched.
                Func<LayerSettingSwitchStateSelectiveTransmission> select = () => Run(done => new LayerSettingSwitchStateSelectiveTransmission(Vendor, Product, Revision, Serial, CobIds.LayerSettingMasterCobId, CobIds.LayerSettingSlaveCobId, done));
                Assert.True(select().IsComplete);
                // Error code 0 for both the new id and the store means the node accepted them.
                Assert.Equal((byte)0, Run(done => new LayerSettingConfigureNodeIdTransmission(0x16, CobIds.LayerSettingMasterCobId, CobIds.LayerSettingSlaveCobId, done)).ErrorCode);
                Assert.Equal((byte)0, Run(done => new LayerSettingStoreConfigurationTransmission(CobIds.LayerSettingMasterCobId, CobIds.LayerSettingSlaveCobId, done)).ErrorCode);
                Assert.True(select().IsComplete);
                // The device under 0x15 is removed and its communication reset, so the node comes
                // up under 0x16, where the manual detection below looks for it.
                _interface.Remove(Device(0x15));
                Run(done => new NetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier.ResetCommunication, 0x15, CobIds.NetworkManagementBroadcastCobId, done));
                Detector.ExecuteManualDeviceDetection((byte)0x16, TimeSpan.FromSeconds(1));

                Until(() => AnsweredSerialNumber(Device(0x16)?.LastTransmission));
                Assert.Equal(0x16, node.NodeId);
            }
        }

        [Fact]
        public void CanOpenOverEtherCatDetectsTheSlaveAndReadsItsObjectsThroughTheSocket()
        {
            var endPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 34981);
            var provider = new CanOpenOverEtherCatProvider();
            using (var node = new SimulatedCanOpenNode(0x31))
            using (var master = new EtherCatGatewaySimulator(IPAddress.Parse("127.0.0.254"), endPoint.Port, node))
            {
                master.Start();
                try
                {
                    provider.StartCommunication();
                    // The TCP client interface is added only once the provider reports Started.
                    Until(() => provider.CommunicationState == CommunicationState.Started);
                    Assert.True(provider.AddTcpClientInterface(endPoint));
                    var device = Until(() => Items(provider.FieldBusDevices).OfType<CanOpenOverEtherCatDevice>().FirstOrDefault(), 15000);
                    // The simulator reports the same identity values that the CAN tests use.
                    Assert.Equal((int)Serial, device.SerialNumber);
                    Assert.Equal((int)Vendor, device.VendorId);

                    var etherCatInterface = (CanOpenOverEtherCatInterface)device.FieldBusInterface;
                    // The SDO upload is wrapped in a mailbox transmission addressed to the
                    // device's EtherCAT address. The mailbox size falls back to 1 when the device
                    // configuration gives none.
                    var read = Run(etherCatInterface, done => new ServiceDataObjectUploadOverEtherCatMailboxTransmission(device.Address,
                        new ServiceDataObjectUploadTransmission(0x7F, 0x100A, 0, etherCatInterface.CobIdConfiguration.TransmitServiceDataCobId, etherCatInterface.CobIdConfiguration.ReceiveServiceDataCobId, done),
                        device.EtherCatMasterDeviceConfiguration.MailBoxInSize ?? 1));
                    Assert.Equal("CA56962-000001", Encoding.ASCII.GetString(read.CanOpenTransmission.Data.ToArray()));
                }
                finally
                {
                    // Runs even after a failure, so the socket and the configuration item do not
                    // carry over to other tests.
                    provider.StopCommunication();
                    Until(() => provider.CommunicationState == CommunicationState.Stopped && !Items(provider.FieldBusInterfaces).Any(), 15000);
                    CanOpenOverEtherCatInterfaceConfigurationItem.DeleteConfigurationItem(endPoint, CanOpenOverEtherCatInterfaceType.TcpClientInterface);
                }
            }
        }

        [Fact]
        public void UdpServerSendsAFrameWithoutReferenceToTheSendersItHeard()
        {
            // A mailbox frame with one extra zero byte appended, sent raw by a plain UDP peer.
            var frame = new EtherCatFrame(EtherCatProtocolType.MailboxCommunication).ToByteArray().Concat(new byte[] { 0 }).ToArray();
            var server = new EtherCatOverSocketServerInterface(new IPEndPoint(IPAddress.Loopback, 34982), EtherCatOverSocketProtocolType.UdpSocket);
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                server.Start();
                try
                {
                    peer.Send(frame, frame.Length, server.IPEndPoint);
                    // Waits until the server has taken in the peer's frame.
                    Until(() => server.Receive().FirstOrDefault());
                    // Sent without an address; the peer gets it only because the server answers
                    // the sender it heard.
                    server.Send(new EtherCatFrame(EtherCatProtocolType.MailboxCommunication));
                    // Poll counts in microseconds, so this allows up to 3 seconds for the reply.
                    Assert.True(peer.Client.Poll(3000000, SelectMode.SelectRead));
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    // The reply must equal the first two bytes the peer sent.
                    Assert.Equal(frame.Take(2), peer.Receive(ref sender));
                    Assert.Equal(EtherCatOverEthernetInterfaceState.Started, server.State);
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public void ErrorTolerantBlockUploadFillsOneMissingSegmentAndConfirmsTheBlock()
        {
            // The data logger memory is read error-tolerant: a block of 4 segments of which segment 2 is lost
            var sent = new List<CanOpenMessage>();
            // Built without a callback and driven by hand: SendMessages collects what the
            // transmission would send, and ProcessMessage feeds in server messages. These arrive
            // on 0x580 plus node 0x20, that is 0x5A0.
            var upload = new ServiceDataObjectBlockUploadTransmission(0x20, 0x5000, 0, null, 4, 0, 0x580, 0x600) { ErrorTolerant = true };
            upload.SendMessages(sent.Add);
            // The initiate response announces 28 bytes in its fifth byte, which is four segments
            // of seven bytes.
            Assert.True(upload.ProcessMessage(new CanOpenMessage(0x5A0, 0xC2, 0x00, 0x50, 0x00, 28, 0, 0, 0)));
            upload.SendMessages(sent.Add);
            // Segments 1, 3 and 4 arrive; 0x84 is segment 4 with the high bit marking the last
            // one. Each segment repeats its own number seven times, so the data shows where it
            // landed.
            foreach (byte sequenceNumber in new byte[] { 1, 3, 0x84 })
            {
                var value = (byte)(sequenceNumber & 0x7F);
                Assert.True(upload.ProcessMessage(new CanOpenMessage(0x5A0, sequenceNumber, value, value, value, value, value, value, value)));
            }
            upload.SendMessages(sent.Add);
            // The confirmation acknowledges sequence 4, the whole block, even though segment 2
            // never arrived.
            Assert.Equal(new byte?[] { 0xA2, 4 }, new[] { sent.Last().Byte0, sent.Last().Byte1 });

            // The server's end-of-transfer message.
            Assert.True(upload.ProcessMessage(new CanOpenMessage(0x5A0, 0xC1, 0, 0, 0, 0, 0, 0, 0)));
            upload.SendMessages(sent.Add);
            Assert.True(upload.IsComplete);
            Assert.Null(upload.AbortCode);
            // Segment 2 is filled with zeros. Its bytes, indices (2 − 1) × 7 = 7 through 2 × 7 − 1
            // = 13, are reported as invalid.
            Assert.Equal(new byte[] { 1, 0, 3, 4 }.SelectMany(x => Enumerable.Repeat(x, 7)), upload.Data);
            Assert.Equal(Enumerable.Range(7, 7), upload.InvalidDataIndices);
        }

        [Fact]
        public void UnansweredRequestEndsWithTheTimeOutAbortCodeAndRegistersNoDevice()
        {
            // No simulated node uses id 0x3F, so the upload gets no answer and Run returns when
            // the 1-second timeout completes it.
            var upload = Run(done => new ServiceDataObjectUploadTransmission(0x3F, 0x1018, 4, CobIds.TransmitServiceDataCobId, CobIds.ReceiveServiceDataCobId, done));
            Assert.True(upload.IsComplete && upload.IsTimedOut);
            Assert.Equal(ServiceDataObjectAbortCode.SdoProtocolTimedOut, upload.AbortCode);
            // A short pause gives a late device registration time to show before the check.
            Thread.Sleep(200);
            Assert.Null(Device(0x3F));
        }
    }
}
