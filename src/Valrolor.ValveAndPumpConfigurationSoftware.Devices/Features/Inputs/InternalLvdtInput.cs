/*
 * Models the internal LVDT position input of a hydraulic device and keeps its bindable properties
 * current. The constructor subscribes to the state machine, the device model, the device
 * configuration and three fault-reaction parameters. When a relevant source property changes, it
 * re-raises change notifications for the computed properties that read it, because those
 * properties store nothing and would not otherwise be re-read. Whether the input is effective
 * depends on the LVDT existence flag, the device kind, its hardware generation and its selected
 * control mode. Three detected-fault flags are set from inside the assembly. Each one combines
 * with its fault-reaction parameter to give an effective fault only when that reaction value is
 * nonzero.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Valrolor.Common;
using Valrolor.FirmwareXmlParser;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    /// <summary>
    /// Input whose existence and effectiveness are computed on each read from the device model
    /// rather than cached.
    /// </summary>
    public class InternalLvdtInput : Input
    {
        public InternalLvdtInput(IDeviceModel deviceModel, StateMachine.StateMachine stateMachine, NumericDeviceParameter valueDeviceParameter, NumericDeviceParameter cableBreakFaultReactionDeviceParameter,
            NumericDeviceParameter positionOutOfRangeFaultReactionDeviceParameter, NumericDeviceParameter circuitFailureFaultReactionDeviceParameter)
        {
            DeviceModel = deviceModel;
            StateMachine = stateMachine;
            // A null state machine is accepted, and then state changes raise no notifications from
            // here.
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) =>
                {
                    // Only a CurrentState change counts; every other state machine property change
                    // is ignored.
                    if (a.PropertyName == nameof(Features.StateMachine.StateMachine.CurrentState))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    }
                };
            }

            // deviceModel must not be null, because this subscription dereferences it without a
            // check.
            deviceModel.PropertyChanged += (s, a) =>
            {
                // The names are compared as plain strings, so any model raising one of these three
                // property names triggers the notifications, whatever interface it implements.
                if (a.PropertyName == nameof(IRadialPistonPumpDeviceModel.SelectedControlMode)
                    || a.PropertyName == nameof(IRadialPistonPumpDeviceModel.HardwareGeneration)
                    || a.PropertyName == nameof(IValveDeviceModel.StageType))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                }
            };
            // Only a hydraulic model that already has a configuration gets this subscription; a
            // configuration assigned later is not observed.
            if ((deviceModel as IHydraulicDeviceModel)?.DeviceConfiguration != null)
            {
                (deviceModel as IHydraulicDeviceModel).DeviceConfiguration.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsInternalLVDTExisting))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                    }
                };
            }

            ValueDeviceParameter = valueDeviceParameter;
            // Looked up by a fixed name in the device shell that owns the value parameter, so
            // valueDeviceParameter must not be null. The as cast leaves the property null when the
            // name is absent or the parameter is not numeric.
            CustomOffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("lvdcusofs") as NumericDeviceParameter;
            CableBreakFaultReactionDeviceParameter = cableBreakFaultReactionDeviceParameter;
            PositionOutOfRangeFaultReactionDeviceParameter = positionOutOfRangeFaultReactionDeviceParameter;
            CircuitFailureFaultReactionDeviceParameter = circuitFailureFaultReactionDeviceParameter;

            // The lambda runs when the string is read, so the valve's current stage type picks the
            // text. A single-stage valve gets the single LVDT text, any other valve stage gets the
            // pilot text, and a non-valve device gets the internal LVDT text.
            LocalizedName = new LocalizedString(() =>
            {
                if (DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    return valveDeviceModel.StageType == StageType.SingleStage
                        ? Properties.Resources.SingleLvdtInputName
                        : Properties.Resources.PilotLvdtInputName;
                }

                return Properties.Resources.InternalLvdtInputName;
            });
            LocalizedDescription = new LocalizedString(() =>
            {
                if (DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    return valveDeviceModel.StageType == StageType.SingleStage
                        ? Properties.Resources.SingleLvdtInputDescription
                        : Properties.Resources.PilotLvdtInputDescription;
                }

                return Properties.Resources.InternalLvdtInputDescription;
            });
            // The type text is read from the description each time, so it follows the same
            // stage-type choice.
            LocalizedType = new LocalizedString(() => LocalizedDescription.ToString());

            // A null fault-reaction parameter is allowed; there is then no subscription, and the
            // matching effective property stays false.
            if (CableBreakFaultReactionDeviceParameter != null)
            {
                CableBreakFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
                {
                    // A change to the reaction parameter's Value can switch IsCableBreakEffective
                    // even when the detected flag stays the same.
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<InternalLvdtInput>(x => x.IsCableBreakEffective);
                    }
                };
            }

            if (PositionOutOfRangeFaultReactionDeviceParameter != null)
            {
                PositionOutOfRangeFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<InternalLvdtInput>(x => x.IsPositionOutOfRangeEffective);
                    }
                };
            }

            if (CircuitFailureFaultReactionDeviceParameter != null)
            {
                CircuitFailureFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<InternalLvdtInput>(x => x.IsCircuitFailureEffective);
                    }
                };
            }
        }

        /// <summary>
        /// A null model, shell or configuration shell at any step yields false instead of throwing.
        /// </summary>
        public bool IsExisting => DeviceModel?.DeviceShell?.DeviceConfigurationShell?.IsInternalLVDTExisting ?? false;
        /// <summary>
        /// True only when the LVDT exists, the device is a pump or valve of generation Div, Nvce,
        /// X15 or Dcv4, and the selected control mode is one that reads the LVDT. Every other
        /// device type or generation returns false.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // When the LVDT does not exist, the input is never effective, whatever the mode.
                if (!IsExisting)
                {
                    return false;
                }

                // Example: a pump of generation X15 in SlaveMode returns true. The same pump of
                // any other generation skips this block and goes on to the later type checks.
                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                {
                    if (radialPistonPumpDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div
                        || radialPistonPumpDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce
                        || radialPistonPumpDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15
                        || radialPistonPumpDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        return new[]
                        {
                            RadialPistonPumpControlMode.StrokeRingPositionOpenLoop,
                            RadialPistonPumpControlMode.StrokeRingPositionClosedLoop,
                            RadialPistonPumpControlMode.PressureControlOpenLoop,
                            RadialPistonPumpControlMode.PressureControlClosedLoop,
                            RadialPistonPumpControlMode.PqClosedLoop,
                            RadialPistonPumpControlMode.SlaveMode
                        }.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                    }
                }

                if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                {
                    if (digitalControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div
                        || digitalControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce
                        || digitalControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15
                        || digitalControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        return new[]
                        {
                            DigitalControlValveControlMode.SpoolPositionOpenLoop,
                            DigitalControlValveControlMode.SpoolPositionClosedLoop,
                            DigitalControlValveControlMode.PressureControlOpenLoop,
                            DigitalControlValveControlMode.PressureControlClosedLoop,
                            DigitalControlValveControlMode.PqClosedLoop,
                            DigitalControlValveControlMode.FlowControl,
                            DigitalControlValveControlMode.PFlowControl
                        }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                    }
                }

                if (DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel)
                {
                    if (axisControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div
                        || axisControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce
                        || axisControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15
                        || axisControlValveDeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        return new[]
                        {
                            AxisControlValveControlMode.SpoolPositionOpenLoop,
                            AxisControlValveControlMode.SpoolPositionClosedLoop,
                            AxisControlValveControlMode.PressureControlOpenLoop,
                            AxisControlValveControlMode.PressureControlClosedLoop,
                            AxisControlValveControlMode.PqClosedLoop,
                            AxisControlValveControlMode.AxisPosition,
                            AxisControlValveControlMode.AxisVelocity,
                            AxisControlValveControlMode.ForceControl,
                            AxisControlValveControlMode.FlowControl,
                            AxisControlValveControlMode.PFlowControl
                        }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Because this is empty, EffectiveInputSignalName is empty whether or not the input is
        /// effective.
        /// </summary>
        public string InputSignalName => "";

        public string EffectiveInputSignalName => IsEffective ? InputSignalName : "";

        /// <summary>
        /// The output name is built from the class name. For this class it yields
        /// "InternalLvdtInput|1".
        /// </summary>
        public string EffectiveOutputSignalName => IsEffective ? $"{SignalName}|1" : "";

        /// <summary>
        /// Uses the runtime type, so a derived class yields its own name here and in the output
        /// signal name.
        /// </summary>
        public string SignalName => GetType().Name;
        /// <summary>
        /// Reported as in use for every device, with no condition.
        /// </summary>
        public override bool IsInUse => true;
        public IDeviceModel DeviceModel { get; }
        public StateMachine.StateMachine StateMachine { get; }
        public NumericDeviceParameter CustomOffsetDeviceParameter { get; private set; }
        public NumericDeviceParameter CableBreakFaultReactionDeviceParameter { get; private set; }
        public NumericDeviceParameter PositionOutOfRangeFaultReactionDeviceParameter { get; private set; }
        public NumericDeviceParameter CircuitFailureFaultReactionDeviceParameter { get; private set; }
        public LocalizedString LocalizedName { get; private set; }
        public LocalizedString LocalizedDescription { get; private set; }
        public LocalizedString LocalizedType { get; private set; }
        /// <summary>
        /// True as soon as any one of the three detected flags is set, regardless of the
        /// fault-reaction settings.
        /// </summary>
        public bool IsErrorActive => IsCableBreakDetected || IsPositionOutOfRangeDetected || IsCircuitFailureDetected;

        #region IsCableBreakDetected

        private bool _isCableBreakDetected;

        public bool IsCableBreakDetected
        {
            get => _isCableBreakDetected;
            // Only code in this assembly can set the flag. Notifications are raised only on a real
            // change, so writing the same value twice raises nothing.
            internal set
            {
                if (value != _isCableBreakDetected)
                {
                    _isCableBreakDetected = value;
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsCableBreakDetected);
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsErrorActive);
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsCableBreakEffective);
                }
            }
        }

        /// <summary>
        /// Example: detected true with reaction value 0 gives false, and with reaction value 2
        /// gives true. A missing parameter always gives false.
        /// </summary>
        public bool IsCableBreakEffective => CableBreakFaultReactionDeviceParameter != null
                                             && IsCableBreakDetected
                                             && CableBreakFaultReactionDeviceParameter.NumericValue != 0;

        #endregion

        #region IsPositionOutOfRangeDetected

        private bool _isPositionOutOfRangeDetected;

        public bool IsPositionOutOfRangeDetected
        {
            get => _isPositionOutOfRangeDetected;
            internal set
            {
                if (value != _isPositionOutOfRangeDetected)
                {
                    _isPositionOutOfRangeDetected = value;
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsPositionOutOfRangeDetected);
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsErrorActive);
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsPositionOutOfRangeEffective);
                }
            }
        }

        /// <summary>
        /// Same rule as the cable-break case: detection alone is not enough; the reaction value
        /// must also be nonzero.
        /// </summary>
        public bool IsPositionOutOfRangeEffective => PositionOutOfRangeFaultReactionDeviceParameter != null
                                             && IsPositionOutOfRangeDetected
                                             && PositionOutOfRangeFaultReactionDeviceParameter.NumericValue != 0;

        #endregion

        #region IsCircuitFailureDetected

        private bool _isCircuitFailureDetected;

        public bool IsCircuitFailureDetected
        {
            get => _isCircuitFailureDetected;
            internal set
            {
                if (value != _isCircuitFailureDetected)
                {
                    _isCircuitFailureDetected = value;
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsCircuitFailureDetected);
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsErrorActive);
                    OnPropertyChanged<InternalLvdtInput>(x => x.IsCircuitFailureEffective);
                }
            }
        }

        /// <summary>
        /// Same rule as the other two faults, applied to the circuit-failure flag and its reaction
        /// parameter.
        /// </summary>
        public bool IsCircuitFailureEffective => CircuitFailureFaultReactionDeviceParameter != null
                                                      && IsCircuitFailureDetected
                                                      && CircuitFailureFaultReactionDeviceParameter.NumericValue != 0;

        #endregion
    }
}
