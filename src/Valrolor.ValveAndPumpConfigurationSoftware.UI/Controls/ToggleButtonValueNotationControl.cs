/*
 * Adds no members to ValueNotationControl; the static constructor only makes WPF look up the
 * default style keyed by this type.
 */
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ToggleButtonValueNotationControl : ValueNotationControl
    {
        static ToggleButtonValueNotationControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleButtonValueNotationControl), new FrameworkPropertyMetadata(typeof(ToggleButtonValueNotationControl)));
        }
    }
}
