/*
 * Models numbered pressure controller parameter sets and the collection that decides whether they
 * apply to the connected device. Each PressureParameterSet binds to indexed device parameters that
 * say which interface feeds its A and B inputs. It re-raises change notifications when those
 * values change. PressureParameterSets wraps a fixed list of such sets and derives whether
 * pressure control exists and is in effect from the device model's type, hardware generation and
 * selected control mode. It also derives the signal names used for wiring, listens to the state
 * machine and the device model, and announces its derived properties so bound views re-read them.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

    /// <summary>
    /// Base for one numbered parameter set; subclasses add their own parameters using the same
    /// Number - 1 indexing.
    /// </summary>
    public abstract class PressureParameterSet : Valrolor.Common.NotifyPropertyChangedItem
    {
        /// <summary>
        /// Number is 1-based while device parameter arrays are 0-based, so number 3 binds to
        /// "cmpprsitf[2]" and "cmpprsitfb[2]".
        /// </summary>
        protected PressureParameterSet(int number, IDeviceModel deviceModel)
        {
            Number = number;
            // The resource key is built inside the lambda from Number, e.g.
            // "PressureParameterSet3Name" for set 3; Number is assigned on the line above, so the
            // lambda sees it.
            LocalizedName = new Valrolor.Common.LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller.Properties.Resources.ResourceManager.GetString($"PressureParameterSet{Number}Name"));
            // Find may return nothing or a non-integer parameter; the as-cast then leaves the
            // property null, and IsInputAConnected reports false.
            InputAInterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsitf[{Number - 1}]") as IntegerDeviceParameter;
            if (InputAInterfaceNumberDeviceParameter != null)
            {
                // Only Value changes matter here; the handler re-raises IsInputAConnected so
                // bindings re-read the derived flag.
                InputAInterfaceNumberDeviceParameter.PropertyChanged += delegate(object s, global::System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged((PressureParameterSet x) => x.IsInputAConnected);
                    }
                };
            }
            // Same lookup as for input A but in the "cmpprsitfb" array, with the same Number - 1
            // index.
            InputBInterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsitfb[{Number - 1}]") as IntegerDeviceParameter;
            if (InputBInterfaceNumberDeviceParameter != null)
            {
                InputBInterfaceNumberDeviceParameter.PropertyChanged += delegate(object s, global::System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged((PressureParameterSet x) => x.IsInputBConnected);
                    }
                };
            }
        }

        /// <summary>
        /// Connected means the interface number is positive; 0, a negative value or a missing
        /// parameter gives false.
        /// </summary>
        public bool IsInputAConnected
        {
            get
            {
                if (InputAInterfaceNumberDeviceParameter != null)
                {
                    return InputAInterfaceNumberDeviceParameter.Value > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Same rule as input A: a positive interface number means connected, and anything else,
        /// including a missing parameter, gives false.
        /// </summary>
        public bool IsInputBConnected
        {
            get
            {
                if (InputBInterfaceNumberDeviceParameter != null)
                {
                    return InputBInterfaceNumberDeviceParameter.Value > 0;
                }
                return false;
            }
        }

        public int Number { get; private set; }

        public Valrolor.Common.LocalizedString LocalizedName { get; private set; }

        public IntegerDeviceParameter InputAInterfaceNumberDeviceParameter { get; private set; }

        public IntegerDeviceParameter InputBInterfaceNumberDeviceParameter { get; private set; }
    }

    /// <summary>
    /// Read-only view over the given list (ReadOnlyCollection wraps it rather than copying it),
    /// with its own change notification for the derived properties below.
    /// </summary>
    public class PressureParameterSets : ReadOnlyCollection<PressureParameterSet>, INotifyPropertyChanged
    {
        /// <summary>
        /// True when the device model is a radial piston pump, digital control valve or axis
        /// control valve whose HardwareGeneration lies between Div and Dcv4 inclusive, compared by
        /// enum order. A model that matches none of these types, or whose generation is outside the
        /// range, gives false.
        /// </summary>
        public bool IsExisting
        {
            get
            {
                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    IRadialPistonPumpDeviceModel deviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                    if (deviceModel.HardwareGeneration >= HydraulicDeviceHardwareGeneration.Div && deviceModel.HardwareGeneration <= HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        return true;
                    }
                }
                if (DeviceModel is IDigitalControlValveDeviceModel)
                {
                    IDigitalControlValveDeviceModel digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                    if (digitalControlValveDeviceModel.HardwareGeneration >= HydraulicDeviceHardwareGeneration.Div && digitalControlValveDeviceModel.HardwareGeneration <= HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        return true;
                    }
                }
                if (DeviceModel is IAxisControlValveDeviceModel)
                {
                    IAxisControlValveDeviceModel axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                    if (axisControlValveDeviceModel.HardwareGeneration >= HydraulicDeviceHardwareGeneration.Div && axisControlValveDeviceModel.HardwareGeneration <= HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Requires IsExisting, then checks that the selected control mode is one of the pressure
        /// modes listed for that device type. The lists differ: the pump accepts two modes, the
        /// digital valve three and the axis valve four. A branch whose generation check fails falls
        /// through to the next type test and finally to false.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                if (!IsExisting)
                {
                    return false;
                }
                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    IRadialPistonPumpDeviceModel deviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                    if (deviceModel.HardwareGeneration >= HydraulicDeviceHardwareGeneration.Div && deviceModel.HardwareGeneration <= HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        RadialPistonPumpControlMode[] pressureControlModes = new RadialPistonPumpControlMode[2]
                        {
                        RadialPistonPumpControlMode.PressureControlClosedLoop,
                        RadialPistonPumpControlMode.PqClosedLoop
                        };
                        return pressureControlModes.Contains(deviceModel.SelectedControlMode);
                    }
                }
                if (DeviceModel is IDigitalControlValveDeviceModel)
                {
                    IDigitalControlValveDeviceModel digitalControlValveDeviceModel = DeviceModel as IDigitalControlValveDeviceModel;
                    if (digitalControlValveDeviceModel.HardwareGeneration >= HydraulicDeviceHardwareGeneration.Div && digitalControlValveDeviceModel.HardwareGeneration <= HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        DigitalControlValveControlMode[] pressureControlModes = new DigitalControlValveControlMode[3]
                        {
                        DigitalControlValveControlMode.PressureControlClosedLoop,
                        DigitalControlValveControlMode.PqClosedLoop,
                        DigitalControlValveControlMode.PFlowControl
                        };
                        return pressureControlModes.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                    }
                }
                if (DeviceModel is IAxisControlValveDeviceModel)
                {
                    IAxisControlValveDeviceModel axisControlValveDeviceModel = DeviceModel as IAxisControlValveDeviceModel;
                    if (axisControlValveDeviceModel.HardwareGeneration >= HydraulicDeviceHardwareGeneration.Div && axisControlValveDeviceModel.HardwareGeneration <= HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        AxisControlValveControlMode[] pressureControlModes = new AxisControlValveControlMode[4]
                        {
                        AxisControlValveControlMode.PressureControlClosedLoop,
                        AxisControlValveControlMode.PqClosedLoop,
                        AxisControlValveControlMode.ForceControl,
                        AxisControlValveControlMode.PFlowControl
                        };
                        return pressureControlModes.Contains(axisControlValveDeviceModel.SelectedControlMode);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Pump models with effective set-point conditioning give "&lt;conditioning
        /// SignalName&gt;|2", and valve models give "&lt;SignalName&gt;|2|50". Otherwise the
        /// conditioning's own InputSignalName is passed through. Any other model gives an empty
        /// string, and this property does not consult IsEffective.
        /// </summary>
        public string InputSignalName
        {
            get
            {
                if (DeviceModel is IRadialPistonPumpDeviceModel)
                {
                    IRadialPistonPumpDeviceModel deviceModel = DeviceModel as IRadialPistonPumpDeviceModel;
                    if (deviceModel.PressureSetPointConditionings.IsEffective)
                    {
                        return $"{deviceModel.PressureSetPointConditionings.SignalName}|2";
                    }
                    return deviceModel.PressureSetPointConditionings.InputSignalName;
                }
                if (DeviceModel is IValveDeviceModel)
                {
                    IValveDeviceModel valveDeviceModel = DeviceModel as IValveDeviceModel;
                    if (valveDeviceModel.PressureSetPointConditionings.IsEffective)
                    {
                        return $"{valveDeviceModel.PressureSetPointConditionings.SignalName}|2|50";
                    }
                    return valveDeviceModel.PressureSetPointConditionings.InputSignalName;
                }
                return "";
            }
        }

        /// <summary>
        /// Empty whenever the sets are not in effect; otherwise the unfiltered InputSignalName.
        /// </summary>
        public string EffectiveInputSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    return "";
                }
                return InputSignalName;
            }
        }

        /// <summary>
        /// The output is the collection's SignalName with "|1" appended, e.g.
        /// "PressureParameterSets|1" for this class itself.
        /// </summary>
        public string EffectiveOutputSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    return "";
                }
                return $"{SignalName}|1";
            }
        }

        /// <summary>
        /// The runtime type name, so a subclass gets its own signal name without overriding this
        /// property.
        /// </summary>
        public string SignalName => GetType().Name;

        /// <summary>
        /// Gives "IGNORE" when not in effect, rather than the empty string used for the input and
        /// output names.
        /// </summary>
        public string EffectiveSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    return "IGNORE";
                }
                return SignalName;
            }
        }

        public IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// The subscriptions are made once here, and this class never removes them.
        /// </summary>
        public PressureParameterSets(IHydraulicDeviceModel deviceModel, StateMachine stateMachine, Collection<PressureParameterSet> pressureParameterSets)
            : base(pressureParameterSets)
        {
            DeviceModel = deviceModel;
            // The state machine is optional; without it, only device-model changes trigger
            // refreshes.
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += delegate(object s, PropertyChangedEventArgs a)
                {
                    // On a state change, the five derived properties are announced;
                    // InputSignalName is not among them.
                    if (a.PropertyName == "CurrentState")
                    {
                        OnPropertyChanged("IsExisting");
                        OnPropertyChanged("IsEffective");
                        OnPropertyChanged("EffectiveInputSignalName");
                        OnPropertyChanged("EffectiveOutputSignalName");
                        OnPropertyChanged("EffectiveSignalName");
                    }
                };
            }
            deviceModel.PropertyChanged += delegate(object s, PropertyChangedEventArgs a)
            {
                // These three model properties feed the IsExisting and IsEffective checks, so a
                // change to any of them re-announces the same five properties.
                if (a.PropertyName == "SelectedControlMode" || a.PropertyName == "HardwareGeneration" || a.PropertyName == "StageType")
                {
                    OnPropertyChanged("IsExisting");
                    OnPropertyChanged("IsEffective");
                    OnPropertyChanged("EffectiveInputSignalName");
                    OnPropertyChanged("EffectiveOutputSignalName");
                    OnPropertyChanged("EffectiveSignalName");
                }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers or the name is null.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null && propertyName != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Extracts the property name from a lambda such as x =&gt; x.IsEffective. A bool member is
        /// boxed to object, so the body is a Convert node wrapping the member access and must be
        /// unwrapped. A reference-type member yields the member access directly, and any other
        /// expression shape raises nothing.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T, object>> property)
        {
            if (this.PropertyChanged != null && property != null)
            {
                MemberExpression memberExpression = null;
                if (property.Body.NodeType == ExpressionType.Convert)
                {
                    memberExpression = ((UnaryExpression)property.Body).Operand as MemberExpression;
                }
                else if (property.Body.NodeType == ExpressionType.MemberAccess)
                {
                    memberExpression = property.Body as MemberExpression;
                }
                if (memberExpression != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
                }
            }
        }
    }
}
