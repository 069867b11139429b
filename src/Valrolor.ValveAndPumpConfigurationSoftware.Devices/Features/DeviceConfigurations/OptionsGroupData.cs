/*
 * Base for the bindable view of one bit range as seen from a single options group entry. The
 * global indices address the whole group. StartIndex, EndIndex, Position and Length describe the
 * part that falls inside this entry's six bits. Values are read and written across all entries of
 * the same parameter manager through OptionsGroupBase's static helpers.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public abstract class OptionsGroupData : NotifyPropertyChangedItem
    {
        #region Properties

        public int GlobalStartIndex { get; }

        public int GlobalEndIndex { get; }

        public int StartIndex { get; }

        public int EndIndex { get; }

        /// <summary>
        /// Position counts from top bit 5 downward. Global range 4..7 on sub-index 0 gives
        /// StartIndex 4, EndIndex 5, Length 2 and Position 0; on sub-index 1 it gives 0, 1, 2 and
        /// 4.
        /// </summary>
        public int Position => 5 - EndIndex;

        public int Length => EndIndex - StartIndex + 1;

        protected OptionsGroupEntry OptionsGroupEntry { get; }

        #endregion

        #region Methods

        internal abstract void UpdateFromEncodedValue(int value);

        internal void UpdateFromDeviceParameter()
        {
            // This decodes the full range, not only this entry's bits, and treats the absence of
            // any device parameter as 0.
            var value = OptionsGroupBase.GetOptionsValue(OptionsGroupEntry.ParentOptionsGroupEntry.OptionsGroup.GetEntries(OptionsGroupEntry.OptionsParameterManager), GlobalStartIndex, GlobalEndIndex);
            UpdateFromEncodedValue(value ?? 0);
        }

        internal void WriteToDeviceParameter(int value)
        {
            IEnumerable<OptionsGroupEntry> optionsGroupEntries = OptionsGroupEntry.ParentOptionsGroupEntry.OptionsGroup.GetEntries(OptionsGroupEntry.OptionsParameterManager);
            OptionsGroupBase.SetOptionsValue(value, optionsGroupEntries, GlobalStartIndex, GlobalEndIndex);
        }

        protected OptionsGroupData(int globalStartIndex, int globalEndIndex, OptionsGroupEntry optionsGroupEntry)
        {
            GlobalStartIndex = globalStartIndex;
            GlobalEndIndex = globalEndIndex;
            StartIndex = Math.Max(0, globalStartIndex - (optionsGroupEntry.SubIndex * 6));
            EndIndex = Math.Min(5, globalEndIndex - (optionsGroupEntry.SubIndex * 6));

            OptionsGroupEntry = optionsGroupEntry;
        }

        #endregion
    }
}
