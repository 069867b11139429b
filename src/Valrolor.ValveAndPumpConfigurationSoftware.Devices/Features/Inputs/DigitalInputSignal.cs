/*
 * Wraps a numeric device parameter as a digital input signal whose name and description are looked
 * up in a resource manager by key.
 */
using Valrolor.Common;
using System.Text;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
  public class DigitalInputSignal : Input
  {
    public DigitalInputSignal(IDeviceModel deviceModel, NumericDeviceParameter valueDeviceParameter, System.Resources.ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
    {
      ValueDeviceParameter = valueDeviceParameter;

      LocalizedName = new LocalizedString(() => { return resourceManager.GetString(nameResourceKey); });
      LocalizedDescription = new LocalizedString(() => { return resourceManager.GetString(descriptionResourceKey); });
      // The type text is the description text, as in AnalogInput.
      LocalizedType = new LocalizedString(() => { return LocalizedDescription.ToString(); });
    }

    public LocalizedString LocalizedName { get; private set; }

    public LocalizedString LocalizedDescription { get; private set; }

    public LocalizedString LocalizedType { get; private set; }
  }
}
