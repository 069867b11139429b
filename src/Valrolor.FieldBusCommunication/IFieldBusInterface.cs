/*
 * Contract for one fieldbus interface that reports its status, holds the devices on its bus
 * together with a detector, starts and stops communication, and accepts transmissions to run.
 * Callers subscribe to transmissions by type at two points, while they are being received and once
 * they have been received, through both generic and Type-based overloads.
 */
using System;
using Valrolor.Common;

namespace Valrolor.FieldBusCommunication
{
    public interface IFieldBusInterface : IStatusReporter
    {
        string UniqueId { get; }
        bool IsActive { get; set; }
        bool HasControl { get; }
        bool HasReadWriteAccess { get; }
        string TypeName { get; }
        string LocalizedName { get; }
        CommunicationState CommunicationState { get; }
        FieldBusDeviceDetector DeviceDetector { get; }
        IDataCollection<IFieldBusDevice> FieldBusDevices { get; }

        void StartCommunication(Action exitAction = null);
        void StopCommunication(Action exitAction = null);
        void Remove(IFieldBusDevice fieldBusDevice);
        void Add(IFieldBusTransmission transmission);

        /// <summary>
        /// Generic overloads select by T and take a callback typed as T. The Type overloads take a
        /// runtime type and a callback on the base transmission interface.
        /// </summary>
        void RegisterTransmissionReceivingAction<T>(Action<T> action) where T : class, IFieldBusTransmission;
        void RegisterTransmissionReceivingAction(Type transmissionType, Action<IFieldBusTransmission> action);
        void RegisterTransmissionReceivedAction<T>(Action<T> action) where T : class, IFieldBusTransmission;
        void RegisterTransmissionReceivedAction(Type transmissionType, Action<IFieldBusTransmission> action);

        void UnregisterTransmissionReceivingAction<T>(Action<T> action) where T : class, IFieldBusTransmission;
        void UnregisterTransmissionReceivingAction(Type transmissionType, Action<IFieldBusTransmission> action);
        void UnregisterTransmissionReceivedAction<T>(Action<T> action) where T : class, IFieldBusTransmission;
        void UnregisterTransmissionReceivedAction(Type transmissionType, Action<IFieldBusTransmission> action);
    }
}
