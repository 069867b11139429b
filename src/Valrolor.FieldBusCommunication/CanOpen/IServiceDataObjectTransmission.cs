/*
 * Adds the data of a CANopen service data object exchange to the transmission contract: the server
 * node, the object index and subindex, the payload bytes, the transfer type, both COB-IDs and the
 * abort state set through AbortTransmission.
 */
using System.Collections.Generic;
using System;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public interface IServiceDataObjectTransmission : ICanOpenTransmission
    {
        byte ServerNodeId { get; }
        UInt16 Index { get; }
        byte SubIndex { get; }
        List<byte> Data { get; }
        ServiceDataObjectAbortCode AbortCode { get; }
        bool IsAbortError { get; }

        ServiceDataObjectTransferType TransferType { get; }

        bool IndicateDataSize { get; }

        UInt16 ServerCobId { get;  }

        UInt16 ClientCobId { get; }

        void AbortTransmission(ServiceDataObjectAbortCode abortCode);
    }
}
