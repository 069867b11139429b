/*
 * A datagram that can serialize itself into the bytes it occupies in a frame.
 */
using System.Collections.Generic;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public interface IEtherCatDatagram
    {
        IList<byte> ToByteArray();
    }
}
