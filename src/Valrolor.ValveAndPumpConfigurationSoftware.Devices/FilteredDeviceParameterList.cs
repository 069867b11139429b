using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// A base implementation for a parameter list, that filters out invalid parameters.
    /// </summary>
    public abstract class FilteredDeviceParameterList : List<DeviceParameter>
    {
        #region Construction and Destruction

        /// <summary>
        /// Prevents a default instance of the <see cref="FilteredDeviceParameterList" /> class from being created.
        /// </summary>
        protected FilteredDeviceParameterList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilteredDeviceParameterList" /> class.
        /// </summary>
        /// <param name="deviceParameterList">The device parameter list.</param>
        protected FilteredDeviceParameterList(IDeviceParameterList deviceParameterList)
        {
            Initialize(deviceParameterList);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the specified device parameter list.
        /// </summary>
        /// <param name="deviceParameterList">The device parameter list.</param>
        protected void Initialize(IDeviceParameterList deviceParameterList)
        {
            // A null source leaves the list empty instead of throwing.
            if (deviceParameterList != null)
            {
                // Filtering happens before sorting, so the sort key is only evaluated for
                // parameters that pass IsValid.
                AddRange(deviceParameterList.GetAll()
                                            .Where(IsValid)
                                            .OrderBy(GetSortIndex));
            }
        }

        /// <summary>
        /// Determines whether the specified device parameter is valid.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <returns>
        /// Flag indicating whether the specified device parameter is valid
        /// </returns>
        protected virtual bool IsValid(DeviceParameter deviceParameter)
        {
            return deviceParameter != null;
        }

        /// <summary>
        /// Determines whether the specified device parameter can be written.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified device parameter can be written; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWritable(DeviceParameter deviceParameter, bool ignoreRefuseWriteFlag = false, bool ignoreWriteProtection = false)
        {
            // Bit 0 of the "flg" attribute refuses writes and wins over the parameter's own
            // IsWritable flag unless ignoreRefuseWriteFlag is set. For example, flg 3 blocks both
            // write and read.
            if (deviceParameter.Attributes.ContainsKey("flg")) // refuse write in general
            {
                // Convert.ToInt32 throws if the attribute is not numeric text or a number.
                if (!ignoreRefuseWriteFlag && ((int)Convert.ToInt32(deviceParameter.Attributes["flg"]) & 0x0001) == 0x0001)
                {
                    return false;
                }
            }

            // ignoreWriteProtection bypasses only IsWritable, not the "flg" refusal bit.
            return ignoreWriteProtection || deviceParameter.IsWritable;
        }

        /// <summary>
        /// Determines whether the specified device parameter can be read.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified device parameter can be read; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsReadable(DeviceParameter deviceParameter)
        {
            if (deviceParameter.Attributes.ContainsKey("flg")) // refuse read in general
            {
                // Bit 1 of "flg" refuses reads; unlike writes, this cannot be overridden.
                if (((int)Convert.ToInt32(deviceParameter.Attributes["flg"]) & 0x0002) == 0x0002)
                {
                    return false;
                }
            }

            return deviceParameter.IsReadable ;
        }

        /// <summary>
        /// Determines whether the parameter is a data block child device parameter.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the parameter is a datablock Child DevicePrameter; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDataBlockChild(DeviceParameter deviceParameter)
        {
            // A parameter counts as a data block child when its parent array contains at least one
            // other child and the first such sibling is an IntegerDataBlockDeviceParameter.
            return deviceParameter?.ParentArrayDeviceParameter?.ChildDeviceParameterList.Where(x => x != deviceParameter).FirstOrDefault() is IntegerDataBlockDeviceParameter;
        }

        protected virtual bool RequiresPreCondition(DeviceParameter deviceParameter)
        {
            // True when some parameter whose internal name begins with this name plus "_" has a
            // precondition. A parameter missing the device shell or its list also yields true.
            return deviceParameter?.DeviceShell?.DeviceParameterList.GetAll().Any(x => x.PreConditionDeviceParameter != null && x.InternalName.StartsWith(deviceParameter.InternalName + "_")) ?? true;
        }

        protected virtual int GetSortIndex(DeviceParameter deviceParameter)
        {
            // Null parameters sort first with key -1; OrderBy keeps the source order for equal
            // indexes.
            return deviceParameter?.FirmwareXmlIndex ?? -1;
        }
        #endregion
    }
}
