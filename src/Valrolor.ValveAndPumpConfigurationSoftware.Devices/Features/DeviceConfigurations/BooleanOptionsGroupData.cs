namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations.Properties;

    /// <summary>
    /// Class that holds a boolean value information for an selected <see cref="OptionsGroupData"/>
    /// </summary>
    public class BooleanOptionsGroupData : OptionsGroupData
    {
        private string _description;
        private bool _isBitSet;

        #region =============================================================constructor(s):
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanOptionsGroupData"/> class
        /// </summary>
        /// <param name="globalIndex">the bit position, used as start and end index</param>
        public BooleanOptionsGroupData(int globalIndex, OptionsGroupEntry optionsGroupEntry)
            : base(globalIndex, globalIndex, optionsGroupEntry)
        {
        }
        #endregion
        #region =============================================================properties:

        /// <summary>
        /// Gets the localized description of the bit, or null if there is none.
        /// </summary>
        public string Description
        {
            get
            {
                if (_description == null)
                {
                    // The resource key is built from the group number in two hex digits, the entry
                    // subindex and the bit position, e.g. group 0x0A, subindex 3, bit 5 gives
                    // "BitDescription0x0A#3Bit5". A missing or empty resource is cached as null or
                    // empty and read as null.
                    _description = Resources.ResourceManager.GetString($"BitDescription0x{OptionsGroupEntry.ParentOptionsGroupEntry.OptionsGroup.GroupNumber:X2}#{OptionsGroupEntry.SubIndex}Bit{StartIndex}");
                }
                return string.IsNullOrEmpty(_description) ? null : _description;
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public bool IsBitSet
        {
            get
            {
                return _isBitSet;
            }
            set
            {
                // Setting does not change _isBitSet; the field follows only once
                // UpdateFromEncodedValue reports the value back.
                ChangeValue(value);
            }
        }
        #endregion
        #region =============================================================lifecycle:

        internal override void UpdateFromEncodedValue(int value)
        {
            // Any positive encoded value counts as set; zero and negative values count as cleared.
            var isBitSet = value > 0;
            // PropertyChanged is raised only on a real change, so repeated identical updates stay
            // silent.
            if (isBitSet != _isBitSet)
            {
                _isBitSet = isBitSet;
                OnPropertyChanged(nameof(IsBitSet));
            }
        }

        private void ChangeValue(bool isBitSet)
        {
            // Writes 1 for true and 0 for false to this bit's single-bit range.
            WriteToDeviceParameter(isBitSet ? 1 : 0);
        }
        #endregion
    }
}
