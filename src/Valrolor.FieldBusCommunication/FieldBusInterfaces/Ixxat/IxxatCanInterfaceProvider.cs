/*
 * Keeps the provider's list of CAN interfaces matched to the IXXAT devices currently attached.
 * StartCommunicationInBackground starts a monitor thread that opens the VCI device list, links it
 * to a reset event and calls updateInterfaces, then waits up to 100 ms. It repeats this while the
 * state is Starting or Started. StopCommunicationInBackground signals the event, joins the thread
 * and then removes every interface. updateInterfaces removes interfaces whose hardware is gone and
 * adds one interface per bus port of each newly seen device. It reuses objects from a cache keyed
 * by hardware id and port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixxat.Vci4;
using Ixxat.Vci4.Bal;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
    /// <summary>
    /// CAN interface provider for IXXAT interfaces.
    /// <remarks>
    /// Defines a singleton instance of the IXXAT API manager (see manual for details). 
    /// </remarks>
    /// </summary>
    public class IxxatCanInterfaceProvider : FieldBusInterfaceProvider
    {
        #region Attributes and properties

        /// <summary>
        /// Keyed by "{UniqueHardwareId}_{BusPort}". Entries are only ever added, so a device that
        /// returns with the same id and port gets its earlier IxxatCanInterface object back.
        /// </summary>
        private readonly Dictionary<string, IxxatCanInterface> _fieldBusInterfaceCache = new Dictionary<string, IxxatCanInterface>();

        /// <inheritdoc />
        protected override LockItem StartLock => new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterfaceProvider.StartLock");

        /// <inheritdoc />
        protected override LockItem StopLock => new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterfaceProvider.StopLock");

        /// <inheritdoc />
        protected override LockItem StartStopThreadLock => new LockItem("Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat.IxxatCanInterfaceProvider.StartStopThread");

        /// <summary>
        /// Created on each start and set to null on stop, after the join or abort.
        /// </summary>
        private Thread MonitorInterfacesThread { get; set; }

        /// <summary>
        /// Ends a 100 ms wait early. StopCommunicationInBackground sets it, and it is also passed
        /// to the device list through AssignEvent.
        /// </summary>
        private AutoResetEvent MonitorInterfacesResetEvent { get; set; }

        #endregion //Attributes and properties

        #region Methods

        /// <inheritdoc />
        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            Common.Logging.Logger.Add(new Common.Logging.LogEntry(
                GetType(), ">> Start communication in background", null));

            //Initialize ending events
            MonitorInterfacesResetEvent = new AutoResetEvent(false);

            //Initialize thread
            MonitorInterfacesThread = new Thread(() =>
            {
                // Logs the state the loop will first test; a state other than Starting or Started
                // skips the loop entirely.
                Common.Logging.Logger.Add(new Common.Logging.LogEntry(
                    GetType(), $">> Monitor thread start ({CommunicationState})", null));

                // Any exception other than VciException ends the thread and is only logged, and
                // interfaces added so far stay until stop.
                try
                {
                    //Set thread name
                    Thread.CurrentThread.Name = $"{nameof(IxxatCanInterfaceProvider)}.MonitorInterfacesThread";

                    //Create the singleton instance of the VciDeviceManager
                    using (var vciDeviceManager = VciServer.Instance().DeviceManager)
                    using (var vciDeviceList = vciDeviceManager.GetDeviceList())
                    {
                        //Monitor all device arrivals
                        vciDeviceList.AssignEvent(MonitorInterfacesResetEvent);

                        // Leaving the loop disposes the device list and the device manager through
                        // the using blocks.
                        while (CommunicationState == CommunicationState.Starting || 
                            CommunicationState == CommunicationState.Started)
                        {
                            // A VciException from one update pass is swallowed, and the next pass
                            // retries after the wait.
                            try
                            {
                                //Update interfaces
                                updateInterfaces(vciDeviceList);

                                // The state is checked again after the update so that a state
                                // change during it exits without a further wait.
                                if (CommunicationState == CommunicationState.Starting ||
                                    CommunicationState == CommunicationState.Started)
                                {
                                    //Wait for ending event
                                    MonitorInterfacesResetEvent.WaitOne(100);
                                }
                            }
                            catch(VciException)
                            {
                                //Wait for ending event
                                MonitorInterfacesResetEvent.WaitOne(100);
                            }
                        }
                    }

                    // Logged only when the loop ends through the state check.
                    Common.Logging.Logger.Add(new Common.Logging.LogEntry(
                        GetType(), ">> Monitor thread exit", null));
                }
                catch (Exception ex)
                {
                    Common.Logging.Logger.AddError(new Common.Logging.LogEntry(
                        GetType(), "<< Monitor thread exit with error", ex));
                }
            });

            //Run thread
            MonitorInterfacesThread.Start();

            //Execute exit action
            exitAction?.Invoke();

            Common.Logging.Logger.Add(new Common.Logging.LogEntry(
                GetType(), "<< Start communication in background", null));
        }

        /// <inheritdoc />
        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            Common.Logging.Logger.Add(new Common.Logging.LogEntry(
                GetType(), ">> Stop communication in background", null));

            //Stop thread
            MonitorInterfacesResetEvent?.Set();

            //Wait till thread has been stopped
            if (MonitorInterfacesThread != null && !MonitorInterfacesThread.Join(10000))
            {
                //Abort monitor thread
                MonitorInterfacesThread.Abort();
            }

            //Dispose of objects
            MonitorInterfacesResetEvent?.Dispose();
            // Nulling both lets the next start build fresh objects, and the null checks above skip
            // the signal, join and dispose on a repeated stop.
            MonitorInterfacesResetEvent = null;
            MonitorInterfacesThread = null;

            // The private cache keeps its entries here, so interfaces that come back after a
            // restart reuse their old objects.
            Common.Logging.Logger.Add(new Common.Logging.LogEntry(
                GetType(), "Remove all interfaces", null));

            //Remove all interfaces
            RemoveAll();

            //Execute exit action
            exitAction?.Invoke();

            Common.Logging.Logger.Add(new Common.Logging.LogEntry(
                GetType(), "<< Stop communication in background", null));
        }

        /// <summary>
        /// Example: old list has A_0 and new hardware list holds B with one port 0; A_0 is removed,
        /// then B_0 is taken from the cache or created and added.
        /// </summary>
        private void updateInterfaces(IEnumerable vciDeviceList)
        {
            // The copy is taken under SyncRoot so the comparisons below run on a fixed snapshot,
            // without holding the lock while Remove and Add run.
            var oldList = new List<IFieldBusInterface>();

            lock (FieldBusInterfaces.SyncRoot)
            {
                oldList.AddRange(FieldBusInterfaces);
            }

            //Remove missing interfaces
            foreach (var oldFieldBusInterface in oldList
                .OfType<IxxatCanInterface>()
                .Where(x => !vciDeviceList.OfType<IVciDevice>()
                    .Select(y => (object)y.UniqueHardwareId).Contains(x.VciDevice?.UniqueHardwareId)))
            {
                // Matched only by UniqueHardwareId, so all ports of a vanished device are removed.
                Remove(oldFieldBusInterface);
            }

            //Update and add new interfaces
            foreach (var vciDeviceNew in vciDeviceList.OfType<IVciDevice>()
                .Where(x => !oldList.OfType<IxxatCanInterface>()
                    .Select(y => (object)y.VciDevice?.UniqueHardwareId).Contains(x.UniqueHardwareId)))
            {
                //Get CAN-BUS ports (1 to 4) - a physical device has maximal 4 CAN-BUS ports
                using (var vciBalObject = vciDeviceNew.OpenBusAccessLayer())
                {
                    // Devices already present in the old list are skipped by the filter above, so
                    // ports are scanned only for newly seen devices.
                    foreach (var vciBalResource in vciBalObject.Resources.OfType<IBalResource>())
                    {
                        // One key per device and port, e.g. ports 0 and 1 of one device give keys
                        // ending in _0 and _1.
                        var key = $"{vciDeviceNew.UniqueHardwareId}_{vciBalResource.BusPort}";

                        //Update cache
                        var fieldBusInterface = _fieldBusInterfaceCache.ContainsKey(key) ?
                                _fieldBusInterfaceCache[key] : new IxxatCanInterface(vciDeviceNew, vciBalResource.BusPort);

                        // The object is added only on first sight, so later arrivals reuse the
                        // stored instance.
                        if (!_fieldBusInterfaceCache.ContainsKey(key))
                        {
                            _fieldBusInterfaceCache.Add(key, fieldBusInterface);
                        }

                        //Update fieldbus interface
                        fieldBusInterface.VciDevice = vciDeviceNew;
                        // Refreshed on every arrival so a cached interface points to the current
                        // VCI device object rather than the one from its first arrival.
                        fieldBusInterface.Port = vciBalResource.BusPort;

                        //Add new interface
                        Add(fieldBusInterface);
                    }
                }
            }
        }
        
        #endregion //Methods
    } //Class IxxatCanInterfaceProvider
} //Namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
