/*
 * Binds one numbered pressure controller parameter set of a valve to the device parameters it
 * reads and writes. The constructor looks each property up by name in the device shell's parameter
 * list. Per-set names take number - 1 as their array index, and shared names have no index. Two
 * integer reference parameters hold a value that selects another device parameter. The class
 * resolves them into IntegratorPreloadParameterDeviceParameter and
 * PositionFeedbackParameterDeviceParameter at construction and again whenever their Value changes.
 * The Change methods work the other way: they turn a chosen parameter into a reference value and
 * write it to the device.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// The base constructor receives the same number and model, and this class keeps its own
    /// reference to the model for device writes and reference resolution.
    /// </summary>
    public class ValvePressureParameterSet : PressureParameterSet
    {
        /// <summary>
        /// Backing field for the parameter selected by the preload reference value. It stays null
        /// when the device has no preload reference parameter, because the update method then never
        /// runs.
        /// </summary>
        private DeviceParameter _integratorPreloadParameterDeviceParameter;
        private DeviceParameter _positionFeedbackParameterDeviceParameter;
        /// <summary>
        /// Needed after construction, because the Change and update methods reach the device shell
        /// through it.
        /// </summary>
        private readonly IDeviceModel _deviceModel;

        public ValvePressureParameterSet(int number, IDeviceModel deviceModel) : base(number, deviceModel)
        {
            _deviceModel = deviceModel;
            // The number is one-based: set 1 reads index [0], and set 2 reads "cmpprspgn[1]". Each
            // lookup is cast with as, so a null result or a parameter of another type leaves the
            // property null, and callers must check for null before use.
            ProportionalGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprspgn[{number - 1}]") as NumericDeviceParameter;
            ProportionalTimeConstantDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsptm[{number - 1}]") as NumericDeviceParameter;
            IntegratorFactorDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsigf[{number - 1}]") as NumericDeviceParameter;
            IntegratorGainSwitchThreshold = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsignswitrs[{number - 1}]") as NumericDeviceParameter;
            IntegratorControlRangeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsicr[{number - 1}]") as NumericDeviceParameter;
            IntegratorGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsign[{number - 1}]") as NumericDeviceParameter;
            IntegratorPGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"prsintfbapgn[{number - 1}]") as NumericDeviceParameter;
            // These preload parameters use fixed names with no set index, so every parameter set
            // of the same device resolves to the same objects.
            IntegratorPreloadGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsintprlpgn") as NumericDeviceParameter;
            IntegratorPreloadModeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsintprlmod") as NumericDeviceParameter;
            IntegratorPreloadValue1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsintprlvar[0]") as NumericDeviceParameter;
            IntegratorPreloadValue2DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsintprlvar[1]") as NumericDeviceParameter;
            IntegratorUpperLimitDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsiup[{number - 1}]") as NumericDeviceParameter;
            IntegratorLowerLimitDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsilo[{number - 1}]") as NumericDeviceParameter;
            Differentiator1GainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsdgn[{number - 1}]") as NumericDeviceParameter;
            Differentiator2GainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsdgn_2[{number - 1}]") as NumericDeviceParameter;
            Differentiator1T1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsdtm[{number - 1}]") as NumericDeviceParameter;
            Differentiator2T1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsdtm_2[{number - 1}]") as NumericDeviceParameter;
            Differentiator1FeedbackDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsfbspgn[{number - 1}]") as NumericDeviceParameter;
            Differentiator2FeedbackDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsfbspgn_2[{number - 1}]") as NumericDeviceParameter;
            // Also unindexed, so the same spool parameter is shared across all sets.
            SpoolActualValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splval") as NumericDeviceParameter;
            PositionFeedbackGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"prsfwp[{number - 1}]") as NumericDeviceParameter;
            PositionFeedbackOffsetDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"prsffwofs[{number - 1}]") as NumericDeviceParameter;
            UpperLimit1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsupp[{number - 1}]") as NumericDeviceParameter;
            LowerLimit1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprslow[{number - 1}]") as NumericDeviceParameter;
            UpperLimit2DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"prsoutupp[{number - 1}]") as NumericDeviceParameter;
            LowerLimit2DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"prsoutlow[{number - 1}]") as NumericDeviceParameter;
            HydraulicCapacityDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprschy[{number - 1}]") as NumericDeviceParameter;
            // The reference parameter is an IntegerDeviceParameter rather than a numeric one,
            // because its Value encodes which other parameter is targeted.
            IntegratorPreloadReferenceParameterDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsintprlpar") as IntegerDeviceParameter;
            if (IntegratorPreloadReferenceParameterDeviceParameter != null)
            {
                // Re-resolves the target each time the reference Value changes and ignores
                // notifications for other properties.
                IntegratorPreloadReferenceParameterDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        updateIntegratorPreloadParameter();
                    }
                };
                // Resolves once at construction, so the target is set before any change
                // notification arrives.
                updateIntegratorPreloadParameter();
            }
            // Unlike the preload reference, the position feedback reference is indexed per set.
            PositionFeedbackReferenceParameterDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"prsffwpar[{number - 1}]") as IntegerDeviceParameter;
            if (PositionFeedbackReferenceParameterDeviceParameter != null)
            {
                PositionFeedbackReferenceParameterDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        updatePositionFeedbackParameter();
                    }
                };
                updatePositionFeedbackParameter();
            }
        }

        public NumericDeviceParameter ProportionalGainDeviceParameter { get; private set; }

        public NumericDeviceParameter ProportionalTimeConstantDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorFactorDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorControlRangeDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorGainSwitchThreshold { get; private set; }

        public NumericDeviceParameter IntegratorGainDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorPGainDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorPreloadGainDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorPreloadModeDeviceParameter { get; private set; }

        /// <summary>
        /// The setter is private, so only updateIntegratorPreloadParameter assigns this property,
        /// and change notification fires only when a different parameter is resolved.
        /// </summary>
        public DeviceParameter IntegratorPreloadParameterDeviceParameter {
            get => _integratorPreloadParameterDeviceParameter;
            private set {
                if (value != _integratorPreloadParameterDeviceParameter) {
                    _integratorPreloadParameterDeviceParameter = value;
                    OnPropertyChanged<ValvePressureParameterSet>(x => x.IntegratorPreloadParameterDeviceParameter);
                }
            }
        }

        public NumericDeviceParameter IntegratorPreloadValue1DeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorPreloadValue2DeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorUpperLimitDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorLowerLimitDeviceParameter { get; private set; }

        public NumericDeviceParameter Differentiator1GainDeviceParameter { get; private set; }

        public NumericDeviceParameter Differentiator2GainDeviceParameter { get; private set; }

        public NumericDeviceParameter Differentiator1T1DeviceParameter { get; private set; }

        public NumericDeviceParameter Differentiator2T1DeviceParameter { get; private set; }

        public NumericDeviceParameter Differentiator1FeedbackDeviceParameter { get; private set; }

        public NumericDeviceParameter Differentiator2FeedbackDeviceParameter { get; private set; }

        public NumericDeviceParameter SpoolActualValueDeviceParameter { get; private set; }

        public NumericDeviceParameter PositionFeedbackGainDeviceParameter { get; private set; }

        public NumericDeviceParameter PositionFeedbackOffsetDeviceParameter { get; private set; }

        /// <summary>
        /// Follows the same pattern as the preload target: it is assigned only by
        /// updatePositionFeedbackParameter and notifies only on a real change.
        /// </summary>
        public DeviceParameter PositionFeedbackParameterDeviceParameter {
            get => _positionFeedbackParameterDeviceParameter;
            private set {
                if (value != _positionFeedbackParameterDeviceParameter) {
                    _positionFeedbackParameterDeviceParameter = value;
                    OnPropertyChanged<ValvePressureParameterSet>(x => x.PositionFeedbackParameterDeviceParameter);
                }
            }
        }

        public NumericDeviceParameter UpperLimit1DeviceParameter { get; private set; }

        public NumericDeviceParameter LowerLimit1DeviceParameter { get; private set; }

        public NumericDeviceParameter UpperLimit2DeviceParameter { get; private set; }

        public NumericDeviceParameter LowerLimit2DeviceParameter { get; private set; }

        public NumericDeviceParameter HydraulicCapacityDeviceParameter { get; private set; }

        /// <summary>
        /// This constructor does not set these two properties, so they stay null until code in the
        /// same assembly assigns them through the internal setters.
        /// </summary>
        public NumericDeviceParameter RampSlopeDeviceParameter { get; internal set; }

        public NumericDeviceParameter SwitchingModeDeviceParameter { get; internal set; }

        public IntegerDeviceParameter IntegratorPreloadReferenceParameterDeviceParameter { get; private set; }
        
        public IntegerDeviceParameter PositionFeedbackReferenceParameterDeviceParameter { get; private set; }

        /// <summary>
        /// Selects a new preload target by writing its reference value to the device, and does
        /// nothing when no reference parameter was found. IntegratorPreloadParameterDeviceParameter
        /// is not assigned here; it changes only when the reference parameter's Value changes and
        /// the handler re-resolves it.
        /// </summary>
        public void ChangeIntegratorPreloadParameterDeviceParameter(DeviceParameter integratorPreloadParameterDeviceParameter)
        {
            if (IntegratorPreloadReferenceParameterDeviceParameter != null)
            {
                // CalcReferenceValue turns the chosen parameter into the integer the reference
                // parameter stores. That same value is passed to SetWriteLock and then serialized
                // with ToByteArray for the write.
                int value = DeviceParameter.CalcReferenceValue(integratorPreloadParameterDeviceParameter);
                IntegratorPreloadReferenceParameterDeviceParameter.SetWriteLock(value);
                _deviceModel.DeviceShell.Write(IntegratorPreloadReferenceParameterDeviceParameter, IntegratorPreloadReferenceParameterDeviceParameter.ToByteArray(value));
            }
        }

        /// <summary>
        /// Does the same for the position feedback reference, and is also a no-op when that
        /// reference parameter is absent.
        /// </summary>
        public void ChangePositionFeedbackParameterDeviceParameter(DeviceParameter positionFeedbackParameterDeviceParameter)
        {
            if (PositionFeedbackReferenceParameterDeviceParameter != null)
            {
                int value = DeviceParameter.CalcReferenceValue(positionFeedbackParameterDeviceParameter);
                PositionFeedbackReferenceParameterDeviceParameter.SetWriteLock(value);
                _deviceModel.DeviceShell.Write(PositionFeedbackReferenceParameterDeviceParameter, PositionFeedbackReferenceParameterDeviceParameter.ToByteArray(value));
            }
        }

        /// <summary>
        /// Maps the current reference value back to a parameter through CalcReferencedParameter and
        /// the device shell. Assigning through the property keeps the change notification tied to
        /// an actual difference.
        /// </summary>
        private void updateIntegratorPreloadParameter()
        {
            if (IntegratorPreloadReferenceParameterDeviceParameter != null)
            {
                IntegratorPreloadParameterDeviceParameter = DeviceParameter.CalcReferencedParameter(IntegratorPreloadReferenceParameterDeviceParameter.Value, _deviceModel.DeviceShell);
            }
        }

        private void updatePositionFeedbackParameter()
        {
            if (PositionFeedbackReferenceParameterDeviceParameter != null)
            {
                PositionFeedbackParameterDeviceParameter = DeviceParameter.CalcReferencedParameter(PositionFeedbackReferenceParameterDeviceParameter.Value, _deviceModel.DeviceShell);
            }
        }
    }
}
