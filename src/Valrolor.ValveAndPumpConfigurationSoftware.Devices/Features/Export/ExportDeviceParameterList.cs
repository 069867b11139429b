/*
 * Builds the list of device parameters to export, filtered by the chosen parameter groups and
 * ordered so that certain parameters come last. IsValid decides which parameters are kept and
 * GetSortIndex pushes some of them to the end. IsFirstMoveToTheEndParameter then finds where that
 * trailing block begins.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ExportDeviceParameterList : FilteredDeviceParameterList
    {
        /// <summary>
        /// Parameters with these internal names are never exported, even when ExportAllParameter is
        /// set.
        /// </summary>
        private static List<string> IgnoreList { get; } = new List<string>
        {
            "xmldat",
            "dlgmem",
        };
        
        /// <summary>
        /// GetSortIndex places parameters with these names after the others.
        /// </summary>
        private static List<string> MoveToTheEndList { get; } = new List<string>
        {
            "locmod",
            "parsetena",
        };
        
        public ExportDeviceParameterList(
            IDeviceParameterList deviceParameterList,
            bool exportAllParameter,
            bool exportApplicationParameter,
            bool exportCommunicationParameter,
            bool exportManufacturerParameter)
        {
            // The flags are assigned before Initialize so the group filter in IsValid already has
            // them during any filtering Initialize triggers.
            this.ExportAllParameter = exportAllParameter;
            this.ExportApplicationParameter = exportApplicationParameter;
            this.ExportCommunicationParameter = exportCommunicationParameter;
            this.ExportManufacturerParameter = exportManufacturerParameter;
            this.Initialize(deviceParameterList);
        }

        private bool ExportAllParameter { get; }

        private bool ExportApplicationParameter { get; }

        private bool ExportCommunicationParameter { get; }

        private bool ExportManufacturerParameter { get; }
        
        /// <summary>
        /// Returns true only for the first entry of the trailing block. For [a, locmod,
        /// x-with-precondition], locmod returns true and x returns false. Index 0 also returns
        /// true, because it has no previous entry.
        /// </summary>
        public bool IsFirstMoveToTheEndParameter(DeviceParameter? deviceParameter)
        {
            if (MoveToTheEndList.Contains(deviceParameter?.InternalName) || (deviceParameter?.PreConditionDeviceParameter != null))
            {
                var i = this.IndexOf(deviceParameter);
                var parameter = i > 0
                    ? this[i - 1]
                    : null;

                return !MoveToTheEndList.Contains(parameter?.InternalName) && parameter?.PreConditionDeviceParameter == null;
            }

            return false;
        }

        protected override bool IsValid(DeviceParameter? deviceParameter)
        {
            return base.IsValid(deviceParameter)
                   && IsReadable(deviceParameter)
                   && !IsDataBlockChild(deviceParameter)
                   && this.matchGroupFilter(deviceParameter)
                   && deviceParameter.DeviceShell?.DeviceParameterList.GetAll().Where(x => x.InternalName == deviceParameter.InternalName).FirstOrDefault() == deviceParameter
                   && !deviceParameter.IsInternal
                   && !IgnoreList.Contains(deviceParameter.InternalName);
        }

        protected override int GetSortIndex(DeviceParameter? deviceParameter)
        {
            // With a base index of 5, a listed name gives 100005, a precondition gives 200005, and
            // both give 300005. This holds the order only while base indices stay below 100000.
            return base.GetSortIndex(deviceParameter)
                   + (MoveToTheEndList.Contains(deviceParameter.InternalName) ? 100000 : 0)
                   + (deviceParameter.PreConditionDeviceParameter != null ? 200000 : 0);
        }

        private bool matchGroupFilter(DeviceParameter deviceParameter)
        {
            // A parameter without a "grp" attribute passes only when ExportAllParameter is set.
            if (!this.ExportAllParameter &&
                (!this.ExportApplicationParameter || !deviceParameter.Attributes.ContainsKey("grp") || deviceParameter.Attributes["grp"] != "app") &&
                (!this.ExportCommunicationParameter || !deviceParameter.Attributes.ContainsKey("grp") || deviceParameter.Attributes["grp"] != "com") &&
                (!this.ExportManufacturerParameter || !deviceParameter.Attributes.ContainsKey("grp") || deviceParameter.Attributes["grp"] != "man"))
            {
                return false;
            }

            return true;
        }
    }
}
