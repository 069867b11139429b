/*
 * Wraps one EtherCAT mailbox datagram: a six-byte mailbox header followed by either a parsed
 * CANopen-over-EtherCAT datagram or the raw bytes of an unrecognised mailbox type. It is built
 * either from an outgoing CoE datagram, or parsed from received bytes. When built, the header
 * length is taken from that datagram's serialised size. When parsed, the header's length trims or
 * zero-pads the payload. ToByteArray joins header and body again, and EtherCatFrame also uses it
 * to learn how many bytes a datagram consumed.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    using System.Collections.Generic;

    public class EtherCatMailboxDatagram : FieldBusMessage, IEtherCatDatagram
    {
        public EtherCatMailboxDatagram(int deviceAddress, CanOpenOverEtherCatDatagram datagram)
            : this(deviceAddress, datagram, 0, 0)
        { }

        /// <summary>
        /// Canal and priority go into the header's fifth byte; the two-argument constructor passes
        /// 0 for both.
        /// </summary>
        public EtherCatMailboxDatagram(int deviceAddress, CanOpenOverEtherCatDatagram datagram, int canal, int priority)
        {
            if (datagram == null)
                throw new System.ArgumentNullException("datagram");

            Header = new EtherCatMailboxHeader(datagram.ToByteArray().Count, deviceAddress, EtherCatMailboxProtocolType.CanOpenOverEtherCat, canal, priority);
            Datagram = datagram;
        }

        public EtherCatMailboxDatagram(IList<byte> dataBytes)
        {
            // Copied so the caller's list, which EtherCatFrame still needs for the following
            // datagrams, is not shortened here.
            var byteList = new List<byte>(dataBytes);

            // Inputs shorter than a mailbox header get the shared unknown header and no datagram;
            // they still serialise to six zero bytes.
            if (byteList.Count >= 6)
            {
                Header = new EtherCatMailboxHeader(byteList[0], byteList[1], byteList[2], byteList[3], byteList[4], byteList[5]);
                UnknownTypeDataBytes = new List<byte>();

                // Remove received bytes
                byteList.RemoveAt(0);
                byteList.RemoveAt(0);
                byteList.RemoveAt(0);
                byteList.RemoveAt(0);
                byteList.RemoveAt(0);
                byteList.RemoveAt(0);

                // Remove last zero's
                while (byteList.Count < Header.Length)
                    byteList.Add(0);

                // With the padding loop above, the payload becomes exactly Header.Length bytes;
                // bytes beyond it belong to the next datagram in the frame and stay in the
                // caller's list.
                while (byteList.Count > Header.Length)
                    byteList.RemoveAt(byteList.Count - 1);
            }
            else
            {
                Header = EtherCatMailboxHeader.UnknownMailboxHeader;
                Datagram = null;
                UnknownTypeDataBytes = new List<byte>();
                return;
            }

            // Detect CAN over EtherCat datagram
            if (Header.Type == EtherCatMailboxProtocolType.CanOpenOverEtherCat)
            {
                var canOpenOverEtherCatDatagram = new CanOpenOverEtherCatDatagram(byteList);

                // The parsed CoE datagram is kept only if its own header type was recognised.
                if (canOpenOverEtherCatDatagram.Header.Type != CanOpenOverEtherCatTelegramType.Unknown)
                {
                    Datagram = canOpenOverEtherCatDatagram;
                    return;
                }
            }
            else
            {
                // Unknown protocol
                UnknownTypeDataBytes.AddRange(byteList);
            }
        }

        public EtherCatMailboxHeader Header { get; private set; }

        public IEtherCatMailboxDatagram Datagram { get; private set; }

        private List<byte> UnknownTypeDataBytes { get; set; }

        public override string ToString()
        {
            var telegramString = string.Empty;

            foreach (var data in ToByteArray())
                telegramString += " " + string.Format("0x{0:X2}", data);

            return telegramString.Trim();
        }

        protected override string GetMessageAsString()
        {
            return ToString();
        }

        public IList<byte> ToByteArray()
        {
            var result = new List<byte>(2036);
            result.AddRange(Header.ToByteArray());
            
            // A known type writes the parsed datagram if one exists; an Unknown type writes the
            // raw bytes kept during parsing.
            if (Header.Type != EtherCatMailboxProtocolType.Unknown)
            {
                if (Datagram != null)
                    result.AddRange(Datagram.ToByteArray());
            }
            else
            {
                result.AddRange(UnknownTypeDataBytes);
            }

            return result;
        }
    }
}
