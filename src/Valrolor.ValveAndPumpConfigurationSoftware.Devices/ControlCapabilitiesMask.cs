namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Bit indices of the capability parameter "devcap" (0x605F).
    /// </summary>
    public enum ControlCapabilitiesMask
    {
        FLOW_CONTROL = 0,
        VELOCITY_CONTROL = 18,
        AXIS_POSITION_CONTROL = 20,
        IDLE_CONTROL = 25,
        POSITION_CONTROL = 26,
        POWER_CONTROL = 27,
        PRESSURE_CONTROL = 28,
    }
}
