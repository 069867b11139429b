/*
 * Marks a bit range inside an options group entry by its index layout alone; decoded values are
 * ignored, and no value is exposed or written.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public class UsedOptionsGroupData : OptionsGroupData
    {
        #region Methods

        internal override void UpdateFromEncodedValue(int value)
        {
        }

        public UsedOptionsGroupData(int globalStartIndex, int globalEndIndex, OptionsGroupEntry optionsGroupEntry) : base(globalStartIndex, globalEndIndex, optionsGroupEntry)
        {
        }

        #endregion
    }
}
