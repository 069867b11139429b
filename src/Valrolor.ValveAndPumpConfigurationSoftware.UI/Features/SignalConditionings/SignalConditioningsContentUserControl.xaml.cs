/*
 * Shared empty base for the signal conditioning content user controls.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings
{
  public abstract class SignalConditioningsContentUserControl : UserControl
  {
  }
}
