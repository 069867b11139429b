/*
 * Builds the tool tip for the increase or decrease button. The bool parameter picks the localized
 * direction word, and the step shown is values[0] if set, otherwise the default step in values[1],
 * formatted for the value type in values[2].
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class UpDownButtonToolTipConverter : System.Windows.Data.IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] may be null, meaning no chosen step. values[1], values[2] and a bool
            // parameter are required, or null is returned.
            if (values.Length >= 3 && 
                (values[0] == null || values[0] is ExtendedTextBoxIncrement))
            {
                if (values.Length >= 3 &&
                    values[1] is ExtendedTextBoxIncrement && 
                    values[2] is ExtendedTextBoxValueType && 
                    parameter is bool)
                {
                    var directionText = (bool)parameter ? Properties.Resources.UpDownButtonToolTipConverter_IncreaseText : Properties.Resources.UpDownButtonToolTipConverter_DecreaseText;
                    var value = ExtendedTextBox.Convert((ExtendedTextBoxIncrement?)values[0] ?? (ExtendedTextBoxIncrement)values[1]);
                    switch ((ExtendedTextBoxValueType)values[2])
                    {
                        case ExtendedTextBoxValueType.Hex:
                            // Hex shows the parsed integer with four decimal digits after 0x.
                            // Percentage uses two decimals in the current culture, since neither
                            // Parse nor Format is given a culture here.
                            value = String.Format("0x{0:D4}", Int32.Parse(value));
                            break;
                        case ExtendedTextBoxValueType.Percentage:
                            value = String.Format("{0:F2}%", Double.Parse(value));
                            break;
                    }
                    return String.Format("{0} {1}", directionText, value);
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
