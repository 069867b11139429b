/*
 * Gathers the fieldbus interfaces and their devices, exposes an overall communication state, and
 * starts or stops communication.
 */
using Valrolor.Common;
using System;

namespace Valrolor.FieldBusCommunication
{
    public interface IFieldBusInterfaceProvider
    {
        CommunicationState CommunicationState { get; }

        IDataCollection<IFieldBusDevice> FieldBusDevices { get; }

        IDataCollection<IFieldBusInterface> FieldBusInterfaces { get; }

        void StartCommunication(Action exitAction = null);

        void StopCommunication(Action exitAction = null);
    }
}
