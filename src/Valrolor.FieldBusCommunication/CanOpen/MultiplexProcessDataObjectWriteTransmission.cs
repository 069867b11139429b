/*
 * Builds and parses single multiplexed PDO write frames. The public constructor checks the
 * producer node id, normalises the process data to four bytes and queues one frame on
 * ProducerCobId plus the node id; SendMessages marks that instance complete. IsTransmissionStart
 * decodes a received eight-byte frame into an instance that is already complete, so neither
 * direction waits for a reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public class MultiplexProcessDataObjectWriteTransmission : CanOpenTransmission
    {
        public MultiplexProcessDataObjectWriteTransmission(byte producerNodeId, MultiplexProcessDataObjectAddressType addressType, byte address, UInt16 index, byte subIndex, IEnumerable<byte> processData, UInt16 producerCobId, Action<ICanOpenTransmission> completeAction = null)
            : base(completeAction)
        {
            // Node ids outside 1..127 throw before anything is queued. Parsing applies the same
            // range, and there CanId minus producerCobId must fall within it.
            if ((producerNodeId < 1) || (producerNodeId > 127))
            {
                throw new ArgumentException("Invalid producer node id. Must be in the range of 1..127", nameof(producerNodeId));
            }

            ProducerNodeId = producerNodeId;
            AddressType = addressType;
            Address = address;
            Index = index;
            SubIndex = subIndex;
            // The data is copied into a new list, padded with four zeros and cut to four bytes.
            // For example, { 0xAA, 0xBB } becomes AA BB 00 00, six bytes keep only the first four,
            // and null becomes 00 00 00 00.
            ProcessData = processData?.ToList() ?? new List<byte>();
            ProcessData.AddRange(new List<byte>() { 0, 0, 0, 0 });
            ProcessData = ProcessData.Take(4).ToList();
            ProducerCobId = producerCobId;

            // Bit 7 of Byte0 is set for any address type other than SourceAddressing; the low seven bits
            // carry the address, so an address of 0x85 is sent as 0x05.
            byte isRemote = ((AddressType != MultiplexProcessDataObjectAddressType.SourceAddressing) ? (byte)1 : (byte)0);
            byte nodeIdOrGroupId = (byte)((Address & 0x7f));
            // The index goes into Byte1 and Byte2 in BitConverter order, so on little-endian
            // hardware 0x2000 is sent as 00 20. The sub index follows in Byte3, and the data fills
            // Byte4 to Byte7.
            var indexByteList = BitConverter.GetBytes(Index);

            // CanId is the node id added to ProducerCobId; for example, node 5 with 0x380 gives
            // 0x385.
            AddPendingSendMessage(new CanOpenMessage
            {
                CanId = (UInt16)(ProducerNodeId + ProducerCobId),
                Byte0 = (byte)((isRemote << 7) + nodeIdOrGroupId),
                Byte1 = indexByteList.First(),
                Byte2 = indexByteList.Skip(1).First(),
                Byte3 = SubIndex,
                Byte4 = ProcessData.First(),
                Byte5 = ProcessData.Skip(1).First(),
                Byte6 = ProcessData.Skip(2).First(),
                Byte7 = ProcessData.Skip(3).First(),
                Description = $"MPDO Write Transmission (producer node id: {producerNodeId}, address type: {addressType}, address: {address}, index: {index}, sub index: {subIndex}, process data: {String.Join(" ", ProcessData.Select(x => $"{x:X2}"))})",
            });
        }

        private MultiplexProcessDataObjectWriteTransmission(CanOpenMessage message)
            : base(null)
        {
            AddReceivedMessageToLog(message);
        }

        public byte ProducerNodeId { get; private set; }

        public MultiplexProcessDataObjectAddressType AddressType { get; private set; }

        public byte Address { get; private set; }

        public UInt16 Index { get; private set; }

        public byte SubIndex { get; private set; }

        public List<byte> ProcessData { get; private set; }

        public UInt16 ProducerCobId { get; private set; }

        public override byte? InvolvedNodeId => ProducerNodeId;

        /// <summary>
        /// Accepts only a frame with all eight data bytes and no remote request. The node id comes
        /// from subtraction: with producerCobId 0x380, a CanId of 0x385 gives node 5, while 0x380
        /// (node 0) and 0x400 (node 128) are rejected. Any set bit 7 in Byte0 decodes as
        /// DestinationAddressing, and the low seven bits become Address.
        /// </summary>
        public static bool IsTransmissionStart(CanOpenMessage message, out MultiplexProcessDataObjectWriteTransmission transmission, UInt16 producerCobId)
        {
            if ((message != null) && (message.IsRemoteTransmissionRequest == false) && (message.Byte0 != null) && (message.Byte1 != null) && (message.Byte2 != null) && (message.Byte3 != null) && (message.Byte4 != null) && (message.Byte5 != null) && (message.Byte6 != null) && (message.Byte7 != null))
            {
                int producerNodeId = message.CanId - producerCobId;
                if ((producerNodeId < 1) || (producerNodeId > 127))
                {
                    transmission = null;
                    return false;
                }

                int isRemote = (message.Byte0.Value & 0x80) >> 7;
                int addressOrGroupId = (message.Byte0.Value & 0x7f);
                transmission = new MultiplexProcessDataObjectWriteTransmission(message)
                {
                    IsSelfInitiated = false,
                    ProducerNodeId = (byte)producerNodeId,
                    AddressType = isRemote == 0 ? MultiplexProcessDataObjectAddressType.SourceAddressing : MultiplexProcessDataObjectAddressType.DestinationAddressing,
                    Address = (byte)addressOrGroupId,
                };

                byte[] indexByteList = new byte[2];
                indexByteList[0] = message.Byte1.Value;
                indexByteList[1] = message.Byte2.Value;
                transmission.Index = BitConverter.ToUInt16(indexByteList, 0);
                transmission.SubIndex = message.Byte3.Value;
                transmission.ProcessData = new List<byte>
                {
                    message.Byte4.Value,
                    message.Byte5.Value,
                    message.Byte6.Value,
                    message.Byte7.Value,
                };
                transmission.ProducerCobId = producerCobId;

                // A received write is a single frame, so the instance is complete as soon as it is
                // parsed.
                transmission.IsComplete = true;

                message.Description = $"MPDO Write Transmission (producer node id: {transmission.ProducerNodeId}, address type: {transmission.AddressType}, address: {transmission.Address}, index: {transmission.Index}, sub index: {transmission.SubIndex}, process data: {String.Join(" ", transmission.ProcessData.Select(x => $"{x:X2}"))})";
                return true;
            }

            transmission = null;
            return false;
        }

        /// <summary>
        /// No reply is awaited, so IsComplete is set right after the base send.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);

            IsComplete = true;
        }
    }
}
