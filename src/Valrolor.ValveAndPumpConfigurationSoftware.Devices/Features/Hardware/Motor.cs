/*
 * Looks up the device's motor characteristic parameters: a numeric type parameter found by name,
 * and a lookup table reached through the parent array of its first element. Either one is null
 * when the device lacks it.
 */
using System.Collections.Generic;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Hardware
{
  public class Motor : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
  {
    private readonly List<DeviceParameter> _deviceParameterMonitorList = new();

    public Motor(IDeviceModel deviceModel)
    {
      MotorCharacteristicTypeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpmotchrtyp") as NumericDeviceParameter;
      // The null-conditional access keeps the table null instead of throwing when cmpmotchr[0] is
      // absent.
      MotorCharacteristicLookupTableDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpmotchr[0]")?.ParentArrayDeviceParameter;
    }

    public NumericDeviceParameter MotorCharacteristicTypeDeviceParameter { get; private set; }

    public ArrayDeviceParameter MotorCharacteristicLookupTableDeviceParameter { get; private set; }

    bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

    IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
  }
}
