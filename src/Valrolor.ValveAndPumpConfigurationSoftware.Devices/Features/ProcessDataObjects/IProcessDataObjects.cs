/*
 * Represents an enumerable set of process data objects of one direction, tied to a device model,
 * the mappable parameter list and a replaceable mapping callback.
 */
using Valrolor.Common;
using System;
using System.Collections;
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
