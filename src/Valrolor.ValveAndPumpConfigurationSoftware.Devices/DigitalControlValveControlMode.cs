/*
 * Digital control valve modes; codes match the axis valve enum for the modes both share, without
 * axis velocity, force and position.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum DigitalControlValveControlMode
    {
        ControlModeIsNotDefined = 0,

        SpoolPositionOpenLoop = 0x01,
        SpoolPositionClosedLoop = 0x02,

        PressureControlOpenLoop = 0x03,
        PressureControlClosedLoop = 0x04,

        PqClosedLoop = 0x05,

        FlowControl = 0x0D,
        PFlowControl = 0x0E,
    }
}
