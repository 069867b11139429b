using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// View model of a lookup table element
    /// </summary>
    public class LookupTableItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputValue">
        /// Represents the input value of the lookup table
        /// </param>
        /// <param name="outputValue">
        /// Represents the output value of the lookup table
        /// </param>
        public LookupTableItemViewModel(int inputValue, DeviceParameter outputValue)
        {
            // InputValue is a point on the -0x4000..0x4000 scale set by
            // LookupTableViewModelConverter. OutputValue is null when the entries run out before
            // the steps do.
            InputValue = inputValue;
            OutputValue = outputValue;
        }

        /// <summary>
        /// Represents the input value of the lookup table
        /// </summary>
        public int InputValue { get; private set; }

        /// <summary>
        /// Represents the output value of the lookup table
        /// </summary>
        public DeviceParameter OutputValue { get; private set; }
    }
}
