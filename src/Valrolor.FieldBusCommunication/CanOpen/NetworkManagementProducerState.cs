/*
 * State byte values a node reports, including 0x00 for boot-up.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum NetworkManagementProducerState
    {
        BootUp = 0x00,
        Stopped = 0x04,
        Operational = 0x05,
        PreOperational = 0x7f
    }
}
