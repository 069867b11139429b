/*
 * Base for an options group made of 6-bit entries, addressed by one global bit index across the
 * whole group. Its two static helpers decode a number from a global bit range spread over several
 * entries' device parameters, and encode a number back into them. Each touched parameter is
 * written to the device once. Subclasses decide which entries take part through GetEntries and
 * GetActiveEntries.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public abstract class OptionsGroupBase
    {
        #region Fields

        private string _displayName;

        #endregion

        #region Properties

        /// <summary>
        /// The name is built on first read and then cached. For example, group 10 gives "0x0A "
        /// followed by the resource text stored under the key GroupDescription0x0A.
        /// </summary>
        public string DisplayName => _displayName ?? (_displayName = string.Format("0x{0:X2} {1}", GroupNumber, Properties.Resources.ResourceManager.GetString(string.Format("GroupDescription0x{0:X2}", GroupNumber))));

        public bool AreOptionsAvailable { get; protected set; }

        public int GroupNumber { get; }

        public IDeviceConfiguration DeviceConfiguration { get; }

        public OptionsParameterManager ParameterManager { get; }

        public abstract bool IsConfigured { get; }

        #endregion

        #region Methods

        public abstract IEnumerable<OptionsGroupEntry> GetEntries(OptionsParameterManager parameterManager);

        public abstract IEnumerable<OptionsGroupEntry> GetActiveEntries();

        protected OptionsGroupBase(int groupNumber, IDeviceConfiguration deviceConfiguration, OptionsParameterManager parameterManager)
        {
            GroupNumber = groupNumber;
            DeviceConfiguration = deviceConfiguration;
            ParameterManager = parameterManager;
        }

        internal static int? GetOptionsValue(IEnumerable<OptionsGroupEntry> optionsGroupEntries, int globalStartIndex, int globalEndIndex)
        {
            // Entries without a device parameter are skipped, so their bits read as 0. If no entry
            // has one, the result is null rather than 0.
            var entries = optionsGroupEntries.Where(x => x.DeviceParameter != null).ToList();

            if (entries.Any())
            {
                int result = 0;

                for (int globalIndex = globalStartIndex; globalIndex <= globalEndIndex; globalIndex++)
                {
                    // Entry n holds global bits 6n to 6n+5, so its local bit number is globalIndex
                    // minus 6n.
                    OptionsGroupEntry entry = entries.FirstOrDefault(x => x.SubIndex * 6 <= globalIndex && globalIndex < (x.SubIndex * 6) + 6);
                    if (entry != null)
                    {
                        if (BitOperations.IsBitSet(entry.DeviceParameter.Value, globalIndex - (entry.SubIndex * 6)))
                        {
                            // Global bit globalStartIndex becomes result bit 0. For range 4..7
                            // with bit 5 set in entry 0 and local bit 0 set in entry 1 (global bit
                            // 6), the result is 2 + 4 = 6.
                            result += (int)Math.Pow(2, globalIndex - globalStartIndex);
                        }
                    }
                }

                return result;
            }

            return null;
        }

        internal static void SetOptionsValue(int value, IEnumerable<OptionsGroupEntry> optionsGroupEntries, int globalStartIndex, int globalEndIndex)
        {
            var entries = optionsGroupEntries.Where(x => x.DeviceParameter != null).ToList();

            if (entries.Any())
            {
                // Each parameter's new value starts from its current one, so bits outside the
                // range are kept. A parameter that takes several bits of the range is still
                // written only once.
                var deviceParametersToUpdate = new Dictionary<IntegerDeviceParameter, long>();

                for (int globalIndex = globalStartIndex; globalIndex <= globalEndIndex; globalIndex++)
                {
                    OptionsGroupEntry entry = entries.FirstOrDefault(x => x.SubIndex * 6 <= globalIndex && globalIndex < (x.SubIndex * 6) + 6);
                    if (entry != null)
                    {
                        if (!deviceParametersToUpdate.ContainsKey(entry.DeviceParameter))
                        {
                            deviceParametersToUpdate.Add(entry.DeviceParameter, entry.DeviceParameter.Value);
                        }

                        var deviceParameterValue = deviceParametersToUpdate[entry.DeviceParameter];
                        // Only value bits 0 through globalEndIndex minus globalStartIndex are
                        // used; for a 6-bit range, 70 writes 6.
                        var bitValue = BitOperations.IsBitSet(value, globalIndex - globalStartIndex);
                        BitOperations.SetBit(ref deviceParameterValue, globalIndex - (entry.SubIndex * 6), bitValue);
                        deviceParametersToUpdate[entry.DeviceParameter] = deviceParameterValue;
                    }
                }

                foreach (var deviceParameter in deviceParametersToUpdate.Keys)
                {
                    deviceParameter.SetWriteLock(deviceParametersToUpdate[deviceParameter]);
                    _ = deviceParameter.DeviceShell.Write(deviceParameter, deviceParameter.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }
        #endregion
    }
}
