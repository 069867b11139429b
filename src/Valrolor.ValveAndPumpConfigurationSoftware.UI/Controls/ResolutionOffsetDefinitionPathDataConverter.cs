/*
 * Draws the resolution as a line across a 200-unit-wide canvas, taking the first bound value as a
 * boxed long clamped to -100..100. The ends are the value times -32768 and times 32768; scale maps
 * -32768..32768 onto 0..200, and y is inverted. Example: 1 runs from 0,200 to 200,0, while 0 is
 * flat at y 100. A non-long value lands in the catch and gives an empty geometry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

public class ResolutionOffsetDefinitionPathDataConverter : IMultiValueConverter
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

            // The offset argument is passed as 0, so the line shows only the slope. Any value
            // above 1 puts the ends beyond the canvas.
            return Geometry.Parse(
              " M 0," + (200.0 - scale(calcFunctionValue(-32768.0, value, 0.0))).ToString(CultureInfo.InvariantCulture).Replace(",", ".") +
              " L 200," + (200.0 - scale(calcFunctionValue(32768.0, value, 0.0))).ToString(CultureInfo.InvariantCulture).Replace(",", ".")
            );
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
