/*
 * Runs a CANopen SDO block upload through an EtherCAT mailbox. SDO request telegrams map to the
 * client COB id plus 127, and response telegrams to the server COB id plus 127.
 * IsTransmissionStart turns a received datagram into a CANopen message and asks
 * ServiceDataObjectBlockUploadTransmission whether it starts an upload, creating a wrapper if it
 * does. Outgoing messages become request or response telegrams. Incoming telegrams become CANopen
 * messages for the inner transmission; if it rejects one whose first byte is 128, that message is
 * retried on the server id. Timeout handling is left to the inner transmission.
 */
using Valrolor.FieldBusCommunication.CanOpen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public class ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission : CanOpenOverEtherCatMailboxTransmission<ServiceDataObjectBlockUploadTransmission>
    {
        public ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission(int deviceAddress,
                                                                           ServiceDataObjectBlockUploadTransmission serviceDataObjectBlockUploadTransmission,
                                                                           int mailBoxSize = 1)
                : base(deviceAddress, serviceDataObjectBlockUploadTransmission, mailBoxSize)
        {
        }

        public static bool IsTransmissionStart(IEtherCatDatagram receivedEtherCatDatagram, out ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission serviceDataObjectBlockUploadOverEtherCatMailboxTransmission,
                                               ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (receivedEtherCatDatagram is EtherCatMailboxDatagram etherCatMailboxDatagram &&
                etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram canOpenOverEtherCatDatagram)
            {
                // Pads with zeros to the eight bytes the CanOpenMessage constructor takes.
                var canOpenMessageBytes = new List<byte>(canOpenOverEtherCatDatagram.CanOpenMessageBytes);
                while (canOpenMessageBytes.Count < 8)
                {
                    canOpenMessageBytes.Add(0);
                }
                CanOpenMessage canOpenMessage = null;
                // Only request and response telegrams produce a message; any other type leaves it
                // null and the method returns false.
                if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest)
                {
                    canOpenMessage = new CanOpenMessage((ushort)(clientCobId + 127), canOpenMessageBytes[0], canOpenMessageBytes[1], canOpenMessageBytes[2], canOpenMessageBytes[3], canOpenMessageBytes[4], canOpenMessageBytes[5], canOpenMessageBytes[6], canOpenMessageBytes[7]);
                }
                else if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse)
                {
                    canOpenMessage = new CanOpenMessage((ushort)(serverCobId + 127), canOpenMessageBytes[0], canOpenMessageBytes[1], canOpenMessageBytes[2], canOpenMessageBytes[3], canOpenMessageBytes[4], canOpenMessageBytes[5], canOpenMessageBytes[6], canOpenMessageBytes[7]);
                }
                if (canOpenMessage != null)
                {
                    if (ServiceDataObjectBlockUploadTransmission.IsTransmissionStart(canOpenMessage, out ServiceDataObjectBlockUploadTransmission serviceDataObjectWriteTransmission, serverCobId, clientCobId))
                    {
                        serviceDataObjectBlockUploadOverEtherCatMailboxTransmission
                            = new ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission(etherCatMailboxDatagram.Header.DeviceAddress, serviceDataObjectWriteTransmission);
                        serviceDataObjectBlockUploadOverEtherCatMailboxTransmission.AddReceivedMessageToLog(etherCatMailboxDatagram);
                        return true;
                    }
                }
            }
            serviceDataObjectBlockUploadOverEtherCatMailboxTransmission = null;
            return false;

        }

        protected override EtherCatMailboxDatagram Convert(CanOpenMessage canOpenMessage)
        {
            var canOpenMessageBytes = new List<byte?> { canOpenMessage.Byte0, canOpenMessage.Byte1, canOpenMessage.Byte2, canOpenMessage.Byte3, canOpenMessage.Byte4, canOpenMessage.Byte5, canOpenMessage.Byte6, canOpenMessage.Byte7 }.Where(x => x.HasValue).Select(x => x.Value).ToList();

            // A first byte of 128 sends the message as a request whatever its CAN id, and this
            // test runs before the server-id test, so such a message on the server id still goes
            // out as a request.
            if (canOpenMessage.CanId == CanOpenTransmission.ClientCobId + 127 ||
                canOpenMessage.Byte0 == 128)
            {
                return new EtherCatMailboxDatagram(DeviceAddress,
                                                   new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest,
                                                                                   canOpenMessageBytes));
            }
            // Messages on the server id become response telegrams.
            if (canOpenMessage.CanId == CanOpenTransmission.ServerCobId + 127)
            {
                return new EtherCatMailboxDatagram(DeviceAddress,
                                                   new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse,
                                                                                   canOpenMessageBytes));
            }

            // Unmapped ids give null, which SendMessages does not log.
            return null;
        }

        protected override CanOpenMessage Convert(IEtherCatDatagram etherCatDatagram)
        {
            if (etherCatDatagram is EtherCatMailboxDatagram etherCatMailboxDatagram &&
                etherCatMailboxDatagram.Header.Type == EtherCatMailboxProtocolType.CanOpenOverEtherCat &&
                etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram canOpenOverEtherCatDatagram)
            {
                // Starts at 127 so that adding the client or server COB id gives that id plus 127.
                ushort canId = 127;

                if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest)
                {
                    canId += CanOpenTransmission.ClientCobId;
                }
                else if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse)
                {
                    canId += CanOpenTransmission.ServerCobId;
                }
                else
                {
                    // Other telegram types are not part of the SDO exchange; null makes
                    // ProcessMessage reject the datagram.
                    return null;
                }

                // Pads with null rather than zero so the CANopen layer still sees how many bytes
                // were received.
                var bytes = new List<byte?>(canOpenOverEtherCatDatagram.CanOpenMessageBytes.Select(x => (byte?)x));
                while (bytes.Count < 8)
                {
                    bytes.Add(null);
                }

                return new CanOpenMessage(canId, bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
            }
            return null;
        }

        public override bool ProcessMessage(IEtherCatDatagram datagram)
        {
            if (datagram != null &&
                datagram is EtherCatMailboxDatagram etherCatMailboxDatagram &&
                etherCatMailboxDatagram.Header.DeviceAddress == DeviceAddress)
            {
                var canOpenMessage = Convert(datagram);
                if (canOpenMessage != null)
                {
                    if (CanOpenTransmission.ProcessMessage(canOpenMessage))
                    {
                        AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram);
                        return true;
                    }

                    // Convert maps a request telegram to the client id. If the inner transmission
                    // rejects it and its first byte is 128, the same message object is changed in
                    // place to the server id and offered again. Only an accepted attempt is
                    // logged.
                    if (canOpenMessage.Byte0 == 128)
                    {
                        canOpenMessage.CanId = (ushort)(CanOpenTransmission.ServerCobId + 127);
                        if (CanOpenTransmission.ProcessMessage(canOpenMessage))
                        {
                            AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override bool HandleTimeOut()
        {
            // Unlike the base class, which always reports a timeout as handled, the result here
            // comes from the inner block-upload transmission.
            return CanOpenTransmission.HandleTimeOut();
        }
    }
}
