/*
 * Extends the position set-point conditioning chain with hybrid correction and leakage
 * compensation, both only for devices whose profile version is FluidPowerDevice. Each is built
 * lazily from a parameter looked up by name and then cached. The constructor adds both to the
 * chain when they are available. For any other profile, both properties return null and the chain
 * keeps only what the base class built.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    public class StrokeRingPositionSetPointConditionings : PositionSetPointConditionings
    {
        /// <summary>
        /// Cache fields filled by the property getters. They stay null unless the profile check
        /// passes.
        /// </summary>
        private HybridCorrectionSignalConditioning _hybridCorrectionSignalConditioning;
        private LeakageCompensationSignalConditioning _leakageCompensationSignalConditioning;

        public StrokeRingPositionSetPointConditionings(IHydraulicDeviceModel deviceModel,
                                                       StateMachine.StateMachine stateMachine,
                                                       System.Action changeAction) : base(deviceModel, stateMachine, changeAction)
        {
            // set localized name
            LocalizedName = new Common.LocalizedString(() => Resources.StrokeRingPositionSetPointConditioningsName);

            // Reading the property here triggers the lazy creation. Hybrid correction is added
            // before leakage compensation.
            if (HybridCorrectionSignalConditioning != null)
            {
                Add(HybridCorrectionSignalConditioning);
            }

            if (LeakageCompensationSignalConditioning != null)
            {
                Add(LeakageCompensationSignalConditioning);
            }
        }

        public HybridCorrectionSignalConditioning HybridCorrectionSignalConditioning
        {
            get
            {
                // we need to check the device profile
                if (DeviceModel.VdmaProfileVersion != VdmaProfileVersion.FluidPowerDevice)
                {
                    // The profile is checked on every read, before the cache, so a non-matching
                    // profile returns null even when an instance has already been cached.
                    return null;
                }


                if (_hybridCorrectionSignalConditioning == null)
                {
                    // parhybflw
                    var hybridCorrectionDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("parhybflw") as NumericDeviceParameter;
                    // A missing or non-numeric parameter still produces a conditioning, holding a
                    // null parameter.
                    _hybridCorrectionSignalConditioning = new HybridCorrectionSignalConditioning("PositionHybridCorrection",
                                                                                                 hybridCorrectionDeviceParameter);
                }

                // return
                return _hybridCorrectionSignalConditioning;
            }
        }

        public LeakageCompensationSignalConditioning LeakageCompensationSignalConditioning
        {
            get
            {
                // we need to check the device profile
                if (DeviceModel.VdmaProfileVersion != VdmaProfileVersion.FluidPowerDevice)
                {
                    return null;
                }


                if (_leakageCompensationSignalConditioning == null)
                {
                    // prslekfct
                    var leakageCompensationDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("prslekfct") as DoubleDeviceParameter;
                    // A missing parameter, or one that is not a double parameter, still produces a
                    // conditioning, holding a null parameter.
                    _leakageCompensationSignalConditioning = new LeakageCompensationSignalConditioning("PositionLeakageCompensation",
                                                                                                       leakageCompensationDeviceParameter);
                }

                // return
                return _leakageCompensationSignalConditioning;
            }
        }
    }
}
