/*
 * EtherCAT counterpart of the CANopen transmission that sends frames through a callback, consumes
 * datagrams and exposes its mailbox size.
 */
using System;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public interface IEtherCatTransmission : IFieldBusTransmission
    {
        int MailBoxSize { get; }

        void SendMessages(Action<EtherCatFrame> sendAction);

        bool ProcessMessage(IEtherCatDatagram datagram); 
    }
}
