/*
 * The socket transport that carries EtherCAT frames, TCP or UDP.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    public enum EtherCatOverSocketProtocolType
    {
        TcpSocket,
        UdpSocket
    }
}
