/*
 * Builds the controller-level view of a hydraulic valve or pump device. On construction it looks
 * up device parameters by short key in the device shell's parameter list, exposes them as typed
 * properties, and registers each one it finds for monitoring. It also creates the sub-feature
 * objects, most of which receive the same device model and state machine, plus two signal
 * conditionings fed with looked-up parameters. Pressure parameter sets are supplied by derived
 * types through a protected setter. The active set follows the device's parameter-set-number
 * value, and change notifications are raised when that value or the model's hardware generation or
 * stage type changes.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    public abstract class HydraulicDeviceController : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Backing field for PositionControllerDeviationDeviceParameter; the constructor assigns it
        /// through the property's private setter.
        /// </summary>
        public NumericDeviceParameter _positionControllerDeviationDeviceParameter;
        public NumericDeviceParameter _spoolActualValueDeviceParameter;
        /// <summary>
        /// Holds only parameters passed through AddMonitorDeviceParameter, in registration order,
        /// and is exposed to monitoring through the IDeviceParameterMonitorItem members at the end.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        protected HydraulicDeviceController(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            DeviceModel = deviceModel;

            // The `as` cast yields null when the key is absent or the parameter is not an integer
            // parameter, and then no handler is attached.
            ParameterSetNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prssetnum") as IntegerDeviceParameter;
            if (ParameterSetNumberDeviceParameter != null)
            {
                // The active set is derived from this parameter's Value on every read, so a Value
                // change is re-announced as a change of ActivePressureParameterSet.
                ParameterSetNumberDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(ParameterSetNumberDeviceParameter.Value))
                        OnPropertyChanged<HydraulicDeviceController>(x => x.ActivePressureParameterSet);
                };
            }

            // The parameter reference itself is assigned once below; this only tells bound
            // consumers to re-read PositionControllerDeviationDeviceParameter when the model's
            // hardware generation or stage type changes.
            deviceModel.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration) || a.PropertyName == nameof(IHydraulicDeviceModel.StageType))
                    OnPropertyChanged<HydraulicDeviceController>(x => x.PositionControllerDeviationDeviceParameter);
            };

            // Each lookup is followed by a registration; a missing key leaves the property null
            // and adds nothing, so such a device simply monitors fewer values.
            ActualPressureValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsval") as NumericDeviceParameter;
            AddMonitorDeviceParameter(ActualPressureValueDeviceParameter);
            PositionControllerDeviationDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splctldvn") as NumericDeviceParameter;
            AddMonitorDeviceParameter(PositionControllerDeviationDeviceParameter);
            SpoolActualValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splval") as NumericDeviceParameter;
            AddMonitorDeviceParameter(SpoolActualValueDeviceParameter);
            PressureControllerDeviationDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsctldvn") as NumericDeviceParameter;
            AddMonitorDeviceParameter(PressureControllerDeviationDeviceParameter);
            // When the first key is absent the second key is tried; whichever is found, or null,
            // is what gets registered.
            PressureControllerDeviationPilotStageDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplctldvn") as NumericDeviceParameter;
            if (PressureControllerDeviationPilotStageDeviceParameter == null)
                PressureControllerDeviationPilotStageDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pltctldvn") as NumericDeviceParameter;
            AddMonitorDeviceParameter(PressureControllerDeviationPilotStageDeviceParameter);
            // Only profile V1_6 uses the first key; every other version uses the second, with no
            // fallback between them.
            if (deviceModel.VdmaProfileVersion == VdmaProfileVersion.V1_6)
                MainStagePositionControllerOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("stgsplctlout") as NumericDeviceParameter;
            else
                MainStagePositionControllerOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("stgposout") as NumericDeviceParameter;
            AddMonitorDeviceParameter(MainStagePositionControllerOutputDeviceParameter);
            IntegratorGainSwitchThreshold = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsignswitrs") as NumericDeviceParameter;
            AddMonitorDeviceParameter(IntegratorGainSwitchThreshold);
            PilotPositionControllerOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpctlout") as NumericDeviceParameter;
            if (PilotPositionControllerOutputDeviceParameter == null)
                PilotPositionControllerOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pltsplctlout") as NumericDeviceParameter;
            AddMonitorDeviceParameter(PilotPositionControllerOutputDeviceParameter);
            // Same first-key-then-fallback rule as above, written with the null-coalescing
            // operator.
            PressureControllerOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsout") as NumericDeviceParameter ?? deviceModel.DeviceShell.DeviceParameterList.Find("prsctlout") as NumericDeviceParameter;
            AddMonitorDeviceParameter(PressureControllerOutputDeviceParameter);


            // Sub-features are created after the parameter lookups, each with the same device
            // model and state machine.
            MainStagePositionController = new MainStagePositionController(deviceModel, stateMachine);
            PilotStageCalculation = new PilotStageCalculation(deviceModel, stateMachine);
            PilotStagePositionController = new PilotStagePositionController(deviceModel, stateMachine);
            SwitchOver = new SwitchOver(deviceModel, stateMachine);
            Hardware = new Hardware(deviceModel, stateMachine);

            // These four parameters go only into the conditioning object and are not registered
            // for monitoring; a missing key is passed on as null.
            var spldifprs = deviceModel.DeviceShell.DeviceParameterList.Find("cmpfrcpst") as NumericDeviceParameter;
            var splrodarea = deviceModel.DeviceShell.DeviceParameterList.Find("cmpfrcroda") as NumericDeviceParameter;
            var splrodarea2 = deviceModel.DeviceShell.DeviceParameterList.Find("cmpfrcrodb") as NumericDeviceParameter;
            var spldiffcoeff = deviceModel.DeviceShell.DeviceParameterList.Find("flwalpha") as NumericDeviceParameter;
            DifferencePressureSignalConditioning = new DifferencePressureSignalConditioning("DifferencePressure", spldifprs, splrodarea, splrodarea2, spldiffcoeff);

            // Filter parameters are likewise handed over unmonitored and may be null.
            var sprsflt = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsflt") as NumericDeviceParameter;
            var prsfltord = deviceModel.DeviceShell.DeviceParameterList.Find("prsfltord") as NumericDeviceParameter;
            PressureFilterSignalConditioning = new PressureFilterSignalConditioning("PressureFilter", sprsflt, prsfltord);

            PositionControlDeviationMonitoring = new PositionControlDeviationMonitoring(deviceModel, stateMachine);
            // Unlike its position counterpart, this monitoring object receives no state machine.
            PressureControlDeviationMonitoring = new PressureControlDeviationMonitoring(deviceModel);

            // These four are registered last, so they sit at the end of the monitor list.
            ProportionalOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpsplpro") as NumericDeviceParameter;
            AddMonitorDeviceParameter(ProportionalOutputDeviceParameter);
            IntegratorOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpsplint") as NumericDeviceParameter;
            AddMonitorDeviceParameter(IntegratorOutputDeviceParameter);
            DerivativeOutputDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpspldt1") as NumericDeviceParameter;
            AddMonitorDeviceParameter(DerivativeOutputDeviceParameter);
            SplCustomerOverallGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpsplcusogn") as NumericDeviceParameter;
            AddMonitorDeviceParameter(SplCustomerOverallGainDeviceParameter);
        }

        public IntegerDeviceParameter ParameterSetNumberDeviceParameter { get; private set; }

        public NumericDeviceParameter ActualPressureValueDeviceParameter { get; private set; }

        public NumericDeviceParameter PositionControllerDeviationDeviceParameter
        {
            get { return _positionControllerDeviationDeviceParameter; }
            private set { _positionControllerDeviationDeviceParameter = value; }
        }

        public NumericDeviceParameter SpoolActualValueDeviceParameter
        {
            get { return _spoolActualValueDeviceParameter; }
            private set { _spoolActualValueDeviceParameter = value; }
        }

        public NumericDeviceParameter PressureControllerDeviationDeviceParameter { get; private set; }

        public NumericDeviceParameter PressureControllerDeviationPilotStageDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorGainSwitchThreshold { get; private set; }

        public NumericDeviceParameter MainStagePositionControllerOutputDeviceParameter { get; private set; }

        public NumericDeviceParameter PilotPositionControllerOutputDeviceParameter { get; private set; }

        public NumericDeviceParameter ProportionalOutputDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorOutputDeviceParameter { get; private set; }

        public NumericDeviceParameter DerivativeOutputDeviceParameter { get; private set; }

        public NumericDeviceParameter SplCustomerOverallGainDeviceParameter { get; private set; }

        public NumericDeviceParameter PressureControllerOutputDeviceParameter { get; private set; }

        public MainStagePositionController MainStagePositionController { get; private set; }

        public PilotStageCalculation PilotStageCalculation { get; private set; }

        public PilotStagePositionController PilotStagePositionController { get; private set; }

        public SwitchOver SwitchOver { get; private set; }

        public Hardware Hardware { get; private set; }

        public DifferencePressureSignalConditioning DifferencePressureSignalConditioning { get; private set; }

        public PressureFilterSignalConditioning PressureFilterSignalConditioning { get; private set; }

        public PositionControlDeviationMonitoring PositionControlDeviationMonitoring { get; private set; }

        public PressureControlDeviationMonitoring PressureControlDeviationMonitoring { get; private set; }

        /// <summary>
        /// Returns null when no sets exist. Otherwise it returns the first set whose Number equals
        /// the parameter's Value, or the set at index 0. For example, with sets numbered 1, 2 and
        /// 3, a Value of 2 gives the second set, a Value of 7 gives the first set, and a missing
        /// parameter also gives the first set.
        /// </summary>
        public PressureParameterSet ActivePressureParameterSet
        {
            get
            {
                if (PressureParameterSets != null && PressureParameterSets.Count > 0)
                {
                    if (ParameterSetNumberDeviceParameter != null)
                    {
                        foreach (var parameterSet in PressureParameterSets)
                        {
                            if (parameterSet.Number == ParameterSetNumberDeviceParameter.Value)
                                return parameterSet;
                        }
                    }

                    return PressureParameterSets[0];
                }

                return null;
            }
            // A null value or a missing number parameter makes the assignment do nothing. Nothing
            // is stored locally, so the getter reports the new set only after the parameter's
            // Value changes, which is when the handler in the constructor raises the notification.
            set
            {
                if (value != null && ParameterSetNumberDeviceParameter != null)
                {
                    // The write lock is set with the new number before the bytes are written to
                    // the device.
                    ParameterSetNumberDeviceParameter.SetWriteLock(value.Number);
                    ParameterSetNumberDeviceParameter.DeviceShell.Write(ParameterSetNumberDeviceParameter, ParameterSetNumberDeviceParameter.ToByteArray(value.Number));
                }
            }
        }

        private PressureParameterSet _selectedPressureParameterSet;
        /// <summary>
        /// This is the set chosen for viewing or editing, kept apart from the active set.
        /// </summary>
        public PressureParameterSet SelectedPressureParameterSet
        {
            // On the first read it is lazily initialised from the active set and does not follow
            // later changes of the active set. Assigning null makes the next read fall back to the
            // active set again.
            get { return _selectedPressureParameterSet ?? (_selectedPressureParameterSet = ActivePressureParameterSet); }
            set
            {
                // The comparison is by reference, so only a different object raises the
                // notification.
                if (value != _selectedPressureParameterSet)
                {
                    _selectedPressureParameterSet = value;
                    OnPropertyChanged<HydraulicDeviceController>(x => x.SelectedPressureParameterSet);
                }
            }
        }

        /// <summary>
        /// Set only by derived types; both pressure-set getters above treat null or an empty
        /// collection as having no set.
        /// </summary>
        public PressureParameterSets PressureParameterSets { get; protected set; }

        private IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// Null is ignored, which lets callers pass lookup results directly. Duplicates are not
        /// checked, so registering the same parameter twice lists it twice.
        /// </summary>
        protected void AddMonitorDeviceParameter(DeviceParameter deviceParameter)
        {
            if (deviceParameter != null)
                _deviceParameterMonitorList.Add(deviceParameter);
        }

        #region IDeviceParameterMonitorItem Members

        /// <summary>
        /// Always false for this controller.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Returns the list instance itself rather than a copy, so parameters registered later by
        /// derived types are seen by the monitor.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        #endregion
    }
}
