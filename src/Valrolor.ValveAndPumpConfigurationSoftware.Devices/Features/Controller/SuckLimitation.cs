/*
 * Wraps the numeric device parameter that holds one pressure parameter set's suck limit, as
 * supplied by its creator.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    public class SuckLimitation : Valrolor.Common.NotifyPropertyChangedItem
    {
        public NumericDeviceParameter LimitDeviceParameter { get; private set; }

        public SuckLimitation(NumericDeviceParameter limitDeviceParameter)
        {
            LimitDeviceParameter = limitDeviceParameter;
        }
    }
}
