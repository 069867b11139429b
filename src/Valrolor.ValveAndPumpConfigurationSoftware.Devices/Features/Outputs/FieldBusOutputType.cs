/*
 * Distinguishes CANopen SDO from PDO as an output's fieldbus path.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public enum FieldBusOutputType
    {
        CanOpenSdo,
        CanOpenPdo
    }
}
