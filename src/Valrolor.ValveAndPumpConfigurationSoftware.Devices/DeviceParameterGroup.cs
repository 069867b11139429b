/*
 * Holds one node of a device parameter tree: its id, its own parameters and its nested child
 * groups, plus a display description looked up from the device model's resources. The lists passed
 * in are stored by reference, not copied.
 */
using Valrolor.Common;
using System.Collections;
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class DeviceParameterGroup
    {
        public DeviceParameterGroup(string uniqueId, IDeviceModel deviceModel, IList<DeviceParameter> childDeviceParameter, DeviceParameterGroupList childDeviceParameterGroups)
        {
            this.UniqueId = uniqueId;
            this.LocalizedDescription = new LocalizedString(() =>
            {
                // With no device model there is nothing to look up, so the id itself becomes the
                // text.
                if (deviceModel == null)
                {
                    return uniqueId;
                }
                else
                {
                    // For example, id "Flow" looks up key "DeviceParameterGroup_Flow", and a null
                    // result falls back to "Flow".
                    return deviceModel.GetResourceString("DeviceParameterGroup_" + uniqueId, null) ?? uniqueId;
                }
            });
            this.ChildDeviceParameterList = childDeviceParameter;
            this.ChildDeviceParameterGroups = childDeviceParameterGroups;
        }

        public string UniqueId { get; private set; }

        public LocalizedString LocalizedDescription { get; private set; }

        public IList<DeviceParameter> ChildDeviceParameterList { get; private set; }

        public DeviceParameterGroupList ChildDeviceParameterGroups { get; private set; }

        public override string ToString()
        {
            // Displaying the group shows its resolved description rather than the type name.
            return LocalizedDescription.ToString();
        }
    }
}
