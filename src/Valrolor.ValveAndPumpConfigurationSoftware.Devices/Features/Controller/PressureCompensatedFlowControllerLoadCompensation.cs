/*
 * Tracks the load compensation settings of a pressure compensated flow controller and derives
 * which side of a switch is active from one of them. The constructor looks up nine device
 * parameters by internal name and registers only the "flwdemdbd" parameter for monitoring. It then
 * keeps IsASideOfSwitchActive in step with that parameter's Value.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    using System.Collections.Generic;
    using System.Linq;

    public class PressureCompensatedFlowControllerLoadCompensation : Valrolor.Common.NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        private bool? _isASideOfSwitchActive;

        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        public PressureCompensatedFlowControllerLoadCompensation(PressureCompensatedFlowController pressureCompensatedFlowController)
        {
            PressureCompensatedFlowController = pressureCompensatedFlowController;
            // Each lookup scans the whole parameter list for an exact InternalName match.
            // FirstOrDefault takes the first match when several share a name and leaves the
            // property null when none matches.
            flwdemtrsfacDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwdemtrsfac");
            flwdemtrsDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwdemtrs");
            flwdemdbdDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwdemdbd");
            flwspltstsida0DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwspltstsida[0]");
            flwspltstsida1DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwspltstsida[1]");
            flwsplofssidaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwsplofssida");
            flwspltstsidb0DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwspltstsidb[0]");
            flwspltstsidb1DeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwspltstsidb[1]");
            flwsplofssidbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault((DeviceParameter x) => x.InternalName == "flwsplofssidb");
            // The add is done while holding the list's ICollection.SyncRoot lock; this single
            // parameter is the whole monitor list.
            lock (((global::System.Collections.ICollection)_deviceParameterMonitorList).SyncRoot)
            {
                _deviceParameterMonitorList.Add(flwdemdbdDeviceParameter);
            }
            // If the parameter is missing or is not a DoubleDeviceParameter, IsASideOfSwitchActive
            // stays null and no handler is attached.
            if (flwdemdbdDeviceParameter is DoubleDeviceParameter)
            {
                // The current value is read before subscribing, so the flag is set at
                // construction. Positive values give true, while 0.0 or a negative value gives
                // false, e.g. 0.5 gives true and -0.5 gives false.
                IsASideOfSwitchActive = (flwdemdbdDeviceParameter as DoubleDeviceParameter).Value > 0.0;
                flwdemdbdDeviceParameter.PropertyChanged += delegate(object s, global::System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        IsASideOfSwitchActive = (flwdemdbdDeviceParameter as DoubleDeviceParameter).Value > 0.0;
                    }
                };
            }
        }

        /// <summary>
        /// Has three states: null when the source parameter is unavailable, otherwise true or false
        /// depending on whether its value is positive.
        /// </summary>
        public bool? IsASideOfSwitchActive
        {
            get
            {
                return _isASideOfSwitchActive;
            }
            private set
            {
                // Raising only on a real change means repeated Value events on the same side of
                // zero produce no notification.
                if (value != _isASideOfSwitchActive)
                {
                    _isASideOfSwitchActive = value;
                    OnPropertyChanged((PressureCompensatedFlowControllerLoadCompensation x) => x.IsASideOfSwitchActive);
                }
            }
        }

        public PressureCompensatedFlowController PressureCompensatedFlowController { get; private set; }

        /// <summary>
        /// Raw parameters found by internal name; each is null when the list has no entry with that
        /// name.
        /// </summary>
        public DeviceParameter flwdemtrsfacDeviceParameter { get; private set; }

        public DeviceParameter flwdemtrsDeviceParameter { get; private set; }

        public DeviceParameter flwdemdbdDeviceParameter { get; private set; }

        public DeviceParameter flwspltstsida0DeviceParameter { get; private set; }

        public DeviceParameter flwspltstsida1DeviceParameter { get; private set; }

        public DeviceParameter flwsplofssidaDeviceParameter { get; private set; }

        public DeviceParameter flwspltstsidb0DeviceParameter { get; private set; }

        public DeviceParameter flwspltstsidb1DeviceParameter { get; private set; }

        public DeviceParameter flwsplofssidbDeviceParameter { get; private set; }

        /// <inheritdoc/>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag
            => false;

        /// <inheritdoc/>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
