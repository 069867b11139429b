/*
 * Contract for exchanging EtherCAT frames with an IP endpoint over a socket, with observable state
 * and a read-only collection of received frames. Start and Stop move State through its lifecycle,
 * and Send and Receive carry frames in each direction.
 */
using System.Net.Sockets;
using System.ComponentModel;
using System.Net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace Valrolor.FieldBusCommunication.EtherCat
{
    public interface IEtherCatOverEthernetInterface : INotifyPropertyChanged


    {
        EtherCatOverEthernetInterfaceState State { get; }

        IPEndPoint IPEndPoint { get; }

        ProtocolType ProtocolType { get; }

        ReadOnlyObservableCollection<EtherCatFrame> ReceivedEtherCatFrames { get; }

        void Start();
        void Stop();

        void Send(EtherCatFrame etherCatFrame);
        IList<EtherCatFrame> Receive();
    }
}
