/*
 * Describes a process data object and its mapping slots. Each object has a direction, a maximum
 * byte size, a settable validity flag, a device parameter for the count of mapped application
 * objects, and the mappings themselves. Each mapping links a mapping device parameter to a
 * settable application object parameter and reports property changes.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public interface IProcessDataObject
    {
        ProcessDataObjectType Type { get; }

        int MaxByteSize { get; }

        bool IsValid { get; set; }

        IntegerDeviceParameter NumberOfMappedApplicationObjectsDeviceParameter { get; }

        IEnumerable<IProcessDataObjectMapping> Mappings { get; }

        void ChangeNumberOfMappedApplicationObjects(int numberOfMappedApplicationObjects);

        void MapApplicationObject(DeviceParameter applicationObjectDeviceParameter, IProcessDataObjectMapping processDataObjectMapping, bool obeyRemappingProcedure);

        void CommitError();
    }

    public interface IProcessDataObjectMapping : INotifyPropertyChanged
    {
        int ByteSize { get; }

        IntegerDeviceParameter MappingDeviceParameter { get; }

        DeviceParameter ApplicationObjectDeviceParameter { get; set; }
    }
}
