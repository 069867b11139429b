/*
 * Describes a parameter that can be mapped into a process data object; its string id is built from
 * all four properties.
 */
using telrotia.DataStorage;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public class MappableDeviceParameterItem : IGenericObject
    {
        public ProcessDataObjectType ProcessDataObjectType { get; set; }

        public string DeviceTypeName { get; set; }

        public int DeviceParameterIndex { get; set; }

        public int DeviceParameterSubIndex { get; set; }

        public string GenericObjectId
        {
            get
            {
                // Parts are joined with underscores and numbers print in decimal: transmit, "X",
                // 8192, 1 gives "TransmitProcessDataObject_X_8192_1".
                return ProcessDataObjectType.ToString() + "_" + DeviceTypeName + "_" + DeviceParameterIndex.ToString() + "_" + DeviceParameterSubIndex.ToString();
            }
        }
    }
}
