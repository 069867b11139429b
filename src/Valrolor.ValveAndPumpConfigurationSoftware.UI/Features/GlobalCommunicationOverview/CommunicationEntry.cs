/*
 * Records one field bus transmission together with the interface that carried it and the local
 * time at which the record was created.
 */
using System;

using Valrolor.FieldBusCommunication;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    public class CommunicationEntry
    {
        public CommunicationEntry(IFieldBusInterface fieldBusInterface, IFieldBusTransmission fieldBusTransmission)
        {
            // DateTime.Now is local time taken when the entry is constructed, so it is the moment
            // of recording, not a value read from the transmission.
            TimeStamp = DateTime.Now;
            FieldBusInterface = fieldBusInterface;
            FieldBusTransmission = fieldBusTransmission;
        }

        public DateTime TimeStamp { get; }
        public IFieldBusInterface FieldBusInterface { get; }
        public IFieldBusTransmission FieldBusTransmission { get; }
    }
}
