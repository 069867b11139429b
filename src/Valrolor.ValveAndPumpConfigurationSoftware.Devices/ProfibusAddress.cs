namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.FirmwareXmlParser;

    /// <summary>
    /// Specifies the Profibus slot and index of a parameter.
    /// </summary>
    public class ProfibusAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfibusAddress"/> class.
        /// </summary>
        /// <param name="slot">
        /// The specified slot.
        /// </param>
        /// <param name="index">
        /// The specified index.
        /// </param>
        public ProfibusAddress(int slot, int index)
        {
            // Slot and index are stored as given, with no range check.
            this.Slot = slot;
            this.Index = index;
        }

        /// <summary>
        /// Gets the slot.
        /// </summary>
        public int Slot { get; private set; }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets or sets the passed <see cref="Valrolor.FirmwareXmlParser.ProfibusAddress"/> object.
        /// </summary>
        internal Valrolor.FirmwareXmlParser.ProfibusAddress ProfibusElement { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string format of slot#index.
        /// </returns>
        public override string ToString()
        {
            // Formats as slot#index, for example slot 3 and index 47 give "3#47".
            return $"{this.Slot}#{this.Index}";
        }
    }
}
