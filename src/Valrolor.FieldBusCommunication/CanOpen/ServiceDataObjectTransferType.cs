/*
 * Transfer modes for service data objects: expedited, segmented or block, plus Auto.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum ServiceDataObjectTransferType
    {
        Auto,
        Expedited,
        Segmented,
        Block
    }
}
