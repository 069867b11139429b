/*
 * Radial piston pump model: control modes with a flag for whether they can be activated, and a
 * master/slave operation type. It also exposes the raw integer parameters behind control mode and
 * master-slave mode, a pump controller, supported modes, rotation speed sensors and an analog
 * parameter set switch.
 */
using System.ComponentModel;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.AnalogParameterSetSwitch;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IRadialPistonPumpDeviceModel : IHydraulicDeviceModel, IDeviceModel, INotifyPropertyChanged
    {
        RadialPistonPumpControlMode CurrentControlMode { get; set; }
        bool IsControlModeActivatable { get; }
        RadialPistonPumpControlMode SelectedControlMode { get; set; }
        RadialPistonPumpOperationType OperationType { get; set; }

        IntegerDeviceParameter ControlModeDeviceParameter { get; }

        IntegerDeviceParameter MasterSlaveModeDeviceParameter { get; }

        RadialPistonPumpController RadialPistonPumpController { get; }

        NotifyChangeCollection<RadialPistonPumpControlMode> SupportedControlModes { get; }
        RotationSpeedSensors RotationSpeedSensors { get; }

        AnalogParameterSetSwitch AnalogParameterSetSwitch { get; }

        /// <summary>
        /// These are separate flags, matching the slave values in RadialPistonPumpOperationType and
        /// RadialPistonPumpControlMode.SlaveMode.
        /// </summary>
        bool IsInSlaveOperationType { get; }
        bool IsInSlaveControllerMode { get; }
    }
}
