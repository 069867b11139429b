/*
 * Marks the conditioning effective while its sign mode parameter holds a nonzero numeric value. A
 * zero value or a missing parameter marks it not effective. The flag is computed once in the
 * constructor and again on each property change of the parameter.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    public class SignDependencySignalConditioning : SignalConditioning
    {
        public SignDependencySignalConditioning(string uniqueId,
                                                NumericDeviceParameter signModeDeviceParameter) : base(SignalConditioningType.SignDependency, uniqueId)
        {
            SignModeDeviceParameter = signModeDeviceParameter;

            if (signModeDeviceParameter != null)
            {
                // Any property change triggers a recompute, not only changes to the value. With a
                // null parameter there is no subscription, so the flag stays false.
                signModeDeviceParameter.PropertyChanged += (s, a) =>
                {
                    updateIsEffectiveFlag();
                };
            }

            updateIsEffectiveFlag();
        }

        public NumericDeviceParameter SignModeDeviceParameter { get; private set; }

        private void updateIsEffectiveFlag()
        {
            if((SignModeDeviceParameter != null) &&
               (SignModeDeviceParameter.NumericValue != decimal.Zero))
            {
                IsEffective = true;
            }
            else
            {
                IsEffective = false;
            }
        }
    }
}
