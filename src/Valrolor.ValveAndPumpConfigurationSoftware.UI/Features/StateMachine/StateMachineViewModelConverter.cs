namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Devices;

    /// <summary>
    /// Represents a value converter that converts between a <see cref="HydraulicDeviceModel"/> and <see cref="StateMachineViewModel"/>.
    /// </summary>
    /// <seealso cref="IValueConverter" />
    [ValueConversion(typeof(HydraulicDeviceModel), typeof(StateMachineViewModel))]
    public class StateMachineViewModelConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="HydraulicDeviceModel"/> to a <see cref="StateMachineViewModel"/>.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The <see cref="Type"/> of binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A <see cref="StateMachineViewModel"/> that is used as the value on the binding target.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The view model receives null when the bound value is not a HydraulicDeviceModel.
            // Each time the binding re-evaluates, a new StateMachineViewModel is built, so any
            // state held in the previous instance is not carried over.
            return new StateMachineViewModel(value as HydraulicDeviceModel);
        }

        /// <summary>
        /// Converts a <see cref="StateMachineViewModel"/> to a <see cref="HydraulicDeviceModel"/>.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The Type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A <see cref="HydraulicDeviceModel"/> that is used as the value on the binding source.
        /// </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
