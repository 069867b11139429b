/*
 * Wraps one device parameter as an output tagged with the fieldbus mechanism it came from.
 * DisplayDeviceParameter returns the value parameter, so comparisons by display parameter in the
 * collections compare value parameters.
 */
using Valrolor.Common;
using System.Linq.Expressions;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public class FieldBusOutput : Output
    {
        private FieldBusOutputType _outputType;

        public FieldBusOutput(FieldBusOutputType outputType, DeviceParameter valueDeviceParameter)
        {
            OutputType = outputType;
            ValueDeviceParameter = valueDeviceParameter;
        }

        public FieldBusOutputType OutputType
        {
            get => _outputType;
            set
            {
                // Raises PropertyChanged only when the type actually changes.
                if (value != _outputType)
                {
                    _outputType = value;
                    OnPropertyChanged<FieldBusOutput>(x => x.OutputType);
                }
            }
        }

        public override DeviceParameter DisplayDeviceParameter => ValueDeviceParameter;
    }
}
