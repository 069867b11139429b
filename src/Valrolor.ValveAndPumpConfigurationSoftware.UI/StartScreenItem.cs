/*
 * Declares StartScreenItem as an empty public class with no members.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Common;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    public class StartScreenItem
    {

    }
}
