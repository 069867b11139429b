/*
 * Valve model base: the integer parameter behind the control mode and a valve controller, both
 * shared by the axis and digital valve interfaces.
 */
using System.ComponentModel;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IValveDeviceModel : IHydraulicDeviceModel, IDeviceModel, INotifyPropertyChanged
    {
        IntegerDeviceParameter ControlModeDeviceParameter { get; }

        ValveController ValveController { get; }
    }
}
