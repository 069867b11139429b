using System;
using System.Globalization;
using System.Windows.Data;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration.Converter {

    /// <summary>
    /// WPF multi-value converter that wraps a CANopen, EtherCAT or Powerlink process data object
    /// from values[0] in a ProcessDataObjectViewModel linked to the PdoConfigurationViewModel in
    /// values[1]. The types are tried in that order, and the first match wins.
    /// </summary>
    public class ProcessDataObjectViewModelConverter : IMultiValueConverter {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            if (values.Length == 2) {
                // If values[1] is not a PdoConfigurationViewModel, this becomes null and is still
                // passed to the view model constructor.
                PdoConfigurationViewModel pdoConfigurationViewModel = values[1] as PdoConfigurationViewModel;

                CanOpenProcessDataObject canOpenProcessDataObject = values[0] as CanOpenProcessDataObject;
                if (canOpenProcessDataObject != null) {
                    return new ProcessDataObjectViewModel(canOpenProcessDataObject, pdoConfigurationViewModel);
                }

                EtherCatProcessDataObject etherCatProcessDataObject = values[0] as EtherCatProcessDataObject;
                if (etherCatProcessDataObject != null) {
                    return new ProcessDataObjectViewModel(etherCatProcessDataObject, pdoConfigurationViewModel);
                }

                PowerlinkProcessDataObject powerlinkProcessDataObject = values[0] as PowerlinkProcessDataObject;
                if (powerlinkProcessDataObject != null) {
                    return new ProcessDataObjectViewModel(powerlinkProcessDataObject, pdoConfigurationViewModel);
                }
            }
            // Returned when there are not exactly two values or values[0] is none of the three
            // types, so the target gets no view model.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
