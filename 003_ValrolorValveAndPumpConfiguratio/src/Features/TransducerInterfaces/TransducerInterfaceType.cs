namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public enum TransducerInterfaceType
    {
        /// <summary>
        /// The hex values are the interface codes the device reports. The two negative members
        /// cannot clash with any device code.
        /// </summary>
        NoTransducerFunction = 0x00,
        PressureTransducer = 0x02,
        GeneralTransducer = 0x05,
        PositionTransducerIncremental = 0x40,
        PositionTransducerSsiBinary = 0x41,
        PositionTransducerGrayCode = 0x42,
        PositionTransducerAnalog = 0x43,
        AnalogDirect32 = -1,
        AnalogDirect16 = -2
    }
}
