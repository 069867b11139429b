/*
 * Models the hardware block at the end of the controller chain for the generations Div, Nvce, X15
 * and Dcv4, and works out which upstream signal feeds it. IsExisting is true for a radial piston
 * pump, digital control valve or axis control valve model of one of those generations, regardless
 * of control mode. IsEffective requires IsExisting and then applies identical checks, so the two
 * always agree. InputSignalName reads the pilot stage position controller of the model's
 * Controller: it takes that controller's SignalName plus "|2" when the controller is effective,
 * and otherwise passes on that controller's own InputSignalName. EffectiveOutputSignalName is
 * always empty, while state machine and model changes are forwarded as notifications.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// A <see cref="Hardware" /> object.
    /// </summary>
    public class Hardware : NotifyPropertyChangedItem
    {
        #region Constructors

        /// <summary>
        /// Constructor for a <see cref="Hardware" />
        /// </summary>
        /// <param name="deviceModel">The original <see cref="IHydraulicDeviceModel" /></param>
        /// <param name="stateMachine">A <see cref="Features.StateMachine.StateMachine"/> object.</param>
        public Hardware(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            // This is stored before the subscriptions. InputSignalName later reaches through this
            // model to its Controller.
            DeviceModel = deviceModel;

            // The state machine is optional; with null, only model changes re-raise notifications.
            if (stateMachine != null)
            {
                // A CurrentState change re-announces the computed properties so bindings read them
                // again. None of them depends on the state machine itself.
                stateMachine.PropertyChanged += (s, a) => { if (a.PropertyName == nameof(stateMachine.CurrentState)) { OnPropertyChanged(nameof(IsExisting)); OnPropertyChanged(nameof(IsEffective)); OnPropertyChanged(nameof(EffectiveInputSignalName)); OnPropertyChanged(nameof(EffectiveOutputSignalName)); } };
            }

            // The names are matched as literals against the model's property names. A null
            // deviceModel throws here. A pilot stage controller becoming effective does not raise
            // a refresh here, so InputSignalName is re-read only when one of these events fires.
            deviceModel.PropertyChanged += (s, a) => { if (a.PropertyName == "SelectedControlMode" || a.PropertyName == "HardwareGeneration" || a.PropertyName == "StageType") { OnPropertyChanged(nameof(IsExisting)); OnPropertyChanged(nameof(IsEffective)); OnPropertyChanged(nameof(EffectiveInputSignalName)); OnPropertyChanged(nameof(EffectiveOutputSignalName)); } };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the <see cref="Hardware" /> exists.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // Unlike the controller classes, every model kind returns true for the listed
                // generations. Control mode is never consulted.
                IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        {
                            // For example, a Dcv4 radial piston pump has a hardware block in every
                            // control mode.
                            return true;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // Digital control valves of the listed generations exist here as well.
                IDigitalControlValveDeviceModel digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                if (digitalControlValveDeviceModel != null)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        {
                            return true;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // Axis control valves of the listed generations also exist, whichever axis mode is
                // selected.
                IAxisControlValveDeviceModel axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        {
                            return true;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // This is reached only for other generations or model kinds not matched above.
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the <see cref="Hardware" /> is effective.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // After this guard the checks below return exactly what IsExisting returned, so
                // IsEffective cannot differ from IsExisting.
                if (!IsExisting)
                {
                    return false;
                }

                IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        {
                            // A pump of a listed generation is effective.
                            return true;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                IDigitalControlValveDeviceModel digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                if (digitalControlValveDeviceModel != null)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        {
                            return true;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                IAxisControlValveDeviceModel axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                        {
                            return true;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the default input signal name of the <see cref="Hardware" />.
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // This is not gated by generation or IsExisting; only EffectiveInputSignalName
                // applies that gate. The pump is tested before IValveDeviceModel, so a model
                // implementing both uses this branch.
                IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    // The effectiveness of the pilot stage position controller decides whether the
                    // hardware reads that controller's output or bypasses it.
                    if (radialPistonPumpDeviceModel.Controller.PilotStagePositionController.IsEffective)
                    {
                        // The controller's output name is formed here. For example, if its
                        // SignalName is "P", the hardware input becomes "P|2".
                        return string.Format("{0}|2", radialPistonPumpDeviceModel.Controller.PilotStagePositionController.SignalName);
                    }
                    else
                    {
                        // When the pilot stage controller is not effective, its own input name is
                        // passed through. The hardware then receives whatever signal would have
                        // fed that controller.
                        return radialPistonPumpDeviceModel.Controller.PilotStagePositionController.InputSignalName;
                    }
                }

                // This applies the same rule to any model implementing IValveDeviceModel, using
                // that model's Controller.
                IValveDeviceModel valveDeviceModel = DeviceModel as IValveDeviceModel;
                if (valveDeviceModel != null)
                {
                    // If the valve's pilot stage position controller is effective, its signal name
                    // plus "|2" is the input.
                    if (valveDeviceModel.Controller.PilotStagePositionController.IsEffective)
                    {
                        return string.Format("{0}|2", valveDeviceModel.Controller.PilotStagePositionController.SignalName);
                    }
                    else
                    {
                        // Otherwise the valve's pilot stage controller is bypassed and its input
                        // name is handed on.
                        return valveDeviceModel.Controller.PilotStagePositionController.InputSignalName;
                    }
                }

                // Any other model kind has no upstream signal, and an empty name is returned.
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets the effective input signal name of the <see cref="Hardware" />.
        /// </summary>
        public string EffectiveInputSignalName { get { if (!IsEffective) { return string.Empty; } return InputSignalName; } }
        /// <summary>
        /// Gets the effective output signal name of the <see cref="Hardware" />.
        /// </summary>
        public string EffectiveOutputSignalName { get { return string.Empty; } }
        /// <summary>
        /// Gets the name of the <see cref="Hardware" />.
        /// </summary>
        public string SignalName { get { return this.GetType().Name; } }

        /// <summary>
        /// Gets the original <see cref="IHydraulicDeviceModel" />
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }

        #endregion
    }
}
