/*
 * Draws a 10-by-10 square handle for the resolution, read from the first bound value as a boxed
 * long and clamped to -100..100. Non-long input gives an empty geometry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

public class ResolutionOffsetDragResolutionPathDataConverter : IMultiValueConverter
{
    private double calcFunctionValue(double x, double resolution, double offset)
    {
        return resolution * (x + offset);
    }

    private double scale(double value)
    {
        return (value + 32768.0) * 200.0 / 65536.0;
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            long value = (long)values[0];

            if (value > 100)
            {
                value = 100;
            }

            if (value < -100)
            {
                value = -100;
            }

            // The handle sits at 326 on the -32768..32768 scale, about x 101, and its height is
            // the resolution times 326, scaled the same way and inverted. This reverses the drag
            // mapping in ResolutionOffsetControl: resolution 50 gives 16300, which scales to
            // 149.74, so y is 50.26, and a drag at y 50 yields 50.
            double positionX = scale(326.0);
            double positionY = 200.0 - scale(calcFunctionValue(326.0, value, 0.0));

            string x1 = (positionX - 5.0).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            string y1 = (positionY - 5.0).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            string x2 = (positionX + 5.0).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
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
