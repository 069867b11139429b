using System.Windows;
using System.Windows.Controls.Primitives;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{

    /// <summary>
    /// Toggle button that carries a signal conditioning type for its style. The default is None.
    /// </summary>
    public class SignalConditioningControl : ToggleButton
    {
        /// <summary>
        /// Registered with UIPropertyMetadata, so changing the type triggers no callback here.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type",
        typeof(SignalConditioningType),
            typeof(SignalConditioningControl),
            new UIPropertyMetadata(SignalConditioningType.None));
        public SignalConditioningType Type
        {
            get { return (SignalConditioningType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
        static SignalConditioningControl()
        {
            // Override the DefaultStyleKeyProperty so that WPF is able to use the Style for this control type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SignalConditioningControl), new FrameworkPropertyMetadata(typeof(SignalConditioningControl)));
        }
    }
}
