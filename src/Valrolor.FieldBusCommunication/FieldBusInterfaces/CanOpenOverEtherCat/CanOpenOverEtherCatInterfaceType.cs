/*
 * The transport and role of a CANopen over EtherCAT interface, TCP or UDP, as client or server.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    public enum CanOpenOverEtherCatInterfaceType
    {
        TcpClientInterface,
        TcpServerInterface,
        UdpClientInterface,
        UdpServerInterface
    }
}
