/*
 * Decides whether the main stage calculation block applies and which signals it reads and writes,
 * computing all values from the device model on each read. It exists only for a radial piston pump
 * of generation Div, Nvce, X15 or Dcv4 whose IsInSlaveOperationType is true. It becomes effective
 * only when that pump's SelectedControlMode is also SlaveMode; valves of those generations and
 * every other case give false. Its input comes from the pump's main stage position controller. Its
 * output name is the runtime type name plus "|1", e.g. "MainStageCalculation|1". Both effective
 * names are empty while the block is not effective.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// A <see cref="MainStageCalculation" /> object.
    /// </summary>
    public class MainStageCalculation : NotifyPropertyChangedItem
    {
        #region Constructors

        /// <summary>
        /// Constructor for a <see cref="MainStageCalculation" />
        /// </summary>
        /// <param name="deviceModel">The original <see cref="IHydraulicDeviceModel" /></param>
        /// <param name="stateMachine">A <see cref="Features.StateMachine.StateMachine"/> object.</param>
        public MainStageCalculation(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            DeviceModel = deviceModel;

            // The state machine may be null, in which case only model changes re-raise
            // notifications.
            if (stateMachine != null)
            {
                // A CurrentState change re-announces the four computed properties. Their values
                // come from the device model only.
                stateMachine.PropertyChanged += (s, a) => { if (a.PropertyName == nameof(stateMachine.CurrentState)) { OnPropertyChanged(nameof(IsExisting)); OnPropertyChanged(nameof(IsEffective)); OnPropertyChanged(nameof(EffectiveInputSignalName)); OnPropertyChanged(nameof(EffectiveOutputSignalName)); } };
            }

            // IsInSlaveOperationType is watched in addition to the names used by the other
            // controller classes, because IsExisting reads it. The names are matched as string
            // literals. A null deviceModel throws here.
            deviceModel.PropertyChanged += (s, a) => { if (a.PropertyName == "SelectedControlMode" || a.PropertyName == "HardwareGeneration" || a.PropertyName == "StageType" || a.PropertyName == "IsInSlaveOperationType") { OnPropertyChanged(nameof(IsExisting)); OnPropertyChanged(nameof(IsEffective)); OnPropertyChanged(nameof(EffectiveInputSignalName)); OnPropertyChanged(nameof(EffectiveOutputSignalName)); } };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the <see cref="MainStageCalculation" /> exists.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // Only the pump branch can return true, so every non-pump model ends at false.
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
                            // For the listed generations, existence follows the pump's slave
                            // operation flag directly. For example, a Nvce pump with
                            // IsInSlaveOperationType false has no main stage calculation.
                            return radialPistonPumpDeviceModel.IsInSlaveOperationType;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // Digital control valves of the listed generations never have this block.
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
                            return false;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // Axis control valves of the listed generations never have this block either.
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
                            return false;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // This is reached for pumps or valves of other generations and for unmatched model
                // kinds.
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the <see cref="MainStageCalculation" /> is effective.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // The IsExisting guard means the pump must already be of a listed generation and
                // be in slave operation before its control mode is checked.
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
                            // The control mode must also be SlaveMode. For example, a Dcv4 pump
                            // with IsInSlaveOperationType true exists, but in any mode other than
                            // SlaveMode it is not effective and both effective names are empty.
                            return new RadialPistonPumpControlMode[] {
                                RadialPistonPumpControlMode.SlaveMode,
                             }.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // These valve branches are unreachable after the guard, since IsExisting is false
                // for these valves, and they also return false.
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
                            return false;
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
                            return false;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // This covers every case not resolved by a branch above.
                return false;
            }
        }

        /// <summary>
        /// Gets the default input signal name of the <see cref="MainStageCalculation" />.
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // Only radial piston pumps supply an input name. This property is not gated by
                // effectiveness; EffectiveInputSignalName applies that gate.
                IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    // The effectiveness of the main stage position controller decides whether its
                    // output or its own input feeds this block.
                    if (radialPistonPumpDeviceModel.Controller.MainStagePositionController.IsEffective)
                    {
                        // For example, if the main stage position controller's SignalName is "M",
                        // the input here is "M|2".
                        return string.Format("{0}|2", radialPistonPumpDeviceModel.Controller.MainStagePositionController.SignalName);
                    }
                    else
                    {
                        // When the main stage position controller is not effective, its input name
                        // is passed through, bypassing it.
                        return radialPistonPumpDeviceModel.Controller.MainStagePositionController.InputSignalName;
                    }
                }

                // Non-pump models have no input for this block.
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets the effective input signal name of the <see cref="MainStageCalculation" />.
        /// </summary>
        public string EffectiveInputSignalName { get { if (!IsEffective) { return string.Empty; } return InputSignalName; } }
        /// <summary>
        /// Gets the effective output signal name of the <see cref="MainStageCalculation" />.
        /// </summary>
        public string EffectiveOutputSignalName { get { if (!IsEffective) { return string.Empty; } return string.Format("{0}|1", SignalName); } }
        /// <summary>
        /// Gets the name of the <see cref="MainStageCalculation" />.
        /// </summary>
        public string SignalName { get { return this.GetType().Name; } }

        /// <summary>
        /// Gets the original <see cref="IHydraulicDeviceModel" />
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }

        #endregion
    }
}
