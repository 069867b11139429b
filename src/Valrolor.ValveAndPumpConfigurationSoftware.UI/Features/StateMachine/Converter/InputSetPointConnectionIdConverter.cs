namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Devices;
    using Devices.Features.Inputs;
    using Devices.Features.SetPoints;

    /// <summary>
    /// Represents the input device set-point connections for the state machine.
    /// </summary>
    /// <seealso cref="IMultiValueConverter" />
    public class InputSetPointConnectionIdConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a <see cref="SetPoint"/> and <see cref="Input"/> objects to a connection id.
        /// </summary>
        /// <param name="values">The values produced by the binding source.</param>
        /// <param name="targetType">The <see cref="Type"/> of binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A connection id that is used as the value on the binding target.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2)
            {
                // Only set-points that have an input get a connection id.
                if ((values[0] is SetPoint setPoint) && (setPoint.Input != null))
                {
                    if (values[1] is Input input)
                    {
                        // The count is null when the device model is not a HydraulicDeviceModel or
                        // has no local set-point list. In that case both comparisons below are
                        // false, so the sizes become 8 and 40.
                        int? localSetPointCount =
                            (setPoint.InputDeviceParameter.DeviceShell.DeviceModel as HydraulicDeviceModel)
                            ?.LocalSetPoints?.Count;

                        int setPointDeviceParameterInternalNameLength = (localSetPointCount > 2) ? 24 : 8;
                        int localSetPointsLength = (localSetPointCount > 2) ? 24 : 40;
                        // This is nullable: with a null count it stays null and interpolates as an
                        // empty string, so field-bus ids end in "|" while local ids still get a
                        // number. Example: with count 3, 24 + 3 * 24 = 96.
                        int? fieldBusSetPointsIndex = localSetPointsLength + (localSetPointCount * setPointDeviceParameterInternalNameLength);
                        // The id has the form "InputStateMachineConnection_{input
                        // name}|2|{offset}".
                        string connectionId = $"InputStateMachineConnection_{input.ValueDeviceParameter.InternalName}|2";
                        // Local set-points count upward from localSetPointsLength. Field-bus ones
                        // run in reverse: AxisPosition sits at the base and Flow four steps above
                        // it. Example: with count 3, FieldBusFlow = 96 + 4 * 24 = 192. Any other
                        // UniqueId returns null.
                        switch (setPoint.UniqueId)
                        {
                            case "LocalFlowSetPoint":
                                return $"{connectionId}|{localSetPointsLength}";
                            case "LocalPositionSetPoint":
                                return $"{connectionId}|{localSetPointsLength + setPointDeviceParameterInternalNameLength}";
                            case "LocalPressureSetPoint":
                                return $"{connectionId}|{localSetPointsLength + (2 * setPointDeviceParameterInternalNameLength)}";
                            case "LocalAxisVelocitySetPoint":
                                return $"{connectionId}|{localSetPointsLength + (3 * setPointDeviceParameterInternalNameLength)}";
                            case "LocalAxisPositionSetPoint":
                                return $"{connectionId}|{localSetPointsLength + (4 * setPointDeviceParameterInternalNameLength)}";
                            case "FieldBusFlowSetPoint":
                                return $"{connectionId}|{fieldBusSetPointsIndex + (4 * setPointDeviceParameterInternalNameLength)}";
                            case "FieldBusPositionSetPoint":
                                return $"{connectionId}|{fieldBusSetPointsIndex + (3 * setPointDeviceParameterInternalNameLength)}";
                            case "FieldBusPressureSetPoint":
                                return $"{connectionId}|{fieldBusSetPointsIndex + (2 * setPointDeviceParameterInternalNameLength)}";
                            case "FieldBusAxisVelocitySetPoint":
                                return $"{connectionId}|{fieldBusSetPointsIndex + (1 * setPointDeviceParameterInternalNameLength)}";
                            case "FieldBusAxisPositionSetPoint":
                                return $"{connectionId}|{fieldBusSetPointsIndex}";
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a connection id to a set-point or input device.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The Type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// The values that are used on the binding source.
        /// </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
