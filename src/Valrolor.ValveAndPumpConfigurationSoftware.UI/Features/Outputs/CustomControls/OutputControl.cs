/*
 * A control with no code of its own beyond its static constructor, so its whole appearance comes
 * from a default style.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Outputs.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Output control.
    /// </summary>
    public class OutputControl : Control
    {
        static OutputControl()
        {
            // Points style lookup at this type's own key instead of the inherited one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputControl), new FrameworkPropertyMetadata(typeof(OutputControl)));
        }
    }
}
