/*
 * One-way WPF value converter that shows the byte size of a bound DeviceParameter, leaving the
 * calculation to CanOpenProcessDataObjectMapping.CalcByteSize.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration.Converter {

    [ValueConversion(typeof(DeviceParameter), typeof(int))]
    public class ByteSizeConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is DeviceParameter) {
                return CanOpenProcessDataObjectMapping.CalcByteSize(value as DeviceParameter);
            }
            // Any other value, including null, shows as zero bytes instead of failing the binding.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
