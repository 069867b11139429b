using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    ///     Internal Monitoring class for Pressure Compensated Flow Controller Flow Demand Direction,
    ///     Outlet Flow Demand, Resultant Flow Demand and Load Compensation Selection.
    /// </summary>
    public class PressureCompensatedFlowControllerLoadCompensation : NotifyPropertyChangedItem,
        IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Backing for <see cref="IsASideOfSwitchActive"/>.
        /// </summary>
        private bool _isASideOfSwitchActive;

        /// <summary>
        /// Backing field for <see cref="IDeviceParameterMonitorItem.DeviceParameterMonitorList"/>.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PressureCompensatedFlowControllerLoadCompensation" /> class.
        /// </summary>
        /// <param name="pressureCompensatedFlowController">The <see cref="PressureCompensatedFlowController" />.</param>
        public PressureCompensatedFlowControllerLoadCompensation(PressureCompensatedFlowController pressureCompensatedFlowController)
        {
            // Stored first because the parameter lookups below read through this property.
            PressureCompensatedFlowController = pressureCompensatedFlowController;

            // Assign Device Parameters to Property
            flwdemtrsfacDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwdemtrsfac");
            // Lookups match the internal name exactly and yield null when absent, so each exposed
            // parameter may be null.
            flwdemtrsDeviceParameter =
                PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll()
                    .FirstOrDefault(x => x.InternalName == "flwdemtrs");
            flwdemdbdDeviceParameter =
                PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll()
                    .FirstOrDefault(x => x.InternalName == "flwdemdbd");
            // The bracketed index is part of the internal name string, so the element names must
            // match the device's naming including the brackets.
            flwspltstsida0DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwspltstsida[0]");
            flwspltstsida1DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwspltstsida[1]");
            flwsplofssidaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwsplofssida");
            flwspltstsidb0DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwspltstsidb[0]");
            flwspltstsidb1DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwspltstsidb[1]");
            flwsplofssidbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwsplofssidb");

            // Device Parameters to be monitored
            lock (((ICollection)_deviceParameterMonitorList).SyncRoot)
            {
                // Only the dead band parameter is polled; the other parameters here are exposed
                // for display but not refreshed through this monitor list, and a missing one adds
                // a null entry.
                _deviceParameterMonitorList.Add(flwdemdbdDeviceParameter);
            }

            // Pressure Compensated Flow Controller Flow Demand active or not active
            if (flwdemdbdDeviceParameter is DoubleDeviceParameter doubleDeviceParameter)
            {
                // Seeded from the current value so the flag is correct before any change; strictly
                // above 0 counts as active, so 0 or negative reads as not active.
                IsASideOfSwitchActive = doubleDeviceParameter.Value > 0;
                // Attached only when the parameter is a double parameter; otherwise the flag stays
                // false permanently.
                flwdemdbdDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // The cast is guaranteed by the type check above since the property is
                        // get-only and never reassigned.
                        IsASideOfSwitchActive = (flwdemdbdDeviceParameter as DoubleDeviceParameter).Value > 0;
                    }
                };
            }
        }

        /// <summary>
        /// Gets a value indicating whether Pressure Compensated Flow Controllers A switch is active.
        /// </summary>
        public bool IsASideOfSwitchActive
        {
            get => _isASideOfSwitchActive;
            private set
            {
                // Notification is raised only on a real change to keep UI updates down during
                // polling.
                if (value != _isASideOfSwitchActive)
                {
                    _isASideOfSwitchActive = value;
                    OnPropertyChanged<PressureCompensatedFlowControllerLoadCompensation>(x => x.IsASideOfSwitchActive);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="PressureCompensatedFlowController" />.
        /// </summary>
        public PressureCompensatedFlowController PressureCompensatedFlowController { get; private set; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwdemtrsfac".
        /// </summary>
        public DeviceParameter flwdemtrsfacDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwdemtrs".
        /// </summary>
        public DeviceParameter flwdemtrsDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwdemdbd".
        /// </summary>
        public DeviceParameter flwdemdbdDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwspltstsida[0]".
        /// </summary>
        public DeviceParameter flwspltstsida0DeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwspltstsida[1]".
        /// </summary>
        public DeviceParameter flwspltstsida1DeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwsplofssida".
        /// </summary>
        public DeviceParameter flwsplofssidaDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwspltstsidb[0]".
        /// </summary>
        public DeviceParameter flwspltstsidb0DeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwspltstsidb[1]".
        /// </summary>
        public DeviceParameter flwspltstsidb1DeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwsplofssidb".
        /// </summary>
        public DeviceParameter flwsplofssidbDeviceParameter { get; }

        /// <summary>
        /// Gets a value indicating whether pausing device monitoring should be ignored.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Gets the list of <see cref="DeviceParameter"/> which are being monitored.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
