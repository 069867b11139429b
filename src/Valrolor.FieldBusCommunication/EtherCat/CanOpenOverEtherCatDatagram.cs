/*
 * Wraps a CANopen-over-EtherCAT mailbox payload: a two-byte header followed by the CANopen message
 * bytes. It is built either from a telegram type, with an optional PDO number, plus message bytes
 * for sending, or by parsing received raw bytes. ToByteArray rebuilds header then body, and
 * ToString renders that sequence as hex.
 */
using System;
using System.Collections.Generic;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public class CanOpenOverEtherCatDatagram : IEtherCatMailboxDatagram
    {
        /// <summary>
        /// Uses PDO number 0 for telegrams that do not carry one.
        /// </summary>
        public CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType type,
                                           IList<byte> canOpenMessageBytes)
                : this(type, 0, canOpenMessageBytes)
        {
        }

        public CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType type, int pdoNumber,
                                           IList<byte> canOpenMessageBytes)
        {
            Header = new CanOpenOverEtherCatHeader(type, pdoNumber);
            CanOpenMessageBytes = canOpenMessageBytes;
        }

        public CanOpenOverEtherCatDatagram(IList<byte> dataBytes)
        {
            // Works on a copy, so stripping the two header bytes leaves the caller's list
            // unchanged.
            var bytes = new List<byte>(dataBytes);
            if (bytes.Count >= 2)
            {
                Header = new CanOpenOverEtherCatHeader(bytes[0], bytes[1]);
                bytes.RemoveAt(0);
                bytes.RemoveAt(0);
                CanOpenMessageBytes = new List<byte>(bytes);

                return;
            }

            // Fewer than two bytes cannot hold a header, so the unknown header and an empty body
            // are used; a single received byte is dropped.
            Header = CanOpenOverEtherCatHeader.UnknownHeader;
            CanOpenMessageBytes = new List<byte>();
        }

        public CanOpenOverEtherCatHeader Header { get; private set; }

        public IList<byte> CanOpenMessageBytes { get; private set; }

        public override string ToString()
        {
            string returnValue = string.Empty;

            var bytes = ToByteArray();
            foreach (var @byte in bytes)
            {
                // For header bytes 0x12 0x05 the string grows as " 0x12 0x05", and Trim removes
                // the leading space.
                returnValue += " " + string.Format("0x{0:X2}", @byte);
            }
            return returnValue.Trim();
        }

        public IList<byte> ToByteArray()
        {
            var bytes = new List<byte>();

            bytes.AddRange(Header.ToByteArray());
            bytes.AddRange(CanOpenMessageBytes);

            return bytes;
        }
    }
}
