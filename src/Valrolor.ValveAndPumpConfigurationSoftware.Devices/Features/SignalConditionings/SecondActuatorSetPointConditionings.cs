/*
 * Builds the set of signal conditionings for a device's second actuator set point, and works out
 * which signal feeds it and whether it is present and in effect. The constructor connects three
 * change sources. State machine changes and device model changes re-raise the notifications for
 * existence, effectiveness and the effective signal names. Device configuration support flags add
 * or remove the matching conditioning from Items. Each conditioning property re-checks its gating
 * conditions on every read and returns null when they fail. Otherwise it builds its object from
 * device parameters found by name and caches it, so the same instance is reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>
    /// Conditionings are held in the base collection through Add and Remove. As a parameter monitor
    /// item, the class monitors at most the single value parameter.
    /// </summary>
    public class SecondActuatorSetPointConditionings : SignalConditioningsBase, ISignalConditionings, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Lazily found value parameter. It stays null while the lookup fails, so the lookup is
        /// retried on every read until it succeeds.
        /// </summary>
        private DeviceParameter _valueDeviceParameter;
        /// <summary>
        /// A conditioning with a configuration support flag keeps two fields. The plain field is
        /// what the property exposes now and is set to null when the gating fails. The Instance
        /// field keeps the object once it is built. The configuration handler uses the Instance
        /// field to remove the object after the property has already turned null.
        /// </summary>
        private GainSignalConditioning _gainSignalConditioning;
        private GainSignalConditioning _gainSignalConditioningInstance;
        private CharacteristicSignalConditioning _characteristicSignalConditioning;
        private CharacteristicSignalConditioning _characteristicSignalConditioningInstance;
        /// <summary>
        /// Dead band has no support flag, so one cached field is enough.
        /// </summary>
        private DeadBandSignalConditioning _deadBandSignalConditioning;
        private ZeroCorrectionSignalConditioning _zeroCorrectionSignalConditioning;
        private ZeroCorrectionSignalConditioning _zeroCorrectionSignalConditioningInstance;
        /// <summary>
        /// Pilot counterpart of the zero correction, gated on the opposite stage type.
        /// </summary>
        private ZeroCorrectionSignalConditioning _pilotZeroCorrectionSignalConditioning;
        private ZeroCorrectionSignalConditioning _pilotZeroCorrectionSignalConditioningInstance;

        /// <summary>
        /// Filled only in the constructor, so a value parameter that first becomes findable later
        /// is not monitored.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        /// <summary>
        /// deviceModel and its DeviceConfiguration must not be null, because handlers are attached
        /// to both unconditionally. stateMachine may be null, in which case state changes raise no
        /// notifications.
        /// </summary>
        public SecondActuatorSetPointConditionings(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, Action changeAction)
        {
            DeviceModel = deviceModel;

            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) =>
                {
                    // The four dependent properties are recomputed in their getters, so raising
                    // the notifications is enough for listeners to read fresh values.
                    if (a.PropertyName == nameof(stateMachine.CurrentState))
                    {
                        OnPropertyChanged(nameof(IsExisting));
                        OnPropertyChanged(nameof(IsEffective));
                        OnPropertyChanged(nameof(EffectiveInputSignalName));
                        OnPropertyChanged(nameof(EffectiveOutputSignalName));
                    }
                };
            }

            // The same four notifications are raised on changes of control mode, hardware
            // generation, stage type or controller, because IsExisting, IsEffective and
            // InputSignalName branch on exactly these values.
            deviceModel.PropertyChanged += (s, a) =>
            {
                // When control mode has been changed (ControlMode instance itself changed).
                if (a.PropertyName == nameof(IAxisControlValveDeviceModel.SelectedControlMode)
                    || a.PropertyName == nameof(IValveDeviceModel.HardwareGeneration)
                    || a.PropertyName == nameof(IValveDeviceModel.StageType)
                    || a.PropertyName == nameof(IValveDeviceModel.Controller))
                {
                    OnPropertyChanged(nameof(IsExisting));
                    OnPropertyChanged(nameof(IsEffective));
                    OnPropertyChanged(nameof(EffectiveInputSignalName));
                    OnPropertyChanged(nameof(EffectiveOutputSignalName));
                }
            };

            this.DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
            {
                // The GainSignalConditioning read re-evaluates the support flag and clears or
                // restores the exposed field. Items is then brought in line: the retained instance
                // is removed when the property is now null, and the property value is added when
                // it is non-null and missing. Because of the Contains checks, a repeated identical
                // event leaves Items unchanged.
                if (a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported))
                {
                    OnPropertyChanged(nameof(GainSignalConditioning));

                    if ((this.GainSignalConditioning == null) && this.Items.Contains(this._gainSignalConditioningInstance))
                    {
                        Remove(this._gainSignalConditioningInstance);
                    }
                    else if ((this.GainSignalConditioning != null) && !this.Items.Contains(this.GainSignalConditioning))
                    {
                        Add(this.GainSignalConditioning);
                    }
                }

                // Same add and remove pattern for the compensation characteristic.
                if(a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported))
                {
                    OnPropertyChanged(nameof(CharacteristicSignalConditioning));

                    if ((this.CharacteristicSignalConditioning == null) && this.Items.Contains(this._characteristicSignalConditioningInstance))
                    {
                        Remove(this._characteristicSignalConditioningInstance);
                    }
                    else if ((this.CharacteristicSignalConditioning != null) && (!Items.Contains(this.CharacteristicSignalConditioning)))
                    {
                        Add(this.CharacteristicSignalConditioning);
                    }
                }

                // One support flag governs both the zero correction and its pilot counterpart, so
                // both are re-evaluated here. Which of them ends up in Items still depends on the
                // stage type.
                if (a.PropertyName == nameof(DeviceConfigurations.IDeviceConfiguration.IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported))
                {
                    OnPropertyChanged(nameof(ZeroCorrectionSignalConditioning));

                    if ((this.ZeroCorrectionSignalConditioning == null) && this.Items.Contains(this._zeroCorrectionSignalConditioningInstance))
                    {
                        Remove(this._zeroCorrectionSignalConditioningInstance);
                    }
                    else if ((this.ZeroCorrectionSignalConditioning != null) && (!Items.Contains(this.ZeroCorrectionSignalConditioning)))
                    {
                        Add(this.ZeroCorrectionSignalConditioning);
                    }

                    OnPropertyChanged(nameof(PilotZeroCorrectionSignalConditioning));

                    if (PilotZeroCorrectionSignalConditioning == null && Items.Contains(this._pilotZeroCorrectionSignalConditioningInstance))
                    {
                        Remove(this._pilotZeroCorrectionSignalConditioningInstance);
                    }
                    else if (PilotZeroCorrectionSignalConditioning != null && (!Items.Contains(PilotZeroCorrectionSignalConditioning)))
                    {
                        Add(PilotZeroCorrectionSignalConditioning);
                    }
                }
            };

            this.LocalizedName = new Common.LocalizedString(() => Properties.Resources.ActuatorSetPointConditioningsName);

            // Initial population: each conditioning is added only if its getter returns non-null
            // now. The handlers above react to support flag changes only, so a later change of
            // VDMA profile or stage type adds or removes nothing from Items.
            if (ValueDeviceParameter != null)
            {
                _deviceParameterMonitorList.Add(ValueDeviceParameter);
            }

            if (GainSignalConditioning != null)
            {
                Add(GainSignalConditioning);
            }

            if (CharacteristicSignalConditioning != null)
            {
                Add(CharacteristicSignalConditioning);
            }

            if (DeadBandSignalConditioning != null)
            {
                Add(DeadBandSignalConditioning);
            }

            if (ZeroCorrectionSignalConditioning != null)
            {
                Add(ZeroCorrectionSignalConditioning);
            }

            if (PilotZeroCorrectionSignalConditioning != null)
            {
                Add(PilotZeroCorrectionSignalConditioning);
            }
        }

        // This signal conditioning instance is available for the same control mode like for the "MainStagePositionController".
        public bool IsExisting
        {
            get
            {
                // Checks run in the order pump, digital control valve, axis control valve. The
                // first type that matches with one of the four listed generations decides. A
                // generation outside the four falls through to the remaining checks and finally to
                // false.
                if (this.DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                {
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            {
                                return false;
                            }
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            {
                                // A pump of a listed generation has this conditioning in every
                                // control mode except SlaveMode.
                                return radialPistonPumpDeviceModel.SelectedControlMode != RadialPistonPumpControlMode.SlaveMode;
                            }
                    }
                }

                if (this.DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            {
                                return false;
                            }
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            {
                                return true;
                            }
                    }
                }

                if (this.DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            {
                                return false;
                            }
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            {
                                return true;
                            }
                    }
                }

                return false;
            }
        }

        // This signal conditioning instance is effective for the same control mode like for the "MainStagePositionController".
        public bool IsEffective
        {
            get
            {
                // Effectiveness requires existence. After that, each device type lists the control
                // modes in which the conditioning acts; a mode not listed gives false.
                if (!this.IsExisting)
                {
                    return false;
                }

                if (this.DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                {
                    switch (radialPistonPumpDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            {
                                return false;
                            }
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            {
                                // A pump acts on it only in the stroke ring position, pressure and
                                // pQ modes listed.
                                return new RadialPistonPumpControlMode[]
                                {
                                    RadialPistonPumpControlMode.StrokeRingPositionOpenLoop,
                                    RadialPistonPumpControlMode.StrokeRingPositionClosedLoop,
                                    RadialPistonPumpControlMode.PressureControlOpenLoop,
                                    RadialPistonPumpControlMode.PressureControlClosedLoop,
                                    RadialPistonPumpControlMode.PqClosedLoop,
                                }.Contains(radialPistonPumpDeviceModel.SelectedControlMode);
                            }
                    }
                }

                if (this.DeviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                {
                    switch (digitalControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            {
                                return false;
                            }
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            {
                                // For a digital control valve the spool position, pressure, pQ and
                                // both flow modes count. FlowControl, for example, gives true.
                                return new DigitalControlValveControlMode[]
                                {
                                    DigitalControlValveControlMode.SpoolPositionOpenLoop,
                                    DigitalControlValveControlMode.SpoolPositionClosedLoop,
                                    DigitalControlValveControlMode.PressureControlOpenLoop,
                                    DigitalControlValveControlMode.PressureControlClosedLoop,
                                    DigitalControlValveControlMode.PqClosedLoop,
                                    DigitalControlValveControlMode.FlowControl,
                                    DigitalControlValveControlMode.PFlowControl,
                                }.Contains(digitalControlValveDeviceModel.SelectedControlMode);
                            }
                    }
                }

                if (this.DeviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel)
                {
                    switch (axisControlValveDeviceModel.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.Div:
                            {
                                return false;
                            }
                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            {
                                // The axis control valve list adds axis position, axis velocity
                                // and force control to the modes of the digital valve.
                                return new AxisControlValveControlMode[]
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
                                    AxisControlValveControlMode.PFlowControl,
                                }.Contains(axisControlValveDeviceModel.SelectedControlMode);
                            }
                    }
                }

                return false;
            }
        }

        public string InputSignalName
        {
            get
            {
                // The name is the upstream element's signal name plus "|2" when that element is
                // effective. When it is not, that element's own input name is passed through, so
                // the chain skips it.
                if (this.DeviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                {
                    // For a pump the name always comes from the switch-over signal. With no
                    // controller, the interpolated null leaves just "|2".
                    return $"{radialPistonPumpDeviceModel.Controller?.SwitchOver.SignalName}|2";
                }
                else if (this.DeviceModel is IValveDeviceModel valveDeviceModel)
                {
                    // Special: A three-stage valve configured as effective two-stage valve should be treated as two-stage valve.
                    if ((valveDeviceModel.HardwareGeneration != HydraulicDeviceHardwareGeneration.Div) && (valveDeviceModel.StageType == StageType.SingleStage))
                    {
                        // The main stage position set point for one-stage and two-satage valves.
                        if (valveDeviceModel.ActuatorSetPointConditionings.IsEffective)
                        {
                            return $"{valveDeviceModel.ActuatorSetPointConditionings.SignalName}|2";
                        }
                        else
                        {
                            return valveDeviceModel.ActuatorSetPointConditionings.InputSignalName;
                        }
                    }
                    else
                    {
                        // The main stage position set point for three-satage valves.
                        if (valveDeviceModel.Controller?.MainStagePositionController.IsEffective == true)
                        {
                            return $"{valveDeviceModel.Controller.MainStagePositionController.SignalName}|2";
                        }
                        else
                        {
                            // With no controller this returns null rather than an empty string.
                            return valveDeviceModel.Controller?.MainStagePositionController.InputSignalName;
                        }
                    }
                }

                // Devices that are neither pumps nor valves get an empty input name.
                return "";
            }
        }

        public string EffectiveInputSignalName
        {
            get
            {
                // Returns an empty string when not effective. When effective, InputSignalName can
                // still be null, as for a valve in the main stage branch without a controller,
                // since IsEffective does not look at the controller.
                if (!IsEffective)
                {
                    return "";
                }
                else
                {
                    return InputSignalName;
                }
            }
        }

        public string EffectiveOutputSignalName
        {
            get
            {
                if (!IsEffective)
                {
                    return "";
                }
                else
                {
                    // Named after the runtime type with "|1", for example
                    // "SecondActuatorSetPointConditionings|1" for an instance of this class.
                    return $"{this.SignalName}|1";
                }
            }
        }

        /// <summary>
        /// Uses the runtime type name, so a derived class reports its own name.
        /// </summary>
        public string SignalName => this.GetType().Name;

        public Common.LocalizedString LocalizedName { get; protected set; }
        public DeviceParameter ValueDeviceParameter
        {
            get
            {
                // Without a VDMA profile nothing is looked up, the cache is left as it is, and
                // null is returned.
                if (this.DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None)
                {
                    return null;
                }

                if (this._valueDeviceParameter == null)
                {
                    this._valueDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("pltspldem");
                }

                return this._valueDeviceParameter;
            }
        }

        public GainSignalConditioning GainSignalConditioning
        {
            get
            {
                // Checked on every read: a support flag that is off, no VDMA profile, or a
                // dual-stage device each clear the exposed field and return null. Only otherwise
                // is the retained instance built once and exposed.
                if (!this.DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported)
                {
                    this._gainSignalConditioning = null;
                }
                else if ((this.DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) || (this.DeviceModel.StageType == StageType.DualStage))
                {
                    this._gainSignalConditioning = null;
                }
                else if (this._gainSignalConditioning == null)
                {
                    if (this._gainSignalConditioningInstance == null)
                    {
                        // Each parameter is looked up under the spool name first and then the q
                        // name. The as cast treats a parameter of another type as missing, so
                        // either may be null and is passed to the constructor as it is.
                        NumericDeviceParameter gainTypeDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("spldirtyp") as NumericDeviceParameter
                            ?? this.DeviceModel.DeviceShell.DeviceParameterList.Find("qdirtyp") as NumericDeviceParameter;

                        NumericDeviceParameter gainFactorDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("spldirfct") as NumericDeviceParameter
                            ?? this.DeviceModel.DeviceShell.DeviceParameterList.Find("qdirfct") as NumericDeviceParameter;

                        this._gainSignalConditioningInstance = new GainSignalConditioning
                            (
                            "PositionGain",
                            gainTypeDeviceParameter,
                            gainFactorDeviceParameter
                            );
                    }

                    // Re-exposing the retained instance means a flag switched off and on again
                    // brings back the same object, with the parameters found when it was first
                    // built.
                    this._gainSignalConditioning = this._gainSignalConditioningInstance;
                }

                return this._gainSignalConditioning;
            }
        }

        public CharacteristicSignalConditioning CharacteristicSignalConditioning
        {
            get
            {
                if (!this.DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported)
                {
                    this._characteristicSignalConditioning = null;
                }
                else if ((this.DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) || (this.DeviceModel.StageType == StageType.DualStage))
                {
                    this._characteristicSignalConditioning = null;
                }
                else if (this._characteristicSignalConditioning == null)
                {
                    if (this._characteristicSignalConditioningInstance == null)
                    {
                        NumericDeviceParameter curveTypeDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("splchrtyp") as NumericDeviceParameter
                            ?? this.DeviceModel.DeviceShell.DeviceParameterList.Find("qchrtyp") as NumericDeviceParameter;

                        // The point table has no fallback name. It must be an
                        // IntegerDataBlockDeviceParameter, or it is null.
                        IntegerDataBlockDeviceParameter pointDataBlockDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("splchrtbl") as IntegerDataBlockDeviceParameter;

                        this._characteristicSignalConditioningInstance = new CharacteristicSignalConditioning
                            (
                            "PositionCharacteristic",
                            curveTypeDeviceParameter,
                            pointDataBlockDeviceParameter
                            );
                    }

                    this._characteristicSignalConditioning = this._characteristicSignalConditioningInstance;
                }

                return this._characteristicSignalConditioning;
            }
        }

        public DeadBandSignalConditioning DeadBandSignalConditioning
        {
            get
            {
                // Unlike the others there is no support flag. Dual-stage devices and devices
                // without a VDMA profile get null; otherwise the object, once built, is reused.
                if ((this.DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) || (this.DeviceModel.StageType == StageType.DualStage))
                {
                    return null;
                }

                if (this._deadBandSignalConditioning == null)
                {
                    // The type falls back from the spool name to the q name. The direction A,
                    // direction B and third tolerance parameters are looked up under spool names
                    // only.
                    NumericDeviceParameter tolerancTypeDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdtyp") as NumericDeviceParameter
                        ?? this.DeviceModel.DeviceShell.DeviceParameterList.Find("qdbdtyp") as NumericDeviceParameter;

                    NumericDeviceParameter toleranceDirectionADeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdsida") as NumericDeviceParameter;
                    NumericDeviceParameter toleranceDirectionBDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdsidb") as NumericDeviceParameter;
                    NumericDeviceParameter toleranceRSDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("spldbdtrs") as NumericDeviceParameter;

                    this._deadBandSignalConditioning = new DeadBandSignalConditioning
                        (
                        "PositionDeadBand",
                        tolerancTypeDeviceParameter,
                        toleranceDirectionADeviceParameter,
                        toleranceDirectionBDeviceParameter,
                        toleranceRSDeviceParameter
                        );
                }

                return this._deadBandSignalConditioning;
            }
        }

        public ZeroCorrectionSignalConditioning ZeroCorrectionSignalConditioning
        {
            get
            {
                if (!this.DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported)
                {
                    this._zeroCorrectionSignalConditioning = null;
                }
                else if ((this.DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) || (this.DeviceModel.StageType == StageType.DualStage))
                {
                    this._zeroCorrectionSignalConditioning = null;
                }
                else if (this._zeroCorrectionSignalConditioning == null)
                {
                    // This lookup runs each time the exposed field is null, but its result is used
                    // only when the retained instance has not been built yet.
                    NumericDeviceParameter zeroCorrectionSignalDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("splzrocor") as NumericDeviceParameter
                            ?? this.DeviceModel.DeviceShell.DeviceParameterList.Find("qzrocor") as NumericDeviceParameter;

                if (this._zeroCorrectionSignalConditioningInstance == null)
                {
                    this._zeroCorrectionSignalConditioningInstance = new ZeroCorrectionSignalConditioning
                        (
                        "PositionZeroCorrection",
                        zeroCorrectionSignalDeviceParameter
                        );
                }
                    this._zeroCorrectionSignalConditioning = this._zeroCorrectionSignalConditioningInstance;
                }

                return this._zeroCorrectionSignalConditioning;
            }
        }

        public ZeroCorrectionSignalConditioning PilotZeroCorrectionSignalConditioning
        {
            get
            {
                if (!this.DeviceModel.DeviceConfiguration.IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported)
                {
                    this._pilotZeroCorrectionSignalConditioning = null;
                }
                else if ((this.DeviceModel.VdmaProfileVersion == VdmaProfileVersion.None) || (this.DeviceModel.StageType == StageType.SingleStage))
                {
                    this._pilotZeroCorrectionSignalConditioning = null;
                }
                else if (this._pilotZeroCorrectionSignalConditioning == null)
                {
                    // Only the pilot parameter name is searched, with no fallback name.
                    NumericDeviceParameter zeroCorrectionSignalDeviceParameter = this.DeviceModel.DeviceShell.DeviceParameterList.Find("pltsplzrocor") as NumericDeviceParameter;

                    if (this._pilotZeroCorrectionSignalConditioningInstance == null)
                    {
                        // Shares the name "PositionZeroCorrection" with the main zero correction
                        // and is told apart from it by IsSecondActuatorConditioning.
                        this._pilotZeroCorrectionSignalConditioningInstance = new ZeroCorrectionSignalConditioning
                            (
                            "PositionZeroCorrection",
                            zeroCorrectionSignalDeviceParameter
                            )
                        {
                            IsSecondActuatorConditioning = true,
                        };
                    }

                    this._pilotZeroCorrectionSignalConditioning = this._pilotZeroCorrectionSignalConditioningInstance;
                }

                return this._pilotZeroCorrectionSignalConditioning;
            }
        }

        public IHydraulicDeviceModel DeviceModel { get; }

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;
        /// <summary>
        /// Returns the field itself, not a copy, so the monitor sees the same list that the
        /// constructor filled.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
