using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// A NMT Node Guarding transmission.
    /// </summary>
    public class NetworkManagementNodeGuardingTransmission : CanOpenTransmission
    {
        /// <summary>
        /// Builds the single one-byte node guarding reply that a slave sends in answer to a
        /// guarding request.
        /// </summary>
        public NetworkManagementNodeGuardingTransmission(byte slaveNodeId, NetworkManagementSlaveState slaveState, bool toggleBitSet, ushort slaveCobId = 0x700, Action<ICanOpenTransmission> completeAction = null) :
            base(completeAction)
        {
            // Only node ids 1..127 are accepted, so the CAN id below is always SlaveCobId +
            // 1..127.
            if (slaveNodeId < 1 || slaveNodeId > 127)
            {
                throw new ArgumentException("Invalid slave node id. Must be in the range of 1..127", "slaveNodeId");
            }

            SlaveNodeId = slaveNodeId;
            SlaveState = slaveState;
            ToggleBitSet = toggleBitSet;
            SlaveCobId = slaveCobId;

            // Bit 7 carries the toggle bit and bits 0..6 carry the state, e.g. toggle set with
            // state 0x05 gives 0x80 + 0x05 = 0x85.
            int tbsPart = ToggleBitSet ? 0x01 << 7 : 0x00;
            // Masking keeps a state value above 0x7F from spilling into the toggle bit.
            int slaveStatePart = (byte)slaveState & 0x7F;
            byte data = (byte)(tbsPart + slaveStatePart);

            // Only Byte0 is set and padding is turned off, so the frame stays one data byte long.
            AddPendingSendMessage(new CanOpenMessage()
            {
                CanId = (ushort)(SlaveNodeId + SlaveCobId),
                Byte0 = data,
                FillCanMessagesTo8Bytes = false,
                Description = string.Format("NMT Node Guarding Transmission (slave node id: {0}, slave state: {1}, toggle bit set: {2})", slaveNodeId, slaveState, toggleBitSet)
            });
        }

        /// <summary>
        /// Add an already sent or received message to the list of messages.
        /// </summary>
        /// <param name="message">The already sent or receive message.</param>
        private NetworkManagementNodeGuardingTransmission(CanOpenMessage message) :
            base(null)
        {
            AddReceivedMessageToLog(message);
        }

        /// <summary>
        /// Gets the node id of the slave.
        /// </summary>
        public byte SlaveNodeId { get; private set; }

        /// <summary>
        /// Gets the state of the slave.
        /// </summary>
        public NetworkManagementSlaveState SlaveState { get; private set; }

        /// <summary>
        /// Gets the value of the toggle bit (alternates each request, always 0 in first reply).
        /// </summary>
        public bool ToggleBitSet { get; private set; }

        /// <summary>
        /// Gets the cob id of the slave.
        /// </summary>
        public ushort SlaveCobId { get; private set; }

        #region ICanOpenTransmission Members

        /// <summary>
        /// Gets the node id of the slave.
        /// </summary>
        public override byte? InvolvedNodeId
        {
            get { return SlaveNodeId; }
        }

        /// <summary>
        /// Checks if the message is a valid transmission.
        /// </summary>
        /// <returns><c>true</c> if the message is a valid transmission and returns the transmission, otherwise <c>false</c> and transmission is <c>null</c>.</returns>
        /// <param name="slaveCobId">The CanId of the producer of these messages.</param>
        public static bool IsTransmissionStart(CanOpenMessage message, out NetworkManagementNodeGuardingTransmission transmission, ushort slaveCobId = 0x700)
        {
            // A guarding reply needs at least Byte0 and must not be a remote request, because the
            // request itself is sent as RTR on the same id.
            if (message == null || !message.Byte0.HasValue || message.IsRemoteTransmissionRequest)
            {
                transmission = null;
                return false;
            }

            // The node id is found by subtracting the base COB id, e.g. CanId 0x705 with base
            // 0x700 gives node 5.
            int scid = message.CanId - slaveCobId;
            if (scid < 1 || scid > 127)
            {
                transmission = null;
                return false;
            }

            int? tbs = (message.Byte0 & 0x80) >> 7;

            NetworkManagementSlaveState slaveState;
            int rawState = (byte)message.Byte0 & 0x7F;
            // Only the three raw states listed here are recognised, and any other value rejects
            // the frame instead of mapping to a default state.
            switch (rawState)
            {
                case 0x04:
                {
                    slaveState = NetworkManagementSlaveState.Stopped;
                    break;
                }
                case 0x05:
                {
                    slaveState = NetworkManagementSlaveState.Operational;
                    break;
                }
                case 0x7F:
                {
                    slaveState = NetworkManagementSlaveState.PreOperational;
                    break;
                }
                default:
                {
                    transmission = null;
                    return false;
                }
            }

            // A received reply is final on arrival, so it is marked complete and not
            // self-initiated.
            transmission = new NetworkManagementNodeGuardingTransmission(message)
            {
                IsSelfInitiated = false,
                SlaveNodeId = (byte)scid,
                SlaveState = slaveState,
                ToggleBitSet = tbs == 1,
                SlaveCobId = slaveCobId,
                IsComplete = true
            };

            message.Description = string.Format("NMT Node Guarding Transmission (slave node id: {0}, slave state: {1}, toggle bit set: {2})", transmission.SlaveNodeId, transmission.SlaveState, transmission.ToggleBitSet);
            return true;
        }

        #endregion

        /// <summary>
        /// A sent reply expects no answer, so it is complete as soon as its messages go out.
        /// </summary>
        public override void SendMessages(Action<CanOpenMessage> sendAction)
        {
            base.SendMessages(sendAction);
            IsComplete = true;
        }
    }
}
