/*
 * Builds and recognises six-byte time stamp messages on a producer CAN id. The public constructor
 * normalises the caller's bytes and queues one outgoing message, and SendMessages marks the
 * transmission complete straight after sending. IsTransmissionStart checks an incoming message
 * and, if it fits, builds an already complete transmission through the private constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class TimeStampObjectWriteTransmission : CanOpenTransmission
    {
        public TimeStampObjectWriteTransmission(IEnumerable<byte> timeStamp, ushort producerCobId = 0x100, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Null input is treated as an empty list. The six appended zeros followed by Take(6)
            // zero-fill short input on the right and truncate long input, so {01, 02} becomes 01
            // 02 00 00 00 00.
            TimeStamp = timeStamp != null ? timeStamp.ToList() : new List<byte>();
            TimeStamp.AddRange(new List<byte> { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, });
            TimeStamp = TimeStamp.Take(6).ToList();
            ProducerCobId = producerCobId;
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = ProducerCobId,
                Byte0 = TimeStamp.First(),
                Byte1 = TimeStamp.Skip(1).First(),
                Byte2 = TimeStamp.Skip(2).First(),
                Byte3 = TimeStamp.Skip(3).First(),
                Byte4 = TimeStamp.Skip(4).First(),
                Byte5 = TimeStamp.Skip(5).First(),
                Description = string.Format("Time Stamp Object Write (time stamp: {0:dd MMMM yyyy - HH:mm:ss.fff})", convertToDateTime(TimeStamp))
            });
        }

        private TimeStampObjectWriteTransmission(CanOpenMessage message)
            : base(null)
        {
            // Only logs the message. IsTransmissionStart sets the time stamp, COB-ID and
            // completion through its object initializer.
            AddReceivedMessageToLog(message);
        }

        public List<byte> TimeStamp { get; private set; }

        public ushort ProducerCobId { get; private set; }

        public static bool IsTransmissionStart(CanOpenMessage message, out TimeStampObjectWriteTransmission transmission, ushort producerCobId = 0x100)
        {
            // A match needs the exact COB-ID, all six data bytes present, and a message that is
            // not a remote transmission request.
            if (message == null
                || message.CanId != producerCobId
                || !message.Byte0.HasValue
                || !message.Byte1.HasValue
                || !message.Byte2.HasValue
                || !message.Byte3.HasValue
                || !message.Byte4.HasValue
                || !message.Byte5.HasValue
                || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            transmission = new TimeStampObjectWriteTransmission(message)
            {
                IsSelfInitiated = false,
                TimeStamp = new List<byte>
                {
                    message.Byte0.Value,
                    message.Byte1.Value,
                    message.Byte2.Value,
                    message.Byte3.Value,
                    message.Byte4.Value,
                    message.Byte5.Value
                },
                ProducerCobId = producerCobId,
                IsComplete = true
            };

            // The caller's message object gets its description rewritten, for example "Time Stamp
            // Object Write (time stamp: 01 02 00 00 00 00)".
            message.Description = string.Format("Time Stamp Object Write (time stamp: {0})", string.Join(" ", transmission.TimeStamp.Select(x => string.Format("{0:X2}", x))));

            return true;
        }

        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            
            // Completion is set as soon as the base class has sent, so nothing further is awaited.
            IsComplete = true;
        }

        private static DateTime convertToDateTime(IList<byte> bytes)
        {
            // Two leading zeros bring the six bytes up to the eight that ToUInt64 needs.
            var paddedBytesCollection = bytes.ToList();
            while (paddedBytesCollection.Count < 8)
            {
                paddedBytesCollection.Insert(0, 0);
            }

            // After Reverse, BitConverter on a little-endian machine makes bytes[0] the most
            // significant byte of a 48-bit value.
            var days = BitConverter.ToUInt64(paddedBytesCollection.Take(8).Reverse().ToArray(), 0);
            // Bits 20 to 47 become milliseconds and bits 0 to 19 become days. For bytes 00 00 00
            // 00 00 05 the value is 5, which gives 0 ms and 5 days, so the date is 6 January 1984.
            var milliseconds = (days & 0xFFFFFFF00000) >> 20;
            var netDays = days & 0xFFFFF;
            
            var dateTime =
                new DateTime(1984, 1, 1, 0, 0, 0)
                .AddMilliseconds(milliseconds)
                .AddDays(netDays);

            return dateTime;
        }
    }
}
