/*
 * Monitor entry: the parameters to watch and whether to ignore a paused flag.
 */
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IDeviceParameterMonitorItem
    {
        bool IgnorePausedFlag { get; }

        IList<DeviceParameter> DeviceParameterMonitorList { get; }
    }
}
