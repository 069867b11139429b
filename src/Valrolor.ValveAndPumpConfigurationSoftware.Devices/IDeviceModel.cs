/*
 * Base contract of a device model: its profile version, lifecycle state with progress and message,
 * the shell it belongs to, parameter groups, access and configuration monitors, and a
 * communication log. It raises property change notifications and is disposable.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IDeviceModel : INotifyPropertyChanged, IDisposable
    {
        VdmaProfileVersion VdmaProfileVersion { get; }

        DeviceModelState State { get; set; }
        decimal InitializationProgress { get; }
        LocalizedString? InitializationStateMessage { get; }

        IDeviceShell DeviceShell { get; }

        DeviceParameterGroupList DeviceParameterGroups { get; set; }
        AccessLevelMonitor AccessLevelMonitor { get; set; }
        ConfigurationChangeMonitor ConfigurationChangeMonitor { get; }

        CommunicationLog CommunicationLog { get; }

        void Initialize(AccessLevel accessLevel);
        /// <summary>
        /// Unlike Initialize, it takes a flag for reading all parameters and optional callbacks for
        /// the start and end of the run; both methods receive the access level.
        /// </summary>
        void ReInitialize(AccessLevel accessLevel, bool readAllDeviceParameter, Action startInitializationAction = null, Action endInitializationAction = null);


        string GetResourceString(string key, CultureInfo cultureInfo = null);
    }
}
