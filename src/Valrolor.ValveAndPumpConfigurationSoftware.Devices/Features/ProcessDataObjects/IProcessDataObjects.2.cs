/*
 * Enumerates process data objects and exposes a direction, the device model, the list of mappable
 * parameters and a replaceable callback that takes a DeviceParameter.
 */
using System;
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public interface IProcessDataObjects : IEnumerable<IProcessDataObject>
    {
        ProcessDataObjectType Type { get; }
        IDeviceModel DeviceModel { get; }
        MappableDeviceParameterList MappableDeviceParameterList { get; }
        Action<DeviceParameter> MappingAction { get; set; }
    }
}
