namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Device control mode codes of "ctlmod" (the codes the FieldBus and Hold setpoints test by number).
    /// Several names share a code; no device offers a rotation speed mode, so RotationSpeed has a code outside "ctlmod".
    /// </summary>
    public enum ControlMode
    {
        CurrentPositionMode = 0x01,
        MotionPosition = 0x02,
        Force = 0x03,
        Pressure = 0x04,
        StandbyFlow = 0x05,
        PressureCompensated = 0x05,
        RotationSpeed = 0x06,
        Velocity = 0x07,
        AxisPosition = 0x09,
        MotionFlow = 0x0E,
        FlowPressure = 0x0E,
    }
}
