/*
 * One-way converter that turns a device connection type or a hydraulic device model into a
 * localized tooltip text from the resources. Connection types are matched first. For a
 * HydraulicDeviceModel, the interfaces are tested in a fixed order and the first match wins.
 * Anything unmatched yields null, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList
{
    /// <summary>
    /// Tool tip converter.
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    public class ToolTipConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DeviceConnectionType)
            {
                // Virtual, Offline and Online each map to their own text; any other enum value
                // falls through to the model checks and then returns null.
                switch ((DeviceConnectionType)value)
                {
                    case DeviceConnectionType.Virtual:
                        return Properties.Resources.ToolTipConverter_DeviceConnectionType_Virtual;
                    case DeviceConnectionType.Offline:
                        return Properties.Resources.ToolTipConverter_DeviceConnectionType_Offline;
                    case DeviceConnectionType.Online:
                        return Properties.Resources.ToolTipConverter_DeviceConnectionType_Online;
                }
            }

            if (value is HydraulicDeviceModel)
            {
                // Order matters when a model implements several of these interfaces: axis control
                // is checked before digital control, and digital control before radial piston
                // pump.
                if (value is IAxisControlValveDeviceModel)
                {
                    return Properties.Resources.ToolTipConverter_AxisControlValveDeviceModel;
                }

                if (value is IDigitalControlValveDeviceModel)
                {
                    return Properties.Resources.ToolTipConverter_DigitalControlValveDeviceModel;
                }

                if (value is IRadialPistonPumpDeviceModel)
                {
                    return Properties.Resources.ToolTipConverter_RadialPistonPumpDeviceModel;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
