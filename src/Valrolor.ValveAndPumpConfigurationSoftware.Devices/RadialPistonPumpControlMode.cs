/*
 * Pump control modes; codes 1 to 5 match the valve enums, while SlaveMode uses -10, outside that
 * range.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum RadialPistonPumpControlMode
    {
        ControlModeIsNotDefined = 0,

        StrokeRingPositionOpenLoop = 0x01,
        StrokeRingPositionClosedLoop = 0x02,

        PressureControlOpenLoop = 0x03,
        PressureControlClosedLoop = 0x04,

        PqClosedLoop = 0x05,

        SlaveMode = -10
    }
}
