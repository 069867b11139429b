/*
 * Builds the connection identifiers shown on the left and right of one block in a chain of signal
 * conditionings. A multi-binding passes the block, its owning collection and the device model, and
 * the side comes in as the parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings.Converter
{
  public class SignalConditioningConnectionIdConverter : IMultiValueConverter
  {
    public object Convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      // Any parameter other than the exact, case-sensitive text Left or Right yields null.
      string side = parameter != null ? parameter.ToString() : "";
      if (side != "Left" && side != "Right")
        return null;
      if (values.Length >= 3)
      {
        if (values[0] is SignalConditioning signalConditioning && values[1] is ISignalConditionings signalConditionings && values[2] is HydraulicDeviceModel hydraulicDeviceModel)
        {
          // An ineffective chain gets empty identifiers rather than null.
          if (!signalConditionings.IsEffective)
            return "";
          if (side == "Left")
          {
            if (signalConditioning == signalConditionings.Items.First<SignalConditioning>())
              return signalConditionings.EffectiveInputSignalName;
            // The left side of an inner block names the block before it. For items A, B, C and
            // SignalName X, the left of B is X_, then A's UniqueId, then |2, while the right of A
            // ends in |1.
            SignalConditioning previousSignalConditioning = signalConditionings.Items.TakeWhile<SignalConditioning>(x => x != signalConditioning).LastOrDefault<SignalConditioning>();
            return string.Format("{0}_{1}|2", signalConditionings.SignalName, previousSignalConditioning.UniqueId);
          }
          if (side == "Right")
          {
            if (signalConditioning == signalConditionings.Items.Last<SignalConditioning>())
              return signalConditionings.EffectiveOutputSignalName;
            return string.Format("{0}_{1}|1", signalConditionings.SignalName, signalConditioning.UniqueId);
          }
        }
      }
      // Reached when fewer than three values arrive or any of them has the wrong type.
      return null;
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
