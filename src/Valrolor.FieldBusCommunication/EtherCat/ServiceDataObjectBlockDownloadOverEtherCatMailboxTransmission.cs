/*
 * Connects a CANopen SDO block download transmission to EtherCAT mailbox datagrams in both
 * directions. Incoming mailbox datagrams that carry CANopen-over-EtherCAT content become
 * eight-byte CANopen messages, with the COB-ID set to the client or server base plus 127 depending
 * on the telegram type. Outgoing CANopen messages are wrapped back into request or response
 * datagrams for DeviceAddress. IsTransmissionStart recognises the first message of a new download
 * and builds a wrapper for the sender's address. ProcessMessage then feeds later datagrams from
 * that address into the wrapped transmission and logs each datagram it accepts.
 */
using Valrolor.FieldBusCommunication.CanOpen;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public class ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission : CanOpenOverEtherCatMailboxTransmission<ServiceDataObjectBlockDownloadTransmission>
    {
        public ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission(int deviceAddress, ServiceDataObjectBlockDownloadTransmission serviceDataObjectBlockDownloadTransmission, int mailBoxSize = 1) : base(deviceAddress, serviceDataObjectBlockDownloadTransmission, mailBoxSize)
        {
        }

        /// <summary>
        /// Returns true only when the datagram is a mailbox datagram holding a
        /// CANopen-over-EtherCAT request or response and the inner IsTransmissionStart accepts the
        /// rebuilt message; in every other case the out value is null. Unlike Convert, this does
        /// not check the mailbox protocol type.
        /// </summary>
        public static bool IsTransmissionStart(IEtherCatDatagram receivedEtherCatDatagram, out ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission serviceDataObjectBlockDownloadOverEtherCatMailboxTransmission,
            ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (receivedEtherCatDatagram is EtherCatMailboxDatagram etherCatMailboxDatagram)
            {
                if (etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram canOpenOverEtherCatDatagram)
                {
                    // Pads the payload with zeros so that indexes 0 to 7 always exist. For
                    // example, a four-byte payload becomes those four bytes followed by four
                    // zeros, and bytes beyond index 7 are ignored.
                    var beckhoffBytes = new List<byte>(canOpenOverEtherCatDatagram.CanOpenMessageBytes);
                    while (beckhoffBytes.Count < 8) beckhoffBytes.Add(0);
                    CanOpenMessage canOpenMessage = null;

                    // Requests get the client base plus 127 and responses get the server base plus
                    // 127. Any other telegram type leaves the message null and falls through to
                    // return false.
                    if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest)
                    {
                        canOpenMessage = new CanOpenMessage((ushort)((clientCobId) + 127), beckhoffBytes[0], beckhoffBytes[1], beckhoffBytes[2], beckhoffBytes[3], beckhoffBytes[4],
                            beckhoffBytes[5], beckhoffBytes[6], beckhoffBytes[7], false);
                    }
                    else if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse)
                    {
                        canOpenMessage = new CanOpenMessage((ushort)((serverCobId) + 127), beckhoffBytes[0], beckhoffBytes[1], beckhoffBytes[2], beckhoffBytes[3], beckhoffBytes[4],
                            beckhoffBytes[5], beckhoffBytes[6], beckhoffBytes[7], false);
                    }

                    if (canOpenMessage != null)
                    {
                        ServiceDataObjectBlockDownloadTransmission serviceDataObjectBlockDownloadTransmission = null;
                        if (ServiceDataObjectBlockDownloadTransmission.IsTransmissionStart(canOpenMessage, out serviceDataObjectBlockDownloadTransmission, serverCobId, clientCobId))
                        {
                            // The new wrapper takes the address of the device that sent the
                            // datagram and a mailbox size of 1, whatever the caller's default
                            // would be.
                            serviceDataObjectBlockDownloadOverEtherCatMailboxTransmission =
                                new ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission(etherCatMailboxDatagram.Header.DeviceAddress, serviceDataObjectBlockDownloadTransmission, 1);
                            // The starting datagram is logged as the first received message of the
                            // new transmission.
                            serviceDataObjectBlockDownloadOverEtherCatMailboxTransmission.AddReceivedMessageToLog(etherCatMailboxDatagram);
                            return true;
                        }
                    }
                }
            }

            serviceDataObjectBlockDownloadOverEtherCatMailboxTransmission = null;
            return false;
        }

        /// <summary>
        /// Drops any null bytes and keeps the rest in order, so a message with Byte0 to Byte3 set
        /// gives a four-byte payload. A first byte of 0x80 forces a request whatever the CanId is.
        /// Otherwise the CanId picks request or response, and any other CanId returns null.
        /// </summary>
        protected override EtherCatMailboxDatagram Convert(CanOpenMessage canOpenMessage)
        {
            var presentBytes = new List<byte?>() { canOpenMessage.Byte0, canOpenMessage.Byte1, canOpenMessage.Byte2, canOpenMessage.Byte3, canOpenMessage.Byte4, canOpenMessage.Byte5, canOpenMessage.Byte6, canOpenMessage.Byte7 }.Where(x => x.HasValue);
            var canOpenMessageBytes = presentBytes.Select(x => x.Value).ToList();
            if ((canOpenMessage.CanId == (CanOpenTransmission.ClientCobId + 127)) || (canOpenMessage.Byte0 == 0x80))
                return new EtherCatMailboxDatagram(DeviceAddress,
                    new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest, canOpenMessageBytes));
            if (canOpenMessage.CanId == (CanOpenTransmission.ServerCobId + 127))
                return new EtherCatMailboxDatagram(DeviceAddress,
                    new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse, canOpenMessageBytes));
            return null;
        }

        /// <summary>
        /// Performs the reverse of the other Convert. It returns null unless the datagram is a
        /// CANopen-over-EtherCAT mailbox datagram of request or response type.
        /// </summary>
        protected override CanOpenMessage Convert(IEtherCatDatagram etherCatDatagram)
        {
            if (etherCatDatagram is EtherCatMailboxDatagram etherCatMailboxDatagram)
                if (etherCatMailboxDatagram.Header.Type == EtherCatMailboxProtocolType.CanOpenOverEtherCat)
                    if (etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram canOpenOverEtherCatDatagram)
                    {
                        ushort cobId = 127;
                        if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest)
                            cobId += CanOpenTransmission.ClientCobId;
                        else if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse)
                            cobId += CanOpenTransmission.ServerCobId;
                        else
                            return null;
                        // Missing bytes are padded with null rather than zero, so the payload
                        // length survives a round trip through both Convert methods.
                        var bytes = new List<byte?>(canOpenOverEtherCatDatagram.CanOpenMessageBytes.Select(x => (byte?)x));
                        while (bytes.Count < 8) bytes.Add(null);
                        return new CanOpenMessage(cobId, bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7], false);
                    }
            return null;
        }

        /// <summary>
        /// Only mailbox datagrams addressed to this DeviceAddress are considered; everything else
        /// returns false without touching the transmission.
        /// </summary>
        public override bool ProcessMessage(IEtherCatDatagram datagram)
        {
            if (datagram != null)
                if (datagram is EtherCatMailboxDatagram emd)
                    if (emd.Header.DeviceAddress == DeviceAddress)
                    {
                        var canMessage = Convert(datagram);
                        if (canMessage != null)
                        {
                            if (CanOpenTransmission.ProcessMessage(canMessage))
                            {
                                AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram);
                                return true;
                            }
                            else
                            {
                                // When the transmission rejects a message whose first byte is
                                // 0x80, the message is offered once more with the server COB-ID
                                // plus 127. This lets such a message, arriving as a request, also
                                // match as a response.
                                if (canMessage.Byte0 == 0x80)
                                {
                                    canMessage.CanId = (ushort)(CanOpenTransmission.ServerCobId + 127);
                                    if (CanOpenTransmission.ProcessMessage(canMessage))
                                    {
                                        AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram);
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
            return false;
        }

        /// <summary>
        /// Timeout handling is left entirely to the wrapped CANopen transmission.
        /// </summary>
        public override bool HandleTimeOut()
        {
            return CanOpenTransmission.HandleTimeOut();
        }
    }
}
