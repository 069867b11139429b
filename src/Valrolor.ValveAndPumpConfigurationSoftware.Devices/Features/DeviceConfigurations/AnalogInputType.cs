namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    /// <summary>
    /// Signals an analog input can be used for, as listed by DeviceConfiguration.GetAnalogInputSupportedTypes.
    /// </summary>
    public enum AnalogInputType
    {
        NotUsed,
        SpoolPositionSetpoint,
        UserDefined,
        PowerLimitation,
        PowerStageUdc,
        PowerStageIgbtTemperature,
        InjectionPressure,
        NomGeberBzw4to20mADatenstrom,
        TemperatureMotor,
        PowerStageUp,
        PowerStageUn,
        NomGeberBzw0to10VDatenstrom,
        Lvdt2Ref12VPpInsteadOf10VPp
    }
}
