namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Values are implicit, with UnknownVersion at 0 as the default. The four sized versions follow
    /// in declaration order, so inserting a member shifts those after it.
    /// </summary>
    public enum ValveTransducerStructureVersion
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        UnknownVersion,
        /// <summary>
        /// ValveTransducerStructure with 96 Bit with 8 Digits.
        /// </summary>
        Size96Bit8Version,
        /// <summary>
        /// ValveTransducerStructure with 96 Bit with 16 Digits.
        /// </summary>
        Size96Bit16Version,
        /// <summary>
        /// ValveTransducerStructure with 100 Bit with 8 Digits.
        /// </summary>
        Size100Bit8Version,
        /// <summary>
        /// ValveTransducerStructure with 100 Bit with 16 Digits.
        /// </summary>
        Size100Bit16Version
    }
}
