/*
 * Determines whether an axis position controller applies to the current hydraulic device model
 * and, when it does, supplies the signal names it uses. Every value is computed from the device
 * model on each read, so the constructor only wires change notifications that make bindings
 * re-read them. IsExisting is true only for an axis control valve model whose hardware generation
 * is Div, Nvce, X15 or Dcv4 and whose selected control mode is AxisPosition. IsEffective first
 * requires IsExisting and then repeats the same checks. Both effective signal names are empty
 * unless IsEffective holds: the input name is always empty, and the output name is the runtime
 * type name followed by "|1", e.g. "AxisPositionController|1".
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// A <see cref="AxisPositionController" /> object.
    /// </summary>
    public class AxisPositionController : NotifyPropertyChangedItem
    {
        #region Constructors

        /// <summary>
        /// Constructor for a <see cref="AxisPositionController" />
        /// </summary>
        /// <param name="deviceModel">The original <see cref="IHydraulicDeviceModel" /></param>
        /// <param name="stateMachine">A <see cref="Features.StateMachine.StateMachine"/> object.</param>
        public AxisPositionController(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            DeviceModel = deviceModel;

            // The state machine is optional; when it is null, only device model changes trigger
            // re-notification.
            if (stateMachine != null)
            {
                // A change of CurrentState re-announces all four computed properties, because none
                // of them is stored and bound views would otherwise keep showing old values. The
                // values themselves are read only from the device model, so they change here only
                // if the model has changed too.
                stateMachine.PropertyChanged += (s, a) => { if (a.PropertyName == nameof(stateMachine.CurrentState)) { OnPropertyChanged(nameof(IsExisting)); OnPropertyChanged(nameof(IsEffective)); OnPropertyChanged(nameof(EffectiveInputSignalName)); OnPropertyChanged(nameof(EffectiveOutputSignalName)); } };
            }

            // deviceModel must not be null: the subscription dereferences it, so a null argument
            // throws here. The model's property names are matched as string literals, so renaming
            // SelectedControlMode, HardwareGeneration or StageType on the model would silently
            // stop these refreshes.
            deviceModel.PropertyChanged += (s, a) => { if (a.PropertyName == "SelectedControlMode" || a.PropertyName == "HardwareGeneration" || a.PropertyName == "StageType") { OnPropertyChanged(nameof(IsExisting)); OnPropertyChanged(nameof(IsEffective)); OnPropertyChanged(nameof(EffectiveInputSignalName)); OnPropertyChanged(nameof(EffectiveOutputSignalName)); } };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the <see cref="AxisPositionController" /> exists.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                // The three model kinds are tested in a fixed order with as-casts. A null cast
                // result just skips that block, and a model that matches none of them falls
                // through to false.
                IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    // For radial piston pumps, the four listed generations rule this controller
                    // out. Other generations fall through to the later checks and end at false
                    // unless the model is also an axis control valve.
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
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

                // This check comes before the axis control valve check, so a model implementing
                // both interfaces returns false here before its control mode is looked at.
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
                            // This is the only path that can yield true. For example, an X15 axis
                            // control valve with SelectedControlMode AxisPosition exists, while
                            // the same valve in AxisVelocity mode does not.
                            return (axisControlValveDeviceModel.SelectedControlMode == AxisControlValveControlMode.AxisPosition);
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // This is reached for model kinds that none of the casts match and for any
                // generation outside the four listed, so a new generation stays non-existent until
                // it is added to these switches.
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the <see cref="AxisPositionController" /> is effective.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // This guard keeps the rule that IsEffective implies IsExisting. With the checks
                // as they stand, the code below adds no further condition, so IsEffective always
                // equals IsExisting.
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
                            return false;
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
                            // This tests membership in a one-element array. Adding modes here
                            // alone would change nothing, because the IsExisting guard above
                            // already demands AxisPosition.
                            return new AxisControlValveControlMode[] {
                                   AxisControlValveControlMode.AxisPosition,
                            }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                // A false result here also makes EffectiveInputSignalName and
                // EffectiveOutputSignalName return empty strings.
                return false;
            }
        }

        /// <summary>
        /// Gets the default input signal name of the <see cref="AxisPositionController" />.
        /// </summary>
        public string InputSignalName { get { return string.Empty; } }
        /// <summary>
        /// Gets the effective input signal name of the <see cref="AxisPositionController" />.
        /// </summary>
        public string EffectiveInputSignalName { get { if (!IsEffective) { return string.Empty; } return InputSignalName; } }
        /// <summary>
        /// Gets the effective output signal name of the <see cref="AxisPositionController" />.
        /// </summary>
        public string EffectiveOutputSignalName { get { if (!IsEffective) { return string.Empty; } return string.Format("{0}|1", SignalName); } }
        /// <summary>
        /// Gets the name of the <see cref="AxisPositionController" />.
        /// </summary>
        public string SignalName { get { return this.GetType().Name; } }

        /// <summary>
        /// Gets the original <see cref="IHydraulicDeviceModel" />
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }

        #endregion
    }
}
