namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Devices.Features.StateMachine;
    using Properties;

    /// <summary>
    /// Represents a value converter that converts between a <see cref="StateMachineSetPointsSource"/> and a string.
    /// </summary>
    /// <seealso cref="IValueConverter" />
    [ValueConversion(typeof(StateMachineSetPointsSource), typeof(string))]
    public class SetPointsSourceToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="StateMachineSetPointsSource"/> to a tool-tip string.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The <see cref="Type"/> of binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A <see cref="string"/> that is used as the value on the binding target.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter
            , CultureInfo culture)
        {
            // The "Local" parameter always maps to analog set-point texts and "Bus" to digital
            // ones. The in-use text appears only on the button that matches the active source.
            if (value is StateMachineSetPointsSource setPointsSource)
            {
                if (parameter != null)
                {
                    // Sources without a case here, such as Hold, and unknown parameters fall
                    // through to the null result.
                    switch (setPointsSource)
                    {
                        case StateMachineSetPointsSource.Local:
                            switch (parameter.ToString())
                            {
                                case "Local":
                                    return Resources.StateMachineUserControl_AnalogSetPointsInUseToolTip;
                                case "Bus":
                                    return Resources.StateMachineUserControl_UseDigitalSetPointsToolTip;
                            }

                            break;
                        case StateMachineSetPointsSource.FieldBus:
                            switch (parameter.ToString())
                            {
                                case "Local":
                                    return Resources.StateMachineUserControl_UseAnalogSetPointsToolTip;
                                case "Bus":
                                    return Resources.StateMachineUserControl_DigitalSetPointsInUseToolTip;
                            }

                            break;
                        // In Unknown neither analog nor digital is in use, so both buttons offer
                        // a switch.
                        case StateMachineSetPointsSource.Unknown:
                            switch (parameter.ToString())
                            {
                                case "Local":
                                    return Resources.StateMachineUserControl_UseAnalogSetPointsToolTip;
                                case "Bus":
                                    return Resources.StateMachineUserControl_UseDigitalSetPointsToolTip;
                            }

                            break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a tool-tip string to a <see cref="StateMachineSetPointsSource" />. This method is not implemented.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The targetType.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A <see cref="StateMachineSetPointsSource" /> that is used as the value on the binding source.
        /// </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
