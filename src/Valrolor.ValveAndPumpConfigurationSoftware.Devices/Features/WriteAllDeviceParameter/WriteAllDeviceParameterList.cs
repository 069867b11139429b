using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.WriteAllDeviceParameter
{
    /// <summary>
    /// The class <see cref="WriteAllDeviceParameterList"/> implements the filter which checks if a <see cref="DeviceParameter"/>
    /// gets written when all parameters are written.
    /// </summary>
    public class WriteAllDeviceParameterList : FilteredDeviceParameterList
    {
        #region constructors

        /// <summary>Create a new <see cref="WriteAllDeviceParameterList"/> list that is filtered from an input list.</summary>
        /// <param name="deviceParameterList">List to be filtered.</param>
        public WriteAllDeviceParameterList(IDeviceParameterList deviceParameterList)
            : base(deviceParameterList)
        { }

        #endregion


        #region properties

        /// <summary>
        /// Parameters named here are never written by write-all.
        /// </summary>
        private static List<string> IgnoreList { get; } = new()
        {
            "botcmd",
            "locbdr",
            "pwd",
            "pareep",
            "pareepopt",
            "C43293opt",
            "C43295opt",
            "stopar[0]",
            "stopar[1]",
            "stopar[2]",
            "stopar[3]",
            "rstpar[0]",
            "rstpar[1]",
            "rstpar[2]",
            "rstpar[3]",
            "vlvtrdstc",
            "drvtrdstc",
        };
        
        /// <summary>
        /// Parameters named here are sorted after all the others, so they are written last.
        /// </summary>
        private static List<string> MoveToTheEndList { get; } = new()
        {
            "locmod",
            "parsetena",
        };

        #endregion


        #region methods

        /// <summary>Validation method to check if a passed in <see cref="DeviceParameter"/> is valid for the filter or not.</summary>
        /// <param name="deviceParameter"><see cref="DeviceParameter"/> that gets checked by this filter.</param>
        /// <returns>True or false.</returns>
        protected override bool IsValid(DeviceParameter deviceParameter)
        {
            // Only the first parameter returned under a given internal name counts. Later
            // duplicates with the same name are excluded, so each name is written at most once.
            var isTopLevelParameter = deviceParameter?.DeviceShell?.DeviceParameterList.GetAll().Where(x => x.InternalName == deviceParameter.InternalName).FirstOrDefault() == deviceParameter;
            // A parameter is included only if it passes the base filter, is writable, is not a
            // data-block child, needs no precondition, is not internal, and is not on the ignore
            // list. It must also be top-level and have a name that does not end with "#00".
            return base.IsValid(deviceParameter) &&
                   IsWritable(deviceParameter) &&
                   !IsDataBlockChild(deviceParameter) &&
                   !RequiresPreCondition(deviceParameter) &&
                   !deviceParameter.IsInternal &&
                   !IgnoreList.Contains(deviceParameter.InternalName) &&
                   isTopLevelParameter &&
                   !deviceParameter.InternalName.EndsWith("#00");
        }

        /// <summary>Returns the sort index for a <see cref="DeviceParameter"/>.</summary>
        /// <param name="deviceParameter">Device parameter that gets a sort index.</param>
        /// <returns>Sort index that is used by the filter <see cref="IDeviceParameterList.SortAsc"/> and <see cref="IDeviceParameterList.SortDesc"/>.</returns>
        protected override int GetSortIndex(DeviceParameter deviceParameter) => base.GetSortIndex(deviceParameter) + (MoveToTheEndList.Contains(deviceParameter.InternalName) ? 100000 : 0);

        #endregion
    }
}
