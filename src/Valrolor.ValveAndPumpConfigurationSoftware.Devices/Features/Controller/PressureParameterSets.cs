/*
 * Exposes a read-only list of pressure parameter sets and reports whether this pressure controller
 * exists and is active for the device model it was given. The device model's type, hardware
 * generation and selected control mode drive IsExisting and IsEffective. IsEffective in turn
 * decides the effective signal names, which fall back to an empty string or "IGNORE". The
 * constructor subscribes to the device model and, if one is given, to the state machine. When
 * either reports a relevant change, it raises PropertyChanged for the five derived properties so
 * that bound views re-read them.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Signal;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Muster für "Pressure-Parameter-Sets"
    /// </summary>
    public class PressureParameterSets : ReadOnlyCollection<PressureParameterSet>, INotifyPropertyChanged
    {
        /// <summary>
        /// The list passed in becomes the backing store of the read-only collection. The device
        /// model is used without a null check, so a null deviceModel throws when the constructor
        /// subscribes to it. The state machine may be null.
        /// </summary>
        public PressureParameterSets(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, Collection<PressureParameterSet> pressureParameterSets) : base(pressureParameterSets)
        {
            DeviceModel = deviceModel;
            if (stateMachine is not null)
            {
                // Any change of the state machine's CurrentState re-announces all five derived
                // properties. No cached values are cleared, because each property computes its
                // value freshly when it is read.
                stateMachine.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(StateMachine.StateMachine.CurrentState))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                        OnPropertyChanged(nameof(EffectiveSignalName));
                    }
                };
            }
            deviceModel.PropertyChanged += (s, a) => {
                // Only control mode, hardware generation and stage type trigger notifications. The
                // other inputs read by these properties, such as the set-point conditioning's
                // IsEffective, do not trigger one from here.
                if (a.PropertyName == nameof(IHydraulicDeviceModel.SelectedControlMode) || a.PropertyName == nameof(IHydraulicDeviceModel.HardwareGeneration) || a.PropertyName == nameof(HydraulicDeviceModel.StageType))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    OnPropertyChanged(nameof(EffectiveSignalName));
                }
            };
        }

        /// <summary>
        /// gibt an, ob der Regler PressureParameterSets für den Gerätetyp und die Hardware-Generation des Geräts existiert
        /// </summary>
        public bool IsExisting
        {
            // The device interfaces are checked in a fixed order: radial piston pump, digital
            // control valve, axis control valve. A model is accepted if it implements one of them
            // and its generation is GenA1 to GenA4. If the generation check fails, the next
            // interface test still runs.
            get
            {
                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                {
                    HydraulicDeviceHardwareGeneration hardwareGeneration = radialPistonPumpDeviceModel.HardwareGeneration;
                    if (hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA1 || hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA2 || hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA3 || hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA4)
                    {
                        return true;
                    }
                }
                if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                {
                    HydraulicDeviceHardwareGeneration hardwareGeneration2 = digitalControlValveDeviceModel.HardwareGeneration;
                    if (hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA1 || hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA2 || hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA3 || hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA4)
                    {
                        return true;
                    }
                }
                if (DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel)
                {
                    HydraulicDeviceHardwareGeneration hardwareGeneration3 = axisControlValveDeviceModel.HardwareGeneration;
                    if (hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA1 || hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA2 || hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA3 || hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA4)
                    {
                        return true;
                    }
                }
                // Any other device type, or a generation outside GenA1 to GenA4, means the
                // controller does not exist.
                return false;
            }
        }

        /// <summary>
        /// gibt an, ob der Regler PressureParameterSets im Kontext des Regelmodus, den Gerätetyp und die Hardware-Generation des Geräts effektiv verwendet wird
        /// </summary>
        public bool IsEffective
        {
            get
            {
                // This early exit makes the generation checks below redundant for the return
                // value, but they still select which control-mode list is used.
                if (!IsExisting)
                {
                    return false;
                }
                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                {
                    HydraulicDeviceHardwareGeneration hardwareGeneration = radialPistonPumpDeviceModel.HardwareGeneration;
                    if (hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA1 || hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA2 || hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA3 || hardwareGeneration == HydraulicDeviceHardwareGeneration.GenA4)
                    {
                        // For a pump, only the two closed-loop modes listed here count as
                        // effective. Any other selected mode yields false.
                        return new RadialPistonPumpControlMode[2]
                        {
                            RadialPistonPumpControlMode.PressureControlClosedLoop,
                            RadialPistonPumpControlMode.PqClosedLoop
                        }.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                    }
                }
                if (DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                {
                    HydraulicDeviceHardwareGeneration hardwareGeneration2 = digitalControlValveDeviceModel.HardwareGeneration;
                    if (hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA1 || hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA2 || hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA3 || hardwareGeneration2 == HydraulicDeviceHardwareGeneration.GenA4)
                    {
                        // A digital control valve also counts PFlowControl, giving three accepted
                        // modes.
                        return new DigitalControlValveControlMode[3]
                        {
                            DigitalControlValveControlMode.PressureControlClosedLoop,
                            DigitalControlValveControlMode.PqClosedLoop,
                            DigitalControlValveControlMode.PFlowControl
                        }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                    }
                }
                if (DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel)
                {
                    HydraulicDeviceHardwareGeneration hardwareGeneration3 = axisControlValveDeviceModel.HardwareGeneration;
                    if (hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA1 || hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA2 || hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA3 || hardwareGeneration3 == HydraulicDeviceHardwareGeneration.GenA4)
                    {
                        // An axis control valve accepts four modes, adding ForceControl to the
                        // valve list.
                        return new AxisControlValveControlMode[4]
                        {
                            AxisControlValveControlMode.PressureControlClosedLoop,
                            AxisControlValveControlMode.PqClosedLoop,
                            AxisControlValveControlMode.ForceControl,
                            AxisControlValveControlMode.PFlowControl
                        }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                    }
                }
                // This is reached only when IsExisting is true but no interface branch above
                // matched. The shown checks make that impossible, so the line acts as a fallback.
                return false;
            }
        }

        /// <summary>
        /// der Name des Eingangssignals (Druck-Sollwert) für diesen Regler
        /// </summary>
        public string InputSignalName
        {
            get
            {
                // The pump branch is tested before IValveDeviceModel. A model implementing both
                // interfaces therefore gets the pump format, with a single "|2" suffix.
                if (DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                {
                    if (radialPistonPumpDeviceModel.PressureSetPointConditionings.IsEffective)
                    {
                        // When set-point conditioning is active, the controller reads the
                        // conditioning block's output instead of the raw input. For example, a
                        // conditioning SignalName of "Foo" gives "Foo|2".
                        return $"{radialPistonPumpDeviceModel.PressureSetPointConditionings.SignalName}|2";
                    }
                    // Without active conditioning, the conditioning block's own input name is
                    // passed through unchanged.
                    return radialPistonPumpDeviceModel.PressureSetPointConditionings.InputSignalName;
                }
                if (DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    if (valveDeviceModel.PressureSetPointConditionings.IsEffective)
                    {
                        // Valves use a two-part suffix. A conditioning SignalName of "Foo" yields
                        // "Foo|2|50".
                        return $"{valveDeviceModel.PressureSetPointConditionings.SignalName}|2|50";
                    }
                    return valveDeviceModel.PressureSetPointConditionings.InputSignalName;
                }
                // Device models of neither kind have no pressure set-point source, so the name is
                // empty.
                return "";
            }
        }

        /// <summary>
        /// der Name des Eingangssignals für diesen Regler, falls er effektiv verwendet wird, sonst leer
        /// </summary>
        public string EffectiveInputSignalName => (IsEffective ? InputSignalName : "");

        /// <summary>
        /// der Name des Ausgangssignals für diesen Regler, falls er effektiv verwendet wird, sonst leer
        /// </summary>
        public string EffectiveOutputSignalName => (IsEffective ? $"{SignalName}|1" : "");

        /// <summary>
        /// der Name der Signal-Variable für diesen Regler
        /// </summary>
        public string SignalName => GetType().Name;

        /// <summary>
        /// der Name der Signal-Variable für diesen Regler, falls er effektiv verwendet wird, sonst "IGNORE"
        /// </summary>
        public string EffectiveSignalName => (IsEffective ? SignalName : "IGNORE");

        /// <summary>
        /// das übergeordnete Geräte-Modell
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// This private field holds the subscriber chain. The public PropertyChanged event only
        /// forwards add and remove calls to it, and all raising goes through this field.
        /// </summary>
        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// löst das Ereignis PropertyChanged aus
        /// </summary>
        /// <param name="propertyName">der Name der Eigenschaft, die sich geändert hat</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when there are no subscribers or the name is null. A null name
            // would otherwise reach subscribers as a refresh of every property.
            if (_propertyChanged != null && propertyName != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// löst das Ereignis PropertyChanged für die im Eigenschaftsausdruck angegebene Eigenschaft aus
        /// </summary>
        /// <param name="property">der Eigenschaftsausdruck der Eigenschaft, die sich geändert hat (Wenn die Eigenschaft ein Werttyp ist, muss der Parameter-Lambda-Ausdruck eine explizite Konvertierung in object (Convert(property)) enthalten.)</param>
        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            // This overload takes the property name from a lambda, such as x => x.IsEffective,
            // instead of a string. Nothing happens without subscribers or with a null expression.
            if (_propertyChanged != null && property != null)
            {
                System.Linq.Expressions.MemberExpression memberExpression = null;
                // For a value-type property, the lambda body is Convert(x.IsEffective) because of
                // the boxing to object. The member access is unwrapped from the conversion, so the
                // name still resolves to "IsEffective".
                if (property.Body.NodeType == System.Linq.Expressions.ExpressionType.Convert)
                {
                    memberExpression = ((System.Linq.Expressions.UnaryExpression)property.Body).Operand as System.Linq.Expressions.MemberExpression;
                }
                else if (property.Body.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess)
                {
                    // A reference-type property such as x => x.SignalName arrives as a plain
                    // member access and is used directly.
                    memberExpression = (property.Body as System.Linq.Expressions.MemberExpression);
                }

                // Other body shapes, such as a method call or a constant, leave memberExpression
                // null, and no event is raised.
                if (memberExpression != null)
                {
                    _propertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
                }
            }
        }

        /// <summary>
        /// The event's add and remove accessors route subscriptions to the private field. This lets
        /// the class check and invoke the handlers itself inside OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }
    }
}
