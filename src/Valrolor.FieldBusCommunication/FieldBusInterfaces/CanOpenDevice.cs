/*
 * Represents a CANopen node whose id must lie between 1 and 127. It stores the first and most
 * recent transmission, set from inside the assembly, and hands both to the base class through the
 * two overrides.
 */
using System;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
    public class CanOpenDevice : FieldBusDevice
    {
        public CanOpenDevice(byte nodeId, CanOpenInterface canOpenInterface)
            : base(nodeId, canOpenInterface)
        {
            // The base constructor has already run with the id before this check throws, so an id
            // of 0 or 128 fails here.
            if (nodeId < 1 || nodeId > 127)
            {
                throw new ArgumentException("Invalid node id. Must be in the range of 1..127", "nodeId");
            }
            NodeId = nodeId;
        }

        public byte NodeId { get; private set; }

        public ICanOpenTransmission InitialTransmission { get; internal set; }

        public ICanOpenTransmission LastTransmission { get; internal set; }

        internal int? SerialNumber { get; set; }

        protected override IFieldBusTransmission GetInitialTransmission()
        {
            return InitialTransmission;
        }

        protected override IFieldBusTransmission GetLastTransmission()
        {
            return LastTransmission;
        }

        public override string ToString()
        {
            return string.Format("CanOpenDevice (Node id: {0})", NodeId);
        }
    }
}
