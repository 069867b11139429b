/*
 * Resolves the firmware version names that match both a selected device type and a selected field
 * bus type, for use in a multi-binding. The first bound value picks a per-family firmware list
 * from FirmwareVersionProvider. The second value filters that list by the field bus type of each
 * name. A missing or wrongly typed input gives null, and conversion works in one direction only.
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
    /// Resolves the firmware versions for the device type and the field bus.
    /// </summary>
    class FirmwareVersionsConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values after the first two are ignored, and fewer than two values give null.
            if (values.Length >= 2)
            {
                // The 'as' casts yield null when a binding has not delivered a value of the right
                // enum type, for instance WPF's DependencyProperty.UnsetValue.
                DeviceType? deviceType = values[0] as DeviceType?;
                FieldBusType? fieldBusType = values[1] as FieldBusType?;

                if (deviceType != null && fieldBusType != null)
                {
                    IEnumerable<FirmwareVersion> availableFirmwareVersions = null;

                    // A device type other than the three listed leaves the list null, so the
                    // method returns null rather than an empty list.
                    switch (deviceType)
                    {
                        case DeviceType.DigitalControlValve:
                            availableFirmwareVersions = FirmwareVersionProvider.GetAvailableDcvFirmwareVersions(false);
                            break;

                        case DeviceType.AxisControlValve:
                            availableFirmwareVersions = FirmwareVersionProvider.GetAvailableAcvFirmwareVersions(false);
                            break;

                        case DeviceType.RadialPistonPump:
                            availableFirmwareVersions = FirmwareVersionProvider.GetAvailableRkpFirmwareVersions(false);
                            break;
                    }

                    if (availableFirmwareVersions != null)
                    {
                        // Names are sorted as strings, so a name such as "V10" comes before "V9".
                        return availableFirmwareVersions
                                    .Select(x => x.Name)
                                    .Where(x => FirmwareVersionProvider.GetFieldBusType(x) == fieldBusType)
                                    .Select(x => x)
                                    .Distinct()
                                    .OrderBy(x => x)
                                    .ToList();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only source-to-target multi-bindings are supported; a two-way binding reaches this
        /// throw.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
