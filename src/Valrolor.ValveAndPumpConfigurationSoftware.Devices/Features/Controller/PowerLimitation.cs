using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Power limitation of a radial piston pump: the limit pwrlim, switched on by bit 11 of the control word the
    /// state machine currently uses (the bit StartupConfiguration.IsPowerLimitationEnabled sets in the default word).
    /// The calculator gives the drive power p * V * n / (600000 * efficiency) in kW.
    /// </summary>
    public class PowerLimitation : NotifyPropertyChangedItem
    {
        private readonly StateMachine.StateMachine _stateMachine;
        private decimal _speed, _systemPressure, _displacement, _efficiency = 100m;

        public PowerLimitation(IHydraulicDeviceModel deviceModel, StateMachine.StateMachine stateMachine, NumericDeviceParameter powerLimitationDeviceParameter)
        {
            DeviceModel = deviceModel;
            _stateMachine = stateMachine;
            PowerLimitationDeviceParameter = powerLimitationDeviceParameter;
            powerLimitationDeviceParameter.PropertyChanged += (s, a) => OnPropertyChanged(nameof(IsEffective));
            if (stateMachine != null)
            {
                stateMachine.PropertyChanged += (s, a) => OnPropertyChanged(nameof(IsEffective));
                foreach (var controlWord in new[] { stateMachine.ControlWordDeviceParameter, stateMachine.LocalControlWordDeviceParameter })
                {
                    if (controlWord != null)
                    {
                        controlWord.PropertyChanged += (s, a) => OnPropertyChanged(nameof(IsEffective));
                    }
                }
            }
            deviceModel.PropertyChanged += (s, a) => OnPropertyChanged(nameof(IsEffective));
        }

        public IHydraulicDeviceModel DeviceModel { get; }

        public NumericDeviceParameter PowerLimitationDeviceParameter { get; }

        /// <summary>
        /// A pump of a generation with this block, a positive limit and bit 11 set in the current control word.
        /// </summary>
        public bool IsEffective =>
            DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump
            && radialPistonPump.HardwareGeneration is HydraulicDeviceHardwareGeneration.Div or HydraulicDeviceHardwareGeneration.Nvce
                or HydraulicDeviceHardwareGeneration.X15 or HydraulicDeviceHardwareGeneration.Dcv4
            && PowerLimitationDeviceParameter.NumericValue > 0m
            && _stateMachine?.CurrentControlWordDeviceParameter != null
            && BitOperations.IsBitSet(_stateMachine.CurrentControlWordDeviceParameter.Value, 11);

        public string SignalName => GetType().Name;

        /// <summary>Calculator input: speed [1/min].</summary>
        public decimal Speed { get => _speed; set { _speed = value; OnPropertyChanged(nameof(PowerMaximum)); } }

        /// <summary>Calculator input: maximum system pressure or cut-off pressure [bar].</summary>
        public decimal SystemPressure { get => _systemPressure; set { _systemPressure = value; OnPropertyChanged(nameof(PowerMaximum)); } }

        /// <summary>Calculator input: geometric displacement [cm³].</summary>
        public decimal Displacement { get => _displacement; set { _displacement = value; OnPropertyChanged(nameof(PowerMaximum)); } }

        /// <summary>Calculator input: efficiency [%].</summary>
        public decimal Efficiency { get => _efficiency; set { _efficiency = value; OnPropertyChanged(nameof(PowerMaximum)); } }

        /// <summary>
        /// Drive power at maximum flow and system pressure [kW], 0 without a positive efficiency.
        /// </summary>
        public decimal PowerMaximum => Efficiency > 0m ? SystemPressure * Displacement * Speed / (6000m * Efficiency) : 0m;

        /// <summary>
        /// Writes the calculated power maximum to the power limit.
        /// </summary>
        public void UpdatePowerMaximum()
        {
            if (PowerLimitationDeviceParameter is IntegerDeviceParameter integerParameter)
            {
                integerParameter.SetWriteLock(PowerMaximum);
                DeviceModel.DeviceShell.Write(integerParameter, integerParameter.ToByteArray(PowerMaximum));
            }
            else if (PowerLimitationDeviceParameter is DoubleDeviceParameter doubleParameter)
            {
                doubleParameter.SetWriteLock((double)PowerMaximum);
                DeviceModel.DeviceShell.Write(doubleParameter, doubleParameter.ToByteArray((double)PowerMaximum));
            }
        }
    }
}
