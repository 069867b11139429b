using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// PQ controller: Features/Controller - Flow controller Features/Controller - sub-function "Actual Flow"
    /// </summary>
    public class PressureCompensatedFlowControllerActualFlow : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {

        #region Members

        /// <summary>
        /// Holds the last value of flwdem &gt; 0. It stays false when flwdem is missing or not
        /// numeric.
        /// </summary>
        private bool _isASideOfSwitchActive;

        /// <summary>
        /// List of device parameters which should be monitored for a device parameter list run (see interface IDeviceParameterMonitorItem)
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #endregion

        #region Constructors

        /// <summary>
        /// CTOR
        /// </summary>
        public PressureCompensatedFlowControllerActualFlow(PressureCompensatedFlowController pressureCompensatedFlowController)
        {
            // The parent must already have DeviceModel set, because every lookup below reads it.
            PressureCompensatedFlowController = pressureCompensatedFlowController;

            // Each lookup calls GetAll() again and scans the whole list. A parameter that is
            // missing leaves its property null.
            flwsplofssidaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwsplofssida");
            flwsplofssidbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwsplofssidb");
            flwfrqsidaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwfrqsida");
            flwfrqsidbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwfrqsidb");
            flwsplvalaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwsplvala");
            flwsplvalbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwsplvalb");
            flwsqrtdrpaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwsqrtdrpa");
            flwsqrtdrpbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwsqrtdrpb");
            flwvalDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwval");
            flwdemDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList.GetAll().FirstOrDefault(x => x.InternalName == "flwdem");

            // Only flwval and flwdem are monitored; the other parameters here are looked up but
            // not added. Entries are null when those parameters are missing.
            lock (((ICollection)_deviceParameterMonitorList).SyncRoot)
            {
                _deviceParameterMonitorList.Add(flwvalDeviceParameter);
                _deviceParameterMonitorList.Add(flwdemDeviceParameter);
            }

            // The initial state is set before the handler is attached, so the property is right
            // even if flwdem never changes. Only a NumericDeviceParameter can drive the switch.
            if (flwdemDeviceParameter is NumericDeviceParameter)
            {
                // A positive demand selects side A. For example, NumericValue 5 gives true, and 0
                // or -3 gives false.
                IsASideOfSwitchActive = (flwdemDeviceParameter as NumericDeviceParameter).NumericValue > 0;

                flwdemDeviceParameter.PropertyChanged += (s, a) =>
                {
                    // The handler reacts only to the "Value" property name, so changes to other
                    // properties of the parameter leave the switch as it is.
                    if (a.PropertyName == "Value")
                    {
                        IsASideOfSwitchActive = (flwdemDeviceParameter as NumericDeviceParameter).NumericValue > 0;
                    }
                };
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Is SOL A of the actual flow selection active
        /// </summary>
        public bool IsASideOfSwitchActive
        {
            get
            {
                return _isASideOfSwitchActive;
            }
            private set
            {
                // Notifies only on a real change, so repeated values from the parameter do not
                // raise events.
                if (value != _isASideOfSwitchActive)
                {
                    _isASideOfSwitchActive = value;

                    OnPropertyChanged<PressureCompensatedFlowControllerActualFlow>(x => x.IsASideOfSwitchActive);
                }
            }
        }

        /// <summary>
        /// Pressure compensated flow controller
        /// </summary>
        public PressureCompensatedFlowController PressureCompensatedFlowController { get; private set; }

        /// <summary>
        /// Device parameter "flwsplofssida" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwsplofssidaDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwsplofssidb" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwsplofssidbDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwfrqsida" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwfrqsidaDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwfrqsidb" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwfrqsidbDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwsplvala" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwsplvalaDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwsplvalb" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwsplvalbDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwsqrtdrpa" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwsqrtdrpaDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwsqrtdrpb" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwsqrtdrpbDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwval" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwvalDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter "flwdem" of Features/Controller - sub-function "Actual Flow"
        /// </summary>
        public DeviceParameter flwdemDeviceParameter { get; private set; }

        #endregion

        #region IDeviceParameterMonitorItem Members

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        #endregion
    }
}
