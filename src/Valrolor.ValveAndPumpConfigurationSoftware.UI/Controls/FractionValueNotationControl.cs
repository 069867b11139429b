using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// ValueNotationControl handling fraction values, like number converter/multiplying factor and such.
    /// </summary>
    public class FractionValueNotationControl : ValueNotationControl
    {
        #region Constructors

        /// <summary>
        /// Overrides metadata of DefaultStyleKeyProperty of of <see cref="FractionValueNotationControl" /> class.
        /// </summary>
        static FractionValueNotationControl()
        {
            // The control has no behaviour of its own. Overriding the style key makes WPF look for
            // a template keyed by this type instead of the ValueNotationControl one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FractionValueNotationControl), new FrameworkPropertyMetadata(typeof(FractionValueNotationControl)));
        }

        #endregion Constructors
    }
}
