namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Models;

/// <summary>
///     Radial piston pump pressure parameter set.
/// </summary>
public class RadialPistonPumpPressureParameterSet : PressureParameterSet
{
    /// <summary>
    ///     The constructor of the <see cref = "RadialPistonPumpPressureParameterSet" />.
    /// </summary>
    /// <param name = "number">The number of the pressure parameter set.</param>
    /// <param name = "deviceModel">The <see cref="IDeviceModel"/> instance.</param>
    public RadialPistonPumpPressureParameterSet(int number, IDeviceModel deviceModel)
        : base(number, deviceModel)
    {
        // Every parameter of a set uses the zero-based index number minus one, so set 1 reads
        // index 0 and set 16 reads index 15.
        this.ProportionalGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprspgn[" + (number - 1) + "]") as NumericDeviceParameter;
        // A parameter that is missing or not numeric leaves its property null, so editors must
        // handle null per property rather than per set.
        this.IntegratorRangeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsicr[" + (number - 1) + "]") as NumericDeviceParameter;
        this.IntegratorGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsign[" + (number - 1) + "]") as NumericDeviceParameter;
        this.DifferentiatorT1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsdtm[" + (number - 1) + "]") as NumericDeviceParameter;
        this.DifferentiatorGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsdgn[" + (number - 1) + "]") as NumericDeviceParameter;
        this.DifferentiatorGainDecompressDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsdgndwn[" + (number - 1) + "]") as NumericDeviceParameter;
        // The position feedback time constant, the high-pass filtered gain and the plain gain are
        // three separate indexed parameters and are resolved independently.
        this.PositionFeedbackTimeConstantDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprshpsdtm[" + (number - 1) + "]") as NumericDeviceParameter;
        this.PositionFeedbackGainHighPassFilteredDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprshpssgn[" + (number - 1) + "]") as NumericDeviceParameter;
        this.PositionFeedbackGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprssgn[" + (number - 1) + "]") as NumericDeviceParameter;
        // Upper and lower limits are read as stored; no ordering between them is checked here.
        this.UpperLimitDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsupp[" + (number - 1) + "]") as NumericDeviceParameter;
        this.LowerLimitDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprslow[" + (number - 1) + "]") as NumericDeviceParameter;
        // All lookups are done once at construction; the properties keep these references and are
        // never re-resolved if the parameter list changes later.
        this.SpoolPositionFeedForwardGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsfbspgn[" + (number - 1) + "]") as NumericDeviceParameter;
        this.PressureAreaRatioDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsarerat[" + (number - 1) + "]") as NumericDeviceParameter;
    }

    /// <summary>
    ///     Gets the proportional gain device parameter.
    /// </summary>
    public NumericDeviceParameter ProportionalGainDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the integrator range device parameter.
    /// </summary>
    public NumericDeviceParameter IntegratorRangeDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the integrator gain device parameter.
    /// </summary>
    public NumericDeviceParameter IntegratorGainDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the differentiator T1 device parameter.
    /// </summary>
    public NumericDeviceParameter DifferentiatorT1DeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the differentiator gain device parameter.
    /// </summary>
    public NumericDeviceParameter DifferentiatorGainDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the differentiator gain decompress device parameter.
    /// </summary>
    public NumericDeviceParameter DifferentiatorGainDecompressDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the position feedback time constant device parameter.
    /// </summary>
    public NumericDeviceParameter PositionFeedbackTimeConstantDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the position feedback gain high pass filtered device parameter.
    /// </summary>
    public NumericDeviceParameter PositionFeedbackGainHighPassFilteredDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the position feedback gain device parameter.
    /// </summary>
    public NumericDeviceParameter PositionFeedbackGainDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the upper limit device parameter.
    /// </summary>
    public NumericDeviceParameter UpperLimitDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the lower limit device parameter.
    /// </summary>
    public NumericDeviceParameter LowerLimitDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the spool position feed forward gain device parameter.
    /// </summary>
    public NumericDeviceParameter SpoolPositionFeedForwardGainDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the pressure area ratio device parameter.
    /// </summary>
    public NumericDeviceParameter PressureAreaRatioDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the suck limitation.
    /// </summary>
    public SuckLimitation SuckLimitation { get; internal set; }
}
