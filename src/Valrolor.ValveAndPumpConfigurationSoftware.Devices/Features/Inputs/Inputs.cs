/*
 * Merges the item collections of external, internal and field-bus inputs into one Items collection
 * and keeps it in step with them. The constructor subscribes to each source collection that raises
 * CollectionChanged and then builds the list once. Every later change starts a new thread that
 * reruns the merge, so the event raiser does not wait for it. Merges serialize on Items.SyncRoot
 * and take each source's SyncRoot inside it, and GetItems hands out snapshots taken under the same
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public class Inputs : NotifyPropertyChangedItem
    {
        private IDataCollection<Input> _items;

        public Inputs(ExternalInputs externalInputs, InternalInputs internalInputs, FieldBusInputs fieldBusInputs)
        {
            ExternalInputs = externalInputs;
            InternalInputs = internalInputs;
            FieldBusInputs = fieldBusInputs;

            var notifyCollectionChangedList = new List<INotifyCollectionChanged>();
            // A source whose Items does not implement INotifyCollectionChanged becomes null here
            // and is skipped below, so its later changes are picked up only when another source
            // triggers a merge.
            notifyCollectionChangedList.Add(externalInputs.Items as INotifyCollectionChanged);
            notifyCollectionChangedList.Add(internalInputs.Items as INotifyCollectionChanged);
            notifyCollectionChangedList.Add(fieldBusInputs.Items as INotifyCollectionChanged);
            foreach (var notifyCollectionChanged in notifyCollectionChangedList)
            {
                if (notifyCollectionChanged != null)
                {
                    // The handler ignores the event arguments and recomputes the whole list, so
                    // every kind of change, whether add, remove or reset, is handled the same way.
                    notifyCollectionChanged.CollectionChanged += new NotifyCollectionChangedEventHandler((s, a) =>
                        new Thread(
                            () =>
                            {
                                updateList();
                            }).Start());
                }
            }

            updateList();
        }

        public ExternalInputs ExternalInputs { get; private set; }
        public InternalInputs InternalInputs { get; private set; }
        public FieldBusInputs FieldBusInputs { get; private set; }

        public IDataCollection<Input> Items { get { return _items ?? (_items = CollectionFactory.Create<Input>()); } }

        /// <summary>
        /// Copies the items under the lock so callers can enumerate the result while merges modify
        /// Items on other threads.
        /// </summary>
        internal IEnumerable<Input> GetItems()
        {
            IEnumerable<Input> itemList;
            lock (Items.SyncRoot)
            {
                itemList = new List<Input>(Items);
            }
            return itemList;
        }

        private void updateList()
        {
            // Works as a diff: removeList starts with every current item, and each source item
            // already in Items is struck off, while source items not yet in Items are queued once
            // in addList. Whatever is left in removeList belongs to no source. For example, Items
            // {a, b} with sources holding {b, c} gives removeList {a} and addList {c}, leaving {b,
            // c}.
            lock (Items.SyncRoot)
            {
                var removeList = new List<Input>(Items);
                var addList = new List<Input>();

                if (ExternalInputs != null)
                {
                    lock (ExternalInputs.Items.SyncRoot)
                    {
                        foreach (var externalInput in ExternalInputs.Items)
                        {
                            if (Items.Contains(externalInput))
                            {
                                if (removeList.Contains(externalInput))
                                {
                                    removeList.Remove(externalInput);
                                }
                            }
                            else
                            {
                                if (!addList.Contains(externalInput))
                                {
                                    addList.Add(externalInput);
                                }
                            }
                        }
                    }
                }

                if (InternalInputs != null)
                {
                    lock (InternalInputs.Items.SyncRoot)
                    {
                        foreach (var internalInput in InternalInputs.Items)
                        {
                            if (Items.Contains(internalInput))
                            {
                                if (removeList.Contains(internalInput))
                                {
                                    removeList.Remove(internalInput);
                                }
                            }
                            else
                            {
                                if (!addList.Contains(internalInput))
                                {
                                    addList.Add(internalInput);
                                }
                            }
                        }
                    }
                }

                if (FieldBusInputs != null)
                {
                    lock (FieldBusInputs.Items.SyncRoot)
                    {
                        foreach (var fieldBusInput in FieldBusInputs.Items)
                        {
                            if (Items.Contains(fieldBusInput))
                            {
                                if (removeList.Contains(fieldBusInput))
                                {
                                    removeList.Remove(fieldBusInput);
                                }
                            }
                            else
                            {
                                if (!addList.Contains(fieldBusInput))
                                {
                                    addList.Add(fieldBusInput);
                                }
                            }
                        }
                    }
                }

                // Removals are applied before additions; addList holds new items in source order,
                // external first, then internal, then field bus.
                Items.RemoveRange(removeList);
                Items.AddRange(addList);
            }
        }
    }
}
