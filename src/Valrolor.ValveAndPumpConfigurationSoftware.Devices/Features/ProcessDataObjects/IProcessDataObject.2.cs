/*
 * Contract for one process data object: its direction, byte capacity, validity flag, the integer
 * parameter holding its mapped-object count, and its mappings. Callers change that count, map
 * application objects into mapping slots, and report errors through CommitError.
 */
using System.Collections.Generic;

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
}
