/*
 * Node state byte values, the same as the producer states but without boot-up.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum NetworkManagementSlaveState
    {
        Stopped = 0x04,
        Operational = 0x05,
        PreOperational = 0x7f
    }
}
