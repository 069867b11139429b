/*
 * Axis control valve control modes with explicit numeric codes; zero means undefined, and 0x06 and
 * 0x0A to 0x0C stay unnamed.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum AxisControlValveControlMode
    {
        ControlModeIsNotDefined = 0,

        SpoolPositionOpenLoop = 0x01,
        SpoolPositionClosedLoop = 0x02,

        PressureControlOpenLoop = 0x03,
        PressureControlClosedLoop = 0x04,

        PqClosedLoop = 0x05,

        AxisVelocity = 0x07,
        ForceControl = 0x08,
        AxisPosition = 0x09,

        FlowControl = 0x0D,
        PFlowControl = 0x0E,
    }
}
