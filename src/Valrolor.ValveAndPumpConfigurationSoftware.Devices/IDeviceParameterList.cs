/*
 * Parameter list of one device shell: an IList of IDeviceParameter that raises collection change
 * events, with lookups that return the concrete DeviceParameter type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IDeviceParameterList : IList<IDeviceParameter>, INotifyCollectionChanged
    {
        IDeviceShell DeviceShell { get; }

        /// <summary>
        /// Settable switch that controls whether collection change events are raised.
        /// </summary>
        bool RaiseCollectionChangedEvent { get; set; }

        void ClearCache(IDeviceParameter deviceParameter);

        IList<DeviceParameter> GetAll();
        IList<DeviceParameter> GetNonChild();
        IList<DeviceParameter> GetChild();

        /// <summary>
        /// Looks up a parameter by a 16-bit index and an 8-bit sub-index.
        /// </summary>
        DeviceParameter Find(ushort index, byte subIndex);
        DeviceParameter Find(string searchString);

        /// <summary>
        /// The pattern matches internal names, which differs from the free-text Find(string) above.
        /// </summary>
        IList<DeviceParameter> FindAllByInternalNameSearchPattern(string pattern);

    }
}
