/*
 * Runs a CANopen SDO download over EtherCAT mailbox datagrams by wrapping a
 * ServiceDataObjectDownloadTransmission. Each incoming mailbox datagram is unwrapped to its
 * CANopen-over-EtherCAT payload and turned into a CanOpenMessage. Its CAN ID comes from the
 * telegram type: client COB-ID plus 127 for a request and server COB-ID plus 127 for a response.
 * That message is passed to the wrapped transmission, and outgoing CAN messages go the opposite
 * way. IsTransmissionStart builds an instance from a first datagram, while ProcessMessage and
 * HandleTimeOut forward later traffic and timeouts to the wrapped transmission.
 */
using System.Collections.Generic;
using System.Linq;
using Valrolor.FieldBusCommunication.CanOpen;
using ServiceDataObjectDownloadTransmission = Valrolor.FieldBusCommunication.CanOpen.ServiceDataObjectDownloadTransmission;

namespace Valrolor.FieldBusCommunication.EtherCat
{
   public class ServiceDataObjectDownloadOverEtherCatMailboxTransmission : CanOpenOverEtherCatMailboxTransmission<ServiceDataObjectDownloadTransmission>
   {
      #region Construction and Destruction

      public ServiceDataObjectDownloadOverEtherCatMailboxTransmission(int deviceAddress, ServiceDataObjectDownloadTransmission serviceDataObjectDownloadTransmission, int mailBoxSize = 1)
          : base(deviceAddress, serviceDataObjectDownloadTransmission, mailBoxSize)
      {
      }

      #endregion

      #region Methods

      /// <summary>
      /// Unwraps the mailbox and CANopen-over-EtherCAT layers and builds an eight-byte CAN message.
      /// It then lets ServiceDataObjectDownloadTransmission.IsTransmissionStart decide. On success
      /// the new instance is bound to the sender's device address with a mailbox size of 1, and the
      /// first datagram is logged; otherwise the out value is null and the result is false.
      /// </summary>
      public static bool IsTransmissionStart(IEtherCatDatagram receivedEtherCatDatagram, out ServiceDataObjectDownloadOverEtherCatMailboxTransmission serviceDataObjectDownloadOverEtherCatMailboxTransmission,ushort serverCobId = CanOpenConstants.SdoServerCobId,ushort clientCobId = CanOpenConstants.SdoClientCobId)
      {
         var etherCatMailBoxDatagram = receivedEtherCatDatagram as EtherCatMailboxDatagram;
         if (etherCatMailBoxDatagram != null)
         {
            var canOpenOverEtherCatDatagram = etherCatMailBoxDatagram.Datagram as CanOpenOverEtherCatDatagram;
            if (canOpenOverEtherCatDatagram != null)
            {
               var bytes = new List<byte>(canOpenOverEtherCatDatagram.CanOpenMessageBytes);
               // The CanOpenMessage constructor takes exactly eight bytes, so short payloads are
               // padded with zeros: a 4-byte payload gets bytes 4 to 7 set to 0. Bytes past the
               // eighth are not passed on here.
               while (bytes.Count < 8)
               {
                  bytes.Add(0);
               }

               CanOpenMessage canOpenMessage = null;
               // Any telegram type other than request or response leaves canOpenMessage null, so
               // the method falls through to false.
               if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest)
               {
                  canOpenMessage = new CanOpenMessage((ushort)(clientCobId + 127), bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
               }
               else if (canOpenOverEtherCatDatagram.Header.Type == CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse)
               {
                  canOpenMessage = new CanOpenMessage((ushort)(serverCobId + 127), bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
               }

               if (canOpenMessage != null)
               {
                  ServiceDataObjectDownloadTransmission serviceDataObjectDownloadTransmission = null;
                  if (ServiceDataObjectDownloadTransmission.IsTransmissionStart(canOpenMessage, out serviceDataObjectDownloadTransmission,serverCobId,clientCobId))
                  {
                     serviceDataObjectDownloadOverEtherCatMailboxTransmission = new ServiceDataObjectDownloadOverEtherCatMailboxTransmission(etherCatMailBoxDatagram.Header.DeviceAddress, serviceDataObjectDownloadTransmission,1);
                     serviceDataObjectDownloadOverEtherCatMailboxTransmission.AddReceivedMessageToLog(etherCatMailBoxDatagram);
                     return true;
                  }
               }
            }
         }

         serviceDataObjectDownloadOverEtherCatMailboxTransmission = null;
         return false;
      }

      /// <summary>
      /// Nulls are filtered out so that only the bytes actually set, including any AdditionalBytes,
      /// reach the EtherCAT payload. The request test runs first, so a message whose Byte0 is 0x80
      /// becomes a request even when it carries the server CAN ID. A message matching neither test
      /// yields null.
      /// </summary>
      protected override EtherCatMailboxDatagram Convert(CanOpenMessage canOpenMessage)
      {
         var allBytes =
            new List<byte?>
            {
               canOpenMessage.Byte0,
               canOpenMessage.Byte1,
               canOpenMessage.Byte2,
               canOpenMessage.Byte3,
               canOpenMessage.Byte4,
               canOpenMessage.Byte5,
               canOpenMessage.Byte6,
               canOpenMessage.Byte7
            }.Concat(canOpenMessage.AdditionalBytes ?? new List<byte?>());
         var bytes = allBytes.Where(x => x.HasValue).Select(x => x.Value).ToList();

         if ((canOpenMessage.CanId == (CanOpenTransmission.ClientCobId + 127)) || (canOpenMessage.Byte0 == 0x80))
         {
            return new EtherCatMailboxDatagram(DeviceAddress, new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectRequest, bytes));
         }
         if (canOpenMessage.CanId == CanOpenTransmission.ServerCobId + 127)
         {
            return new EtherCatMailboxDatagram(DeviceAddress, new CanOpenOverEtherCatDatagram(CanOpenOverEtherCatTelegramType.ServiceDataObjectResponse, bytes));
         }
         return null;
      }

      /// <summary>
      /// Only mailbox datagrams whose protocol type is CanOpenOverEtherCat and whose telegram is an
      /// SDO request or response produce a message; everything else yields null.
      /// </summary>
      protected override CanOpenMessage Convert(IEtherCatDatagram etherCatDatagram)
      {
         var etherCatMailboxDatagram = etherCatDatagram as EtherCatMailboxDatagram;
         if ((etherCatMailboxDatagram != null) && (etherCatMailboxDatagram.Header.Type == EtherCatMailboxProtocolType.CanOpenOverEtherCat))
         {
            var canOpenOverEtherCatDatagram = etherCatMailboxDatagram.Datagram as CanOpenOverEtherCatDatagram;
            if (canOpenOverEtherCatDatagram != null)
            {
               // Starts at 127 and adds the COB-ID chosen by the telegram type, matching the
               // plus-127 IDs used in IsTransmissionStart and the outgoing Convert.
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
                  return null;
               }

               var bytes = new List<byte?>(canOpenOverEtherCatDatagram.CanOpenMessageBytes.Select(x => (byte?)x));
               // Missing bytes are padded with null rather than zero, so converting back drops
               // them again. A 10-byte payload gives eight fixed bytes plus 2 AdditionalBytes,
               // while a 5-byte payload gives three null bytes and null AdditionalBytes.
               while (bytes.Count < 8)
               {
                  bytes.Add(null);
               }
               return new CanOpenMessage(canId, bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7])
               {
                  AdditionalBytes = bytes.Count > 8 ? bytes.Skip(8).ToList() : null
               };
            }
         }

         return null;
      }

      #endregion

      #region Transmission Methods

      /// <summary>
      /// Datagrams addressed to another device are ignored. A datagram is logged only when the
      /// wrapped transmission accepts it.
      /// </summary>
      public override bool ProcessMessage(IEtherCatDatagram datagram)
      {
         if ((datagram != null) && (datagram is EtherCatMailboxDatagram) && ((datagram as EtherCatMailboxDatagram).Header.DeviceAddress == DeviceAddress))
         {
            var canOpenMessage = Convert(datagram);
            if (canOpenMessage != null)
            {
               if (CanOpenTransmission.ProcessMessage(canOpenMessage))
               {
                  AddReceivedMessageToLog(datagram as EtherCatMailboxDatagram);
                  return true;
               }
               // A rejected message with Byte0 0x80 is offered a second time with the server CAN
               // ID. Its CanId is changed in place on the converted message, so it is tried under
               // both IDs.
               if (canOpenMessage.Byte0 == 0x80)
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

      /// <summary>
      /// Timeout handling is delegated entirely to the wrapped transmission; no mailbox-level state
      /// is involved.
      /// </summary>
      public override bool HandleTimeOut()
      {
         return CanOpenTransmission.HandleTimeOut();
      }

      #endregion
   }
}
