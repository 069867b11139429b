/*
 * Marks the conditioning effective while its offset parameter holds a nonzero numeric value. A
 * zero value or a missing parameter marks it not effective. The flag is computed in the
 * constructor and again on each property change of the parameter.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    public class ZeroCorrectionSignalConditioning : SignalConditioning
    {
        public ZeroCorrectionSignalConditioning(string uniqueId,
                                                NumericDeviceParameter offsetDeviceParameter) : base(SignalConditioningType.ZeroCorrection, uniqueId)
        {
            OffsetDeviceParameter = offsetDeviceParameter;

            if (offsetDeviceParameter != null)
            {
                // Every property change of the parameter triggers a recompute. Without a parameter
                // there is no subscription and the flag stays false.
                offsetDeviceParameter.PropertyChanged += (s, a) =>
                {
                    updateIsEffectiveFlag();
                };
            }

            updateIsEffectiveFlag();
        }

        /// <summary>
        /// Settable only within the assembly; this class's own effectiveness logic does not read
        /// it.
        /// </summary>
        public bool IsSecondActuatorConditioning { get; internal set; }

        public NumericDeviceParameter OffsetDeviceParameter { get; private set; }

        private void updateIsEffectiveFlag()
        {
            if ((OffsetDeviceParameter != null) &&
                (OffsetDeviceParameter.NumericValue != decimal.Zero))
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
