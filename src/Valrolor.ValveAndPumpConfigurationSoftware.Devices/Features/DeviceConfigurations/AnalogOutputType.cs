namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    /// <summary>
    /// Signals an analog output can give, as listed by DeviceConfiguration.GetAnalogOutputSupportedTypes.
    /// </summary>
    public enum AnalogOutputType
    {
        NotUsed,
        SpoolPositionActual,
        UserDefined,
        SensorModuleGainBzwActualPressure,
        PowerStageUdc,
        PowerStageFlowIgbtTemperature
    }
}
