using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.FieldBusCommunication
{
    /// <summary>
    /// Finds and watches the devices of one field bus interface. A detection pass runs once per
    /// DetectionFrequency and, in between, a monitoring pass of the known devices once per
    /// MonitorFrequency; both rest while any pause requester is registered. While the gateway
    /// disables the device scan as default, the gateway is registered as pause requester whenever
    /// the interface starts, until the scan is re-enabled by removing the pause requesters.
    /// </summary>
    public abstract class FieldBusDeviceDetector : NotifyPropertyChangedItem
    {
        private readonly List<object> _pauseRequesters = new List<object>();

        private FieldBusScanMode? _scanMode;

        protected FieldBusDeviceDetector(FieldBusInterface fieldBusInterface)
        {
            FieldBusInterface = fieldBusInterface;
            fieldBusInterface.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(FieldBusInterface.CommunicationState) && fieldBusInterface.CommunicationState == CommunicationState.Starting &&
                    FieldBusGateway.Current.IsFieldBusInterfaceDeviceScanDisabledAsDefault == true)
                {
                    AddPauseRequester(FieldBusGateway.Current);
                }
            };
        }

        public FieldBusInterface FieldBusInterface { get; private set; }

        /// <summary>
        /// Until a scan mode is set on this detector, the default scan mode applies.
        /// </summary>
        public FieldBusScanMode ScanMode
        {
            get => _scanMode ?? DefaultScanMode;
            set
            {
                if (value != ScanMode)
                {
                    _scanMode = value;
                    OnPropertyChanged(nameof(ScanMode));
                }
            }
        }

        public abstract IList<FieldBusScanMode> AvailableScanModes { get; }

        protected abstract FieldBusScanMode DefaultScanMode { get; }

        protected abstract TimeSpan DetectionFrequency { get; }

        protected abstract TimeSpan MonitorFrequency { get; }

        protected DateTime LastDetectionTimeStamp { get; set; }

        protected DateTime LastMonitorTimeStamp { get; set; }

        private bool IsPaused
        {
            get
            {
                lock (((ICollection)_pauseRequesters).SyncRoot)
                {
                    return _pauseRequesters.Any();
                }
            }
        }

        public abstract void ExecuteManualDeviceDetection(object address, TimeSpan? timeout = null);

        /// <summary>
        /// Runs the detection when it is due, else the monitoring when that is due. The action, if
        /// given, is handed on and tells whether the bus can be used at all.
        /// </summary>
        public void DetectAndMonitorDevices(Func<bool> executeAction = null)
        {
            if (IsPaused)
            {
                return;
            }

            if (LastDetectionTimeStamp + DetectionFrequency <= DateTime.UtcNow)
            {
                LastDetectionTimeStamp = DateTime.UtcNow;
                ExecuteDeviceDetection(executeAction);
            }
            else if (LastMonitorTimeStamp + MonitorFrequency <= DateTime.UtcNow)
            {
                LastMonitorTimeStamp = DateTime.UtcNow;
                ExecuteDeviceMonitoring(executeAction);
            }
        }

        /// <summary>
        /// Removes the devices that stayed silent for a whole detection period although they were
        /// monitored. Nothing is removed while the scan is off or paused, since no monitoring keeps
        /// the devices alive then.
        /// </summary>
        public void RemoveDevices()
        {
            if (ScanMode == FieldBusScanMode.None || IsPaused)
            {
                return;
            }

            List<IFieldBusDevice> silentDevices;
            lock (FieldBusInterface.FieldBusDevices.SyncRoot)
            {
                silentDevices = FieldBusInterface.FieldBusDevices.Where(x => x.LastCommunicationTimeStamp + DetectionFrequency < DateTime.UtcNow).ToList();
            }

            silentDevices.ForEach(x =>
            {
                FieldBusInterface.Status.AddMessage("DeviceConnection", "No communication with device {0}", x.Address);
                FieldBusInterface.Remove(x);
            });
        }

        public void RemoveAllDevices()
        {
            FieldBusInterface.RemoveAll();
        }

        public void AddPauseRequester(object pauseRequester)
        {
            lock (((ICollection)_pauseRequesters).SyncRoot)
            {
                if (!_pauseRequesters.Contains(pauseRequester))
                {
                    _pauseRequesters.Add(pauseRequester);
                }
            }
        }

        public void RemovePauseRequester(object pauseRequester)
        {
            lock (((ICollection)_pauseRequesters).SyncRoot)
            {
                _pauseRequesters.Remove(pauseRequester);
            }
        }

        public void RemoveAllPauseRequester()
        {
            lock (((ICollection)_pauseRequesters).SyncRoot)
            {
                _pauseRequesters.Clear();
            }
        }

        protected abstract void ExecuteDeviceDetection(Func<bool> executeAction = null);

        protected abstract void ExecuteDeviceMonitoring(Func<bool> executeAction = null);
    }
}
