/*
 * Maps a ServiceDataObjectTransferType to its localized context-menu caption from the application
 * resources, so a binding can show Auto, Expedited, Segmented or Block as translated text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Declares the source and target types for designers and tooling; it does not restrict what
    /// Convert accepts.
    /// </summary>
    [ValueConversion(typeof(ServiceDataObjectTransferType), typeof(string))]
    public class ServiceDataObjectTransferTypeContextMenuTextConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not this enum, including null, falls through to the null result, as
            // does an enum value outside the four cases.
            if (value is ServiceDataObjectTransferType)
            {
                switch ((ServiceDataObjectTransferType)value)
                {
                    case ServiceDataObjectTransferType.Auto:
                        return Properties.Resources.DeviceParameterControl_AutoServiceDataObjectTransferTypeContextMenuText;
                    case ServiceDataObjectTransferType.Expedited:
                        return Properties.Resources.DeviceParameterControl_ExpeditedServiceDataObjectTransferTypeContextMenuText;
                    case ServiceDataObjectTransferType.Segmented:
                        return Properties.Resources.DeviceParameterControl_SegmentedServiceDataObjectTransferTypeContextMenuText;
                    case ServiceDataObjectTransferType.Block:
                        return Properties.Resources.DeviceParameterControl_BlockServiceDataObjectTransferTypeContextMenuText;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only; a binding that writes back throws here.
            throw new NotImplementedException();
        }
    }
}
