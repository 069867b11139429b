/*
 * Starts the shared FieldBusGateway the way application startup does, against a simulated EtherCAT
 * gateway that carries a simulated CANopen node. It then checks that a CanOpenOverEtherCatDevice
 * appears and that the EtherCAT provider is listed among the gateway's providers. A TCP client
 * interface configuration for the loopback end point is registered before the start. It is removed
 * in the finally block once the gateway has reported Stopped, so later tests find neither the
 * configuration nor a running gateway.
 */
using System.Net;
using SimulatedHydraulicDevice;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat;
using Valrolor.Tests;
using Xunit;

// The tests share FieldBusGateway.Current.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Tests
{
    public class FieldBusGatewayTests
    {
        [Fact]
        public void GatewayStartedAsTheProgramStartsItBesideItsWpfAssembliesFindsTheDeviceBehindTheEtherCatGateway()
        {
            CollectionFactory.Current = new ObservableCollectionFactory();
            // The port is fixed rather than chosen by the system, and the simulator below is given
            // this same port.
            var endPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 34982);
            var gateway = FieldBusGateway.Current;
            using (var node = new SimulatedCanOpenNode(0x32))
            using (var master = new EtherCatGatewaySimulator(IPAddress.Parse("127.0.0.254"), endPoint.Port, node))
            {
                master.Start();
                CanOpenOverEtherCatInterfaceConfigurationItem.EnsureConfigurationItem(endPoint, CanOpenOverEtherCatInterfaceType.TcpClientInterface);
                try
                {
                    // As App.OnStartup starts it
                    gateway.IsFieldBusInterfaceDeviceScanDisabledAsDefault = !new MainViewModel().IsDeviceScanEnabledAsDefault;
                    gateway.StartCommunication();
                    // Until polls every 20 ms for up to 15 s and fails the test if no such device
                    // has appeared by then.
                    RemoteControlServer.Until(() => gateway.FieldBusDevices.OfType<CanOpenOverEtherCatDevice>().FirstOrDefault(), 15000);
                    Assert.Contains(gateway.CanOpenOverEtherCatProvider, gateway.FieldBusInterfaceProvider);
                }
                finally
                {
                    gateway.StopCommunication();
                    // Waiting for Stopped before deleting the configuration keeps the next test
                    // from meeting a gateway that is still shutting down.
                    RemoteControlServer.Until(() => gateway.CommunicationState == CommunicationState.Stopped, 15000);
                    CanOpenOverEtherCatInterfaceConfigurationItem.DeleteConfigurationItem(endPoint, CanOpenOverEtherCatInterfaceType.TcpClientInterface);
                }
            }
        }
    }
}
