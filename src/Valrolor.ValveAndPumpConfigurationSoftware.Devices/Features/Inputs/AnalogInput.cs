/*
 * Models an analog input that wraps a value parameter plus an optional type parameter and three
 * optional fault-reaction parameters for cable break, current too low and circuit failure. The
 * type parameter's numeric code decides InputType, which is recomputed whenever that parameter
 * reports a Value change. The three detection flags are set from within the assembly. Each flag
 * has an Effective counterpart that is true only when the fault is detected and its reaction
 * parameter exists and is non-zero. Changes to flags or reaction parameters raise PropertyChanged
 * for every property derived from them.
 */
using Valrolor.Common;
using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
  public class AnalogInput : Input
  {
    private bool _isCableBreakDetected = false;
    private bool _isCurrentLowTooDetected = false;
    private bool _isCircuitFailureDetected = false;
    private AnalogInputType _inputType = AnalogInputType.Unspecified;

    public AnalogInput(NumericDeviceParameter valueDeviceParameter, NumericDeviceParameter typeDeviceParameter, NumericDeviceParameter cableBreakFaultReactionDeviceParameter, NumericDeviceParameter currentTooLowFaultReactionDeviceParameter, NumericDeviceParameter circuitFailureFaultReactionDeviceParameter, System.Resources.ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
    {
      ValueDeviceParameter = valueDeviceParameter;
      TypeDeviceParameter = typeDeviceParameter;
      CableBreakFaultReactionDeviceParameter = cableBreakFaultReactionDeviceParameter;
      CurrentTooLowFaultReactionDeviceParameter = currentTooLowFaultReactionDeviceParameter;
      CircuitFailureFaultReactionDeviceParameter = circuitFailureFaultReactionDeviceParameter;

      // Name and description are looked up in the resource manager through delegates that hold the
      // resource keys; LocalizedType reuses the description text.
      LocalizedName = new LocalizedString(() => { return resourceManager.GetString(nameResourceKey); });
      LocalizedDescription = new LocalizedString(() => { return resourceManager.GetString(descriptionResourceKey); });
      LocalizedType = new LocalizedString(() => { return LocalizedDescription.ToString(); });

      // Without a type parameter InputType stays Unspecified; with one, it is computed once now
      // and again on each Value change.
      if (TypeDeviceParameter != null)
      {
        TypeDeviceParameter.PropertyChanged += (s, a) =>
        {
          // Only notifications named Value matter; other property changes of the parameter are
          // ignored.
          if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
          {
            updateInputType();
          }
        };
        updateInputType();
      }

      if (CableBreakFaultReactionDeviceParameter != null)
      {
        CableBreakFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
        {
          if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
          {
            // Only the Effective flag depends on the reaction value, so only it is announced
            // again; the detection flag and IsErrorActive are unchanged.
            OnPropertyChanged<AnalogInput>(x => x.IsCableBreakEffective);
          }
        };
      }

      if (CurrentTooLowFaultReactionDeviceParameter != null)
      {
        CurrentTooLowFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
        {
          if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
          {
            OnPropertyChanged<AnalogInput>(x => x.IsCurrentTooLowEffective);
          }
        };
      }

      if (CircuitFailureFaultReactionDeviceParameter != null)
      {
        CircuitFailureFaultReactionDeviceParameter.PropertyChanged += (s, a) =>
        {
          if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
          {
            OnPropertyChanged<AnalogInput>(x => x.IsCircuitFailureEffective);
          }
        };
      }
    }

    public AnalogInputType InputType
    {
      get
      {
        return _inputType;
      }
      private set
      {
        // Assigning the same type again raises no notification.
        if (value != _inputType)
        {
          _inputType = value;
          OnPropertyChanged<AnalogInput>(x => x.InputType);
        }
      }
    }

    public NumericDeviceParameter TypeDeviceParameter { get; private set; }

    public NumericDeviceParameter CableBreakFaultReactionDeviceParameter { get; private set; }

    public NumericDeviceParameter CurrentTooLowFaultReactionDeviceParameter { get; private set; }

    public NumericDeviceParameter CircuitFailureFaultReactionDeviceParameter { get; private set; }

    public LocalizedString LocalizedName { get; private set; }

    public LocalizedString LocalizedDescription { get; private set; }

    public LocalizedString LocalizedType { get; private set; }

    public bool IsErrorActive
    {
      // True if any fault is detected, whether or not its reaction is enabled; the Effective
      // properties also take the reaction into account.
      get { return IsCableBreakDetected || IsCurrentTooLowDetected || IsCircuitFailureDetected; }
    }

    public bool IsCableBreakDetected
    {
      get { return _isCableBreakDetected; }
      // A real change also announces IsErrorActive and IsCableBreakEffective again, because both
      // are computed from this flag.
      internal set
      {
        if (value != _isCableBreakDetected)
        {
          _isCableBreakDetected = value;
          OnPropertyChanged<AnalogInput>(x => x.IsCableBreakDetected);
          OnPropertyChanged<AnalogInput>(x => x.IsErrorActive);
          OnPropertyChanged<AnalogInput>(x => x.IsCableBreakEffective);
        }
      }
    }

    public bool IsCableBreakEffective
    {
      // Example: a detected fault with reaction value 0 gives false, and with value 2 gives true.
      // A missing reaction parameter gives false even when the fault is detected.
      get
      {
        // exists
        //    and detected
        //    and reaction is enabled
        if (CableBreakFaultReactionDeviceParameter != null && IsCableBreakDetected && CableBreakFaultReactionDeviceParameter.NumericValue != 0)
        {
          return true;
        }
        return false;
      }
    }

    public bool IsCurrentTooLowDetected
    {
      get { return _isCurrentLowTooDetected; }
      internal set
      {
        // Same pattern as IsCableBreakDetected: only a real change notifies, including the two
        // derived properties.
        if (value != _isCurrentLowTooDetected)
        {
          _isCurrentLowTooDetected = value;
          OnPropertyChanged<AnalogInput>(x => x.IsCurrentTooLowDetected);
          OnPropertyChanged<AnalogInput>(x => x.IsErrorActive);
          OnPropertyChanged<AnalogInput>(x => x.IsCurrentTooLowEffective);
        }
      }
    }

    public bool IsCurrentTooLowEffective
    {
      // Same rule as IsCableBreakEffective, using the current-too-low reaction parameter.
      get
      {
        // exists
        //    and detected
        //    and reaction is enabled
        if (CurrentTooLowFaultReactionDeviceParameter != null && IsCurrentTooLowDetected && CurrentTooLowFaultReactionDeviceParameter.NumericValue != 0)
        {
          return true;
        }
        return false;
      }
    }

    public bool IsCircuitFailureDetected
    {
      get { return _isCircuitFailureDetected; }
      internal set
      {
        if (value != _isCircuitFailureDetected)
        {
          _isCircuitFailureDetected = value;
          OnPropertyChanged<AnalogInput>(x => x.IsCircuitFailureDetected);
          OnPropertyChanged<AnalogInput>(x => x.IsErrorActive);
          OnPropertyChanged<AnalogInput>(x => x.IsCircuitFailureEffective);
        }
      }
    }

    public bool IsCircuitFailureEffective
    {
      // Same rule as IsCableBreakEffective, using the circuit-failure reaction parameter.
      get
      {
        // exists
        //    and detected
        //    and reaction is enabled
        if (CircuitFailureFaultReactionDeviceParameter != null && IsCircuitFailureDetected && CircuitFailureFaultReactionDeviceParameter.NumericValue != 0)
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Maps codes 1, 2, 9 and 10 to VoltageInput, codes 3 to 8 plus 11 and 12 to CurrentInput, and
    /// any other code, such as 0 or 13, to Unspecified. It reads TypeDeviceParameter without a null
    /// check, and the constructor calls it only when that parameter is set.
    /// </summary>
    private void updateInputType()
    {
      if (TypeDeviceParameter.NumericValue == 1
        || TypeDeviceParameter.NumericValue == 2
        || TypeDeviceParameter.NumericValue == 9
        || TypeDeviceParameter.NumericValue == 10)
      {
        InputType = AnalogInputType.VoltageInput;
      }
      else if (TypeDeviceParameter.NumericValue == 3
        || TypeDeviceParameter.NumericValue == 4
        || TypeDeviceParameter.NumericValue == 5
        || TypeDeviceParameter.NumericValue == 6
        || TypeDeviceParameter.NumericValue == 7
        || TypeDeviceParameter.NumericValue == 8
        || TypeDeviceParameter.NumericValue == 11
        || TypeDeviceParameter.NumericValue == 12)
      {
        InputType = AnalogInputType.CurrentInput;
      }
      else
      {
        InputType = AnalogInputType.Unspecified;
      }
    }
  }
}
