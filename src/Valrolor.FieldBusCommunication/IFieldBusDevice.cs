/*
 * A fieldbus device identified by its address, tied to its interface, that records its initial and
 * last transmissions and the time of its last contact.
 */
using System;

namespace Valrolor.FieldBusCommunication
{
    public interface IFieldBusDevice
    {
        int Address { get; }

        DateTime LastCommunicationTimeStamp { get; set; }

        IFieldBusInterface FieldBusInterface { get; }

        IFieldBusTransmission InitialTransmission { get; }

        IFieldBusTransmission LastTransmission { get; }
    }
}
