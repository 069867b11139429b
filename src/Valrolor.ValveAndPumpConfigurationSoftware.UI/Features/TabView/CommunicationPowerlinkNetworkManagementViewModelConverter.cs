using System;
using System.Globalization;
using System.Windows.Data;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
/// Declares a HydraulicDeviceModel-to-view-model conversion for tooling; the actual check is in
/// Convert.
/// </summary>
[ValueConversion(typeof(HydraulicDeviceModel), typeof(CommunicationPowerlinkNetworkManagementViewModel))]
public class CommunicationPowerlinkNetworkManagementViewModelConverter : IValueConverter
{
    #region Interface: IValueConverter

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any other value, including null, gives null, so the bound view gets no view model.
        if (value is HydraulicDeviceModel deviceModel)
        {
            // Every conversion builds a new view model, so each re-evaluation of the binding
            // filters and sorts the parameter list again.
            return new CommunicationPowerlinkNetworkManagementViewModel(deviceModel);
        }

        return null;
    }

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    /// <exception cref="System.NotImplementedException"></exception>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // One-way use only; writing back throws.
        throw new NotImplementedException();
    }

    #endregion
}
