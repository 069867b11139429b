/*
 * Turns a device type into a sorted list of field bus types, without duplicates, for which
 * firmware is available. It keeps the firmware versions from FirmwareVersionProvider that pass the
 * device family's test, then maps each firmware name to its field bus type. Conversion works in
 * one direction only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Converts values between device types and the field bus types.
    /// </summary>
    [ValueConversion(typeof(DeviceType), typeof(IList<FieldBusType>))]
    public class FieldBusTypesConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DeviceType)
            {
                // For example, if the matching firmware names map to bus types with values 3, 1
                // and 3, Distinct and OrderBy yield 1 and 3. A device type outside the three
                // tested families matches nothing and yields an empty list.
                return FirmwareVersionProvider.GetAvailableFirmwareVersions(false)
                            .Where(x =>
                                ((DeviceType)value == DeviceType.DigitalControlValve && FirmwareVersionProvider.IsDcv(x.Name))
                                || ((DeviceType)value == DeviceType.AxisControlValve && FirmwareVersionProvider.IsAcv(x.Name))
                                || ((DeviceType)value == DeviceType.RadialPistonPump && FirmwareVersionProvider.IsRkp(x.Name))
                             )
                             .Select(x => FirmwareVersionFieldBusTypeConverter.Convert(x.Name))
                             .Distinct()
                             .OrderBy(x => (int)x)
                             .ToList();
            }

            // A bound value that is not a DeviceType, null included, gives null, not an empty
            // list.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings are supported; a two-way binding reaches this throw.
            throw new NotImplementedException();
        }

        #endregion
    }
}
