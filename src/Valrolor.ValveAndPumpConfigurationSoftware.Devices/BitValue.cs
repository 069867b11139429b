namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Common;

    /// <summary>
    /// Represents a value of an enumerated type with more than two state. One common name is bit value, but there can be more than two bits.
    /// </summary>
    public class BitValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitValue"/> class.
        /// </summary>
        /// <param name="localizedDescription"> The localized description of the state.</param>
        /// <param name="bitIndex"> The index of this value within a list of possible values.</param>
        public BitValue(int bitIndex, LocalizedString localizedDescription)
        {
            // The index is only stored; no check ties it to a range or to other values.
            BitIndex = bitIndex;
            LocalizedDescription = localizedDescription;
        }

        /// <summary>
        /// Gets the bit index
        /// </summary>
        public int BitIndex { get; private set; }

        /// <summary>
        /// Gets the localized description of this value.
        /// </summary>
        public LocalizedString LocalizedDescription { get; private set; }
    }
}
