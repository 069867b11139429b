/*
 * Pairs a localized description with a TransducerInterface and lists transducer interface types
 * with explicit codes. The two analog direct types use negative values, so they never collide with
 * the non-negative codes.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public interface ITransducerConfiguration
    {
        LocalizedString LocalizedDescription { get; }

        TransducerInterface TransducerInterface { get; }
    }

    public enum TransducerInterfaceType
    {
        NoTransducerFunction = 0x00,
        PressureTransducer = 0x02,
        GeneralTransducer = 0x05,
        PositionTransducerIncremental = 0x40,
        PositionTransducerSsiBinary = 0x41,
        PositionTransducerGrayCode = 0x42,
        PositionTransducerAnalog = 0x43,
        AnalogDirect32 = -1,
        AnalogDirect16 = -2,
    }
}
