namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Values of "stgsplvalpar" that take the main stage spool position from the external LVDT input (the two
    /// values ExternalLvdtInput.IsExisting tests).
    /// </summary>
    public enum DCV_MainStageSpoolPositionValueInputSwitch
    {
        InternalLVDT_Pin4N4P_External_Pin1N1P = 0x32350010,
        InternalLVDT_Pin4N4P_External_Pin2N2P = 0x32350020,
    }
}
