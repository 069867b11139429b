/*
 * Carries a CANopen emergency object over an EtherCAT mailbox, with a mailbox size of one message
 * per frame. The static IsTransmissionStart recognizes a received CANopen-over-EtherCAT datagram
 * as the start of an emergency transmission and creates a wrapper for that datagram's device
 * address. When sending, messages on the emergency CAN id, producer COB id plus 127, become
 * EmergencyMessage telegrams. When receiving, datagrams are mapped back to that id and passed to
 * the inner transmission.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public class EmergencyObjectWriteOverEtherCatMailboxTransmission : CanOpenOverEtherCatMailboxTransmission<EmergencyObjectWriteTransmission>
    {
        public EmergencyObjectWriteOverEtherCatMailboxTransmission(int deviceAddress, EmergencyObjectWriteTransmission emergencyObjectWriteTransmission)
            : base(deviceAddress, emergencyObjectWriteTransmission, 1)
        { }

        /// <summary>
        /// The mailbox body has no CAN id, so the id is rebuilt as producerCobId + 127 (128 + 127 =
        /// 255 by default), and the body is padded with zeros to eight bytes. On success the
        /// received datagram becomes the first entry in the new wrapper's log.
        /// </summary>
        public static bool IsTransmissionStart(IEtherCatDatagram receivedEtherCatDatagram, out EmergencyObjectWriteOverEtherCatMailboxTransmission emergencyObjectWriteOverEtherCatMailboxTransmission, ushort producerCobId = 128)
        {
            if (receivedEtherCatDatagram is EtherCatMailboxDatagram etherCatMailboxDatagram && etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram canOpenOverEtherCatDatagram) { var canOpenMessageBytes = new List<byte>(canOpenOverEtherCatDatagram.CanOpenMessageBytes); while (canOpenMessageBytes.Count < 8) { canOpenMessageBytes.Add(0); } var canOpenMessage = new CanOpenMessage((ushort)(producerCobId + 127), canOpenMessageBytes[0], canOpenMessageBytes[1], canOpenMessageBytes[2], canOpenMessageBytes[3], canOpenMessageBytes[4], canOpenMessageBytes[5], canOpenMessageBytes[6], canOpenMessageBytes[7]); if (EmergencyObjectWriteTransmission.IsTransmissionStart(canOpenMessage, out EmergencyObjectWriteTransmission emergencyObjectWriteTransmission, producerCobId)) { emergencyObjectWriteOverEtherCatMailboxTransmission = new EmergencyObjectWriteOverEtherCatMailboxTransmission(etherCatMailboxDatagram.Header.DeviceAddress, emergencyObjectWriteTransmission); emergencyObjectWriteOverEtherCatMailboxTransmission.AddReceivedMessageToLog(etherCatMailboxDatagram); return true; } }
            emergencyObjectWriteOverEtherCatMailboxTransmission = null;
            return false;
        }

        protected override EtherCatMailboxDatagram Convert(CanOpenMessage canOpenMessage)
        {
            // Keeps only bytes that have values, so a message with three set bytes gives a
            // three-byte body.
            var canOpenMessageBytes = new List<byte?> { canOpenMessage.Byte0, canOpenMessage.Byte1, canOpenMessage.Byte2, canOpenMessage.Byte3, canOpenMessage.Byte4, canOpenMessage.Byte5, canOpenMessage.Byte6, canOpenMessage.Byte7 }.Where(x => x.HasValue).Select(x => x.Value).ToList();
            // Any other CAN id yields null, which SendMessages leaves out of the log.
            if (canOpenMessage.CanId == CanOpenTransmission.ProducerCobId + 127) { return new EtherCatMailboxDatagram(DeviceAddress, new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.EmergencyMessage, canOpenMessageBytes)); }
            return null;
        }

        protected override CanOpenMessage Convert(IEtherCatDatagram etherCatDatagram)
        {
            if (etherCatDatagram is EtherCatMailboxDatagram etherCatMailboxDatagram && etherCatMailboxDatagram.Header.Type == EtherCatMailboxProtocolType.CanOpenOverEtherCat &&
                etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram canOpenOverEtherCatDatagram)
            {
                ushort canId = 127; canId += CanOpenTransmission.ProducerCobId;
                // Any CANopen-over-EtherCAT telegram type maps to the emergency id. Padding with
                // null rather than zero keeps the received length visible to the CANopen layer.
                var bytes = new List<byte?>(canOpenOverEtherCatDatagram.CanOpenMessageBytes.Select(x => (byte?)x)); while (bytes.Count < 8) { bytes.Add(null); }
                return new CanOpenMessage(canId, bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
            }
            return null;
        }

        public override bool ProcessMessage(IEtherCatDatagram datagram)
        {
            // Datagrams for other device addresses are ignored, and a datagram is logged only when
            // the inner transmission accepts it.
            if (datagram != null && datagram is EtherCatMailboxDatagram && (datagram as EtherCatMailboxDatagram).Header.DeviceAddress == base.DeviceAddress) { var canOpenMessage = Convert(datagram); if (canOpenMessage != null) { if (CanOpenTransmission.ProcessMessage(canOpenMessage)) { AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram); return true; } } }
            return false;
        }
    }
}
