/*
 * Builds the geometry of the square handle on the hybrid flow chart. It reads the hybrid flow from
 * the first binding value and the hundred-percent value from the second, then evaluates the
 * correction line at x = 0, which gives −hybridFlow. The result is mapped onto a 250-unit chart
 * where −2 to +2 times the hundred-percent value span 200 units. A failed cast leaves the path
 * text empty.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class HybridCorrectionDragHybridFlowPathDataConverter : IMultiValueConverter
    {
        #region Methods

        private double calcFunctionValue(long hundredPercentValue, double x, double hybridFlow)
        {
            // Correction line with value −hybridFlow at x = 0 and slope hundredPercentValue +
            // hybridFlow.
            return x * (hundredPercentValue + hybridFlow) - hybridFlow;
        }

        private double scale(long hundredPercentValue, double value)
        {
            return (value + 2 * hundredPercentValue) / hundredPercentValue * 50;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var path = string.Empty;

            try
            {
                var hybridFlow = (long)values[0];
                var hundredPercentValue = (long)values[1];

                var x = 0d;

                var y = calcFunctionValue(hundredPercentValue, 0, hybridFlow);

                // With hundredPercentValue 1000 and hybridFlow −500, y is 500 and scales to 125,
                // so the centre is 125,100. That is the same height the control turns back into
                // −500.
                var centerX = scale(hundredPercentValue, x) + 25;
                var centerY = 250 - scale(hundredPercentValue, y) - 25;

                var startPointX = centerX - 3;
                var startPointY = centerY - 3;
                var endPointX = centerX + 3;
                var endPointY = centerY + 3;

                string startXText = startPointX.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
                string startYText = startPointY.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
                string endXText = endPointX.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
                string endYText = endPointY.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");

                // Closed 6 by 6 square around the centre, traced from its top-left corner
                // clockwise.
                path = "M " + startXText + "," + startYText + " L " + endXText + "," + startYText + " L " + endXText + "," + endYText + " L " + startXText + "," + endYText + " Z";
            }
            catch
            {
            }

            return StreamGeometry.Parse(path);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Methods
    }
}
