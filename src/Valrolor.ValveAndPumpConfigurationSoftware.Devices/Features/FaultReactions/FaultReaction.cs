/*
 * Represents one fault reaction of the device. It holds the parameter that configures the reaction
 * and reads the reaction's active and retained states as single bits of shared status words. When
 * either status parameter reports a change of Value, the matching IsActive or IsRetain change is
 * raised so bound views refresh. The description comes from the resource table, keyed by the fault
 * code, and falls back to the caller's text.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions
{
  public class FaultReaction : NotifyPropertyChangedItem
  {
    private readonly int _bitIndex;
    private readonly IntegerDeviceParameter _activeStatusDeviceParameter;
    private readonly IntegerDeviceParameter _retainStatusDeviceParameter;

    public FaultReaction(IntegerDeviceParameter faultReactionDeviceParameter, IntegerDeviceParameter activeStatusDeviceParameter, IntegerDeviceParameter retainStatusDeviceParameter, int bitIndex, int faultCode, string defaultDescription)
    {
      // Callers pass a one-based code, so FaultCode is zero-based. FaultReactions passes
      // Items.Count + 1, so its first entry gets FaultCode 0.
      FaultCode = faultCode - 1;
      FaultReactionDeviceParameter = faultReactionDeviceParameter;
      _bitIndex = bitIndex;
      _activeStatusDeviceParameter = activeStatusDeviceParameter;
      if (_activeStatusDeviceParameter is not null)
      {
        _activeStatusDeviceParameter.PropertyChanged += (_, args) =>
        {
          if (args.PropertyName == "Value")
          {
            OnPropertyChanged<FaultReaction>(x => x.IsActive);
          }
        };
      }

      _retainStatusDeviceParameter = retainStatusDeviceParameter;
      if (_retainStatusDeviceParameter is not null)
      {
        _retainStatusDeviceParameter.PropertyChanged += (_, args) =>
        {
          if (args.PropertyName == "Value")
          {
            OnPropertyChanged<FaultReaction>(x => x.IsRetain);
          }
        };
      }

      FirmwareXmlDescription = defaultDescription;
      // The resource key is the code in two-digit upper-case hex, so FaultCode 26 gives
      // FaultCode0x1A. The caller's description, which may be null, is used when no such resource
      // exists.
      LocalizedDescription = new LocalizedString(() => Resources.ResourceManager.GetString("FaultCode0x" + string.Format("{0:X2}", FaultCode)) ?? defaultDescription);
    }

    /// <summary>
    /// This is false when the device has no active-status parameter. Otherwise it tests bit
    /// _bitIndex of that parameter's current value, and IsRetain does the same with the retain
    /// parameter.
    /// </summary>
    public bool IsActive => _activeStatusDeviceParameter is not null && BitOperations.IsBitSet(_activeStatusDeviceParameter.Value, _bitIndex);

    public bool IsRetain => _retainStatusDeviceParameter is not null && BitOperations.IsBitSet(_retainStatusDeviceParameter.Value, _bitIndex);

    public bool SupportsRetainsStatus => _retainStatusDeviceParameter is not null;

    public int FaultCode { get; private set; }

    public IntegerDeviceParameter FaultReactionDeviceParameter { get; private set; }

    public LocalizedString LocalizedDescription { get; private set; }

    public string FirmwareXmlDescription { get; private set; }
  }
}
