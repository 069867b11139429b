using System;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// A SDO End Transmission.
    /// </summary>
    public class ServiceDataObjectBlockDownloadEndTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Client side of the end of an SDO block download. It sends the end request and then waits
        /// for the server's end response or an abort.
        /// </summary>
        public ServiceDataObjectBlockDownloadEndTransmission(byte serverNodeId, byte numberOfBytesNotContainingData, ushort checkSum, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId, Action<ICanOpenTransmission> completeAction = null) :
            base(completeAction)
        {
            ServerNodeId = serverNodeId;
            // The count of unused bytes is capped at 7 because it has to fit the three bits at
            // positions 2..4 of Byte0.
            NumberOfBytesNotContainingData = (byte)Math.Min((byte)7, numberOfBytesNotContainingData);
            CheckSum = checkSum;
            ServerCobId = serverCobId;
            ClientCobId = clientCobId;
            OwnCobId = clientCobId;

            byte numberOfBytesNotContainingDataPart = NumberOfBytesNotContainingData;
            var checkSumArray = BitConverter.GetBytes(CheckSum);

            AddPendingSendMessage(new CanOpenMessage()
            {
                CanId = (ushort)(ClientCobId + ServerNodeId),
                Byte0 = (byte)(0xC0 + (numberOfBytesNotContainingDataPart << 2) + 0x01),
                Byte1 = checkSumArray.First(),
                Byte2 = checkSumArray.Skip(1).First(),
                Byte3 = (byte)0,
                Byte4 = (byte)0,
                Byte5 = (byte)0,
                Byte6 = (byte)0,
                Byte7 = (byte)0,
                Description = string.Format("                   End       1/2 (non data bytes: {0}, check sum: {1})", numberOfBytesNotContainingDataPart, checkSum)
            });
        }

        /// <summary>
        /// Add an already sent or received message to the list of messages.
        /// </summary>
        /// <param name="message">The already sent or receive message.</param>
        private ServiceDataObjectBlockDownloadEndTransmission(CanOpenMessage message) :
            base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Gets the uploading server node id.
        /// </summary>
        public byte ServerNodeId { get; private set; }

        /// <summary>
        /// Gets the number of bytes in this block that do not contain data.
        /// </summary>
        public byte NumberOfBytesNotContainingData { get; private set; }

        /// <summary>
        /// Gets the transmitted check sum.
        /// </summary>
        public ushort CheckSum { get; private set; }

        /// <summary>
        /// Gets or sets the received abort code.
        /// </summary>
        public ServiceDataObjectAbortCode AbortCode { get; private set; }

        /// <summary>
        /// Gets the server cob id of the first transmitted SDO.
        /// </summary>
        public ushort ServerCobId { get; private set; }

        /// <summary>
        /// Gets the client cob id, used to filter responses of NMT commands.
        /// </summary>
        public ushort ClientCobId { get; private set; }

        /// <summary>
        /// Gets the cob id used in this transmission in the case it is aborted by this host.
        /// </summary>
        internal ushort OwnCobId { get; private set; }

        /// <summary>
        /// Set when the last message this side still has to send has been queued. Completion then
        /// follows once those messages go out, and no reply is awaited.
        /// </summary>
        private bool IsCompleteAfterSend { get; set; }

        #region ICanOpenTransmission Members

        /// <summary>
        /// Gets the uploading/downloading server node id.
        /// </summary>
        public override byte? InvolvedNodeId
        {
            get { return ServerNodeId; }
        }

        /// <summary>
        /// Checks if the message is a valid transmission.
        /// </summary>
        /// <returns><c>true</c> if the message is a valid transmission and returns the transmission, otherwise <c>false</c> and transmission is <c>null</c>.</returns>
        /// <param name="serverCobId">The CanId of the server of these messages.</param>
        /// <param name="clientCobId">The CanId of the client.</param>
        public static bool IsTransmissionStart(CanOpenMessage message, out ServiceDataObjectBlockDownloadEndTransmission transmission, ushort serverCobId = CanOpenConstants.SdoServerCobId, ushort clientCobId = CanOpenConstants.SdoClientCobId)
        {
            if (message == null || message.Byte0 == null || message.Byte1 == null || message.Byte2 == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            // A received end request comes from the client, so the node id is taken relative to
            // the client COB id.
            int nid = message.CanId - clientCobId;
            if (nid < 1 || nid > 127)
            {
                transmission = null;
                return false;
            }

            int? ccs = (message.Byte0.Value & 0xE0) >> 5;
            int? n = (message.Byte0.Value & 0x1c) >> 2;
            int? cs = (message.Byte0.Value & 0x01);

            // Only specifier 6 with the end flag set is an end request. The n value is kept as
            // received, without the cap of 7 that the sending constructor applies.
            if (ccs != 6 || cs != 1)
            {
                transmission = null;
                return false;
            }

            // The checksum is read low byte first, the same order in which the constructor writes
            // it.
            ushort checkSum = BitConverter.ToUInt16(new byte[] { message.Byte1.Value, message.Byte2.Value }, 0);

            transmission = new ServiceDataObjectBlockDownloadEndTransmission(message)
            {
                IsSelfInitiated = false,
                ServerNodeId = (byte)nid,
                NumberOfBytesNotContainingData = (byte)n,
                CheckSum = checkSum,
                ServerCobId = serverCobId,
                ClientCobId = clientCobId,
                OwnCobId = serverCobId,
            };

            message.Description = string.Format("                   End       1/2 (non data bytes: {0}, check sum: {1})", n, checkSum);
            return true;
        }

        #endregion

        /// <summary>
        /// Server side: queues the end response 0xA1 (specifier 5, end subcommand 1). The
        /// transmission completes once that response has been sent.
        /// </summary>
        public void HandleTransmission()
        {
           AddPendingSendMessage(new CanOpenMessage()
            {
                CanId = (ushort)(ServerCobId + ServerNodeId),
                Byte0 = (byte)0xA1,
                Byte1 = (byte)0,
                Byte2 = (byte)0,
                Byte3 = (byte)0,
                Byte4 = (byte)0,
                Byte5 = (byte)0,
                Byte6 = (byte)0,
                Byte7 = (byte)0,
                Description = string.Format("                             2/2")
            });

            IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Sends a abort transmission and terminate this transmission.
        /// </summary>
        /// <param name="index">Index of the SDO/OD this transmission is for.</param>
        /// <param name="subIndex">Subindex of the SDO/OD this transmission is for.</param>
        /// <param name="abortCode">The abort code to send.</param>
        public void AbortTransmission(ushort index, byte subIndex, ServiceDataObjectAbortCode abortCode)
        {
            AbortCode = abortCode;

            // The abort frame is not sent directly. Its messages are queued on this transmission
            // so that they go out through SendMessages.
            new ServiceDataObjectAbortTransmission(ServerNodeId, index, subIndex, AbortCode, OwnCobId)
                .SendMessages(x => AddPendingSendMessage(x));
            // After an abort nothing more is awaited, so sending it finishes the transmission.
            IsCompleteAfterSend = true;
        }

        /// <summary>
        /// Updates an existing transmission with information from a received CAN message.
        /// </summary>
        /// <returns><c>true</c> if CAN message was relevant for this transmission, otherwise <c>false</c>.</returns>
        /// <param name="message">The received CAN message.</param>
        public override bool ProcessMessage(CanOpenMessage message)
        {
            // Once the transmission is complete, every later frame is ignored. This also happens
            // after a received abort.
            if (IsComplete || message == null || message.Byte0 == null || message.IsRemoteTransmissionRequest)
            {
                return false;
            }

            ServiceDataObjectAbortTransmission abortTransmission;
            // The abort check comes before the IsCompleteAfterSend check, so an abort from the
            // server is still taken even when a send is pending, and anything queued is dropped.
            if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out abortTransmission, ServerCobId) && abortTransmission != null && abortTransmission.NodeId == ServerNodeId)
            {
                ClearPendingSendMessages();
                IsComplete = true;
                IsCompleteAfterSend = false;
                AbortCode = abortTransmission.AbortCode;
                AddReceivedMessageToLog(message);
                return true;
            }

            // Once the last message has been queued, no further reply is expected, and other
            // frames are left for other transmissions.
            if (IsCompleteAfterSend)
                return false;

            // The end response must come from ServerCobId + ServerNodeId. Frames from any other
            // node or service are ignored.
            if (message.CanId - ServerCobId != ServerNodeId)
            {
                return false;
            }

            // The server's end response has specifier 5 and subcommand 1 in the low two bits, e.g.
            // 0xA1.
            int? scs = (message.Byte0 & 0xE0) >> 5;
            int? nn = message.Byte0 & 0x03;

            if (scs != 5 || nn != 1)
            {
                return false;
            }

            IsComplete = true;
            AddReceivedMessageToLog(message);
            message.Description = string.Format("                             2/2");
            return true;
        }

        /// <summary>
        /// Completion is set here only when this side sent the last message. Otherwise it waits for
        /// ProcessMessage to see the reply.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            if (IsCompleteAfterSend)
                IsComplete = true;
        }
    }
}
