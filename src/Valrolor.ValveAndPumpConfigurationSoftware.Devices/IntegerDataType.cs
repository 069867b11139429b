/*
 * The sign marks signed versus unsigned and the magnitude gives the bit width: Integer16 is -16
 * and Unsigned16 is 16.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    #region Integer-/Unsigned-Normation

    public enum IntegerDataType
    {
        Integer08 = -8,
        Integer16 = -16,
        Integer32 = -32,
        Integer64 = -64,

        Unsigned08 = 8,
        Unsigned16 = 16,
        Unsigned32 = 32,
        Unsigned64 = 64
    }

    #endregion
}
