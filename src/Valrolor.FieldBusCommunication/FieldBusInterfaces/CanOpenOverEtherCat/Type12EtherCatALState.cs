/*
 * EtherCAT application layer state codes, which are not contiguous: Operational is 0x08.
 */
namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    internal enum Type12EtherCatALState
    {
        Init = 0x01,
        PreOperational = 0x02,
        Bootstrap = 0x03,
        SafeOperational = 0x04,
        Operational = 0x08
    }
}
