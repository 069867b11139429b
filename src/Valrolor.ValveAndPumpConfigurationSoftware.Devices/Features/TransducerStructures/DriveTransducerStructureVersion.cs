namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Values are implicit, with UnknownVersion at 0 as the default. Reordering shifts the value of
    /// every later member.
    /// </summary>
    public enum DriveTransducerStructureVersion
    {
        /// <summary>
        /// Initialize
        /// </summary>
        UnknownVersion,
        /// <summary>
        /// DriveTransducerStructure with 256 bit
        /// </summary>
        Size256Version,
        /// <summary>
        /// DriveTransducerStructure with 260 bit
        /// </summary>
        Size260Version,
        /// <summary>
        /// DriveTransducerStructure with 324 bit
        /// </summary>
        Size324Version,
        Size52Version,
        Size52PWMVersion
    }
}
