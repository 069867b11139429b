/*
 * Contract for a CANopen transmission that hands its outgoing messages to a supplied send callback
 * and consumes incoming messages one at a time.
 */
using Valrolor.FieldBusCommunication.CanOpen;
using System;
using System.Runtime.CompilerServices;

namespace Valrolor.FieldBusCommunication.CanOpen
{
    public interface ICanOpenTransmission : IFieldBusTransmission
    {
        byte? InvolvedNodeId { get; }

        void SendMessages(Action<CanOpenMessage> sendAction);

        bool ProcessMessage(CanOpenMessage message);

        void AddToDeveloperMessages(int deviceAddress);
    }
}
