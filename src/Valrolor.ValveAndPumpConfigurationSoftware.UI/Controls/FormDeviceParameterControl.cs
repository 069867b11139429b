using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Form device parameter control.
    /// </summary>
    public class FormDeviceParameterControl : System.Windows.Controls.Control
    {
        #region Constructors

        /// <summary>
        /// Overrides metadata of DefaultStyleKeyProperty of <see cref="FormDeviceParameterControl" /> class.
        /// </summary>
        static FormDeviceParameterControl()
        {
            // The control has no behaviour of its own. Overriding the style key makes WPF look for
            // a template keyed by this type instead of the Control default.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormDeviceParameterControl), new System.Windows.FrameworkPropertyMetadata((Type)typeof(FormDeviceParameterControl)));
        }

        #endregion Constructors
    }
}
