using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// A PDO Write transmission.
    /// </summary>
    public class ProcessDataObjectWriteTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Builds a single eight-byte PDO frame from the given data.
        /// </summary>
        public ProcessDataObjectWriteTransmission(byte producerNodeId, IEnumerable<byte> processData, ushort producerCobId, Action<ICanOpenTransmission> completeAction = null) :
            base(completeAction)
        {
            if (producerNodeId < 1 || producerNodeId > 127)
            {
                throw new ArgumentException("Invalid producer node id. Must be in the range of 1..127", "producerNodeId");
            }

            ProducerNodeId = producerNodeId;
            // A null input counts as empty data, which produces a frame of eight zero bytes.
            ProcessData = processData != null ? processData.ToList() : new List<byte>();
            // Eight zeros are appended and the list is then cut to 8. Input shorter than 8 bytes
            // is zero-padded, and longer input is truncated, e.g. {1,2,3} becomes 01 02 03 00 00
            // 00 00 00.
            ProcessData.AddRange(new List<byte>(){0,0,0,0,0,0,0,0});
            ProcessData = ProcessData.Take(8).ToList();
            ProducerCobId = producerCobId;

            // ProcessData holds exactly 8 entries here, so every Skip(n).First() call is safe.
            AddPendingSendMessage(new CanOpenMessage()
            {
                CanId = (ushort)(ProducerNodeId+ ProducerCobId),
                Byte0 = ProcessData.First(),
                Byte1 = ProcessData.Skip(1).First(),
                Byte2 = ProcessData.Skip(2).First(),
                Byte3 = ProcessData.Skip(3).First(),
                Byte4 = ProcessData.Skip(4).First(),
                Byte5 = ProcessData.Skip(5).First(),
                Byte6 = ProcessData.Skip(6).First(),
                Byte7 = ProcessData.Skip(7).First(),

                Description = string.Format("PDO Write Transmission (producer node id: {0}, process data: {1})", producerNodeId, string.Join(" ", ProcessData.Select(x => string.Format("{0:X2}", x))))
            });
        }

        /// <summary>
        /// Add an already sent or received message to the list of messages.
        /// </summary>
        /// <param name="message">The already sent or receive message.</param>
        private ProcessDataObjectWriteTransmission(CanOpenMessage message) :
            base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Gets the PDO Producer node id.
        /// </summary>
        public byte ProducerNodeId { get; private set; }

        /// <summary>
        /// Gets the process data.
        /// </summary>
        public List<byte> ProcessData { get; private set; }

        /// <summary>
        /// Gets the PDO Producer cob id of the first transmitted PDO.
        /// </summary>
        public ushort ProducerCobId { get; private set; }

        #region ICanOpenTransmission Members

        /// <summary>
        /// Gets the PDO Producer node id.
        /// </summary>
        public override byte? InvolvedNodeId
        {
            get { return ProducerNodeId; }
        }

        /// <summary>
        /// Checks if the message is a valid transmission.
        /// </summary>
        /// <returns><c>true</c> if the message is a valid transmission and returns the transmission, otherwise <c>false</c> and transmission is <c>null</c>.</returns>
        /// <param name="producerCobId">The CanId of the producer of these messages.</param>
        public static bool IsTransmissionStart(CanOpenMessage message, out ProcessDataObjectWriteTransmission transmission, ushort producerCobId)
        {
            // Any non-RTR frame in the id range counts as a PDO, so callers should test for more
            // specific transmission types before this one.
            if (message == null || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            int pnid = message.CanId - producerCobId;
            if (pnid < 1 || pnid > 127)
            {
                transmission = null;
                return false;
            }

            // Missing data bytes are read as 0, so a received frame always gives exactly 8 process
            // data bytes, just as the sending side does.
            transmission = new ProcessDataObjectWriteTransmission(message)
            {
                IsSelfInitiated = false,
                ProducerNodeId = (byte)pnid,
                ProcessData = new List<byte>(){ message.Byte0.GetValueOrDefault(), message.Byte1.GetValueOrDefault(), message.Byte2.GetValueOrDefault(), message.Byte3.GetValueOrDefault(),
                    message.Byte4.GetValueOrDefault(), message.Byte5.GetValueOrDefault(), message.Byte6.GetValueOrDefault(), message.Byte7.GetValueOrDefault()
                },
                ProducerCobId = producerCobId,
                IsComplete = true
            };

            message.Description = string.Format("PDO Write Transmission (producer node id: {0}, process data: {1})", transmission.ProducerNodeId, string.Join(" ", transmission.ProcessData.Select(x => string.Format("{0:X2}", x))));
            return true;
        }

        #endregion

        /// <summary>
        /// A PDO write expects no reply, so it is complete once it has been sent.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            IsComplete = true;
        }
    }
}
