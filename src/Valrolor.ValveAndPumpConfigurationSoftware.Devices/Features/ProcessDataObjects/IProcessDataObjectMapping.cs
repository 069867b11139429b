/*
 * One process data object mapping slot: its byte size, the integer parameter storing the mapping,
 * and a settable mapped application object, with change notification.
 */
using System.ComponentModel;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects
{
    public interface IProcessDataObjectMapping : INotifyPropertyChanged
    {
        int ByteSize { get; }
        IntegerDeviceParameter MappingDeviceParameter { get; }
        DeviceParameter ApplicationObjectDeviceParameter { get; set; }
    }
}
