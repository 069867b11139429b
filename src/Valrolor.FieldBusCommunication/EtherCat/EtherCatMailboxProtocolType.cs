/*
 * Mailbox protocol type codes: CANopen over EtherCAT is 0x03 and Unknown is -1.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    public enum EtherCatMailboxProtocolType
    {
        Unknown = -1,
        CanOpenOverEtherCat = 0x03,
    }
}
