/*
 * Serialization contract for datagrams carried inside an EtherCAT mailbox.
 */
using System.Collections.Generic;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public interface IEtherCatMailboxDatagram
    {
        IList<byte> ToByteArray();
    }
}
