using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Pressure compensated flow controller Features.Controller - sub-function "Flow Settings"
    /// </summary>
    public class PressureCompensatedFlowControllerFlowSettings : IDeviceParameterMonitorItem
    {

        #region Members

        /// <summary>
        /// List of device parameters which should be monitored for a device parameter list run (see interface IDeviceParameterMonitorItem)
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #endregion

        #region Constructors

        /// <summary>
        /// CTOR
        /// </summary>
        public PressureCompensatedFlowControllerFlowSettings(PressureCompensatedFlowController pressureCompensatedFlowController)
        {
            // This class does not raise property change events; its parameter references are fixed
            // after construction.
            PressureCompensatedFlowController = pressureCompensatedFlowController;

            // FirstOrDefault leaves the property null when the device does not have the parameter.
            // The parent must already have DeviceModel set.
            flwrefmaxDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwrefmax");

            flwdemmaxDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwdemmax");

            flwdemcorDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwdemcor");

            flwreffacDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwreffac");

            // Only flwdemcor and flwreffac are monitored; flwrefmax and flwdemmax are read once
            // here and not monitored. Entries are null when those parameters are missing.
            lock (((ICollection)_deviceParameterMonitorList).SyncRoot)
            {
                _deviceParameterMonitorList.Add(flwdemcorDeviceParameter);
                _deviceParameterMonitorList.Add(flwreffacDeviceParameter);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Pressure compensated flow controller
        /// </summary>
        public PressureCompensatedFlowController PressureCompensatedFlowController { get; private set; }

        /// <summary>
        /// Device parameter "flwrefmax" of Features/Controller - sub-function "Flow Settings"
        /// </summary>
        public DeviceParameter flwrefmaxDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwdemmax" of Features/Controller - sub-function "Flow Settings"
        /// </summary>
        public DeviceParameter flwdemmaxDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwdemcor" of Features/Controller - sub-function "Flow Settings"
        /// </summary>
        public DeviceParameter flwdemcorDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwreffac" of Features/Controller - sub-function "Flow Settings"
        /// </summary>
        public DeviceParameter flwreffacDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwdem" of Features/Controller - sub-function "Flow Settings" (value come from sub-function "Actual Flow")
        /// </summary>
        public DeviceParameter flwdemDeviceParameter { get; private set; }

        #endregion

        #region IDeviceParameterMonitorItem Members

        /// <summary>
        /// Returns false in every case, so this item is never flagged to ignore a paused state.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// The live list is returned; lock its SyncRoot while reading it.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        #endregion
    }
}
