/*
 * Multi-value converter that turns the available width (values[0], a double) and a column count
 * (values[1], an int) into a per-column width of at least 150.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration.Converter {

    public class ColumnWidthConverter : IMultiValueConverter {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            double columnWidth = 150d;
            if (values.Length >= 2) {
                // If either value has the wrong boxed type, such as an unset binding, a cast
                // throws and the default of 150 is returned.
                try {
                    double availableWidth = (double)values[0];
                    int columnCount = (int)values[1];
                    // Counts below four are raised to four, so a few columns don't get too wide:
                    // 1000 available with 3 columns gives (1000 - 4 * 10) / 4 = 240.
                    columnCount = Math.Max(4, columnCount);
                    availableWidth -= columnCount * 10d;
                    columnWidth = columnCount > 0 ? Math.Max(columnWidth, availableWidth / columnCount) : columnWidth;
                } catch {
                }
            }
            return columnWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
