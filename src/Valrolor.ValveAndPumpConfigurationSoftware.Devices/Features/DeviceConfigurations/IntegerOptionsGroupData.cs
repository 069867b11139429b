/*
 * Exposes a bit range of one options group entry as a bindable integer. The setter writes to the
 * device, and the stored value changes only when UpdateFromEncodedValue reports a different
 * number.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class IntegerOptionsGroupData : OptionsGroupData
    {
        #region Fields

        private int _value;

        #endregion

        #region Properties

        public int Value
        {
            get => _value;
            // Setting Value neither updates the field nor raises PropertyChanged by itself.
            set => ChangeValue(value);
        }

        #endregion

        #region Methods

        internal override void UpdateFromEncodedValue(int value)
        {
            if (value != _value)
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        private void ChangeValue(int value)
        {
            WriteToDeviceParameter(value);
        }

        public IntegerOptionsGroupData(int globalStartIndex, int globalEndIndex, OptionsGroupEntry optionsGroupEntry) : base(globalStartIndex, globalEndIndex, optionsGroupEntry)
        {
        }

        #endregion
    }
}
