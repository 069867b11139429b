/*
 * Presents a bit range of one options group entry as a choice among the members of an enum type,
 * for binding. Reads come in through UpdateFromEncodedValue, and writes go straight to the device
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class EnumOptionsGroupData : OptionsGroupData
    {
        #region Fields

        private object _selectedValue;

        #endregion

        #region Properties

        public object SelectedValue
        {
            get => _selectedValue;
            // The setter does not store the value; SelectedValue changes only once
            // UpdateFromEncodedValue receives the new encoded number.
            set => ChangeValue(value);
        }

        public List<object> Values { get; }

        #endregion

        #region Methods

        internal override void UpdateFromEncodedValue(int value)
        {
            // This yields null when no member has this number. The != below compares boxed
            // references, which works because every candidate comes from the same Values list.
            var enumValue = Values.FirstOrDefault(x => (int)x == value);
            if (enumValue != _selectedValue)
            {
                _selectedValue = enumValue;
                OnPropertyChanged(nameof(SelectedValue));
            }
        }

        private void ChangeValue(object value)
        {
            // A null value cannot be unboxed and throws.
            var newValue = (int)value;
            WriteToDeviceParameter(newValue);
        }

        public EnumOptionsGroupData(Type enumType, int globalStartIndex, int globalEndIndex, OptionsGroupEntry optionsGroupEntry) : base(globalStartIndex, globalEndIndex, optionsGroupEntry)
        {
            Values = Enum.GetValues(enumType).Cast<object>().ToList();
        }

        #endregion
    }
}
