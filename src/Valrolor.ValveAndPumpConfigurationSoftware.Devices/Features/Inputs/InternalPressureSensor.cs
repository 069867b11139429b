/*
 * Wraps a pressure sensor value parameter under a given name. The description is that name itself.
 * The type text is looked up in the resources under "InternalPressureSensorType_" plus the name
 * each time it is read, so every sensor name needs a matching resource key.
 */
using Valrolor.Common;
using Valrolor.FirmwareXmlParser;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public class InternalPressureSensor : Input
    {
        public InternalPressureSensor(NumericDeviceParameter valueDeviceParameter, string name)
        {
            ValueDeviceParameter = valueDeviceParameter;
            Name = name;
            LocalizedDescription = new LocalizedString(() => Name);
            // ResourceManager.GetString returns null for a key it does not find, so an unknown
            // name gives a null type text.
            LocalizedType = new LocalizedString(() => Properties.Resources.ResourceManager.GetString("InternalPressureSensorType_" + Name));
        }

        public LocalizedString LocalizedDescription { get; private set; }
        public LocalizedString LocalizedType { get; private set; }
        private string Name { get; }
    }
}
