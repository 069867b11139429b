/*
 * Combines external outputs and fieldbus outputs into one Items collection and keeps it in step
 * with both sources. Each change to either source's Items starts a new thread that runs
 * updateList, and the constructor runs it once to fill the list. updateList holds this list's lock
 * and then each source's lock while it reconciles.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
  public class Outputs : NotifyPropertyChangedItem
  {
    private IDataCollection<Output> _items = null;

    public Outputs(ExternalOutputs externalOutputs, FieldBusOutputs fieldBusOutputs)
    {
      ExternalOutputs = externalOutputs;
      FieldBusOutputs = fieldBusOutputs;

      // A source whose Items does not implement INotifyCollectionChanged is skipped, so its
      // changes are picked up only by an update that the other source triggers.
      List<INotifyCollectionChanged> collectionChangedNotifiers = new List<INotifyCollectionChanged>();
      collectionChangedNotifiers.Add(externalOutputs.Items as INotifyCollectionChanged);
      collectionChangedNotifiers.Add(fieldBusOutputs.Items as INotifyCollectionChanged);

      foreach (INotifyCollectionChanged notifier in collectionChangedNotifiers)
      {
        if (notifier != null)
        {
          notifier.CollectionChanged += (s, a) =>
          {
            new System.Threading.Thread(() => updateList()).Start();
          };
        }
      }

      updateList();
    }

    public ExternalOutputs ExternalOutputs { get; private set; }

    public FieldBusOutputs FieldBusOutputs { get; private set; }

    public IDataCollection<Output> Items
    {
      get
      {
        if (_items == null)
        {
          _items = CollectionFactory.Create<Output>();
        }
        return _items;
      }
    }

    private void updateList()
    {
      lock (Items.SyncRoot)
      {
        // Every current item starts as a removal candidate. Items found in a source are taken off
        // that list, and whatever remains is removed at the end. Example: Items {A, B}, external
        // {A, C}, fieldbus {C, D}: B is removed and C, D are appended, giving {A, C, D}.
        List<Output> itemsToRemove = new List<Output>(Items);
        List<Output> itemsToAdd = new List<Output>();

        if (ExternalOutputs != null)
        {
          lock (ExternalOutputs.Items.SyncRoot)
          {
            foreach (Output externalOutput in ExternalOutputs.Items)
            {
              if (Items.Contains(externalOutput))
              {
                if (itemsToRemove.Contains(externalOutput))
                {
                  itemsToRemove.Remove(externalOutput);
                }
              }
              else if (!itemsToAdd.Contains(externalOutput))
              {
                // An output present in both sources is added only once.
                itemsToAdd.Add(externalOutput);
              }
            }
          }
        }
        if (FieldBusOutputs != null)
        {
          lock (FieldBusOutputs.Items.SyncRoot)
          {
            foreach (FieldBusOutput referencedOutput in FieldBusOutputs.Items)
            {
              if (Items.Contains(referencedOutput))
              {
                if (itemsToRemove.Contains(referencedOutput))
                {
                  itemsToRemove.Remove(referencedOutput);
                }
              }
              else if (!itemsToAdd.Contains(referencedOutput))
              {
                itemsToAdd.Add(referencedOutput);
              }
            }
          }
        }

        Items.RemoveRange(itemsToRemove);
        // New outputs are appended after the existing ones, external outputs before fieldbus
        // outputs.
        Items.AddRange(itemsToAdd);
      }
    }
  }
}
