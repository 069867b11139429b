/*
 * Custom WPF control with no code of its own; all of its look comes from a theme style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware.CustomControls
{
    public class InputControl : Control
    {
        static InputControl()
        {
            // Overriding the default style key makes WPF look up a style keyed by the InputControl
            // type instead of inheriting the Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputControl), new FrameworkPropertyMetadata(typeof(InputControl)));
        }
    }
}
