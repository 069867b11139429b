namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// The object dictionary protocol a device's fieldbus parameters follow.
    /// </summary>
    public enum FieldbusOdiProtocolType
    {
        CanOpenOdi,
        ProfibusOdi,
        ProfinetOdi,
        SercosOdi
    }
}
