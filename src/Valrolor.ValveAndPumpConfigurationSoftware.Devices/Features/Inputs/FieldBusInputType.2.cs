/*
 * CANopen transfer kinds for a fieldbus input; CanOpenSdo is the zero default.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public enum FieldBusInputType
    {
        CanOpenSdo,
        CanOpenPdo
    }
}
