/*
 * Shows a bit range of one options group entry as a single character for binding. Reads set Text
 * to the character with the decoded code, and writes send the code of the first non-blank
 * character.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class StringOptionsGroupData : OptionsGroupData
    {
        #region Fields

        private string _text;

        #endregion

        #region Properties

        public string Text
        {
            get => _text;
            // Text is trimmed before use, and a null value fails on Trim. The field itself changes
            // only through UpdateFromEncodedValue.
            set => ChangeValue(value.Trim());
        }

        #endregion

        #region Methods

        internal override void UpdateFromEncodedValue(int value)
        {
            var stringValue = ((char)value).ToString();
            if (stringValue != _text)
            {
                _text = stringValue;
                OnPropertyChanged(nameof(Text));
            }
        }

        private void ChangeValue(string value)
        {
            var newValue = !string.IsNullOrEmpty(value) ? value[0] : 0;
            WriteToDeviceParameter(newValue);
        }

        public StringOptionsGroupData(int globalStartIndex, int globalEndIndex, OptionsGroupEntry optionsGroupEntry) : base(globalStartIndex, globalEndIndex, optionsGroupEntry)
        {
        }

        #endregion
    }
}
