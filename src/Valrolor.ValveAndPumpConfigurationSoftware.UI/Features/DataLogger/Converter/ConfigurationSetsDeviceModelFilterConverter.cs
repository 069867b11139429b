/*
 * Narrows a list of configuration sets to those whose DeviceType equals the string
 * ConfigurationSetsHandler.GetDeviceType gives for the bound device model. It needs at least two
 * bound values, with the list first and the model second, and yields null otherwise. The result is
 * a new list. ConvertBack always throws, so only source-to-target conversion is supported.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CustomDeviceParameterList;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.CustomDeviceParameterList;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger.Converter
{
    internal class ConfigurationSetsDeviceModelFilterConverter : IMultiValueConverter
    {
        public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2 && values[0] is IList<ConfigurationSet> && values[1] is IDeviceModel)
            {
                return ((IList<ConfigurationSet>)values[0]).Where(x => 
                    x.DeviceType == ConfigurationSetsHandler.GetDeviceType((IDeviceModel)values[1])).ToList();
            }
            else 
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
