/*
 * Turns a device's DataLogger into a DataLoggerViewModel built from that logger's device model,
 * for WPF bindings. Any other input gives null, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger;

/// <summary>
/// The converter method to obtain the corresponding <see cref="DataLoggerViewModel"/>
/// for a <see cref="Devices.Features.DataLogger.DataLogger"/>.
/// </summary>
[ValueConversion(typeof(HydraulicDeviceModel), typeof(DataLoggerViewModel))]
public class DataLoggerViewModelConverter : IValueConverter
{
    #region Implementation of IValueConverter

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Devices.Features.DataLogger.DataLogger dataLogger)
        {
            // Each call builds a new view model, so every re-evaluation of the binding yields a
            // different instance.
            return new DataLoggerViewModel((dataLogger.DeviceModel as IHydraulicDeviceModel)!);
        }
        else
        {
            return null!;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Converting back is not supported, so bindings using this converter must be one-way.
        throw new NotSupportedException();
    }

    #endregion
}
