/*
 * Exposes the settings of the pressure control deviation monitor and an error flag read from a
 * fault status word. The flag is refreshed from bit 1 of "fausts[2]" at construction and on each
 * Value change of that parameter, which is also the one parameter registered for monitoring. The
 * type, delay, threshold and fault reaction parameters are looked up once and are null when
 * absent.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    using System.Collections.Generic;

    public class PressureControlDeviationMonitoring : Valrolor.Common.NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        private bool _isErrorActive;

        private readonly IntegerDeviceParameter _fausts2Parameter;

        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        public PressureControlDeviationMonitoring(IDeviceModel deviceModel)
        {
            // A missing or non-integer parameter leaves this null, and the error flag then stays
            // false.
            _fausts2Parameter = deviceModel.DeviceShell.DeviceParameterList.Find("fausts[2]") as IntegerDeviceParameter;
            if (_fausts2Parameter != null)
            {
                _fausts2Parameter.PropertyChanged += delegate(object s, global::System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        // IsErrorActive is recomputed here on each Value change, after the
                        // initial evaluation below.
                        updateFaultStates();
                    }
                };
            }
            // The initial evaluation makes IsErrorActive match the device before any change event
            // arrives.
            updateFaultStates();
            TypeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsmontyp") as NumericDeviceParameter;
            DelayTimeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsmontim") as NumericDeviceParameter;
            UpperThresholdDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsmonupp") as NumericDeviceParameter;
            LowerThresholdDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsmonlow") as NumericDeviceParameter;
            // The fault reaction is a fixed entry of the "faurea" array rather than one derived
            // from a set number.
            FaultReactionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("faurea[65]") as NumericDeviceParameter;
            _deviceParameterMonitorList.Add(_fausts2Parameter);
        }

        public bool IsErrorActive
        {
            get
            {
                return _isErrorActive;
            }
            private set
            {
                // Notifies only when the flag actually flips.
                if (value != _isErrorActive)
                {
                    _isErrorActive = value;
                    OnPropertyChanged((PressureControlDeviationMonitoring x) => x.IsErrorActive);
                }
            }
        }

        public NumericDeviceParameter TypeDeviceParameter { get; private set; }

        public NumericDeviceParameter DelayTimeDeviceParameter { get; private set; }

        public NumericDeviceParameter UpperThresholdDeviceParameter { get; private set; }

        public NumericDeviceParameter LowerThresholdDeviceParameter { get; private set; }

        public NumericDeviceParameter FaultReactionDeviceParameter { get; private set; }

        private void updateFaultStates()
        {
            if (_fausts2Parameter != null)
            {
                // Tests bit index 1 as passed to BitOperations.IsBitSet; other bits of the word do
                // not affect this flag.
                IsErrorActive = Valrolor.Common.BitOperations.IsBitSet(_fausts2Parameter.Value, 1);
            }
        }

        /// <inheritdoc/>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag
            => false;

        /// <inheritdoc/>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
            => _deviceParameterMonitorList;
    }
}
