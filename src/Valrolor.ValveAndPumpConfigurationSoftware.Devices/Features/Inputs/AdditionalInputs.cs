/*
 * Keeps a list of extra fieldbus inputs for device parameters that none of five input sources
 * (external, internal, CANopen PDO, local CANopen PDO and referenced inputs) already covers. Add
 * wraps a numeric parameter as a CANopen SDO input and inserts it in index and subindex order, and
 * Remove drops it again. The constructor registers with each source and subscribes to changes in
 * each source's Items. Every such change starts a thread that runs updateList, which drops any
 * extra input whose parameter now appears in a source. All paths take this list's SyncRoot first
 * and a source's SyncRoot second.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
  public class AdditionalInputs : NotifyPropertyChangedItem
  {
    private readonly ExternalInputs _externalInputs = null;
    private readonly InternalInputs _internalInputs = null;
    private readonly CanOpenPdoInputs _canOpenPDOInputs = null;
    private readonly CanOpenPdoInputs _localCanOpenPDOInputs = null;
    private readonly ReferencedInputs _referencedInputs = null;
    private IDataCollection<FieldBusInput> _items = null;

    public AdditionalInputs(ExternalInputs externalInputs, InternalInputs internalInputs, CanOpenPdoInputs canOpenPdoInputs, CanOpenPdoInputs localCanOpenPdoInputs, ReferencedInputs referencedInputs, Action changeAction)
    {
      _externalInputs = externalInputs;
      _externalInputs?.Register(this);

      _internalInputs = internalInputs;
      _internalInputs?.Register(this);

      _canOpenPDOInputs = canOpenPdoInputs;
      _canOpenPDOInputs?.Register(this);

      _localCanOpenPDOInputs = localCanOpenPdoInputs;
      _localCanOpenPDOInputs?.Register(this);

      _referencedInputs = referencedInputs;
      _referencedInputs?.Register(this);

      // A source whose Items does not implement INotifyCollectionChanged yields null here and is
      // skipped below, so changes in that source never trigger an update.
      List<INotifyCollectionChanged> collectionChangedNotifiers = new List<INotifyCollectionChanged>();
      collectionChangedNotifiers.Add(externalInputs.Items as INotifyCollectionChanged);
      collectionChangedNotifiers.Add(internalInputs.Items as INotifyCollectionChanged);
      collectionChangedNotifiers.Add(canOpenPdoInputs.Items as INotifyCollectionChanged);
      collectionChangedNotifiers.Add(localCanOpenPdoInputs.Items as INotifyCollectionChanged);
      collectionChangedNotifiers.Add(referencedInputs.Items as INotifyCollectionChanged);

      foreach (INotifyCollectionChanged notifier in collectionChangedNotifiers)
      {
        if (notifier != null)
        {
          notifier.CollectionChanged += (s, a) =>
          {
            // Each change runs updateList on its own new thread, so the source's notification
            // returns without waiting for this list's lock; concurrent runs are serialized by that
            // lock.
            new System.Threading.Thread(() => updateList()).Start();
          };
        }
      }

      // Items is still empty here, so this pass removes nothing, but it creates the list through
      // the Items getter.
      updateList();
    }

    public IDataCollection<FieldBusInput> Items
    {
      get
      {
        // Created on first use; the constructor's closing updateList call accesses it, so it
        // exists once construction finishes.
        if (_items == null)
        {
          _items = CollectionFactory.Create<FieldBusInput>();
        }
        return _items;
      }
    }

    /// <summary>
    /// Adds nothing for null, for a parameter that already has an extra input, or for a parameter
    /// present in any source. The locks are taken in the same order as in updateList.
    /// </summary>
    public void Add(DeviceParameter deviceParameter)
    {
      lock (Items.SyncRoot)
      {
        AddInsideLock(deviceParameter);
      }
    }

    private void AddInsideLock(DeviceParameter deviceParameter)
    {
      if (deviceParameter == null)
      {
        return;
      }

      // Parameters are compared with ==, and the first match ends the call without adding
      // anything.
      foreach (FieldBusInput input in Items)
      {
        if (input.ValueDeviceParameter == deviceParameter)
        {
          return;
        }
      }
      if (_externalInputs != null)
      {
        lock (_externalInputs.Items.SyncRoot)
        {
          foreach (Input input in _externalInputs.Items)
          {
            if (input.ValueDeviceParameter == deviceParameter)
            {
              return;
            }
          }
        }
      }
      if (_internalInputs != null)
      {
        lock (_internalInputs.Items.SyncRoot)
        {
          foreach (Input input in _internalInputs.Items)
          {
            if (input.ValueDeviceParameter == deviceParameter)
            {
              return;
            }
          }
        }
      }
      if (_referencedInputs != null)
      {
        lock (_referencedInputs.Items.SyncRoot)
        {
          foreach (FieldBusInput input in _referencedInputs.Items)
          {
            if (input.ValueDeviceParameter == deviceParameter)
            {
              return;
            }
          }
        }
      }
      if (_localCanOpenPDOInputs != null)
      {
        lock (_localCanOpenPDOInputs.Items.SyncRoot)
        {
          foreach (FieldBusInput input in _localCanOpenPDOInputs.Items)
          {
            if (input.ValueDeviceParameter == deviceParameter)
            {
              return;
            }
          }
        }
      }
      // The SDO input is created only inside this branch, so without a CANopen PDO source nothing
      // is added.
      if (_canOpenPDOInputs != null)
      {
        lock (_canOpenPDOInputs.Items.SyncRoot)
        {
          foreach (FieldBusInput input in _canOpenPDOInputs.Items)
          {
            if (input.ValueDeviceParameter == deviceParameter)
            {
              return;
            }
          }
        }
        // add as SDO
        SortedList<string, FieldBusInput> sortedList = new SortedList<string, FieldBusInput>();
        // Key is index as four hex digits followed by subindex as two, e.g. index 0x2001 subindex
        // 3 gives "200103"; a missing address counts as 0. The position in Items is appended so
        // items sharing an address get distinct keys and keep their order.
        Items.ToList().Select((x, i) => new { Input = x, Position = i }).ToList().ForEach(p => sortedList.Add(string.Format(CultureInfo.InvariantCulture, "{0:X4}{1:X2}{2:D10}", p.Input.ValueDeviceParameter.CanOpenAddress?.Index ?? 0, p.Input.ValueDeviceParameter.CanOpenAddress?.SubIndex ?? 0, p.Position), p.Input));
        // A parameter that is not numeric cannot become a fieldbus input and is ignored.
        if (!(deviceParameter is NumericDeviceParameter))
        {
          return;
        }
        FieldBusInput additionalInput = new FieldBusInput(FieldBusInputType.CanOpenSdo, deviceParameter as NumericDeviceParameter);
        // Using Items.Count as the position makes the new key sort after every existing key with
        // the same address. Example: Items holds two inputs at 0x2001/3 (keys 2001030000000000 and
        // 2001030000000001) and one at 0x2002/0 (key 2002000000000002). A new 0x2001/3 input gets
        // key 2001030000000003, lands at sorted index 2 and is inserted between them.
        string key = string.Format(CultureInfo.InvariantCulture, "{0:X4}{1:X2}{2:D10}", additionalInput.ValueDeviceParameter.CanOpenAddress?.Index ?? 0, additionalInput.ValueDeviceParameter.CanOpenAddress?.SubIndex ?? 0, Items.Count);
        // SortedList.Add throws on a duplicate key, and the distinct position suffixes prevent
        // one.
        sortedList.Add(key, additionalInput);
        // insert the added additional input at the resulting index so that the list remains always order, even if a parameter is changed several times from sending to receiving or vice versa
        Items.Insert(sortedList.IndexOfKey(key), additionalInput);
      }
    }

    public void Remove(DeviceParameter deviceParameter)
    {
      lock (Items.SyncRoot)
      {
        RemoveInsideLock(deviceParameter);
      }
    }

    private void RemoveInsideLock(DeviceParameter deviceParameter)
    {
      if (deviceParameter == null)
      {
        return;
      }

      foreach (FieldBusInput input in Items)
      {
        if (input.ValueDeviceParameter == deviceParameter)
        {
          // Returning right after Remove keeps the loop from continuing over the changed
          // collection. Only the first match is removed, and Add keeps at most one input per
          // parameter.
          Items.Remove(input);
          return;
        }
      }
    }

    /// <summary>
    /// Only removes and never adds: it copies every source's inputs into one snapshot, each under
    /// that source's lock, then drops each extra input whose parameter is in the snapshot. A
    /// parameter that later leaves a source comes back only through another Add call. The ToList
    /// before ForEach fixes the parameters to remove first, so RemoveInsideLock does not change
    /// Items while Items is being enumerated.
    /// </summary>
    private void updateList()
    {
      lock (Items.SyncRoot)
      {
        // get list of buvvalues to be taken over
        List<Input> items = new List<Input>();
        if (_externalInputs != null)
        {
          lock (_externalInputs.Items.SyncRoot)
          {
            items.AddRange(_externalInputs.Items);
          }
        }
        if (_internalInputs != null)
        {
          lock (_internalInputs.Items.SyncRoot)
          {
            items.AddRange(_internalInputs.Items);
          }
        }
        if (_canOpenPDOInputs != null)
        {
          lock (_canOpenPDOInputs.Items.SyncRoot)
          {
            items.AddRange(_canOpenPDOInputs.Items);
          }
        }
        if (_localCanOpenPDOInputs != null)
        {
          lock (_localCanOpenPDOInputs.Items.SyncRoot)
          {
            items.AddRange(_localCanOpenPDOInputs.Items);
          }
        }
        if (_referencedInputs != null)
        {
          lock (_referencedInputs.Items.SyncRoot)
          {
            items.AddRange(_referencedInputs.Items);
          }
        }

        // remove all non additional buvvalues
        Items.Select(x => x.ValueDeviceParameter).Where(x => items.Select(y => y.ValueDeviceParameter).Contains(x)).ToList().ForEach(x => RemoveInsideLock(x));
      }
    }
  }
}
