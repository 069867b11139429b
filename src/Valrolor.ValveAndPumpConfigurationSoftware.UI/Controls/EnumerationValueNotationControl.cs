/*
 * Adds nothing but a default style key, so WPF applies the theme style keyed to this type instead
 * of the ValueNotationControl style.
 */
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class EnumerationValueNotationControl : ValueNotationControl
    {
        static EnumerationValueNotationControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                forType: typeof(EnumerationValueNotationControl),
                typeMetadata: new FrameworkPropertyMetadata(typeof(EnumerationValueNotationControl)));
        }
    }
}
