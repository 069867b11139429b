/*
 * Builds the caption of an increment entry in the up/down button's context menu from a value type
 * (values[0]) and an increment step (values[1]). The step is first turned into invariant decimal
 * text, then rendered for the value type in the current thread culture. A "DefaultSetting"
 * parameter wraps the result in a localized format string. Unmatched inputs and any exception give
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
     public class UpDownButtonContextMenuHeaderConverter : System.Windows.Data.IMultiValueConverter
    {
        
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2 &&
                values[0] is ExtendedTextBoxValueType &&
                values[1] is ExtendedTextBoxIncrement)
            {
                try
                {
                    var increment = string.Empty;
                    // A step with no case leaves increment empty: Integer then shows an empty
                    // caption, Hex falls back to 1, and Double or Percentage throw in
                    // Double.Parse, which ends in null.
                    switch ((ExtendedTextBoxIncrement)values[1])
                    {
                        case ExtendedTextBoxIncrement.I1000:
                            increment = "1000";
                            break;
                        case ExtendedTextBoxIncrement.I100:
                            increment = "100";
                            break;
                        case ExtendedTextBoxIncrement.I10:
                            increment = "10";
                            break;
                        case ExtendedTextBoxIncrement.I1:
                            increment = "1";
                            break;
                        case ExtendedTextBoxIncrement.D1:
                            increment = "0.1";
                            break;
                        case ExtendedTextBoxIncrement.D01:
                            increment = "0.01";
                            break;
                        case ExtendedTextBoxIncrement.D001:
                            increment = "0.001";
                            break;
                    }

                    var incrementText = string.Empty;
                    switch ((ExtendedTextBoxValueType)values[0])
                    {
                        case ExtendedTextBoxValueType.Integer:
                            incrementText = increment;
                            break;
                        case ExtendedTextBoxValueType.Hex:
                            int stepNumVal = 1;
                            // Decimal steps such as "0.1" do not parse as int and become 1.
                            if (!int.TryParse(increment, out stepNumVal))
                            {
                                stepNumVal = 1;
                            }
                            // D4 pads the decimal digits, so a step of 100 shows as 0x0100 and 0.1
                            // as 0x0001.
                            incrementText = String.Format(System.Threading.Thread.CurrentThread.CurrentCulture, "0x{0:D4}", stepNumVal);
                            break;
                        case ExtendedTextBoxValueType.Double:
                            // Parsed with the invariant culture to match the strings above, then
                            // shown with up to three decimals in the current culture, for example
                            // 0.01 as 0,01 under a comma-decimal culture.
                            incrementText = String.Format(System.Threading.Thread.CurrentThread.CurrentCulture, "{0:0.###}", Double.Parse(increment, CultureInfo.InvariantCulture));
                            break;
                        case ExtendedTextBoxValueType.Percentage:
                            incrementText = String.Format(System.Threading.Thread.CurrentThread.CurrentCulture, "{0:0.###}%", Double.Parse(increment, CultureInfo.InvariantCulture));
                            break;
                        default:
                            return null;
                    }

                    // The resource string is used as a composite format with the step as {0}; any
                    // other parameter, or none, returns the step text alone.
                    var format = parameter?.ToString() == "DefaultSetting" ? Properties.Resources.UpDownButtonContextMenuHeaderConverter_DefaultText : "{0}";
                    return string.Format(format, incrementText);
                }
                catch
                {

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
