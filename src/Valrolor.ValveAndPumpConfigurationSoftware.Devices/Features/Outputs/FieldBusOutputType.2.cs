/*
 * CANopen transfer kinds for a fieldbus output; CanOpenSdo is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public enum FieldBusOutputType
    {
        CanOpenSdo,
        CanOpenPdo
    }
}
