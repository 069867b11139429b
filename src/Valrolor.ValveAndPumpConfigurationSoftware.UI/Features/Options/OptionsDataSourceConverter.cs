/*
 * Filters a sequence of option groups for a WPF multi-binding: when the flag in the second value
 * is true, only configured groups are kept; when it is false, all groups pass.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Options
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
    using Devices.Features.DeviceConfigurations;

    /// <summary>
    /// Converts option groups to the proper data source.
    /// </summary>
    public class OptionsDataSourceConverter : IMultiValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2)
            {
                // A null second value fails the nullable-bool type check, so it goes straight to
                // null.
                if ((values[0] is IEnumerable<OptionsGroupBase> optionsGroups) && (values[1] is bool?))
                {
                    bool? showFiltered = (bool?)values[1];
                    if (showFiltered.HasValue)
                    {
                        // Example: three groups with one configured give a one-item list for true
                        // and all three for false; each call builds a new list.
                        return (from option in optionsGroups where showFiltered.Value == false || option.IsConfigured select option).ToList<OptionsGroupBase>();
                    }
                }
            }

            // Reached with fewer than two values or with values of the wrong types.
            return null;
        }

        /// <inheritdoc/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
