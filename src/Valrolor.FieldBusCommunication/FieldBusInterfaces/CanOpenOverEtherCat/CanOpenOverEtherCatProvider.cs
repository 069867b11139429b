/*
 * Builds and tracks the CANopen-over-EtherCAT interfaces from stored configuration items. Starting
 * reads every CanOpenOverEtherCatInterfaceConfigurationItem and adds a TCP or UDP client interface
 * for it. The add methods reject a null endpoint or an endpoint and protocol pair already present,
 * and take the interface's IsActive from the stored item. Stopping writes each interface's
 * IsActive back to its item before removing all interfaces, and Remove deletes the stored item as
 * well as the interface.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Valrolor.Common;
using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication.EtherCat;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    public class CanOpenOverEtherCatProvider : FieldBusInterfaceProvider
    {
        /// <summary>
        /// Each read of these lock properties builds a new LockItem from a fixed name.
        /// </summary>
        protected override LockItem StartLock
        {
            get { return new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.FieldBusInterfaces.CanOpenOverEtherCat.CanOpenOverEtherCatProvider.StartLock"); }
        }

        protected override LockItem StopLock
        {
            get { return new LockItem("Valrolor.FieldBusCommunication.CanOpenOverEtherCat.CanOpenOverEtherCatProvider.StopLock"); }
        }

        protected override LockItem StartStopThreadLock
        {
            get { return new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat.CanOpenOverEtherCatProvider.StartStopThread"); }
        }

        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(this.GetType(), ">> Start communication in background"));

            foreach (var configurationItem in ApplicationDataStorage.Current.Select<CanOpenOverEtherCatInterfaceConfigurationItem>())
            {
                // Items of any other interface type are skipped.
                if (configurationItem.CanOpenOverEtherCatInterfaceType == CanOpenOverEtherCatInterfaceType.TcpClientInterface)
                {
                    AddTcpClientInterface(configurationItem.CreateIpEndPoint());
                }
                else if (configurationItem.CanOpenOverEtherCatInterfaceType == CanOpenOverEtherCatInterfaceType.UdpClientInterface)
                {
                    AddUdpClientInterface(configurationItem.CreateIpEndPoint());
                }
            }

            if (exitAction != null)
            {
                exitAction();
            }

            Logger.Add(new LogEntry(this.GetType(), "<< Start communication in background"));
        }

        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(this.GetType(), ">> Stop communication in background"));

            Logger.Add(new LogEntry(this.GetType(), "Remove all interfaces"));

            FieldBusInterfaces.OfType<CanOpenOverEtherCatInterface>().ToList().ForEach(x =>
            {
                var item = CanOpenOverEtherCatInterfaceConfigurationItem.EnsureConfigurationItem(new IPEndPoint(x.ConfiguredIpAddress, x.EtherCatOverEthernetInterface.IPEndPoint.Port),
                    x.EtherCatOverEthernetInterface.ProtocolType == ProtocolType.Tcp ? CanOpenOverEtherCatInterfaceType.TcpClientInterface : CanOpenOverEtherCatInterfaceType.UdpClientInterface);

                item.Active = x.IsActive;
                ApplicationDataStorage.Current.Save(item);
            });

            RemoveAll();

            if (exitAction != null)
            {
                exitAction();
            }

            Logger.Add(new LogEntry(this.GetType(), "<< Stop communication in background"));
        }

        public bool AddTcpClientInterface(IPEndPoint ipEndPoint)
        {
            if (ipEndPoint == null)
            {
                return false;
            }

            foreach (var canOpenOverEtherCatInterface in FieldBusInterfaces.OfType<CanOpenOverEtherCatInterface>())
            {
                // Endpoints are compared by their string form, and only against TCP interfaces, so
                // the same endpoint may also exist once as UDP.
                if (new IPEndPoint(canOpenOverEtherCatInterface.ConfiguredIpAddress, canOpenOverEtherCatInterface.EtherCatOverEthernetInterface.IPEndPoint.Port).ToString() == ipEndPoint.ToString() &&
                    canOpenOverEtherCatInterface.EtherCatOverEthernetInterface.ProtocolType == ProtocolType.Tcp)
                {
                    return false;
                }
            }

            var interfaceObject = new CanOpenOverEtherCatInterface(ipEndPoint, EtherCatOverSocketProtocolType.TcpSocket);
            // IsActive is set from the stored item's Active flag before Add, so the interface
            // joins the collection already carrying its saved state.
            interfaceObject.IsActive = CanOpenOverEtherCatInterfaceConfigurationItem.EnsureConfigurationItem(ipEndPoint, CanOpenOverEtherCatInterfaceType.TcpClientInterface).Active;

            Add(interfaceObject);

            return true;
        }

        public bool AddUdpClientInterface(IPEndPoint ipEndPoint)
        {
            if (ipEndPoint == null)
            {
                return false;
            }

            foreach (var canOpenOverEtherCatInterface in FieldBusInterfaces.OfType<CanOpenOverEtherCatInterface>())
            {
                // Endpoints are compared by their string form, and only against UDP interfaces, so
                // the same endpoint may also exist once as TCP.
                if (new IPEndPoint(canOpenOverEtherCatInterface.ConfiguredIpAddress, canOpenOverEtherCatInterface.EtherCatOverEthernetInterface.IPEndPoint.Port).ToString() == ipEndPoint.ToString() &&
                    canOpenOverEtherCatInterface.EtherCatOverEthernetInterface.ProtocolType == ProtocolType.Udp)
                {
                    return false;
                }
            }

            var interfaceObject = new CanOpenOverEtherCatInterface(ipEndPoint, EtherCatOverSocketProtocolType.UdpSocket);
            interfaceObject.IsActive = CanOpenOverEtherCatInterfaceConfigurationItem.EnsureConfigurationItem(ipEndPoint, CanOpenOverEtherCatInterfaceType.UdpClientInterface).Active;

            Add(interfaceObject);

            return true;
        }

        /// <summary>
        /// Hides the base Remove, so the configuration item is deleted only when the call is made
        /// through this type.
        /// </summary>
        public new void Remove(CanOpenOverEtherCatInterface canOpenOverEtherCatInterface)
        {
            CanOpenOverEtherCatInterfaceConfigurationItem.DeleteConfigurationItem(
                new IPEndPoint(canOpenOverEtherCatInterface.ConfiguredIpAddress, canOpenOverEtherCatInterface.EtherCatOverEthernetInterface.IPEndPoint.Port),
                    canOpenOverEtherCatInterface.EtherCatOverEthernetInterface.ProtocolType == ProtocolType.Tcp ? CanOpenOverEtherCatInterfaceType.TcpClientInterface : CanOpenOverEtherCatInterfaceType.UdpClientInterface);

            base.Remove(canOpenOverEtherCatInterface);
        }
    }
}
