/*
 * An immutable record that ties a channel name to two points, DataPoint and ChartPoint, plus a
 * validity flag that defaults to true. All values are fixed by the constructor.
 */
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    public class DataLoggerDataPoint
    {
        public DataLoggerDataPoint(string channelName, Point dataPoint, Point chartPoint, bool isValid = true)
        {
            ChannelName = channelName;
            DataPoint = dataPoint;
            ChartPoint = chartPoint;
            IsValid = isValid;
        }

        public string ChannelName { get; private set; }

        public Point DataPoint { get; private set; }

        public Point ChartPoint { get; private set; }

        public bool IsValid { get; private set; }
    }
}
