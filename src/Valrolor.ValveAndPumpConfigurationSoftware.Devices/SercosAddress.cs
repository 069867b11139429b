namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// SercosAddress.
    /// </summary>
    public class SercosAddress
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SercosAddress"/> class.
        /// </summary> 
        /// <param name="idn">The unique identification number of a parameter.</param>
        public SercosAddress(string idn)
        {
            // The identifier is stored as given, without any validation.
            Idn = idn;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Index/Subindex/Subsubindex in 0xMDD notation of a sercos parameter.
        /// </summary>
        public string Idn { get; private set; }

        /// <summary>
        /// Gets the Access rights of parameter.
        /// </summary>
        public string Attr
        {
            // Attr and Protocols read through the parser element and give empty text until
            // SercosElement is set.
            get { return SercosElement == null ? "" : SercosElement.Attr; }
        }

        /// <summary>
        /// Gets the Field bus protocol.
        /// </summary>
        public string Protocols
        {
            get { return SercosElement == null ? "" : SercosElement.Protocols; }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets the Sercos Address element.
        /// </summary>
        internal Valrolor.FirmwareXmlParser.SercosAddress SercosElement { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The '@' prefix marks a Sercos address in display text, for example Idn "X" gives
            // "@X".
            return string.Format("@{0}", Idn);
        }

        #endregion
    }
}
