/*
 * Represents an EtherCAT frame as a two-byte frame header followed by either a list of mailbox
 * datagrams or, when the header type is not recognised, the raw payload bytes. A frame is either
 * parsed from received bytes or built empty for a protocol type. When parsing, the header's length
 * trims or zero-pads the payload before it is split into datagrams. When building, Add grows the
 * frame and rebuilds the header so its length covers every datagram. ToByteArray writes the header
 * and then the datagrams or raw bytes in the same order, and the string form lists those bytes as
 * hex.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    using System;
    using System.Collections.Generic;

    public class EtherCatFrame : FieldBusMessage
    {
        /// <summary>
        /// Starts an empty frame whose header length is 0; the type must not be Unknown, because
        /// the header constructor throws for it.
        /// </summary>
        public EtherCatFrame(EtherCatProtocolType etherCatProtocolType)
        {
            TransmissionTimeStamp = DateTime.Now;
            ClientReference = null;
            Header = new EtherCatFrameHeader(0, etherCatProtocolType);
            Telegram = new List<IEtherCatDatagram>();
            UnknownTypeDataBytes = new List<byte>();
        }

        public EtherCatFrame(IList<byte> dataBytes)
        {
            TransmissionTimeStamp = DateTime.Now;
            // Works on a copy so the caller's list is never changed by the RemoveAt calls below.
            var byteList = new List<byte>(dataBytes);

            // Fewer than two bytes cannot hold a header, so the frame gets the shared unknown
            // header, no datagrams and no raw bytes.
            if (byteList.Count >= 2)
            {
                ClientReference = null;
                Header = new EtherCatFrameHeader(byteList[0], byteList[1]);
                Telegram = new List<IEtherCatDatagram>();
                UnknownTypeDataBytes = new List<byte>();

                // Remove received bytes
                byteList.RemoveAt(0);
                byteList.RemoveAt(0);

                // Remove last zero's
                while (byteList.Count < Header.Length)
                    byteList.Add(0);

                // Together with the padding loop above, this leaves exactly Header.Length payload
                // bytes; e.g. a header length of 4 with six bytes left drops the last two.
                while (byteList.Count > Header.Length)
                    byteList.RemoveAt(byteList.Count - 1);
            }
            else
            {
                ClientReference = null;
                Header = EtherCatFrameHeader.UnknownFrameHeader;
                Telegram = new List<IEtherCatDatagram>();
                UnknownTypeDataBytes = new List<byte>();
                return;
            }

            // Detect mailbox protocol
            if (Header.Type == EtherCatProtocolType.MailboxCommunication)
            {
                // Each pass parses one mailbox datagram from the front of the remaining bytes and
                // removes as many bytes as it re-serialises to. That is at least its six header
                // bytes, so the loop ends, and the Count guard stops removal once the list runs
                // dry.
                while (byteList.Count > 0)
                {
                    var etherCatMailboxDatagram = new EtherCatMailboxDatagram(byteList);
                    Telegram.Add(etherCatMailboxDatagram);

                    // Remove processed bytes
                    for (var i = 0; i < etherCatMailboxDatagram.ToByteArray().Count; i++)
                        if (byteList.Count > 0)
                            byteList.RemoveAt(0);
                }

                return;
            }

            // Unknown protocol
            UnknownTypeDataBytes.AddRange(byteList);
        }

        public override string Description { get; internal set; }

        /// <summary>
        /// Caller-owned object carried with the frame; nothing in this class reads it.
        /// </summary>
        public object ClientReference { get; set; }

        public EtherCatFrameHeader Header { get; private set; }

        public IList<IEtherCatDatagram> Telegram { get; private set; }

        private List<byte> UnknownTypeDataBytes { get; set; }

        public bool Add(EtherCatMailboxDatagram datagram)
        {
            if (datagram == null)
                throw new ArgumentNullException("datagram");

            if (Header.Type != EtherCatProtocolType.MailboxCommunication)
                throw new Exception("Only valid if the ether cat protocol type was set to mailbox communication");

            // 2047 (0x7FF) is the largest value the header's 11-bit length field can hold; a
            // datagram that would exceed it is refused with false and the frame is left unchanged.
            if (Header.Length + datagram.ToByteArray().Count > 2047)
                return false;

            // The header's setters are private, so a new header is built with the summed length
            // and the same type.
            Header = new EtherCatFrameHeader(Header.Length + datagram.ToByteArray().Count, Header.Type);
            Telegram.Add(datagram);
            return true;
        }

        public IList<byte> ToByteArray()
        {
            var result = new List<byte>(2041);

            result.AddRange(Header.ToByteArray());

            // An Unknown header means the payload was kept as raw bytes and the datagram list is
            // empty, so those raw bytes are written instead.
            if (Header.Type != EtherCatProtocolType.Unknown)
            {
                foreach (var frame in Telegram)
                    result.AddRange(frame.ToByteArray());
            }
            else
            {
                result.AddRange(UnknownTypeDataBytes);
            }

            return result;
        }

        protected override string GetMessageAsString()
        {
            var telegramString = string.Empty;

            // Produces the bytes as space-separated hex, e.g. "0x51 0x01 ...", with the leading
            // space removed by Trim.
            foreach (var data in ToByteArray())
                telegramString += " " + string.Format("0x{0:X2}", data);

            return telegramString.Trim();
        }
    }
}
