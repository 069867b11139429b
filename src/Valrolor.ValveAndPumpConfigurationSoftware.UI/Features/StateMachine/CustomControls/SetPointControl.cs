namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a set-point control for use on the <see cref="StateMachineUserControl"/>.
    /// </summary>
    /// <seealso cref="Control" />
    public class SetPointControl : Control
    {
        /// <summary>
        /// Initializes static members of the <see cref="SetPointControl"/> class.
        /// </summary>
        static SetPointControl()
        {
            // The default style key is overridden so WPF looks up this type's own default style
            // and template. Without it, the control would resolve Control's style and show no
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SetPointControl), new FrameworkPropertyMetadata(typeof(SetPointControl)));
        }
    }
}
