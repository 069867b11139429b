/*
 * EtherCAT protocol type codes, with 0x05 for mailbox communication and 0x00 for Unknown.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    public enum EtherCatProtocolType
    {
        Unknown = 0x00,
        MailboxCommunication = 0x05
    }
}
