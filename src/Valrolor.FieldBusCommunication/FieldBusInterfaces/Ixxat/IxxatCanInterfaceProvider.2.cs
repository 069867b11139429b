/*
 * Keeps the base provider's interface collection in step with the Ixxat adapters that the VCI
 * server reports. Starting creates a wake-up event and a monitor thread that repeatedly snapshots
 * the device list, removes interfaces whose hardware is gone and adds one interface per bus
 * resource of newly seen hardware. A cache keyed by hardware id and port lets a replugged adapter
 * return as the same object. Stopping wakes and joins the thread before removing every interface,
 * so no scan can add interfaces back afterwards.
 */
using Ixxat.Vci3;
using Ixxat.Vci3.Bal;
using Valrolor.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
    public class IxxatCanInterfaceProvider : FieldBusInterfaceProvider
    {
        /// <summary>
        /// Object used to cache existing CAN interface objects based on their UniqueHardwareId and bus port
        /// </summary>
        private readonly Dictionary<Object, IxxatCanInterface> _fieldBusInterfaceCache = new Dictionary<Object, IxxatCanInterface>();

        /// <summary>
        /// Gets a lock to lock access when starting communication.
        /// </summary>
        /// <value>
        /// The start lock.
        /// </value>
        protected override LockItem StartLock
        {
            get
            {
                return new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterfaceProvider.StartLock");
            }
        }

        /// <summary>
        /// Gets a lock to lock access when stopping communication.
        /// </summary>
        /// <value>
        /// The stop lock.
        /// </value>
        protected override LockItem StopLock
        {
            get
            {
                return new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterfaceProvider.StopLock");
            }
        }

        /// <summary>
        /// Gets a lock to lock access when accesing the start-stop thread
        /// </summary>
        protected override LockItem StartStopThreadLock
        {
            get
            {
                return new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterfaceProvider.StartStopThread");
            }
        }

        private Thread MonitorInterfacesThread { get; set; }

        private AutoResetEvent MonitorInterfacesResetEvent { get; set; }

        /// <summary>
        /// Starts the communication in background.
        /// </summary>
        /// <param name="exitAction">The exit action. This action will get executed immediately after the connection is opened.</param>
        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(GetType(), ">> Start communication in background"));

            MonitorInterfacesResetEvent = new AutoResetEvent(false);

            MonitorInterfacesThread = new Thread(() =>
            {
                Logger.Add(new LogEntry(GetType(), string.Format(">> Monitor thread start ({0})", CommunicationState)));
                try
                {
                    Thread.CurrentThread.Name = "IxxatCanInterfaceProvider.MonitorInterfacesThread";

                    using (IVciDeviceManager vciDeviceManager = VciServer.GetDeviceManager())
                    {
                        using (IVciDeviceList vciDeviceList = vciDeviceManager.GetDeviceList())
                        {
                            // The device list is given the wake-up event, so a change in the list
                            // ends the 100 ms wait early; without a change the loop simply polls
                            // every 100 ms.
                            vciDeviceList.AssignEvent((EventWaitHandle)MonitorInterfacesResetEvent);

                            // The loop ends once the state is neither Starting nor Started.
                            while (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                            {
                                try
                                {
                                    updateInterfaces(vciDeviceList);

                                    // The state is checked again after the scan, so a stop
                                    // requested during the scan does not cost another wait.
                                    if (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                                    {
                                        MonitorInterfacesResetEvent.WaitOne(100);
                                    }
                                }
                                catch (VciException)
                                {
                                    // A VCI error only skips this pass; the loop retries after the
                                    // wait. Any other exception ends the thread through the outer
                                    // catch.
                                    MonitorInterfacesResetEvent.WaitOne(100);
                                }
                            }
                        }
                    }
                    Logger.Add(new LogEntry(GetType(), ">> Monitor thread exit"));
                }
                catch (Exception exception)
                {
                    Logger.AddError(new LogEntry(GetType(), "<< Monitor thread exit with error", exception));
                }
            });

            MonitorInterfacesThread.Start();

            if (exitAction != null)
            {
                // This runs right after the thread is started, so the first scan may not have
                // finished yet.
                exitAction.Invoke();
            }

            Logger.Add(new LogEntry(GetType(), "<< Start communication in background"));
        }

        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            Logger.Add(new LogEntry(GetType(), ">> Stop communication in background"));

            // Setting the event wakes a thread that is waiting, so it can see the new state and
            // leave the loop without waiting out the timeout.
            if (MonitorInterfacesResetEvent != null)
            {
                MonitorInterfacesResetEvent.Set();
            }

            if (MonitorInterfacesThread != null)
            {
                // The thread gets up to 10 seconds to finish its current scan before it is
                // aborted.
                if (!MonitorInterfacesThread.Join(10000))
                {
                    MonitorInterfacesThread.Abort();
                }
            }

            if (MonitorInterfacesResetEvent != null)
            {
                MonitorInterfacesResetEvent.Dispose();
                MonitorInterfacesResetEvent = null;
            }

            MonitorInterfacesThread = null;

            //we can finally remove all interfaces from the list.
            Logger.Add(new LogEntry(GetType(), "Remove all interfaces"));
            // This runs only after the monitor thread has been joined or aborted, so no later scan
            // can add interfaces again.
            RemoveAll();

            if (exitAction != null)
            {
                exitAction.Invoke();
            }
            Logger.Add(new LogEntry(GetType(), "<< Stop communication in background"));
        }

        private void updateInterfaces(IEnumerable vciDeviceList)
        {
            // A copy is taken under the collection's lock so that it can be enumerated safely. The
            // later Remove and Add calls run outside that lock.
            List<IFieldBusInterface> fieldBusInterfaces = new List<IFieldBusInterface>();
            lock (FieldBusInterfaces.SyncRoot)
            {
                fieldBusInterfaces.AddRange(FieldBusInterfaces);
            }

            // An interface without a device maps to null, which matches no reported hardware id,
            // so it is removed. For example, if adapter H with ports 0 and 1 is unplugged, both of
            // its interfaces are removed in this pass.
            foreach (IxxatCanInterface interfaceItem in fieldBusInterfaces.OfType<IxxatCanInterface>().Where(x => !vciDeviceList.OfType<IVciDevice>().Select(y => (object)y.UniqueHardwareId).Contains((x.VciDevice != null) ? (object)x.VciDevice.UniqueHardwareId : null)))
            {
                Remove(interfaceItem);
            }

            // Hardware that already has any interface is skipped entirely, so its resources are
            // not enumerated again while it stays plugged in.
            foreach (IVciDevice vciDevice in vciDeviceList.OfType<IVciDevice>().Where(x => !fieldBusInterfaces.OfType<IxxatCanInterface>().Select(y => (y.VciDevice != null) ? (object)y.VciDevice.UniqueHardwareId : null).Contains((object)x.UniqueHardwareId)))
            {
                // The bus access layer is opened only to list resources and is disposed
                // afterwards. Each interface keeps the device and port, not this object.
                using (IBalObject balObject = vciDevice.OpenBusAccessLayer())
                {
                    foreach (IBalResource resource in balObject.Resources.OfType<IBalResource>())
                    {
                        // Reuses the cached object for a hardware id and port seen before, so a
                        // replugged adapter comes back as the same instance. The cache is keyed by
                        // device and port, so each resource of a device gets its own object.
                        object cacheKey = Tuple.Create((object)vciDevice.UniqueHardwareId, resource.BusPort);
                        // For adapter H with resources on ports 0 and 1, the keys (H,0) and (H,1)
                        // give two interfaces. When H is replugged, both keys are found, and the
                        // same two instances are returned.
                        IxxatCanInterface interface_ = _fieldBusInterfaceCache.ContainsKey(cacheKey) ? _fieldBusInterfaceCache[cacheKey] : new IxxatCanInterface(vciDevice, resource.BusPort);

                        if (!_fieldBusInterfaceCache.ContainsKey(cacheKey))
                        {
                            _fieldBusInterfaceCache.Add(cacheKey, interface_);
                        }

                        // A cached instance may still hold the device object from before a replug,
                        // so it is pointed at the current one before it is added.
                        interface_.VciDevice = vciDevice;
                        interface_.Port = resource.BusPort;
                        Add(interface_);
                    }
                }
            }
        }
    }
}
