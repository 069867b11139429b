using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
    /// <summary>
    /// Puts the "all groups" entry in front of a device's parameter groups for the group filter.
    /// Selecting that entry clears the group filter (see ParameterListViewModel.SelectedDeviceParameterGroup).
    /// </summary>
    [ValueConversion(typeof(DeviceParameterGroupList), typeof(DeviceParameterGroupList))]
    public class DeviceParameterGroupListConverter : IValueConverter
    {
        public static DeviceParameterGroup AllDeviceParameterGroup { get; } =
            new DeviceParameterGroup(Properties.Resources.FilterAreaUserControl_AllDeviceParameterGroupsFilterText, null, null, null);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new DeviceParameterGroupList(new[] { AllDeviceParameterGroup }
                .Concat(value as DeviceParameterGroupList ?? Enumerable.Empty<DeviceParameterGroup>()).ToList());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
