namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine.Converter
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
    using Devices;
    using Devices.Features.StateMachine;

    /// <summary>
    /// Represents a value converter that converts the universal UniqueId of a SetPoint object and its
    /// <see cref="HydraulicDeviceModel"/> to a connection id.
    /// </summary>
    /// <seealso cref="IMultiValueConverter" />
    public class ConnectionIdConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a SetPoint's universal UniqueId and its <see cref="HydraulicDeviceModel"/> to a connection id.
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
            // The first value must be the set-point's UniqueId string and the second its device
            // model. With fewer than two values or a non-string id, the result is null.
            if ((values.Length >= 2) && (values[0] is string uniqueId))
            {
                if (values[1] is HydraulicDeviceModel deviceModel)
                {
                    // Used when the set-point is not in the active hold or field-bus list; the
                    // third segment is left empty.
                    string defaultConnectionId = $"StateMachineSetPointConnection_{uniqueId}|1||SetPointLines_{uniqueId}";
                    var index = 0;

                    // Sources with no case here keep index 0, the same as Local.
                    switch (deviceModel.StateMachine.ActiveSetPointsSource)
                    {
                        case StateMachineSetPointsSource.HoldConfiguration:
                            index = 9;
                            // The position is counted from the end of the hold list. Example: with
                            // 3 hold set-points, the first one has reversed index 2, giving 9 + 3
                            // * 2 = 15.
                            int holdSetPointsIndex =
                                deviceModel.HoldSetPoints.Reverse().ToList().IndexOf(
                                    deviceModel.HoldSetPoints.FirstOrDefault(x => x.UniqueId == uniqueId));
                            if (holdSetPointsIndex < 0)
                            {
                                return defaultConnectionId;
                            }

                            // Each set-point is 3 units further along; hold entries start at 9.
                            index += 3 * holdSetPointsIndex;

                            break;
                        case StateMachineSetPointsSource.Local:
                            index = 0;
                            break;
                        case StateMachineSetPointsSource.FieldBus:
                            index = 18;
                            // Field-bus entries are counted in list order from 18. Example: the
                            // second entry gives 18 + 3 * 1 = 21.
                            int fieldBusSetPointsIndex = deviceModel.FieldBusSetPoints.IndexOf(
                                deviceModel.FieldBusSetPoints.FirstOrDefault(x => x.UniqueId == uniqueId));
                            if (fieldBusSetPointsIndex < 0)
                            {
                                return defaultConnectionId;
                            }

                            index += 3 * fieldBusSetPointsIndex;
                            break;
                    }

                    // The result has the form
                    // "StateMachineSetPointConnection_{id}|1|{index}|SetPointLines_{id}".
                    return $"StateMachineSetPointConnection_{uniqueId}|1|{index}|SetPointLines_{uniqueId}";
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a connection id back. This method is not implemented.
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
