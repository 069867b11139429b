/*
 * Wraps the internal pressure transducer's value parameter and looks up its related scaling and
 * offset parameters in the same device's parameter list. It also keeps three fault detection flags
 * and pairs each with a reaction parameter. The flags change only through internal setters, and
 * each real change raises notifications for itself, for IsErrorActive and for the matching
 * effective flag. Listeners attached in the constructor raise the effective flag again when a
 * reaction parameter's Value changes, so bound views stay current whether detection or
 * configuration changes first.
 */
using System.Linq.Expressions;
using System.Windows;
using Valrolor.Common;
using Valrolor.FirmwareXmlParser;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    /// <summary>
    /// Internal pressure transducer with three faults. Each fault takes effect only when a reaction
    /// parameter is configured for it.
    /// </summary>
    public class InternalPressureTransducer : Input
    {
        /// <summary>
        /// valueDeviceParameter must not be null, because its DeviceShell is read at once. Any
        /// reaction parameter may be null: no listener is attached for it, and its effective flag
        /// stays false.
        /// </summary>
        public InternalPressureTransducer(NumericDeviceParameter valueDeviceParameter, NumericDeviceParameter cableBreakFaultReactionDeviceParameter,
            NumericDeviceParameter circuitFailureFaultReactionDeviceParameter, NumericDeviceParameter pressurePeakFaultReactionDeviceParameter)
        {
            ValueDeviceParameter = valueDeviceParameter;
            // These related parameters are found by fixed internal names, and each is null when
            // the device does not define that name.
            SupplyDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("prspri") as NumericDeviceParameter;
            HardwareShiftDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("prsshf") as NumericDeviceParameter;
            // Elements 0 and 1 of the same indexed parameter fill the numerator and the
            // denominator, so the two lookups differ only in the index.
            FactorNumeratorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("prssca[0]") as NumericDeviceParameter;
            FactorDenominatorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("prssca[1]") as NumericDeviceParameter;
            OffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("prsofs") as NumericDeviceParameter;
            // Reaction parameters are stored before the listeners below are attached, because the
            // null checks read these properties and not the arguments.
            CableBreakFaultReactionDeviceParameter = cableBreakFaultReactionDeviceParameter;
            CircuitFailureFaultReactionDeviceParameter = circuitFailureFaultReactionDeviceParameter;
            PressurePeakFaultReactionDeviceParameter = pressurePeakFaultReactionDeviceParameter;

            LocalizedDescription = new LocalizedString(() => Properties.Resources.InternalPressureTransducerDescription);
            // The lambda reads the description on each call, so the type text always matches
            // whatever the description currently returns.
            LocalizedType = new LocalizedString(() => LocalizedDescription.ToString());

            // A change to a reaction value can flip the effective flag without any change in
            // detection.
            if (CableBreakFaultReactionDeviceParameter != null)
            {
                CableBreakFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
                {
                    // Other property changes on the reaction parameter are ignored; only a change
                    // under this name can alter the effective result.
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<InternalPressureTransducer>(x => x.IsCableBreakEffective);
                    }
                };
            }

            if (CircuitFailureFaultReactionDeviceParameter != null)
            {
                CircuitFailureFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<InternalPressureTransducer>(x => x.IsCircuitFailureEffective);
                    }
                };
            }

            if (PressurePeakFaultReactionDeviceParameter != null)
            {
                PressurePeakFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged<InternalPressureTransducer>(x => x.IsPressurePeakEffective);
                    }
                };
            }
        }

        /// <summary>
        /// Assigned only in the constructor, so these stay fixed for the object's lifetime.
        /// </summary>
        public NumericDeviceParameter SupplyDeviceParameter { get; private set; }
        public NumericDeviceParameter HardwareShiftDeviceParameter { get; private set; }
        public NumericDeviceParameter FactorNumeratorDeviceParameter { get; private set; }
        public NumericDeviceParameter FactorDenominatorDeviceParameter { get; private set; }
        public NumericDeviceParameter OffsetDeviceParameter { get; private set; }

        public NumericDeviceParameter CableBreakFaultReactionDeviceParameter { get; private set; }
        public NumericDeviceParameter CircuitFailureFaultReactionDeviceParameter { get; private set; }
        public NumericDeviceParameter PressurePeakFaultReactionDeviceParameter { get; private set; }
        public LocalizedString LocalizedDescription { get; private set; }
        public LocalizedString LocalizedType { get; private set; }
        /// <summary>
        /// Reflects detection alone, whatever the reaction parameters say.
        /// </summary>
        public bool IsErrorActive => IsCableBreakDetected || IsCircuitFailureDetected || IsPressurePeakDetected;

        #region IsCableBreakDetected

        /// <summary>
        /// Starts false, so a new transducer reports no faults until detection sets one.
        /// </summary>
        private bool _isCableBreakDetected;

        public bool IsCableBreakDetected
        {
            get => _isCableBreakDetected;
            // Only real changes raise notifications, and each one also refreshes IsErrorActive and
            // the effective flag.
            internal set
            {
                // Example: if the field is false and true is assigned, three notifications fire.
                // Assigning true again fires none, and assigning false fires the same three again.
                if (value != _isCableBreakDetected)
                {
                    _isCableBreakDetected = value;
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsCableBreakDetected);
                    // IsErrorActive combines all three detection flags, so every detection setter
                    // has to raise it.
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsErrorActive);
                    // The effective flag depends on detection as well as the reaction value. The
                    // constructor listeners cover reaction changes, and this line covers detection
                    // changes.
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsCableBreakEffective);
                }
            }
        }

        /// <summary>
        /// Needs detection plus a reaction parameter that exists and is nonzero.
        /// </summary>
        public bool IsCableBreakEffective => CableBreakFaultReactionDeviceParameter != null
                                             && IsCableBreakDetected
                                             && CableBreakFaultReactionDeviceParameter.NumericValue != 0;

        #endregion

        #region IsCircuitFailureDetected

        private bool _isCircuitFailureDetected;

        public bool IsCircuitFailureDetected
        {
            get => _isCircuitFailureDetected;
            // Only code in the same assembly can set detection, so outside callers can read the
            // fault state but not change it.
            internal set
            {
                if (value != _isCircuitFailureDetected)
                {
                    _isCircuitFailureDetected = value;
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsCircuitFailureDetected);
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsErrorActive);
                    // Example: with the circuit failure detected and the reaction NumericValue at
                    // 0, IsErrorActive is true while IsCircuitFailureEffective stays false.
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsCircuitFailureEffective);
                }
            }
        }

        /// <summary>
        /// Needs detection plus a reaction parameter that exists and is nonzero.
        /// </summary>
        public bool IsCircuitFailureEffective => CircuitFailureFaultReactionDeviceParameter != null
                                                      && IsCircuitFailureDetected
                                                      && CircuitFailureFaultReactionDeviceParameter.NumericValue != 0;

        #endregion

        #region IsPressurePeakDetected

        private bool _isPressurePeakDetected;

        public bool IsPressurePeakDetected
        {
            get => _isPressurePeakDetected;
            internal set
            {
                // This uses the same change guard as the other two faults, so repeated writes with
                // an unchanged peak state raise nothing.
                if (value != _isPressurePeakDetected)
                {
                    _isPressurePeakDetected = value;
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsPressurePeakDetected);
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsErrorActive);
                    // Raised last, after the field is already updated, so a handler that reads
                    // IsPressurePeakEffective sees the new detection value.
                    OnPropertyChanged<InternalPressureTransducer>(x => x.IsPressurePeakEffective);
                }
            }
        }

        /// <summary>
        /// Needs detection plus a reaction parameter that exists and is nonzero.
        /// </summary>
        public bool IsPressurePeakEffective => PressurePeakFaultReactionDeviceParameter != null
                                             && IsPressurePeakDetected
                                             && PressurePeakFaultReactionDeviceParameter.NumericValue != 0;

        #endregion
    }
}
