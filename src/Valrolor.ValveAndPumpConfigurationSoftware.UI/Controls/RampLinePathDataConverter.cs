/*
 * Builds path geometry for a fixed ramp sketch: a line resting at y 125 that rises to a pulse at y
 * 25, returns, drops to a pulse at y 225 and returns again, ending at x 325. Convert reads the
 * thirteen inputs with fallbacks and picks one of four drawings by the type value. For the ramped
 * types it asks calcPixelX how far each edge slants to the right. The converter works one way
 * only.
 */
using System;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

public class RampLinePathDataConverter : IMultiValueConverter
{
    /// <summary>
    /// Turns a ramp time, given as value and prefix, into a slant of 0 to 50 units. Prefixes -3 to
    /// 0 multiply the value by 10 up to 10000; any other prefix leaves it unscaled. The number is
    /// then divided by its band's divisor and multiplied by 5. Example: value 2 with prefix -1
    /// gives 2000, in the 1000 to 10000 band, so 2000 / 1000 = 2 and the slant is 10.
    /// </summary>
    private int calcPixelX(long value, long prefix)
    {
        double pixelPerMillisecond = 0;
        double offsetInMillisecond = value;

        // Subtracting -3 maps prefixes -3..0 onto cases 0..3.
        switch (prefix - -3)
        {
            case 0:
                offsetInMillisecond *= 10;
                break;

            case 1:
                offsetInMillisecond *= 100;
                break;

            case 2:
                offsetInMillisecond *= 1000;
                break;

            case 3:
                offsetInMillisecond *= 10000;
                break;
        }

        // Negative numbers, and numbers of 864000000 or more, match no band. They leave the figure
        // at 0 and give a vertical edge.
        if ((0 <= offsetInMillisecond) && (offsetInMillisecond < 10))
        {
            pixelPerMillisecond = offsetInMillisecond;
        }
        else if ((10 <= offsetInMillisecond) && (offsetInMillisecond < 100))
        {
            pixelPerMillisecond = offsetInMillisecond / 10.0;
        }
        else if ((100 <= offsetInMillisecond) && (offsetInMillisecond < 1000))
        {
            pixelPerMillisecond = offsetInMillisecond / 100.0;
        }
        else if ((1000 <= offsetInMillisecond) && (offsetInMillisecond < 10000))
        {
            pixelPerMillisecond = offsetInMillisecond / 1000.0;
        }
        else if ((10000 <= offsetInMillisecond) && (offsetInMillisecond < 100000))
        {
            pixelPerMillisecond = offsetInMillisecond / 10000.0;
        }
        else if ((100000 <= offsetInMillisecond) && (offsetInMillisecond < 600000))
        {
            // From here on a divisor no longer equals its band's start: 100000 / 60000 is about
            // 1.67, while 599999 / 60000 is just under 10.
            pixelPerMillisecond = offsetInMillisecond / 60000.0;
        }
        else if ((600000 <= offsetInMillisecond) && (offsetInMillisecond < 6000000))
        {
            pixelPerMillisecond = offsetInMillisecond / 600000.0;
        }
        else if ((600000 <= offsetInMillisecond) && (offsetInMillisecond < 36000000))
        {
            // Only numbers from 6000000 up to 36000000 get here, since the branch above takes
            // everything from 600000 to 6000000.
            pixelPerMillisecond = offsetInMillisecond / 3600000.0;
        }
        else if ((36000000 <= offsetInMillisecond) && (offsetInMillisecond < 864000000))
        {
            pixelPerMillisecond = offsetInMillisecond / 86400000.0;
        }

        // Math.Round defaults to banker's rounding, so a figure of 0.5 gives 2.5, which rounds to
        // 2.
        return (int)Math.Round(pixelPerMillisecond * 50 / 10);
    }

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        string line = String.Empty;

        try
        {
            // Only a boxed long passes the exact GetType check; null, int or any other type falls
            // back, here to type 1. Fewer than 13 values throw inside the try and leave line
            // empty.
            var typeValue = values[0] != null && values[0].GetType() == typeof(long) ? (long)values[0] : 1;

            var valueAcceleration = values[1] != null && values[1].GetType() == typeof(long) ? (long)values[1] : 0;
            // The shared acceleration prefix falls back to -3, which calcPixelX scales by 10.
            // Every other missing input falls back to 0.
            var valueAccelerationPrefix = values[2] != null && values[2].GetType() == typeof(long) ? (long)values[2] : -3;
            var valueDeceleration = values[3] != null && values[3].GetType() == typeof(long) ? (long)values[3] : 0;
            var valueDecelerationPrefix = values[4] != null && values[4].GetType() == typeof(long) ? (long)values[4] : 0;

            var valuePositiveAcceleration = values[5] != null && values[5].GetType() == typeof(long) ? (long)values[5] : 0;
            var valuePositiveAccelerationPrefix = values[6] != null && values[6].GetType() == typeof(long) ? (long)values[6] : 0;
            var valuePositiveDeceleration = values[7] != null && values[7].GetType() == typeof(long) ? (long)values[7] : 0;
            var valuePositiveDecelerationPrefix = values[8] != null && values[8].GetType() == typeof(long) ? (long)values[8] : 0;

            var valueNegativeAcceleration = values[9] != null && values[9].GetType() == typeof(long) ? (long)values[9] : 0;
            var valueNegativeAccelerationPrefix = values[10] != null && values[10].GetType() == typeof(long) ? (long)values[10] : 0;
            var valueNegativeDeceleration = values[11] != null && values[11].GetType() == typeof(long) ? (long)values[11] : 0;
            var valueNegativeDecelerationPrefix = values[12] != null && values[12].GetType() == typeof(long) ? (long)values[12] : 0;

            // A type outside 0..3 matches no case and leaves line empty.
            switch (typeValue)
            {
                //NoLimit
                case 0:
                    {
                        line += "M 0,125 L 25,125 L 25,25 L 100,25 L 100,125 L 175,125 L 175,225 L 250,225 L 250,125 L 325,125"; break;
                    }
                case 1:
                    {
                        // Type 1 slants all four edges by the acceleration time. Example: a slant
                        // of 25 gives L 50,25 for the first rise and L 125,125 for its return.
                        int deltaX = calcPixelX(valueAcceleration, valueAccelerationPrefix);

                        line += "M 0,125 L 25,125 L " + (25 + deltaX).ToString() + ",25" 
                                + " L 100,25" 
                                + " L " + (100 + deltaX).ToString() + ",125"
                                + " L 175,125"
                                + " L " + (175 + deltaX).ToString() + ",225"
                                + " L 250,225"
                                + " L " + (250 + deltaX).ToString() + ",125"
                                + " L 325,125";
                        break;
                    }
                case 2:
                    {
                        // Type 2 slants the edges leaving 125 by the acceleration time and the
                        // edges returning to 125 by the deceleration time.
                        int deltaXAcceleration = calcPixelX(valueAcceleration, valueAccelerationPrefix);
                        int deltaXDeceleration = calcPixelX(valueDeceleration, valueDecelerationPrefix);

                        line += "M 0,125 L 25,125 L " + (25 + deltaXAcceleration).ToString() + ",25" 
                                + " L 100,25" 
                                + " L " + (100 + deltaXDeceleration).ToString() + ",125"
                                + " L 175,125"
                                + " L " + (175 + deltaXAcceleration).ToString() + ",225"
                                + " L 250,225"
                                + " L " + (250 + deltaXDeceleration).ToString() + ",125"
                                + " L 325,125";
                        break;
                    }
                case 3:
                    {
                        // Type 3 takes the upper pulse's edges from the positive pair and the
                        // lower pulse's edges from the negative pair.
                        int deltaXPositiveAcceleration = calcPixelX(valuePositiveAcceleration, valuePositiveAccelerationPrefix);
                        int deltaXPositiveDeceleration = calcPixelX(valuePositiveDeceleration, valuePositiveDecelerationPrefix);
                        int deltaXNegativeAcceleration = calcPixelX(valueNegativeAcceleration, valueNegativeAccelerationPrefix);
                        int deltaXNegativeDeceleration = calcPixelX(valueNegativeDeceleration, valueNegativeDecelerationPrefix);

                        line += "M 0,125 L 25,125 L " + (25 + deltaXPositiveAcceleration).ToString() + ",25" 
                                + " L 100,25" 
                                + " L " + (100 + deltaXPositiveDeceleration).ToString() + ",125"
                                + " L 175,125"
                                + " L " + (175 + deltaXNegativeAcceleration).ToString() + ",225"
                                + " L 250,225"
                                + " L " + (250 + deltaXNegativeDeceleration).ToString() + ",125"
                                + " L 325,125";
                        break;
                    }
            }
        }
        catch
        {
        }

        // Parse runs outside the try, so the text is parsed as built, whether empty or not.
        return System.Windows.Media.Geometry.Parse(line);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
