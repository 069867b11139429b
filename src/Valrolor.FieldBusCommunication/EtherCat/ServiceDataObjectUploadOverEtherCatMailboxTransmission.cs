namespace Valrolor.FieldBusCommunication.EtherCat
{
    using Valrolor.Common;
    using Valrolor.FieldBusCommunication.CanOpen;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Carries an SDO upload transmission over an EtherCAT mailbox, translating mailbox datagrams
    /// to and from 8-byte CAN open messages with COB IDs offset by 0x7f.
    /// </summary>
    public class ServiceDataObjectUploadOverEtherCatMailboxTransmission : CanOpenOverEtherCatMailboxTransmission<ServiceDataObjectUploadTransmission>
    {
        #region Public Constructors

        public ServiceDataObjectUploadOverEtherCatMailboxTransmission(int deviceAddress, ServiceDataObjectUploadTransmission serviceDataObjectUploadTransmission, int mailBoxSize = 1) : base(deviceAddress, serviceDataObjectUploadTransmission, mailBoxSize)
        {

        }

        #endregion Public Constructors

        #region Other

        /// <summary>
        /// Recognises the first mailbox datagram of an upload; returns false with a null out value
        /// for any other datagram type, telegram type or non-starting message.
        /// </summary>
        public static bool IsTransmissionStart(IEtherCatDatagram receivedEtherCatDatagram, out ServiceDataObjectUploadOverEtherCatMailboxTransmission serviceDataObjectUploadOverEtherCatMailboxTransmission, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (receivedEtherCatDatagram is EtherCatMailboxDatagram)
            {
                var etherCatMailboxDatagram = ((EtherCatMailboxDatagram)receivedEtherCatDatagram);

                if (etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram)
                {
                    var canOpenOverEtherCatDatagram = (CanOpenOverEtherCatDatagram)etherCatMailboxDatagram.Datagram;

                    // Pad out the can open over Ether Cat message to 8 bytes (this is the complete can open message - not including the 'header' id).
                    var bytes = new List<byte>(canOpenOverEtherCatDatagram.CanOpenMessageBytes);
                    // The CAN open parser reads eight bytes by index, so short mailbox payloads
                    // are zero-padded; bytes past the eighth are kept but not passed on.
                    while (bytes.Count < 8)
                    {
                        bytes.Add(0);
                    }

                    // Create the can open message.
                    CanOpenMessage canOpenMessage = null;
                    if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest)
                    {
                        // A request telegram is given the client COB ID plus 0x7f, e.g. 0x600 +
                        // 0x7f = 0x67F with the default arguments.
                        canOpenMessage = new CanOpenMessage((ushort)(clientCobId + 0x7f), bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
                    }
                    else if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse)
                    {
                        // A response telegram is given the server COB ID plus 0x7f, e.g. 0x580 +
                        // 0x7f = 0x5FF with the default arguments.
                        canOpenMessage = new CanOpenMessage((ushort)(serverCobId + 0x7f), bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
                    }

                    // Telegram types other than request or response leave the message null and
                    // fall through to the false result.
                    if (canOpenMessage != null)
                    {
                        // Is the can open message the service data object upload transmission.
                        ServiceDataObjectUploadTransmission serviceDataObjectUploadTransmission = null;
                        if (ServiceDataObjectUploadTransmission.IsTransmissionStart(canOpenMessage, out serviceDataObjectUploadTransmission, serverCobId, clientCobId))
                        {
                            // Create service data object transmission.
                            serviceDataObjectUploadOverEtherCatMailboxTransmission = new ServiceDataObjectUploadOverEtherCatMailboxTransmission(etherCatMailboxDatagram.Header.DeviceAddress, serviceDataObjectUploadTransmission);

                            // The starting datagram is logged here because it has already been
                            // consumed and will not reach ProcessMessage.
                            serviceDataObjectUploadOverEtherCatMailboxTransmission.AddReceivedMessageToLog(etherCatMailboxDatagram);

                            return true;
                        }
                    }
                }
            }

            // The out parameter must be assigned on every path, so failure sets it to null.
            serviceDataObjectUploadOverEtherCatMailboxTransmission = null;
            return false;
        }

        protected override EtherCatMailboxDatagram Convert(CanOpenMessage canOpenMessage)
        {
            // Convert from a can open message to a can open over Ether Cat datagram, and return as a mailbox datagram.
            // On the receive size, the can open client and severer become confused.
            // From the can open over Ether Cat, point of view:
            //     The can open client is the master.
            //     The can open server is the slave.
            // From the can open, point of view:
            //     The can open client is the slave.
            //     The can open server is the master.
            // 
            // This needs to be handled on the receive size - convert a can open server COB ID to can open client COB ID, and vice versa.
            var bytes = new List<Byte?>() { canOpenMessage.Byte0, canOpenMessage.Byte1, canOpenMessage.Byte2, canOpenMessage.Byte3, canOpenMessage.Byte4, canOpenMessage.Byte5, canOpenMessage.Byte6, canOpenMessage.Byte7 }.Concat(canOpenMessage.AdditionalBytes ?? new List<byte?>()).Where(x => x.HasValue).Select(x => x.Value).ToList();

            // Null bytes are dropped before sending, so the mailbox payload length equals the
            // number of set bytes, including any additional bytes.
            if (canOpenMessage.CanId == CanOpenTransmission.ClientCobId + 0x7f
                || canOpenMessage.Byte0 == 0x80)
            {
                // From a can open server to a can open client - this is a response
                // *or*
                // Can open client abort transfer request.
                return new EtherCatMailboxDatagram(this.DeviceAddress, new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest, bytes));
            }
            else if (canOpenMessage.CanId == CanOpenTransmission.ServerCobId + 0x7f)
            {
                // From a can open client to a can open server - this is a request.
                return new EtherCatMailboxDatagram(this.DeviceAddress, new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse, bytes));
            }

            // Messages with any other COB ID produce no datagram, and callers must handle null.
            return null;
        }

        /// <summary>
        /// Inverse of the send conversion: request telegrams map to the client COB ID and responses
        /// to the server COB ID, each plus 0x7f.
        /// </summary>
        protected override CanOpenMessage Convert(IEtherCatDatagram etherCatDatagram)
        {
            // Convert from a can open over Ether Cat datagram to a can open message.
            if (etherCatDatagram is EtherCatMailboxDatagram)
            {
                var etherCatMailboxDatagram = ((EtherCatMailboxDatagram)etherCatDatagram);
                if (etherCatMailboxDatagram.Header.Type == EtherCatMailboxProtocolType.CanOpenOverEtherCat)
                {
                    if (etherCatMailboxDatagram.Datagram is CanOpenOverEtherCatDatagram)
                    {
                        var canOpenOverEtherCatDatagram = (CanOpenOverEtherCatDatagram)etherCatMailboxDatagram.Datagram;
                        ushort cobId = 0x7f;
                        if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest)
                        {
                            cobId += CanOpenTransmission.ClientCobId;
                        }
                        else if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse)
                        {
                            cobId += CanOpenTransmission.ServerCobId;
                        }
                        else
                        {
                            return null;
                        }

                        var bytes = new List<byte?>(canOpenOverEtherCatDatagram.CanOpenMessageBytes.Select(x => (byte?)x));
                        // Missing bytes are padded with null rather than zero so NumberOfBytes
                        // still reflects the real payload length.
                        while (bytes.Count < 8)
                        {
                            bytes.Add(null);
                        }

                        // Bytes beyond the eighth are carried in AdditionalBytes; it stays null
                        // for payloads of eight bytes or fewer.
                        return new CanOpenMessage(cobId, bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]) { AdditionalBytes = bytes.Count > 8 ? bytes.Skip(8).ToList() : null };
                    }
                }
            }

            return null;
        }
        public override bool ProcessMessage(IEtherCatDatagram datagram)
        {
            if (datagram != null && datagram is EtherCatMailboxDatagram)
            {
                // Datagrams from other device addresses are ignored so concurrent transmissions to
                // several devices do not cross.
                if ((datagram as EtherCatMailboxDatagram).Header.DeviceAddress == this.DeviceAddress)
                {
                    var canOpenMessage = this.Convert(datagram);
                    if (canOpenMessage != null)
                    {
                        if (this.CanOpenTransmission.ProcessMessage(canOpenMessage))
                        {
                            this.AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram);
                            return true;
                        }
                        else if (canOpenMessage.Byte0 == 0x80)
                        {
                            // Have to *fake* the COB ID here as the can open service data server abort transfer does not therefore
                            // recognise this message as a response to one of its requests.
                            canOpenMessage.CanId = (ushort)(CanOpenTransmission.ServerCobId + 0x7f);
                            if (this.CanOpenTransmission.ProcessMessage(canOpenMessage))
                            {
                                this.AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override bool HandleTimeOut()
        {
            // Time-out handling is delegated entirely to the wrapped CAN open transmission.
            return this.CanOpenTransmission.HandleTimeOut();
        }
        #endregion Other
    }
}
