/*
 * Draws a 10-unit square centered on the left canvas edge at the height given by the offset in
 * values[4]. An unset offset counts as zero, placing the square at mid height from (-5,95) to
 * (5,105). A failed cast yields an empty path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class MinMaxOffsetDragOffsetPathDataConverter : IMultiValueConverter
    {
        private double scale(double value)
        {
            return (value + 32768.0) * 200.0 / 65536.0;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                long offset = 0;
                if (values[4] != DependencyProperty.UnsetValue)
                {
                    offset = (long)values[4];
                }

                // 32767 is raised to 32768 so the largest offset reaches the top edge at y=0; x
                // stays at 0, so half the square lies left of the canvas.
                var offsetV = offset == 32767 ? 32768 : offset;
                var offsetMinX = 0;
                var offsetMinY = 200 - scale(offsetV);

                var minX = (offsetMinX - 5).ToString().Replace(",", ".");
                var minY = (offsetMinY - 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var maxX = (offsetMinX + 5).ToString().Replace(",", ".");
                var maxY = (offsetMinY + 5).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                return Geometry.Parse("M " + minX + "," + minY + " L " + maxX + "," + minY + " L " + maxX + "," + maxY + " L " + minX + "," + maxY + " Z");
            }
            catch
            {
                return Geometry.Parse("");
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
