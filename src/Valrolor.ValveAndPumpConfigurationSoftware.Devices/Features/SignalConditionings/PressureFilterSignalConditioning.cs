/*
 * Holds the cutoff frequency and order device parameters of a pressure filter stage. The
 * constructor subscribes updateIsEffectiveFlag to PropertyChanged on each parameter that is
 * present and calls it once after both are stored.
 */
using JetBrains.Annotations;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    public class PressureFilterSignalConditioning : SignalConditioning
    {
        /// <summary>
        /// Either parameter may be null. A null parameter gets no subscription, and its property
        /// stays null.
        /// </summary>
        public PressureFilterSignalConditioning(string uniqueId, [CanBeNull] NumericDeviceParameter cutoffFrequencyDeviceParameter, [CanBeNull] NumericDeviceParameter orderDeviceParameter)
            : base(SignalConditioningType.PressureFilter, uniqueId)
        {
            CutoffFrequencyDeviceParameter = cutoffFrequencyDeviceParameter;
            if (cutoffFrequencyDeviceParameter != null)
            {
                cutoffFrequencyDeviceParameter.PropertyChanged += (s, a) =>
                {
                    updateIsEffectiveFlag();
                };
            }

            OrderDeviceParameter = orderDeviceParameter;
            if (orderDeviceParameter != null)
            {
                orderDeviceParameter.PropertyChanged += (s, a) =>
                {
                    updateIsEffectiveFlag();
                };
            }

            updateIsEffectiveFlag();

        }

        [CanBeNull]
        public NumericDeviceParameter CutoffFrequencyDeviceParameter { get; private set; }

        [CanBeNull]
        public NumericDeviceParameter OrderDeviceParameter { get; private set; }

      

        private void updateIsEffectiveFlag()
        {

        }
        
    }
}
