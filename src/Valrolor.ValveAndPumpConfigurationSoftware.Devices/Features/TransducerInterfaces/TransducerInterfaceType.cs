/*
 * Transducer interface kinds with explicit numeric codes; the two AnalogDirect members use
 * negative values, outside the non-negative range of all the others.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public enum TransducerInterfaceType
    {
        TransducerInterfaceOff = 0x00,
        PressureTransducer = 0x02,
        GeneralTransducer = 0x05,
        IncrementalPositionTransducer = 0x40,
        SsiBinaryPositionTransducer = 0x41,
        GrayCodePositionTransducer = 0x42,
        AnalogPositionTransducer = 0x43,
        AnalogDirect32Transducer = -1,
        AnalogDirect16Transducer = -2
    }
}
