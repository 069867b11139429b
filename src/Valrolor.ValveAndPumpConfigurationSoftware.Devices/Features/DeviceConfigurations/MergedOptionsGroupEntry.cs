/*
 * Pairs the valve-side and model-side entries for one 6-bit slice of a merged group and decides
 * which of them is active. UpdateActiveOptionsGroupEntry chooses the side according to which
 * device parameters exist. The ActiveOptionsGroupEntry setter moves the IsActive flag and asks
 * entries to refresh their configuration values. Device parameter changes are routed to the side
 * whose parameter manager matches.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class MergedOptionsGroupEntry : OptionsGroupEntryBase
    {
        #region Fields

        /// <summary>
        /// Backing field for ActiveOptionsGroupEntry; it is null when neither side has a device
        /// parameter.
        /// </summary>
        private OptionsGroupEntry _activeOptionsGroupEntry;

        #endregion

        #region Properties

        public OptionsGroupEntry ValveOptionsGroupEntry { get; }

        public OptionsGroupEntry ModelOptionsGroupEntry { get; }

        public OptionsGroupEntry ActiveOptionsGroupEntry
        {
            get => _activeOptionsGroupEntry;
            private set
            {
                // Assigning the current entry again does nothing, so no refresh or PropertyChanged
                // follows.
                if (value != _activeOptionsGroupEntry)
                {
                    if (_activeOptionsGroupEntry != null)
                    {
                        _activeOptionsGroupEntry.IsActive = false;

                        // The outgoing entry refreshes only when nothing replaces it. Otherwise
                        // the incoming entry's refresh below covers the switch, and that refresh
                        // runs after the field already points to the new entry.
                        if (value == null)
                        {
                            _activeOptionsGroupEntry.UpdateConfigurationEntriesValues();
                        }
                    }

                    _activeOptionsGroupEntry = value;

                    if (_activeOptionsGroupEntry != null)
                    {
                        _activeOptionsGroupEntry.IsActive = true;
                        _activeOptionsGroupEntry.UpdateConfigurationEntriesValues();
                    }

                    OnPropertyChanged(nameof(ActiveOptionsGroupEntry));
                }
            }
        }

        #endregion

        #region Methods

        public override OptionsGroupEntry GetOptionsGroupEntry(OptionsParameterManager parameterManager)
        {
            // The valve side is checked first, so if both sides share one parameter manager the
            // valve entry wins. A manager that matches neither side returns null.
            if (ValveOptionsGroupEntry?.OptionsParameterManager == parameterManager)
            {
                return ValveOptionsGroupEntry;
            }

            return ModelOptionsGroupEntry?.OptionsParameterManager == parameterManager ? ModelOptionsGroupEntry : null;
        }

        internal void UpdateActiveOptionsGroupEntry()
        {
            // Valve only gives valve, model only gives model, and neither gives null. When both
            // are present, IsVlvoptSetFromTeststand decides between them.
            if (ValveOptionsGroupEntry.DeviceParameter != null)
            {
                if (ModelOptionsGroupEntry.DeviceParameter == null)
                {
                    ActiveOptionsGroupEntry = ValveOptionsGroupEntry;
                }
                else
                {
                    if (OptionsGroup.DeviceConfiguration.IsVlvoptSetFromTeststand)
                    {
                        ActiveOptionsGroupEntry = ValveOptionsGroupEntry;
                    }
                    else
                    {
                        ActiveOptionsGroupEntry = ModelOptionsGroupEntry;
                    }
                }
            }
            else if (ModelOptionsGroupEntry.DeviceParameter != null)
            {
                ActiveOptionsGroupEntry = ModelOptionsGroupEntry;
            }
            else
            {
                ActiveOptionsGroupEntry = null;
            }
        }

        internal void HandleDeviceParameterValueChange(IntegerDeviceParameter changedDeviceParameter, OptionsParameterManager optionsParameterManager)
        {
            // This uses the same valve-first order as GetOptionsGroupEntry, and a manager that
            // matches neither side is ignored.
            if (ValveOptionsGroupEntry.OptionsParameterManager == optionsParameterManager)
            {
                ValveOptionsGroupEntry.HandleDeviceParameterValueChange(changedDeviceParameter);
            }
            else if (ModelOptionsGroupEntry.OptionsParameterManager == optionsParameterManager)
            {
                ModelOptionsGroupEntry.HandleDeviceParameterValueChange(changedDeviceParameter);
            }
        }

        public MergedOptionsGroupEntry(int subIndex, MergedOptionsGroup optionsGroup) : base(subIndex, optionsGroup)
        {
            // Initialize valve options entry.
            ValveOptionsGroupEntry = new OptionsGroupEntry(subIndex, this, optionsGroup.DeviceConfiguration.ValveOptionsParameterManager);
            // Both sides share the same sub-index, so they cover the same six bits of the group.
            ModelOptionsGroupEntry = new OptionsGroupEntry(subIndex, this, optionsGroup.DeviceConfiguration.ModelOptionsParameterManager);
        }

        #endregion
    }
}
