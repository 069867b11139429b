/*
 * A class fixture brings up a simulated CANopen node at address 0x20, the shared gateway with an
 * Ixxat provider, device detection and an in-process gRPC server, and gives the tests a client
 * connected to that server over loopback. Through that client the tests list interfaces and
 * devices, read the interface status, change the CANopen bit rate, and are refused without the
 * configured password. All tests of the class share one fixture instance, so a test that changes
 * the bit rate sets it back to 500 kBit/s before it ends. Until is the polling helper that both
 * this fixture and the gateway test use to wait for asynchronous state.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Ixxat.Vci4.Bal.Can;
using Ixxat.Vci4.Simulation;
using SimulatedHydraulicDevice;
using Valrolor.Common;
using Valrolor.Tests;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.GrpcServices;
using Xunit;
using FieldBusInterface = Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.FieldBusInterface;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Tests
{
    /// <summary>
    /// The simulated valve behind the started gateway, the Ixxat provider added as the gateway's scan adds it below its
    /// WMI driver check. RemoteControlService runs on a server at 127.0.0.1
    /// (GrpcControl's own start lies behind the domain check).
    /// </summary>
    public sealed class RemoteControlServer : IDisposable
    {
        private readonly Server _server;
        private readonly Channel _channel;
        private readonly IxxatCanInterfaceProvider _provider = new IxxatCanInterfaceProvider();

        public RemoteControlServer()
        {
            CollectionFactory.Current = new ObservableCollectionFactory();
            VirtualCanBus.Current.Bitrate = CanBitrate.Cia500KBit;
            Node = new SimulatedCanOpenNode(0x20);
            Node.Start();
            FieldBusGateway.Current.StartCommunication();
            Until(() => FieldBusGateway.Current.CommunicationState == CommunicationState.Started);
            // GetMethod returns null if no non-public instance method named Add exists, and Invoke
            // on that null then throws NullReferenceException, failing the fixture before any test
            // runs.
            typeof(FieldBusGateway).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(FieldBusGateway.Current, new object[] { _provider });
            // Waits up to the default 5 s for the provider's interface to show up in the gateway's
            // list.
            Interface = Until(() => FieldBusGateway.Current.FieldBusInterfaces.OfType<IxxatCanInterface>().FirstOrDefault());
            Interface.BitRate = CanOpenBitRate.BitRate500KBit;
            DeviceShellDetector.Current.StartDeviceDetection();
            // Address 0x20 matches the simulated node created above, and detection gets 10 s
            // instead of the default 5 s.
            Shell = Until(() => DeviceShellDetector.Current.InitializedDeviceShells.FirstOrDefault(x => x.Address == 0x20), 10000);
            _server = new Server
            {
                // Made through reflection: Mono aborts on a friend-access check against the 005 assembly, whose
                // assembly attributes name PresentationFramework/PresentationCore, which Mono lacks.
                Services = { RemoteControl.BindService((RemoteControl.RemoteControlBase)Activator.CreateInstance(typeof(GrpcControl).Assembly.GetType(typeof(GrpcControl).Namespace + ".RemoteControlService"))) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) }
            };
            _server.Start();
            _channel = new Channel("127.0.0.1", _server.Ports.Single().BoundPort, ChannelCredentials.Insecure);
            Client = new RemoteControl.RemoteControlClient(_channel);
        }

        public SimulatedCanOpenNode Node { get; }

        public IxxatCanInterface Interface { get; }

        public DeviceShell Shell { get; }

        public RemoteControl.RemoteControlClient Client { get; }

        public void Dispose()
        {
            // Teardown runs roughly in reverse of setup: the gRPC channel and server first, then
            // detection and the gateway, with the node disposed only after the gateway has
            // reported Stopped.
            _channel.ShutdownAsync().Wait();
            _server.ShutdownAsync().Wait();
            DeviceShellDetector.Current.StopDeviceDetection();
            FieldBusGateway.Current.StopCommunication();
            Until(() => FieldBusGateway.Current.CommunicationState == CommunicationState.Stopped, 15000);
            Node.Dispose();
        }

        /// <summary>
        /// Returns as soon as probe yields a value other than default(T), polling every 20 ms; at
        /// the deadline it asserts, so a timeout fails the test instead of returning the default.
        /// For a bool probe the default is false, so it waits until the condition holds, and for a
        /// reference it waits for non-null. A value type whose wanted result equals its default,
        /// such as 0, is never returned.
        /// </summary>
        internal static T Until<T>(Func<T> probe, int milliseconds = 5000)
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
    }

    public class RemoteControlTests : IClassFixture<RemoteControlServer>
    {
        // The password as the settings hold it (their default while none is stored)
        private static readonly string Password = ApplicationSettings.Get<MainViewModel, string>("MoVaPuCo", "GrpcPassword");
        private readonly RemoteControlServer _server;

        public RemoteControlTests(RemoteControlServer server) => _server = server;

        private RemoteControl.RemoteControlClient Client => _server.Client;

        /// <summary>
        /// A new request message is built on each read, carrying only the fixture interface's
        /// UniqueId as its Identifier.
        /// </summary>
        private FieldBusInterface Interface => new FieldBusInterface { Identifier = _server.Interface.UniqueId };

        [Fact]
        public void ClientSeesTheInterfaceItsBitRateAndTheDeviceOnIt()
        {
            Client.Ping(new Empty());
            var interfaces = Client.GetFieldBusInterfaces(new GetFieldBusInterfacesRequest { Password = Password });
            Assert.Equal(ResultStatus.Ok, interfaces.Status);
            Assert.Contains(_server.Interface.UniqueId, interfaces.FieldBusInterfaces.Select(x => x.Identifier));
            var status = Client.GetFieldBusInterfaceStatus(new GetFieldBusInterfaceStatusRequest { FieldBusInterface = Interface, Password = Password });
            Assert.Equal(CanOpenBitrate.Bitrate500Kb, status.CanOpenInterfaceStatus.CanOpenBitRate);
            var devices = Client.GetDevices(new GetDevicesRequest { FieldBusInterface = Interface, Password = Password });
            Assert.Equal(new[] { _server.Shell.UniqueId }, devices.Devices.Select(x => x.Identifier));
            // Switching to 250 kBit/s and then back leaves the shared interface at 500 kBit/s,
            // which the other tests of the class expect whatever order they run in.
            foreach (var bitRate in new[] { CanOpenBitrate.Bitrate250Kb, CanOpenBitrate.Bitrate500Kb })
            {
                var changed = Client.SetCanOpenInterfaceBitrate(new SetCanOpenInterfaceBitrateRequest { FieldBusInterface = Interface, BitRate = bitRate, Password = Password });
                Assert.Equal(ResultStatus.Ok, changed.Status);
                Assert.Equal(bitRate, changed.BitRate);
            }
        }

        [Fact]
        public void SettingTheBitRateTheInterfaceAlreadyHasAnswersOk()
        {
            // The interface runs at 500 kBit/s: no restart follows, so nothing is to be waited for
            var changed = Client.SetCanOpenInterfaceBitrate(new SetCanOpenInterfaceBitrateRequest { FieldBusInterface = Interface, BitRate = CanOpenBitrate.Bitrate500Kb, Password = Password });
            Assert.Equal(ResultStatus.Ok, changed.Status);
            Assert.Equal(CanOpenBitrate.Bitrate500Kb, changed.BitRate);
        }

        [Fact]
        public void CallsWithoutTheConfiguredPasswordAreRefused()
        {
            // Lowercasing gives a wrong password only if the stored one has an upper-case letter;
            // the call must then answer GrpcPasswordIsMissingOrWrong with an empty list.
            var interfaces = Client.GetFieldBusInterfaces(new GetFieldBusInterfacesRequest { Password = Password.ToLowerInvariant() });
            Assert.Equal(ResultStatus.GrpcPasswordIsMissingOrWrong, interfaces.Status);
            Assert.Empty(interfaces.FieldBusInterfaces);
            // No Password is set here, covering the missing case alongside the wrong one above.
            var devices = Client.GetDevices(new GetDevicesRequest { FieldBusInterface = Interface });
            Assert.Equal(ResultStatus.GrpcPasswordIsMissingOrWrong, devices.Status);
            Assert.Empty(devices.Devices);
        }
    }
}
