/*
 * Base for a typed setting stored in a bit range of a numbered options group. It records where the
 * bits are and which property names to announce. Subclasses turn the decoded number into their
 * value in UpdateValue, where null means no device parameter is present.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    internal abstract class OptionsConfigurationEntry
    {
        #region Methods

        internal abstract void UpdateValue(int? value);

        internal OptionsConfigurationEntry(OptionsType optionsType, int groupNumber, int globalStartIndex, int globalEndIndex, params string[] influencedPropertyNames)
        {
            OptionsType = optionsType;
            GroupNumber = groupNumber;
            GlobalStartIndex = globalStartIndex;
            GlobalEndIndex = globalEndIndex;
            // A null names array becomes an empty list.
            InfluencedPropertyNames = influencedPropertyNames?.ToList() ?? new List<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// This must be set before UpdateValue or SetValue is called, because both use it.
        /// </summary>
        internal IDeviceConfiguration DeviceConfiguration { get; set; }

        public OptionsType OptionsType { get; }

        internal int GroupNumber { get; }

        internal int GlobalStartIndex { get; }

        internal int GlobalEndIndex { get; }

        protected internal bool HasValue { get; protected set; }

        internal List<string> InfluencedPropertyNames { get; }

        #endregion
    }
}
