/*
 * Contract of a device shell, which holds a device's connection, field bus devices, parameter list
 * and device model, and through which parameters are read and written. It exposes state flags,
 * addressing, connection kind and the byte order for block data. Reads and writes come in a plain
 * form and a Waiting form. Their callbacks run on completion, on success and on failure, and one
 * more callback receives the communication log entry. Read-complete and write-complete actions can
 * also be registered for each parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IDeviceShell : INotifyPropertyChanged, Common.IStatusReporter, IDisposable
    {
        bool IsAdditional { get; }

        bool IsInErrorState { get; }
        bool IsInitializing { get; }
        bool IsInitialized { get; }
        bool IsConfigurable { get; }

        /// <summary>
        /// Nullable, so a shell may have no bus address.
        /// </summary>
        int? Address { get; }
        string UniqueId { get; }

        DeviceConnectionType DeviceConnectionType { get; }
        DeviceConnectionInterfaces DeviceConnectionInterface { get; }
        FieldBusType FieldBusType { get; }
        IFieldBusInterface FieldBusInterface { get; }

        IDeviceModel DeviceModel { get; }

        double? TransferTimeoutFactor { get; set; }

        IDeviceParameterList DeviceParameterList { get; }

        IFieldBusDevice CurrentFieldBusDevice { get; }
        Common.NotifyChangeCollection<IFieldBusDevice> FieldBusDevices { get; }

        /// <summary>
        /// May be Unknown as well as big or little endian.
        /// </summary>
        ByteOrder BlockByteOrder { get; }

        IDeviceConfiguration DeviceConfigurationShell { get; }
        HydraulicDeviceHardwareGeneration DeviceGeneration { get; }

        /// <summary>
        /// The new modifier hides the Status inherited from Common.IStatusReporter. Calls through
        /// IDeviceShell bind to this declaration and calls through IStatusReporter bind to the
        /// inherited one, so an implementing class must satisfy both.
        /// </summary>
        new Common.StatusReporterStatus Status { get; }

        #region Read and Write

        /// <summary>
        /// The success callback gets the parameter and its raw bytes. By default the call asks for
        /// reading the shadow parameter, handling preconditions and adding a log entry.
        /// </summary>
        IList<string> Read(DeviceParameter deviceParameter, bool readShadowParameter = true, bool handlePreConditions = true, bool addCommunicationLogEntry = true,
            Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null,
            Action<CommunicationLogEntity> communicationLogEntityAction = null);

        /// <summary>
        /// Takes exactly the same parameters as Read.
        /// </summary>
        IList<string> ReadWaiting(DeviceParameter deviceParameter, bool readShadowParameter = true, bool handlePreConditions = true, bool addCommunicationLogEntry = true,
            Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null,
            Action<CommunicationLogEntity> communicationLogEntityAction = null);

        /// <summary>
        /// Accepts string parameters only and takes no shadow or precondition flags.
        /// </summary>
        IList<string> ReadStingDeviceParameterByteByByte(StringDeviceParameter deviceParameter, bool addCommunicationLogEntry = true,
            Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null,
            Action<CommunicationLogEntity> communicationLogEntityAction = null);

        /// <summary>
        /// Takes the value already encoded as bytes. The defaults turn on shadow writing,
        /// precondition handling, reading influenced parameters, logging and a read after a failed
        /// write; forceUpdateCommunicationLog defaults off and useParentBlockParameter on. Unlike
        /// Read, the success callback gets only the parameter.
        /// </summary>
        IList<string> Write(DeviceParameter deviceParameter, IList<byte> byteValue, bool writeShadowParameter = true, bool handlePreConditions = true, bool readInfluencedDeviceParameter = true, bool addCommunicationLogEntry = true, bool readAfterFailedWrite = true,
            Action<DeviceParameter> completeAction = null, Action<DeviceParameter> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null,
            Action<CommunicationLogEntity> communicationLogEntityAction = null, bool forceUpdateCommunicationLog = false, bool useParentBlockParameter = true);

        /// <summary>
        /// Matches Write, except that forceUpdateCommunicationLog and useParentBlockParameter can't
        /// be passed.
        /// </summary>
        IList<string> WriteWaiting(DeviceParameter deviceParameter, IList<byte> byteValue, bool writeShadowParameter = true, bool handlePreConditions = true, bool readInfluencedDeviceParameter = true, bool addCommunicationLogEntry = true, bool readAfterFailedWrite = true,
            Action<DeviceParameter> completeAction = null, Action<DeviceParameter> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null,
            Action<CommunicationLogEntity> communicationLogEntityAction = null);

        IList<string> SendNetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier commandSpecifier, bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null);
        /// <summary>
        /// Returns nothing and has no Waiting counterpart, unlike the network management send.
        /// </summary>
        void SendRemoteTransmissionRequestTransmission(bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null);

        void SendNetworkManagementNodeControlTransmissionWaiting(NetworkManagementCommandSpecifier commandSpecifier, bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null);

        /// <summary>
        /// Unregister with the same delegate instance used here; a newly built lambda may not
        /// compare equal, and the action then stays registered.
        /// </summary>
        void RegisterReadCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action);
        void UnregisterReadCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action);
        void RegisterWriteCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action);
        void UnregisterWriteCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action);

        #endregion
    }
}
