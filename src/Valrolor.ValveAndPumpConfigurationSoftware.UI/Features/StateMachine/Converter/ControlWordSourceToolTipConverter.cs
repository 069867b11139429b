namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Devices.Features.StateMachine;
    using Properties;

    /// <summary>
    /// Represents a value converter that converts between a <see cref="StateMachineControlWordSource"/> and a string.
    /// </summary>
    /// <seealso cref="IValueConverter" />
    [ValueConversion(typeof(StateMachineControlWordSource), typeof(string))]
    public class ControlWordSourceToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="StateMachineControlWordSource"/> to a tool-tip string.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The <see cref="Type"/> of binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A <see cref="string"/> that is used as the value on the binding target.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter names the button the tool-tip belongs to. The button of the mode in
            // use says it is active, and the other button offers to switch. Matching on the
            // parameter text is case-sensitive.
            if (value is StateMachineControlWordSource controlWordSource)
            {
                // Without a parameter the converter cannot tell which button is asking, so it
                // returns null.
                if (parameter != null)
                {
                    switch (controlWordSource)
                    {
                        case StateMachineControlWordSource.Bus:
                            // A parameter other than "Bus" or "Local" falls through to the null
                            // result, as does any other control-word source.
                            switch (parameter.ToString())
                            {
                                case "Bus":
                                    return Resources.StateMachineUserControl_BusModeActiveToolTip;
                                case "Local":
                                    return Resources.StateMachineUserControl_SwitchToLocalModeToolTip;
                            }

                            break;
                        case StateMachineControlWordSource.Local:
                            switch (parameter.ToString())
                            {
                                case "Bus":
                                    return Resources.StateMachineUserControl_SwitchToBusModeToolTip;
                                case "Local":
                                    return Resources.StateMachineUserControl_LocalModeActiveToolTip;
                            }

                            break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a tool-tip string to a <see cref="StateMachineControlWordSource" />. This method is not implemented.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The targetType.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A <see cref="StateMachineControlWordSource" /> that is used as the value on the binding source.
        /// </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
