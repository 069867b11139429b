using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Value notation for users to define a action mapping to a toggle button states.
    /// </summary>
    public class ToggleButtonValueNotation : BooleanValueNotation
    {
        #region Constructor

        /// <summary>
        /// Constructor with default parameters.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <param name="falseValue">The device parameter value for "actionFalse"</param>
        /// <param name="trueValue">The device parameter value for "actionTrue"</param>
        /// <param name="localizedFalseValueDescription">Description when parameter is "actionFalse"</param>
        /// <param name="localizedTrueValueDescription">Description when parameter is "actionTrue"</param>
        public ToggleButtonValueNotation(IntegerDeviceParameter deviceParameter,
            decimal? falseValue, decimal? trueValue,
            LocalizedString localizedFalseValueDescription, LocalizedString localizedTrueValueDescription)
            : base(deviceParameter, falseValue, trueValue, localizedFalseValueDescription, localizedTrueValueDescription)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clone the value notation. 
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <returns>A toggle button value notation.</returns>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // Overriding Clone keeps the copy a ToggleButtonValueNotation, so type-based notation
            // matching still finds it. The false and true values and both descriptions are carried
            // over. A non-integer parameter reaches the base as null through the as cast.
            return new ToggleButtonValueNotation(deviceParameter as IntegerDeviceParameter, FalseValue, TrueValue, LocalizedFalseValueDescription, LocalizedTrueValueDescription);
        }

        #endregion
    }
}
