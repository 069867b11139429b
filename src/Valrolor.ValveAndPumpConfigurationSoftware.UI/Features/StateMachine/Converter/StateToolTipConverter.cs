/*
 * Picks the tool-tip text for one of four state buttons from the state machine's current state and
 * the button's name, which is passed as the converter parameter. This lets every button bind to
 * the same state value while showing its own message. Convert chooses an outer case by state and
 * an inner case by the parameter string. For a normal state, the button matching that state says
 * it is active and the other buttons offer a switch; for a fault state, they show acknowledge or
 * other-fault text. All text comes from the localized Resources class, and ConvertBack throws, so
 * the conversion only runs from source to target.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Devices.Features.StateMachine;
    using Properties;

    /// <summary>
    /// Represents a value converter that converts between a <see cref="StateMachineState"/> and a string.
    /// </summary>
    /// <seealso cref="IValueConverter" />
    [ValueConversion(typeof(StateMachineState), typeof(string))]
    public class StateToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="StateMachineState"/> to a tool-tip string.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The <see cref="Type"/> of binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A string that is  used as the value on the binding target.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a StateMachineState, such as null or a binding's unset
            // placeholder, skips all branches and ends at the final null return.
            if (value is StateMachineState stateMachineState)
            {
                // With no parameter there is no button name to match, so the method returns null,
                // not the empty string that other misses produce.
                if (parameter != null)
                {
                    // Starting from an empty string means a listed state with an unmatched
                    // parameter returns "" instead of null. For example, state Hold with parameter
                    // "Fault", or with "hold" in the wrong case, returns "". A state value not
                    // listed in this switch also returns "".
                    string result = "";
                    switch (stateMachineState)
                    {
                        case StateMachineState.Init:
                            // The parameter is compared through ToString(), so either a plain
                            // string from XAML or any object whose ToString() yields "Init",
                            // "Disabled", "Hold" or "Active" selects a case. The comparison is
                            // case-sensitive.
                            switch (parameter.ToString())
                            {
                                case "Init":
                                    // For example, state Init with parameter "Init" gives the
                                    // init-active text, while the same state with parameter
                                    // "Active" gives the switch-to-active text.
                                    result = Resources.StateMachineUserControl_InitStateActiveToolTip;
                                    break;
                                case "Disabled":
                                    result = Resources.StateMachineUserControl_SwitchToDisabledStateToolTip;
                                    break;
                                case "Hold":
                                    result = Resources.StateMachineUserControl_SwitchToHoldStateToolTip;
                                    break;
                                case "Active":
                                    result = Resources.StateMachineUserControl_SwitchToActiveStateToolTip;
                                    break;
                            }

                            break;
                        // In each fault state, one button carries the acknowledge tool-tip and the
                        // other three share the other-fault text. The acknowledge button is Init
                        // for NotReady, Disabled for FaultReaction, Hold for Fault and Active
                        // for FaultHold.
                        case StateMachineState.NotReady:
                            // The parameter is read again inside each state case because every
                            // state maps the same four names to different texts.
                            switch (parameter.ToString())
                            {
                                case "Init":
                                    result = Resources.StateMachineUserControl_AcknowledgeFaultStateToolTip;
                                    break;
                                case "Disabled":
                                case "Hold":
                                case "Active":
                                    result = Resources.StateMachineUserControl_OtherFaultStateToolTip;
                                    break;
                            }

                            break;
                        // Disabled, Hold and Active repeat the Init pattern: only the button named
                        // after the current state gets its own active text, and the other three
                        // offer a switch.
                        case StateMachineState.Disabled:
                            switch (parameter.ToString())
                            {
                                // The switch-to-init text appears only under the non-fault states
                                // Disabled, Hold and Active. Under Init itself, the Init button
                                // shows the active text instead.
                                case "Init":
                                    result = Resources.StateMachineUserControl_SwitchToInitStateToolTip;
                                    break;
                                case "Disabled":
                                    result = Resources.StateMachineUserControl_DisabledStateActiveToolTip;
                                    break;
                                case "Hold":
                                    result = Resources.StateMachineUserControl_SwitchToHoldStateToolTip;
                                    break;
                                case "Active":
                                    result = Resources.StateMachineUserControl_SwitchToActiveStateToolTip;
                                    break;
                            }

                            break;
                        // Here the acknowledge text goes to "Disabled" and all other names get the
                        // shared fault text. Traced: state FaultReaction with parameter "Init"
                        // returns the other-fault text.
                        case StateMachineState.FaultReaction:
                            switch (parameter.ToString())
                            {
                                case "Disabled":
                                    result = Resources.StateMachineUserControl_AcknowledgeFaultStateToolTip;
                                    break;
                                case "Init":
                                case "Hold":
                                case "Active":
                                    result = Resources.StateMachineUserControl_OtherFaultStateToolTip;
                                    break;
                            }

                            break;
                        case StateMachineState.Hold:
                            switch (parameter.ToString())
                            {
                                case "Init":
                                    result = Resources.StateMachineUserControl_SwitchToInitStateToolTip;
                                    break;
                                case "Disabled":
                                    result = Resources.StateMachineUserControl_SwitchToDisabledStateToolTip;
                                    break;
                                case "Hold":
                                    result = Resources.StateMachineUserControl_HoldStateActiveToolTip;
                                    break;
                                case "Active":
                                    result = Resources.StateMachineUserControl_SwitchToActiveStateToolTip;
                                    break;
                            }

                            break;
                        // Under Fault, only "Hold" carries the acknowledge text, so a Hold button
                        // is the one that shows how to clear this fault.
                        case StateMachineState.Fault:
                            switch (parameter.ToString())
                            {
                                case "Hold":
                                    result = Resources.StateMachineUserControl_AcknowledgeFaultStateToolTip;
                                    break;
                                case "Init":
                                case "Disabled":
                                case "Active":
                                    result = Resources.StateMachineUserControl_OtherFaultStateToolTip;
                                    break;
                            }

                            break;
                        case StateMachineState.Active:
                            switch (parameter.ToString())
                            {
                                case "Init":
                                    result = Resources.StateMachineUserControl_SwitchToInitStateToolTip;
                                    break;
                                case "Disabled":
                                    result = Resources.StateMachineUserControl_SwitchToDisabledStateToolTip;
                                    break;
                                case "Hold":
                                    result = Resources.StateMachineUserControl_SwitchToHoldStateToolTip;
                                    break;
                                case "Active":
                                    result = Resources.StateMachineUserControl_ActiveStateActiveToolTip;
                                    break;
                            }

                            break;
                        // Under FaultHold, "Active" carries the acknowledge text, and "Init",
                        // "Disabled" and "Hold" share the other-fault text.
                        case StateMachineState.FaultHold:
                            switch (parameter.ToString())
                            {
                                case "Active":
                                    result = Resources.StateMachineUserControl_AcknowledgeFaultStateToolTip;
                                    break;
                                case "Init":
                                case "Disabled":
                                case "Hold":
                                    result = Resources.StateMachineUserControl_OtherFaultStateToolTip;
                                    break;
                            }

                            break;
                    }

                    // Returns the chosen resource string, or the empty string when no inner case
                    // matched. Either way the result is a string, never null, once the state and
                    // parameter checks pass.
                    return result;
                }
            }

            // Reached only when the value is not a StateMachineState or the parameter is null.
            return null;
        }

        /// <summary>
        /// Converts a tool-tip string to a <see cref="StateMachineState" />. This method is not implemented.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The targetType.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A <see cref="StateMachineState" /> that is used as the value on the binding source.
        /// </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Because this throws NotImplementedException, any binding that pushes a value from
            // the target back to the source would fail. Bindings that use this converter therefore
            // stay one-way.
            throw new NotImplementedException();
        }
    }
}
