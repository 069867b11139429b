/*
 * Turns each data logger channel's samples into chart points scaled to the drawing area. Convert
 * walks the bound channels and reads each channel's offset and division height parameters as
 * fractions of 16384. It sends every enabled channel with data to one of two convert overloads:
 * one for analog value notations, which first maps the raw range through the notation, and one
 * that plots raw values directly. Each point keeps its original key and value along with its chart
 * position. The result holds one point list per channel in channel order, with empty lists for
 * disabled channels.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger.Converter
{
    public class DataLoggerChannelChartConverter : IMultiValueConverter
    {
        /// <summary>
        /// Plots raw values in a window ten division heights tall, centred on the offset. Example:
        /// offset 0 and height 0.25 give a top of 20480 and a bottom of -20480, so a value of 0
        /// lands at y = 50 and 20480 at y = 0, with y growing downwards. x runs from 0 at the first
        /// key to 100 at the last, and both coordinates are then multiplied by the factors.
        /// </summary>
        private List<DataLoggerDataPoint> convert(
            IList<KeyValuePair<double, double?>> channelData, DeviceParameter deviceParameter, 
            double percentageOffset, double divisionPercentageHeight,
            double factorX, double factorY)
        {
            List<DataLoggerDataPoint> result = new List<DataLoggerDataPoint>();

            double topValue = percentageOffset * -16384d + 5d * (divisionPercentageHeight * 16384d);
            double bottomValue = percentageOffset * -16384d - 5d * (divisionPercentageHeight * 16384d);
            double units = topValue - bottomValue;

            if (channelData.Count > 0)
            {
                double minKey = channelData.First().Key;
                double maxKey = channelData.Last().Key;

                foreach (var pair in channelData)
                {
                    // x010 = (x2index - xminindex) * (xmaxPresent/(xmaxindex-xminindex))

                    double x = (pair.Key - minKey) * (100d / (maxKey - minKey));
                    // Integer parameters are rounded before plotting. A missing value is drawn at
                    // 0, but the point's last argument records whether a value was present.
                    double value = deviceParameter is IntegerDeviceParameter ? Math.Round(pair.Value ?? 0) : pair.Value ?? 0;

                    double y = 100d * (topValue - value) / units;

                    result.Add(new DataLoggerDataPoint(deviceParameter.LocalizedDescription.ToString(), new Point(pair.Key, pair.Value ?? 0), new Point(x * factorX, y * factorY), pair.Value.HasValue));
                }
            }

            return result;
        }

        /// <summary>
        /// Plots the same way as the raw overload, but builds the window in the analog notation's
        /// units. max and min are what the notation gives for +16384 and -16384, and the window is
        /// centred on their midpoint. Example with mid 0, min -10, max 10, offset 0 and height
        /// 0.25: the top is 5 * 0.25 * 10 = 12.5 and the bottom is -12.5.
        /// </summary>
        private List<DataLoggerDataPoint> convert(
            IList<KeyValuePair<double, double?>> channelData, DeviceParameter deviceParameter, AnalogValueNotation analogValueNotation, 
            double percentageOffset, double divisionPercentageHeight,
            double factorX, double factorY)
        {
            List<DataLoggerDataPoint> result = new List<DataLoggerDataPoint>();

            double max = analogValueNotation.ConvertToDouble(+16384L);
            double min = analogValueNotation.ConvertToDouble(-16384L);
            double mid = analogValueNotation.ConvertToDouble(0);

            // When the notation does not map 0 to 0, the ratio of mid to the distance from mid to
            // max is added to both the offset and the height fractions before the window is
            // computed.
            if (mid != 0d)
            {
                double zero = analogValueNotation.ConvertToDouble(+16384) - mid;

                //the factorOffset says: the y axe will be sclaed so the second analog value is the new middle/offset position
                double factorOffset = (double)mid / (double)zero;
                percentageOffset += factorOffset;
                divisionPercentageHeight += factorOffset;
            }

            //calculate the offset now (the middle) is no longer zero...
            double topValue = percentageOffset * -((max - min) / 2d) + 5d * (divisionPercentageHeight * (max - min) / 2d);
            double bottomValue = percentageOffset * -((max - min) / 2d) - 5d * (divisionPercentageHeight * (max - min) / 2d);
            //add the right offset now
            topValue += min + (max - min) / 2d;
            bottomValue += min + (max - min) / 2d;


            double units = topValue - bottomValue;

            if (channelData.Count > 0)
            {
                double minKey = channelData.First().Key;
                double maxKey = channelData.Last().Key;

                foreach (var pair in channelData)
                {
                    // x010 = (x2index - xminindex) * (xmaxPresent/(xmaxindex-xminindex))

                    double x = (pair.Key - minKey) * (100d / (maxKey - minKey));
                    double value;

                    // Integer samples go through ConvertToDouble. Other samples are formatted with
                    // ConvertToString and parsed back with double.Parse in the current culture.
                    if (deviceParameter is IntegerDeviceParameter)
                    {
                        value = analogValueNotation.ConvertToDouble((long)(pair.Value ?? 0));
                    }
                    else
                    {
                        value = double.Parse(analogValueNotation.ConvertToString(pair.Value ?? 0, false));
                    }

                    double y = 100d * (topValue - value) / units;
                    var point = new Point(x * factorX, y * factorY);

                    result.Add(new DataLoggerDataPoint(deviceParameter.LocalizedDescription.ToString(), new Point(pair.Key, pair.Value ?? 0), point, pair.Value.HasValue));
                }
            }

            return result;
        }

        public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the channel list first, then the Y factor, the X factor and the show-points
            // flag, so values[1] scales y and values[2] scales x. Returns null when the flag is
            // false, the types do not match or the list is missing.
            if (values.Length > 3 && values[1] is double && values[2] is double && values[3] is bool)
            {
                var channels = values[0] as IList<DataLoggerChannel>;
                double factorX = (double)values[2];
                double factorY = (double)values[1];
                bool showDataPoints = (bool)values[3];

                if (!showDataPoints)
                {
                    return null;
                }

                if (channels != null)
                {
                    List<List<DataLoggerDataPoint>> result = new List<List<DataLoggerDataPoint>>();

                    foreach (var channel in channels)
                    {
                        if (channel.IsEnabled && channel.ChannelData != null)
                        {
                            List<KeyValuePair<double, double?>> data = channel.ChannelData.ToList();
                            DeviceParameter deviceParameter = channel.ChannelDeviceParameter;

                            var valueNotation = channel.ChannelDeviceParameter.SelectedValueNotation;

                            // Both parameters are divided by 16384 to give fractions; for example,
                            // a division height of 4096 gives 0.25. The factors are divided by 100
                            // because the overloads place points on a 0 to 100 scale.
                            double offset = (double)(channel.OffsetParameter.Value / 16384m);
                            double height = (double)(channel.DivisionHeightParameter.Value / 16384m);


                            if (valueNotation is AnalogValueNotation)
                            {
                                result.Add(convert(data, deviceParameter, ((AnalogValueNotation)valueNotation), offset, height, factorX / 100d, factorY / 100d));
                            }
                            else
                            {
                                result.Add(convert(data, deviceParameter, offset, height, factorX / 100d, factorY / 100d));
                            }


                        }
                        else
                        {
                            result.Add(new List<DataLoggerDataPoint>());
                        }
                    }

                    return result;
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
