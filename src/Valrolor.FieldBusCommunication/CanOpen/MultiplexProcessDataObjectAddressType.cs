/*
 * Whether a multiplexed process data object is addressed by its source or by its destination.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum MultiplexProcessDataObjectAddressType
    {
        SourceAddressing,
        DestinationAddressing
    }
}
