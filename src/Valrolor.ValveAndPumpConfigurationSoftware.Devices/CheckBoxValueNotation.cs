using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// This class holds general information about the check box value notation
    /// </summary>
    public class CheckBoxValueNotation : BooleanValueNotation
    {
        public CheckBoxValueNotation(IntegerDeviceParameter deviceParameter, decimal? falseValue, decimal? trueValue, LocalizedString localizedFalseValueDescription, LocalizedString localizedTrueValueDescription) : base(deviceParameter, falseValue, trueValue, localizedFalseValueDescription, localizedTrueValueDescription)
        {
        }

        /// <summary>
        /// This method is used to clone the value notation
        /// </summary>
        /// <param name="deviceParameter">The device parameter to set for the value notation</param>
        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // The cast yields null for a parameter that is not an IntegerDeviceParameter; the true
            // and false values and their descriptions are carried over as they are.
            return new CheckBoxValueNotation(deviceParameter as IntegerDeviceParameter, FalseValue, TrueValue, LocalizedFalseValueDescription, LocalizedTrueValueDescription);
        }
    }
}
