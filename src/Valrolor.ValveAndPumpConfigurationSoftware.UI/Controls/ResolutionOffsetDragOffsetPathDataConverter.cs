/*
 * Draws a 10-by-10 square handle at x 0 whose height shows the offset, read from the second bound
 * value as a boxed long. scale maps -32768..32768 onto 0..200, and subtracting from 200 puts
 * larger offsets higher. Example: 0 gives a square from -5,95 to 5,105. Non-long input gives an
 * empty geometry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

public class ResolutionOffsetDragOffsetPathDataConverter : IMultiValueConverter
{
    private double scale(double value)
    {
        return (value + 32768.0) * 200.0 / 65536.0;
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            long value = (long)values[1];

            // Moves 32767 to 32768 so the largest offset lands exactly at y 0.
            if (value == 32767)
            {
                value = 32768;
            }

            int positionX = 0;
            double positionY = 200.0 - scale(value);

            string x1 = (positionX - 5).ToString().Replace(",", ".");
            string y1 = (positionY - 5.0).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            string x2 = (positionX + 5).ToString().Replace(",", ".");
            string y2 = (positionY + 5.0).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

            return Geometry.Parse("M " + x1 + "," + y1 + " L " + x2 + "," + y1 + " L " + x2 + "," + y2 + " L " + x1 + "," + y2 + " Z");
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
