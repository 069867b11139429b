/*
 * Assembles the radial piston pump controller by creating sixteen pressure parameter sets,
 * wrapping them in a PressureParameterSets collection and binding the pump's controller parameters
 * by name. Actual values such as the proportional, integrator and differentiator outputs are
 * handed to AddMonitorDeviceParameter, while gains and time constants are only looked up. The
 * power limitation, main stage calculation and master pump helpers share the same device model and
 * state machine. IsRotationSpeedSensorConfigured is derived from the speed interface parameter and
 * re-announced when its value changes.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    using System.Collections.ObjectModel;

    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

    public class RadialPistonPumpController : HydraulicDeviceController
    {
        /// <summary>
        /// A configured sensor means a nonzero interface number; a value of 0 or a missing
        /// parameter gives false.
        /// </summary>
        public bool IsRotationSpeedSensorConfigured
        {
            get
            {
                if (RotationSpeedInterfaceParameter != null)
                {
                    return RotationSpeedInterfaceParameter.NumericValue != 0.0m;
                }
                return false;
            }
        }

        public NumericDeviceParameter ActualProportionalValueDeviceParameter { get; private set; }

        public NumericDeviceParameter ActualIntegratorValueDeviceParameter { get; private set; }

        public NumericDeviceParameter ActualDifferentiatorValueDeviceParameter { get; private set; }

        public NumericDeviceParameter ActualPositionFeedbackPart1ValueDeviceParameter { get; private set; }

        public NumericDeviceParameter ActualPositionFeedbackPart2ValueDeviceParameter { get; private set; }

        public DeviceParameter ActualSuckLimitationValueDeviceParameter { get; private set; }

        public NumericDeviceParameter RotationSpeedInterfaceParameter { get; private set; }

        public NumericDeviceParameter MasterSpoolSetPointDeviceParameter { get; private set; }

        public NumericDeviceParameter MasterSpoolForwardDeviceParameter { get; private set; }

        public NumericDeviceParameter SlaveGainDeviceParameter { get; private set; }

        public NumericDeviceParameter RotationSpeedMotorRevolutionsPerMinuteTimeConstantParameter { get; private set; }

        public NumericDeviceParameter RotationSpeedMotorRevolutionsPerMinuteLastScaledParameter { get; private set; }

        public NumericDeviceParameter HydraulicCapabilityReferenceParameter { get; private set; }

        public NumericDeviceParameter HydraulicCapabilitySetPointParameter { get; private set; }
        public MainStageCalculation MainStageCalculation { get; private set; }

        public MasterPump MasterPump { get; private set; }
        public PowerLimitation PowerLimitation { get; private set; }

        /// <summary>
        /// Every lookup uses Find with an as-cast, so an absent or differently typed parameter
        /// leaves its property null.
        /// </summary>
        public RadialPistonPumpController(IHydraulicDeviceModel deviceModel, StateMachine stateMachine)
            : base(deviceModel, stateMachine)
        {
            Collection<PressureParameterSet> pressureParameterSets = new Collection<PressureParameterSet>();
            // Sets are numbered 1 to 16, and set i reads device array index i - 1, e.g. set 1 uses
            // "cmpprslim[0]".
            for (int i = 1; i <= 16; i++)
            {
                RadialPistonPumpPressureParameterSet radialPistonPumpPressureParameterSet = new RadialPistonPumpPressureParameterSet(i, deviceModel);
                NumericDeviceParameter suckLimitDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprslim[{i - 1}]") as NumericDeviceParameter;
                // The suck limitation is attached only when that set's limit parameter exists;
                // otherwise the set's SuckLimitation stays null.
                if (suckLimitDeviceParameter != null)
                {
                    radialPistonPumpPressureParameterSet.SuckLimitation = new SuckLimitation(suckLimitDeviceParameter);
                }
                pressureParameterSets.Add(radialPistonPumpPressureParameterSet);
            }
            // The collection keeps the list in the order it was built, so index 0 holds set 1 and
            // index 15 holds set 16.
            PressureParameterSets = new PressureParameterSets(deviceModel, stateMachine, pressureParameterSets);
            ActualProportionalValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprspro") as NumericDeviceParameter;
            AddMonitorDeviceParameter(ActualProportionalValueDeviceParameter);
            ActualIntegratorValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsint") as NumericDeviceParameter;
            AddMonitorDeviceParameter(ActualIntegratorValueDeviceParameter);
            ActualDifferentiatorValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsdt1") as NumericDeviceParameter;
            AddMonitorDeviceParameter(ActualDifferentiatorValueDeviceParameter);
            // Part 1 binds to array element 1 and part 2 to element 0.
            ActualPositionFeedbackPart1ValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsspl[1]") as NumericDeviceParameter;
            AddMonitorDeviceParameter(ActualPositionFeedbackPart1ValueDeviceParameter);
            ActualPositionFeedbackPart2ValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsspl[0]") as NumericDeviceParameter;
            AddMonitorDeviceParameter(ActualPositionFeedbackPart2ValueDeviceParameter);
            // Kept as a plain DeviceParameter with no numeric cast, so the property is set
            // whenever the name is found.
            ActualSuckLimitationValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("scklim");
            AddMonitorDeviceParameter(ActualSuckLimitationValueDeviceParameter);
            NumericDeviceParameter powerLimitationDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pwrlim") as NumericDeviceParameter;
            // PowerLimitation stays null for devices without "pwrlim"; MainStageCalculation and
            // MasterPump below are always created.
            if (powerLimitationDeviceParameter != null)
            {
                PowerLimitation = new PowerLimitation(deviceModel, stateMachine, powerLimitationDeviceParameter);
            }
            MainStageCalculation = new MainStageCalculation(deviceModel, stateMachine);
            MasterPump = new MasterPump(deviceModel, stateMachine);
            RotationSpeedInterfaceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("rpmitfnum") as NumericDeviceParameter;
            if (RotationSpeedInterfaceParameter != null)
            {
                // Re-raises the derived sensor flag whenever the interface number changes.
                RotationSpeedInterfaceParameter.PropertyChanged += delegate(object s, global::System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged((RadialPistonPumpController x) => x.IsRotationSpeedSensorConfigured);
                    }
                };
            }
            MasterSpoolSetPointDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splsetmst") as NumericDeviceParameter;
            AddMonitorDeviceParameter(MasterSpoolSetPointDeviceParameter);
            MasterSpoolForwardDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splfwdmst") as NumericDeviceParameter;
            AddMonitorDeviceParameter(MasterSpoolForwardDeviceParameter);
            // The slave gain and the rotation speed time constant are looked up but not registered
            // for monitoring, unlike the scaled speed value below.
            SlaveGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splfwdmstpgn") as NumericDeviceParameter;
            RotationSpeedMotorRevolutionsPerMinuteTimeConstantParameter = deviceModel.DeviceShell.DeviceParameterList.Find("rpmptm") as NumericDeviceParameter;
            RotationSpeedMotorRevolutionsPerMinuteLastScaledParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsrpm") as NumericDeviceParameter;
            AddMonitorDeviceParameter(RotationSpeedMotorRevolutionsPerMinuteLastScaledParameter);
            // These two are found by numeric identifier and subindex instead of by name, and
            // neither is registered for monitoring.
            HydraulicCapabilityReferenceParameter = deviceModel.DeviceShell.DeviceParameterList.Find((ushort)8998, 1) as NumericDeviceParameter;
            HydraulicCapabilitySetPointParameter = deviceModel.DeviceShell.DeviceParameterList.Find((ushort)8999, 1) as NumericDeviceParameter;
        }
    }
}
