/*
 * Digital control valve model: current and selected control modes from the digital mode enum, and
 * the supported modes as a change-notifying collection, without the axis sensors.
 */
using System.ComponentModel;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IDigitalControlValveDeviceModel : IValveDeviceModel, IHydraulicDeviceModel, IDeviceModel, INotifyPropertyChanged
    {
        DigitalControlValveControlMode CurrentControlMode { get; set; }
        DigitalControlValveControlMode SelectedControlMode { get; set; }

        NotifyChangeCollection<DigitalControlValveControlMode> SupportedControlModes { get; }
    }
}
