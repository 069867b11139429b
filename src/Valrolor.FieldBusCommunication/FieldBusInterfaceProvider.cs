/*
 * Keeps a flat collection of field bus devices that mirrors the devices of every interface it
 * holds. Adding an interface subscribes to its device collection and starts it when it is active.
 * Each change in any such collection rebuilds the mirror by comparing it with the interfaces'
 * current devices. Removing an interface first stops its communication. Only the exit action
 * passed to StopCommunication then unlists it, unsubscribes and prunes its devices. Interfaces are
 * accepted only while the provider is starting or started with no stop pending.
 */
namespace Valrolor.FieldBusCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using Common;
    using Common.Logging;

    /// <summary>
    /// Represents a custodian for a number of field bus interfaces which implements the functionality to control the
    /// discovery and assignment of field bus devices.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public abstract class FieldBusInterfaceProvider
        : FieldBusItemBase, IFieldBusInterfaceProvider
    {

        /// <summary>
        /// Aggregate of the devices of all held interfaces. Only the collection-changed handler and
        /// Remove change it, and FieldBusDevices creates it on first access.
        /// </summary>
        private IDataCollection<IFieldBusDevice> _fieldBusDevices;
        private IDataCollection<IFieldBusInterface> _fieldBusInterfaces;

        #region Properties

        /// <summary>
        /// Gets the field bus devices.
        /// </summary>
        /// <value>The field bus devices.</value>
        public virtual IDataCollection<IFieldBusDevice> FieldBusDevices => this._fieldBusDevices ?? (this._fieldBusDevices = CollectionFactory.Create<IFieldBusDevice>());

        /// <summary>
        /// Gets the field bus interfaces.
        /// </summary>
        /// <value>The field bus interfaces.</value>
        public virtual IDataCollection<IFieldBusInterface> FieldBusInterfaces => this._fieldBusInterfaces ?? (this._fieldBusInterfaces = CollectionFactory.Create<IFieldBusInterface>());

        #endregion

        #region Methods

        /// <summary>
        /// Adds the specified field bus interface.
        /// </summary>
        /// <param name="fieldBusInterface">The field bus interface.</param>
        protected void Add(IFieldBusInterface fieldBusInterface)
        {
            lock (this.FieldBusInterfaces.SyncRoot)
            {
                if (this.CommunicationState == CommunicationState.Starting || this.CommunicationState == CommunicationState.Started)
                {
                    // A null, duplicate or late interface is ignored without notice. Devices the
                    // interface already holds are not copied into the aggregate here; they reach
                    // it only when its collection next changes.
                    if (!this.IsStopCommunicationPending && fieldBusInterface != null && !this.FieldBusInterfaces.Contains(fieldBusInterface))
                    {
                        (fieldBusInterface.FieldBusDevices as INotifyCollectionChanged).CollectionChanged += this.fieldBusDevices_CollectionChanged;

                        Logger.Add(new LogEntry(this.GetType(), $"-> Add field bus interface ({fieldBusInterface.GetType().Name})"));
                        this.FieldBusInterfaces.Add(fieldBusInterface);

                        StatusReporter.Current.Register(fieldBusInterface);

                        if (fieldBusInterface.IsActive)
                        {
                            // An inactive interface is still listed and subscribed, but it is not
                            // started.
                            fieldBusInterface.StartCommunication();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the specified field bus interface.
        /// </summary>
        /// <param name="fieldBusInterface">The field bus interface.</param>
        protected void Remove(IFieldBusInterface fieldBusInterface)
        {
            lock (this.FieldBusInterfaces.SyncRoot)
            {
                if (fieldBusInterface != null && this.FieldBusInterfaces.Contains(fieldBusInterface))
                {
                    // The interface stays listed and subscribed until its communication has
                    // stopped. Only then does the exit action remove it and its devices.
                    fieldBusInterface.StopCommunication(() =>
                    {
                        lock (this.FieldBusInterfaces.SyncRoot)
                        {
                            Logger.Add(new LogEntry(this.GetType(), $"<- Remove field bus interface ({fieldBusInterface.GetType().Name})"));

                            StatusReporter.Current.UnRegister(fieldBusInterface);

                            this.FieldBusInterfaces.Remove(fieldBusInterface);
                        }

                        lock (this.FieldBusDevices.SyncRoot)
                        {
                            (fieldBusInterface.FieldBusDevices as INotifyCollectionChanged).CollectionChanged -= this.fieldBusDevices_CollectionChanged;

                            // Both lists are materialized before any removal, so neither is
                            // enumerated while this.FieldBusDevices changes.
                            var devices = fieldBusInterface.FieldBusDevices.ToList().Where(x => this.FieldBusDevices.Contains(x)).ToList();
                            devices.ForEach(x => this.FieldBusDevices.Remove(x));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Removes all.
        /// </summary>
        protected void RemoveAll()
        {
            var fieldbusInterfaces = new List<IFieldBusInterface>();

            lock (this.FieldBusInterfaces.SyncRoot)
            {
                // The list is copied under the lock and each interface is removed outside it, so
                // Remove works on a stable list.
                fieldbusInterfaces.AddRange(this.FieldBusInterfaces);
            }

            fieldbusInterfaces.ForEach(x =>
            {
                try
                {
                    this.Remove(x);
                }
                catch (SystemException exception)
                {
                    // A SystemException from one interface is logged and the loop goes on with the
                    // rest; any other exception propagates.
                    Logger.AddError(new LogEntry(this.GetType(), $"RemoveAll - exception occurred while removing interface type ({x.GetType().Name})", exception));
                }
            });
        }

        /// <summary>
        /// The event arguments are ignored and the aggregate is rebuilt from a full comparison.
        /// Example: the aggregate holds {A, B} and the interfaces hold {B, C}. A is removed, and C
        /// is added only if the provider is Started with no stop pending, so during Starting the
        /// aggregate can only shrink.
        /// </summary>
        private void fieldBusDevices_CollectionChanged(object sender, EventArgs args)
        {
            List<IFieldBusInterface> fieldBusInterfaces;

            lock (this.FieldBusInterfaces.SyncRoot)
            {
                fieldBusInterfaces = this.FieldBusInterfaces.ToList();
            }

            lock (this.FieldBusDevices.SyncRoot)
            {
                // This query is lazy, so every Contains check below enumerates all interfaces'
                // devices again.
                var currentFieldBusDevices = fieldBusInterfaces.SelectMany(x => x.FieldBusDevices);
                // The snapshot is taken before removals, so additions are compared against the
                // previous aggregate.
                var fieldBusDevices = new List<IFieldBusDevice>(this.FieldBusDevices);

                fieldBusDevices.Where(x => x != null && !currentFieldBusDevices.Contains(x)).ToList().ForEach(x => this.FieldBusDevices.Remove(x));

                if (this.CommunicationState == CommunicationState.Started && !this.IsStopCommunicationPending)
                {
                    currentFieldBusDevices.Where(x => x != null && !fieldBusDevices.Contains(x)).ToList().ForEach(x => this.FieldBusDevices.Add(x));
                }
            }
        }

        #endregion
    }
}
