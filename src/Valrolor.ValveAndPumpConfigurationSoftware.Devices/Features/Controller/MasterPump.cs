/*
 * Decides whether a master-pump block exists and is active for one hydraulic device model, and
 * builds the signal names used to wire it. IsExisting is true only for a radial piston pump of a
 * listed hardware generation that is in slave operation type. IsEffective then also requires
 * SlaveMode as the selected control mode. Each Effective name returns its plain name while the
 * block is active and an empty string otherwise. The constructor subscribes to the state machine
 * and the device model, so existence, effectiveness and the four effective names are raised again
 * together whenever one of their inputs changes.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Defines the <see cref="MasterPump" />.
    /// </summary>
    public class MasterPump : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Builds the master-pump block. deviceModel must be non-null, while stateMachine may be
        /// null and is then simply not observed.
        /// </summary>
        public MasterPump(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine)
        {
            // Every getter reads the model through this property, which is set once here and never
            // changes afterwards.
            DeviceModel = deviceModel;

            // Without a state machine, no CurrentState handler is attached. The device-model
            // handler below still keeps the derived properties up to date.
            if (stateMachine != null)
            {
                // Nothing in this class removes this handler, so the state machine's event keeps
                // this block reachable for as long as the state machine lives.
                stateMachine.PropertyChanged += (s, a) =>
                {
                    // Only CurrentState changes are handled. None of the getters reads the state
                    // machine, so this re-raise only makes bindings read the same inputs again.
                    if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                    {
                        // Existence is raised first, then effectiveness, then the four names gated
                        // on it. The device-model handler raises the same six in the same order,
                        // so a new derived property must be added to both lists.
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveTopOutputSignalName));
                        OnPropertyChanged(nameof(EffectiveBottomOutputSignalName));
                        OnPropertyChanged(nameof(EffectiveGainOutputSignalName));
                    }
                };
            }

            // This subscription has no null check, so a null deviceModel throws
            // NullReferenceException here, after DeviceModel has already been assigned.
            deviceModel.PropertyChanged += (s, a) =>
            {
                // IsInSlaveOperationType is watched because pump existence depends on it. For
                // valve models that name is not expected to be raised.
                if (a.PropertyName == nameof(IRadialPistonPumpDeviceModel.SelectedControlMode) ||
                    a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration) ||
                    a.PropertyName == nameof(IHydraulicDeviceModel.StageType) ||
                    a.PropertyName == nameof(IRadialPistonPumpDeviceModel.IsInSlaveOperationType))
                {
                    // These are the same six notifications as in the state-machine handler.
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveTopOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveBottomOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveGainOutputSignalName));
                }
            };
        }

        /// <summary>
        /// Gets a value indicating whether Exists.
        /// </summary>
        public bool IsExisting
        {
            // Each device kind is tested with its own cast, in the order pump, digital valve, axis
            // valve. A model that matches none of them, or has a generation outside the four
            // listed, reaches the final false.
            get
            {
                // For models that are not pumps, the as cast yields null, so they skip this branch
                // instead of throwing.
                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    // A pump of an unlisted generation leaves this switch without returning. It
                    // then falls through to the valve casts and, unless it also implements a valve
                    // interface, ends at false.
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // A pump has the master-pump block only while it is in slave operation
                            // type.
                            return radialPistonPumpDeviceModel.IsInSlaveOperationType;
                    }
                }

                // Both valve branches return false for every listed generation, and unlisted
                // generations also end at false. For valves the result is therefore false in every
                // case.
                var digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                if (digitalControlValveDeviceModel != null)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // Valves of the listed generations never have this block.
                            return false;
                    }
                }

                var axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return false;
                    }
                }

                // Example: a pump on Dcv4 with IsInSlaveOperationType true returns true at the
                // pump switch, while an axis valve on X15 returns false at the axis switch. Only
                // models outside the three casts, or with unlisted generations, get here.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Effective.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // Effective only when it exists and the pump is in SlaveMode. So both the slave
                // operation type and the SlaveMode control mode are required.
                if (IsExisting == false)
                {
                    return false;
                }

                // After the IsExisting guard, only a listed-generation pump that is in slave
                // operation type can be here.
                var radialPistonPumpDeviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                if (radialPistonPumpDeviceModel != null)
                {
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            // The array has one element, so Contains is equivalent to comparing
                            // SelectedControlMode with SlaveMode. Example: a pump in slave
                            // operation type with SelectedControlMode PqClosedLoop exists but is
                            // not effective, so all four of its effective names are empty.
                            return new RadialPistonPumpControlMode[]
                            {
                                RadialPistonPumpControlMode.SlaveMode,
                            }.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                    }
                }

                var digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                if (digitalControlValveDeviceModel != null)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return false;
                    }
                }

                var axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                if (axisControlValveDeviceModel != null)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// This block has no upstream input, so the name is always empty, whether or not the block
        /// is active.
        /// </summary>
        public string InputSignalName
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Both branches return an empty string, because InputSignalName is always empty.
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                if (IsEffective == false)
                {
                    return "";
                }
                else return InputSignalName;
            }
        }

        public string TopOutputSignalName
        {
            get
            {
                // Each output pin is pin 1 of its own sub-signal. For example, TopSignalName
                // "MasterPump_top" gives "MasterPump_top|1".
                return $"{TopSignalName}|1";
            }
        }
        /// <summary>
        /// While the block is inactive this reports an empty string instead of "MasterPump_top|1",
        /// so the wiring sees no connection on the top output.
        /// </summary>
        public string EffectiveTopOutputSignalName
        {
            get
            {
                if (IsEffective == false)
                {
                    return "";
                }
                else
                {
                    return TopOutputSignalName;
                }
            }
        }
        /// <summary>
        /// Uses the same pin-1 scheme as the top output, giving for example "MasterPump_bottom|1"
        /// for this class.
        /// </summary>
        public string BottomOutputSignalName
        {
            get
            {
                return $"{BottomSignalName}|1";
            }
        }
        /// <summary>
        /// Empty while IsEffective is false. Both constructor handlers raise this name whenever
        /// existence or effectiveness may have changed.
        /// </summary>
        public string EffectiveBottomOutputSignalName
        {
            get
            {
                if (IsEffective == false)
                {
                    return "";
                }
                else
                {
                    return BottomOutputSignalName;
                }
            }
        }

        /// <summary>
        /// Gives "MasterPump_gain|1" for this class, or the runtime type name of a subclass
        /// followed by "_gain|1".
        /// </summary>
        public string GainOutputSignalName
        {
            get
            {
                return $"{GainSignalName}|1";
            }
        }
        /// <summary>
        /// Gated in the same way as the top and bottom outputs: the full gain output name while
        /// active, an empty string otherwise.
        /// </summary>
        public string EffectiveGainOutputSignalName
        {
            get
            {
                if (IsEffective == false)
                {
                    return "";
                }
                else
                {
                    return GainOutputSignalName;
                }
            }
        }

        public string TopSignalName
        {
            get
            {
                // Built from the runtime type name, so a subclass changes all three sub-signal
                // names.
                return $"{this.GetType().Name}_top";
            }
        }

        /// <summary>
        /// Uses the same runtime-type prefix as TopSignalName, so the three sub-signals of one
        /// instance always share one prefix.
        /// </summary>
        public string BottomSignalName
        {
            get
            {
                return $"{this.GetType().Name}_bottom";
            }
        }

        /// <summary>
        /// Ends in "_gain". GainOutputSignalName appends "|1" to this name.
        /// </summary>
        public string GainSignalName
        {
            get
            {
                return $"{this.GetType().Name}_gain";
            }
        }
        /// <summary>
        /// Gets the DeviceModel.
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }
    }
}
