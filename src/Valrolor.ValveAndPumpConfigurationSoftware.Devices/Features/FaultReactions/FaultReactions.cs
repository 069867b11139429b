/*
 * Builds the device's list of fault reactions from three parameter arrays, each found through its
 * first element: the reaction settings, the active-status words and, if present, the retain-status
 * words. Each reaction is mapped to one bit of one status word. All status words go into a monitor
 * list so the device monitor keeps their values current, which drives the IsActive and IsRetain
 * notifications of each entry. Reset clears the retained states on the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions
{
  public class FaultReactions : Valrolor.Common.NotifyChangeCollection<FaultReaction>, IDeviceParameterMonitorItem
  {
    private readonly IDeviceModel _deviceModel;
    private readonly ArrayDeviceParameter _faustsretDeviceParameter;
    private readonly List<DeviceParameter> _deviceParameterMonitorList = new();

    public FaultReactions(IDeviceModel deviceModel, SortedDictionary<int, string> faultReactionDescriptions, Action changeAction)
      : base(null)
    {
      _deviceModel = deviceModel;
      var faureaArrayDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("faurea[0]")?.ParentArrayDeviceParameter;
      var faultsArrayDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fausts[0]")?.ParentArrayDeviceParameter;
      _faustsretDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("faustsret[0]")?.ParentArrayDeviceParameter;

      // If the reaction array or the active-status array is missing, no entries are built and
      // nothing is monitored.
      if (faureaArrayDeviceParameter is not null && faultsArrayDeviceParameter is not null)
      {
        var arrayIndex = 1; // skip index [0]
        var bitIndex = 0;
        for (var i = 1; i < faureaArrayDeviceParameter.ChildDeviceParameterList.Count; i++)
        {
          var childParameters = faureaArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().ToList();
          // Only children whose CANopen index is 0x2830 become entries, and only while the status
          // arrays still have an element at arrayIndex. The retain array is checked only when it
          // exists.
          if (childParameters[i].CanOpenAddress.Index == 0x2830 && faultsArrayDeviceParameter.ChildDeviceParameterList.Count > arrayIndex && (_faustsretDeviceParameter is null || _faustsretDeviceParameter.ChildDeviceParameterList.Count > arrayIndex))
          {
            // The description key is the child's position in the reaction array minus one, not the
            // entry count, so skipped children leave gaps in the keys.
            var localizedString = faultReactionDescriptions is not null && faultReactionDescriptions.ContainsKey(i - 1) ? faultReactionDescriptions[i - 1] : null;
            Items.Add(new FaultReaction(faureaArrayDeviceParameter.ChildDeviceParameterList[i] as IntegerDeviceParameter, faultsArrayDeviceParameter.ChildDeviceParameterList[arrayIndex] as IntegerDeviceParameter, _faustsretDeviceParameter?.ChildDeviceParameterList[arrayIndex] as IntegerDeviceParameter, bitIndex, Items.Count + 1, localizedString));
            // For example, the first 32 entries use status element 1, bits 0 to 31, and the 33rd
            // uses element 2, bit 0.
            bitIndex++;
            if (bitIndex == 32) // when bitIndex reaches 32, the counter is reset, and the array index is increased
            {
              arrayIndex++;
              bitIndex = 0;
            }
          }
        }

        // Every status element is monitored, element 0 included, even though no entry maps to it.
        foreach (var item in faultsArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>())
        {
          _deviceParameterMonitorList.Add(item);
        }

        if (_faustsretDeviceParameter is not null)
        {
          foreach (var item in _faustsretDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>())
          {
            _deviceParameterMonitorList.Add(item);
          }
        }
      }

      ChangeAction = changeAction;
    }

    public bool SupportsRetainsStatus => _faustsretDeviceParameter is not null;

    public void Reset()
    {
      // Writes zero to every retain-status element, element 0 included. It does nothing when the
      // device has no retain array.
      if (_faustsretDeviceParameter is not null)
      {
        foreach (var childParameter in _faustsretDeviceParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>())
        {
          childParameter.SetWriteLock(0);
          _deviceModel.DeviceShell.Write(childParameter, childParameter.ToByteArray(0L), true, true, true, true, true, null, null, null, null, false, true);
        }
      }
    }

    bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

    IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
  }
}
