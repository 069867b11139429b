/*
 * Command byte values sent in network management messages to change a node's state.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum NetworkManagementCommandSpecifier
    {
        Start = 0x01,
        Stop = 0x02,
        EnterPreOperational = 0x80,
        ResetNode = 0x81,
        ResetCommunication = 0x82
    }
}
