/*
 * Keeps a live log of field bus traffic. For each interface the gateway lists, it subscribes one
 * callback per transmission type that ConfigurationItem reports as configured, and each received
 * transmission is added to CommunicationEntries with its interface. RegisteredTransmissionTypes
 * records the subscribed types per interface. RegisteredReceivedActions keeps the exact delegate
 * handed to each interface so it can be passed back when unregistering.
 * synchronizeFieldBusInterfaces reconciles with the gateway's interface collection at construction
 * and on each change, and Synchronize re-reads one interface's configured types.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    public class GlobalCommunicationOverviewViewModel : NotifyPropertyChangedItem
    {
        #region Constructors (1)

        public GlobalCommunicationOverviewViewModel()
        {
            ClearCommand = new DelegateCommand(() =>
            {
                // Clearing takes the same SyncRoot lock as handleTransmission, so a clear and an
                // add from a receive callback do not interleave.
                lock (((ICollection)CommunicationEntries).SyncRoot)
                {
                    CommunicationEntries.Clear();
                }
            });

            // The factory's collection raises CollectionChanged, so the bound list shows each entry
            // added from a receive callback.
            CommunicationEntries = CollectionFactory.Create<CommunicationEntry>();

            // Must exist before the first synchronizeFieldBusInterfaces call below, which reads
            // and fills it.
            RegisteredTransmissionTypes = new();

            (FieldBusGateway.Current.FieldBusInterfaces as INotifyCollectionChanged).CollectionChanged += (s, a) =>
            {
                synchronizeFieldBusInterfaces();
            };

            // Initial pass for interfaces already present, since the CollectionChanged handler
            // only runs on later changes.
            synchronizeFieldBusInterfaces();
        }

        #endregion Constructors

        #region Properties (5)

        // Public Properties (3) 

        /// <summary>
        /// Set to dock the global communication overview in the configurator application, and
        /// manually display it, else
        /// </summary>
        public bool DockGlobalCommunicationOverview
        {
            // The value lives in SessionSettings rather than a field, with true passed to Get. The
            // setter hands Set a callback that raises PropertyChanged.
            get { return SessionSettings.Get<GlobalCommunicationOverviewViewModel, bool>(x => x.DockGlobalCommunicationOverview, true); }
            set { SessionSettings.Set<GlobalCommunicationOverviewViewModel, bool>(x => x.DockGlobalCommunicationOverview, value, () => OnPropertyChanged<GlobalCommunicationOverviewViewModel>(x => DockGlobalCommunicationOverview)); }
        }

        /// <summary>
        /// Gets the clear command
        /// </summary>
        public DelegateCommand ClearCommand { get; }

        /// <summary>
        /// Gets the communication entries
        /// </summary>
        public IDataCollection<CommunicationEntry> CommunicationEntries { get; }

        // Private Properties (1) 

        private Dictionary<IFieldBusInterface, Dictionary<Type, Action<IFieldBusTransmission>>> RegisteredReceivedActions { get; } = new();

        // Internal Properties (1) 

        internal Dictionary<IFieldBusInterface, List<Type>> RegisteredTransmissionTypes { get; }

        #endregion Properties

        #region Methods (6)

        // Public Methods (1) 

        /// <summary>
        /// Synchronizes the overview with the FieldBusConfigurations for the specified field bus
        /// interface
        /// </summary>
        /// <param name="fieldBusInterface">The field bus interface</param>
        public void Synchronize(IFieldBusInterface fieldBusInterface)
        {
            // Passing true reconciles the interface list first, so an interface the gateway no
            // longer lists is gone from the table and the key check returns early.
            synchronizeConfiguredTransmissionTypes(fieldBusInterface, true);
        }

        // Private Methods (5) 

        private void handleTransmission(IFieldBusInterface fieldBusInterface, IFieldBusTransmission fieldBusTransmission)
        {
            lock (((ICollection)CommunicationEntries).SyncRoot)
            {
                CommunicationEntries.Add(new(fieldBusInterface, fieldBusTransmission));
            }
        }

        private void registerForTransmissions(IFieldBusInterface fieldBusInterface, Type transmissionType)
        {
            lock (((ICollection)RegisteredReceivedActions).SyncRoot)
            {
                if (!RegisteredReceivedActions.ContainsKey(fieldBusInterface))
                {
                    RegisteredReceivedActions.Add(fieldBusInterface, new());
                }

                // An existing registration is undone first, which detaches the old delegate from
                // the interface and keeps the Add below from hitting a duplicate key.
                if (RegisteredReceivedActions[fieldBusInterface].ContainsKey(transmissionType))
                {
                    unregisterForTransmissions(fieldBusInterface, transmissionType);
                }

                // The lambda captures the interface so each entry knows its source. Storing this
                // very instance lets unregistering hand the interface the same delegate it
                // registered.
                RegisteredReceivedActions[fieldBusInterface].Add(transmissionType, (x) => { handleTransmission(fieldBusInterface, x); });
                fieldBusInterface.RegisterTransmissionReceivedAction(transmissionType, RegisteredReceivedActions[fieldBusInterface][transmissionType]);
            }
        }

        private void synchronizeConfiguredTransmissionTypes(IFieldBusInterface fieldBusInterface, bool executeSynchronizeFieldBusInterfaces)
        {
            if (executeSynchronizeFieldBusInterfaces)
            {
                synchronizeFieldBusInterfaces();
            }

            // Interfaces without an entry, meaning ones not taken from the gateway, are skipped.
            if (!RegisteredTransmissionTypes.ContainsKey(fieldBusInterface))
            {
                return;
            }
            var configuredTypes = new ConfigurationItem(fieldBusInterface).ConfiguredTransmissionTypes;

            lock (((ICollection)RegisteredTransmissionTypes[fieldBusInterface]).SyncRoot)
            {
                // ToList snapshots the query before the list is changed, since changing a list
                // while enumerating it throws. Example: registered {A, B} and configured {B, C}
                // removes and unregisters A, registers and adds C, and leaves B alone.
                RegisteredTransmissionTypes[fieldBusInterface].Where(x => !configuredTypes.Contains(x)).ToList().ForEach(x =>
                {
                    RegisteredTransmissionTypes[fieldBusInterface].Remove(x);
                    unregisterForTransmissions(fieldBusInterface, x);
                });

                configuredTypes.Where(x => !RegisteredTransmissionTypes[fieldBusInterface].Contains(x)).ToList().ForEach(x =>
                {
                    registerForTransmissions(fieldBusInterface, x);
                    RegisteredTransmissionTypes[fieldBusInterface].Add(x);
                });
            }
        }

        private void synchronizeFieldBusInterfaces()
        {
            lock (((ICollection)RegisteredTransmissionTypes).SyncRoot)
            {
                // Interfaces the gateway no longer lists have each of their types unregistered,
                // and then their entry is dropped.
                RegisteredTransmissionTypes.Keys.Where(x => !FieldBusGateway.Current.FieldBusInterfaces.Contains(x)).ToList().ForEach(x =>
                {
                    RegisteredTransmissionTypes[x].ForEach(y =>
                    {
                        unregisterForTransmissions(x, y);
                    });
                    RegisteredTransmissionTypes.Remove(x);
                });

                // New interfaces get an empty list and their configured types. Passing false
                // avoids calling back into this method.
                FieldBusGateway.Current.FieldBusInterfaces.Where(x => !RegisteredTransmissionTypes.ContainsKey(x)).ToList().ForEach(x =>
                {
                    RegisteredTransmissionTypes.Add(x, new());
                    synchronizeConfiguredTransmissionTypes(x, false);
                });
            }
        }

        private void unregisterForTransmissions(IFieldBusInterface fieldBusInterface, Type transmissionType)
        {
            lock (((ICollection)RegisteredReceivedActions).SyncRoot)
            {
                // Creating an empty inner dictionary keeps the lookups below from throwing for an
                // interface that never registered anything.
                if (!RegisteredReceivedActions.ContainsKey(fieldBusInterface))
                {
                    RegisteredReceivedActions.Add(fieldBusInterface, new());
                }

                // Only a stored delegate is unregistered, so a type that was never registered
                // causes no call on the interface.
                if (RegisteredReceivedActions[fieldBusInterface].ContainsKey(transmissionType))
                {
                    fieldBusInterface.UnregisterTransmissionReceivedAction(transmissionType, RegisteredReceivedActions[fieldBusInterface][transmissionType]);
                    RegisteredReceivedActions[fieldBusInterface].Remove(transmissionType);
                }

                // An interface whose type list has become empty loses its entry in
                // RegisteredTransmissionTypes.
                if (!RegisteredTransmissionTypes[fieldBusInterface].Any())
                {
                    RegisteredTransmissionTypes.Remove(fieldBusInterface);
                }
            }
        }

        #endregion Methods
    }
}
