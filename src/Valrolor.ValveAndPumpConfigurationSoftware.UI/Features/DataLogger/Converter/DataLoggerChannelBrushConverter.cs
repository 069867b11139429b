/*
 * Picks the brush for a data logger channel from colours bound alongside it: values[0] is the
 * channel, and values[1] to values[4] are the colours for channel numbers 1 to 4.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger.Converter
{
    [ValueConversion(typeof(DataLoggerChannel), typeof(Brush))]
    public class DataLoggerChannelBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any exception, such as a missing value or one that is not a Color, is swallowed.
            // Like an unknown channel number or a first value that is not a channel, it falls back
            // to a white brush.
            try
            {
                DataLoggerChannel dataLoggerChannel = values[0] as DataLoggerChannel;
                if (dataLoggerChannel != null)
                {
                    switch(dataLoggerChannel.ChannelNumber)
                    {
                        case 1: return new SolidColorBrush((Color)values[1]);
                        case 2: return new SolidColorBrush((Color)values[2]);
                        case 3: return new SolidColorBrush((Color)values[3]);
                        case 4: return new SolidColorBrush((Color)values[4]);
                    }
                }
            }
            catch { }

            return Brushes.White;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
