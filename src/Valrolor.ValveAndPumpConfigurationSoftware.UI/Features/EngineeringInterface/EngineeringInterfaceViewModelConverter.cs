using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.EngineeringInterface
{
    /// <summary>
    /// Value converter from a device model to its engineering interface view model. Each device
    /// model keeps one view model, so the console view and the gRPC service share history and
    /// commands. A value that is not a device model yields null.
    /// </summary>
    [ValueConversion(typeof(IDeviceModel), typeof(EngineeringInterfaceViewModel))]
    public class EngineeringInterfaceViewModelConverter : IValueConverter
    {
        private static readonly ConditionalWeakTable<IDeviceModel, EngineeringInterfaceViewModel> ViewModels = new ConditionalWeakTable<IDeviceModel, EngineeringInterfaceViewModel>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IDeviceModel deviceModel ? ViewModels.GetValue(deviceModel, x => new EngineeringInterfaceViewModel(x)) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
