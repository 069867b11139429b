/*
 * Distinguishes CANopen SDO from PDO as an input's fieldbus path.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public enum FieldBusInputType
    {
        CanOpenSdo,
        CanOpenPdo
    }
}
