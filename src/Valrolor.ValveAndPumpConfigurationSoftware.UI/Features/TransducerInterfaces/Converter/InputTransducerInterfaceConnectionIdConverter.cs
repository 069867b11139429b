using System;
using System.Globalization;
using System.Windows.Data;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces.Converter
{
    /// <summary>
    /// Converter which builds the connection id between a transducer interface and an input
    /// </summary>
    public class InputTransducerInterfaceConnectionIdConverter : IMultiValueConverter
    {
        #region Interface: IMultiValueConverter

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="values">The values produced by the binding sources.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs at least two values: a TransducerInterface that is linked to an input, then
            // the target Input. Anything else yields null.
            if (values.Length >= 2 && values[0] is TransducerInterface transducerInterface &&
                transducerInterface.Input is not null && values[1] is ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Input input)
            {
                // Null when the device model is not a HydraulicDeviceModel or has no interface
                // list. A null count fails the "> 4" tests below, so it is treated like four or
                // fewer interfaces.
                int? numberOfDevicecTransducerInterfaces =
                    (transducerInterface.Input.ValueDeviceParameter.DeviceShell.DeviceModel as HydraulicDeviceModel)
                    ?.TransducerInterfaces?.Count;

                // Slot width per interface. For example, with eight interfaces, interface 3 sits
                // at 60 + 2 * 6 = 72; with four, interface 4 sits at 60 + 3 * 8 = 84.
                int buttonWidth = numberOfDevicecTransducerInterfaces is > 4 ? 6 : 8;

                // Both branches give 60, so every offset starts from 60.
                int startPosition = numberOfDevicecTransducerInterfaces is > 4 ? 60 : 60;

                // The resulting id reads "InputStateMachineConnection_<input internal
                // name>|2|<offset>"; the 2 is a constant.
                string setterIdTemplate =
                    $"InputStateMachineConnection_{input.ValueDeviceParameter.InternalName}|{2}";

                // Interface n (1 to 8) maps to offset startPosition + (n - 1) * buttonWidth. Any
                // other unique id falls through and returns null.
                switch (transducerInterface.UniqueId)
                {
                    case "TransducerInterface1":
                        return $"{setterIdTemplate}|{startPosition}";
                    case "TransducerInterface2":
                        return $"{setterIdTemplate}|{startPosition + buttonWidth}";
                    case "TransducerInterface3":
                        return $"{setterIdTemplate}|{startPosition + 2 * buttonWidth}";
                    case "TransducerInterface4":
                        return $"{setterIdTemplate}|{startPosition + 3 * buttonWidth}";
                    case "TransducerInterface5":
                        return $"{setterIdTemplate}|{startPosition + 4 * buttonWidth}";
                    case "TransducerInterface6":
                        return $"{setterIdTemplate}|{startPosition + 5 * buttonWidth}";
                    case "TransducerInterface7":
                        return $"{setterIdTemplate}|{startPosition + 6 * buttonWidth}";
                    case "TransducerInterface8":
                        return $"{setterIdTemplate}|{startPosition + 7 * buttonWidth}";
                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// This feature is not implemented.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        /// <exception cref="NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way use only; a binding that writes back throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
