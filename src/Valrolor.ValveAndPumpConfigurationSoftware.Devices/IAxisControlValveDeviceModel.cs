/*
 * Axis control valve model that adds a current and a selected control mode, the supported modes as
 * a change-notifying collection, and axis position and velocity sensors.
 */
using System.ComponentModel;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IAxisControlValveDeviceModel : IValveDeviceModel, IHydraulicDeviceModel, IDeviceModel, INotifyPropertyChanged
    {
        AxisControlValveControlMode CurrentControlMode { get; set; }
        /// <summary>
        /// Kept apart from CurrentControlMode; IHydraulicDeviceModel declares
        /// ActivateSelectedControlMode.
        /// </summary>
        AxisControlValveControlMode SelectedControlMode { get; set; }

        NotifyChangeCollection<AxisControlValveControlMode> SupportedControlModes { get; }

        AxisPositionSensors AxisPositionSensors { get; }
        AxisVelocitySensors AxisVelocitySensors { get; }
    }
}
