namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Models;
using System.Collections.ObjectModel;

/// <summary>
///     Radial piston pump controller.
/// </summary>
public class RadialPistonPumpController : HydraulicDeviceController
{
    /// <summary>
    ///     The constructor of the <see cref = "RadialPistonPumpController" />.
    /// </summary>
    /// <param name = "deviceModel">The device model of the radial piston pump.</param>
    /// <param name = "stateMachine">The state machine of the connection handler.</param>
    public RadialPistonPumpController(IHydraulicDeviceModel deviceModel, StateMachine stateMachine)
        : base(deviceModel, stateMachine)
    {
        // This must be initialized first because of the transparent parameter editors
        var pressureParameterSets = new Collection<PressureParameterSet>();

        // Sixteen sets are built, numbered 1 to 16; the number is one-based while device parameter
        // arrays are zero-based, so set 1 maps to index 0 and set 16 to index 15.
        for (var i = 1; i <= 16; i++)
        {
            // Each set resolves its own gains and limits from the device parameter list in its
            // constructor, so a set is created even when the device lacks some of those
            // parameters.
            var pressureParameterSet = new RadialPistonPumpPressureParameterSet(i, deviceModel);
            // The suck limitation is optional per set: if the indexed parameter is missing or not
            // numeric, SuckLimitation stays null and consumers must check for that.
            if (deviceModel.DeviceShell.DeviceParameterList.Find("cmpprslim[" + (i - 1) + "]") is NumericDeviceParameter suckLimitationDeviceParameter)
            {
                pressureParameterSet.SuckLimitation = new(suckLimitationDeviceParameter);
            }

            // Sets are added in ascending number order, so the position in the collection is the
            // set number minus one.
            pressureParameterSets.Add(pressureParameterSet);
        }

        // The wrapper receives the fully populated collection, so every set must have its suck
        // limitation assigned before this point.
        this.PressureParameterSets = new PressureParameterSets(deviceModel, stateMachine, pressureParameterSets);

        // Find with "as" yields null when the parameter is absent or of another type, so each of
        // these properties can be null on devices that do not provide it.
        this.ActualProportionalValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprspro") as NumericDeviceParameter;
        // Registering the parameter for monitoring lets its live value be polled; the call is made
        // even when the lookup returned null.
        this.AddMonitorDeviceParameter(this.ActualProportionalValueDeviceParameter);
        this.ActualIntegratorValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsint") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualIntegratorValueDeviceParameter);
        this.ActualDifferentiatorValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsdt1") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualDifferentiatorValueDeviceParameter);
        // Part 1 maps to index 1 and part 2 to index 0, so the property names do not follow the
        // array order.
        this.ActualPositionFeedbackPart1ValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsspl[1]") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualPositionFeedbackPart1ValueDeviceParameter);
        this.ActualPositionFeedbackPart2ValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsspl[0]") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualPositionFeedbackPart2ValueDeviceParameter);
        // This lookup has no numeric cast, so the property keeps the general DeviceParameter type
        // and is not null merely because the parameter is not numeric.
        this.ActualSuckLimitationValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("scklim");
        this.AddMonitorDeviceParameter(this.ActualSuckLimitationValueDeviceParameter);

        // Power limitation exists only when a numeric parameter for it is found; otherwise
        // PowerLimitation remains null.
        if (deviceModel.DeviceShell.DeviceParameterList.Find("pwrlim") is NumericDeviceParameter powerLimitationDeviceParameter)
        {
            this.PowerLimitation = new PowerLimitation(deviceModel, stateMachine, powerLimitationDeviceParameter);
        }

        // Main stage calculation and master pump are always created, unlike power limitation, and
        // resolve their own parameters from the device model.
        this.MainStageCalculation = new MainStageCalculation(deviceModel, stateMachine);

        this.MasterPump = new MasterPump(deviceModel, stateMachine);

        this.RotationSpeedInterfaceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("rpmitfnum") as NumericDeviceParameter;
        // Without the interface parameter no handler is attached, and
        // IsRotationSpeedSensorConfigured then stays false for the controller's lifetime.
        if (this.RotationSpeedInterfaceParameter is not null)
        {
            // The computed IsRotationSpeedSensorConfigured property has no backing field, so
            // bindings only refresh when this handler forwards the change.
            this.RotationSpeedInterfaceParameter.PropertyChanged += (s, a) =>
            {
                // Only changes to Value affect the configured state; other property notifications
                // from the parameter are ignored to avoid needless refreshes.
                if (a.PropertyName == nameof(NumericDeviceParameter.Value))
                {
                    this.OnPropertyChanged<RadialPistonPumpController>(x => x.IsRotationSpeedSensorConfigured);
                }
            };
        }

        this.MasterSpoolSetPointDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splsetmst") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.MasterSpoolSetPointDeviceParameter);
        this.MasterSpoolForwardDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splfwdmst") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.MasterSpoolForwardDeviceParameter);
        // The slave gain and the time constant are read but not registered for monitoring, unlike
        // the surrounding set point and feed-forward values.
        this.SlaveGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("splfwdmstpgn") as NumericDeviceParameter;
        this.RotationSpeedMotorRevolutionsPerMinuteTimeConstantParameter = deviceModel.DeviceShell.DeviceParameterList.Find("rpmptm") as NumericDeviceParameter;
        this.RotationSpeedMotorRevolutionsPerMinuteLastScaledParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsrpm") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.RotationSpeedMotorRevolutionsPerMinuteLastScaledParameter);

        // These two are looked up by numeric identifier and index rather than by name, and are not
        // registered for monitoring.
        this.HydraulicCapabilityReferenceParameter = deviceModel.DeviceShell.DeviceParameterList.Find(8998, 1) as NumericDeviceParameter;
        this.HydraulicCapabilitySetPointParameter = deviceModel.DeviceShell.DeviceParameterList.Find(8999, 1) as NumericDeviceParameter;
    }

    /// <summary>
    ///     Gets a value indicating whether something is configured in the interface number of the rotation speed.
    /// </summary>
    public bool IsRotationSpeedSensorConfigured => this.RotationSpeedInterfaceParameter is not null
         && this.RotationSpeedInterfaceParameter.NumericValue != 0M;

    /// <summary>
    ///     Gets the actual proportional value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualProportionalValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual integrator value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualIntegratorValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual differentiator value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualDifferentiatorValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual position feedback part 1 value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualPositionFeedbackPart1ValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual position feedback part 2 value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualPositionFeedbackPart2ValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual suck limitation value device parameter.
    /// </summary>
    public DeviceParameter ActualSuckLimitationValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual interface number for the rotation speed device parameter.
    /// </summary>
    public NumericDeviceParameter RotationSpeedInterfaceParameter { get; private set; }

    /// <summary>
    ///    Gets the set point device parameter.
    /// </summary>
    public NumericDeviceParameter MasterSpoolSetPointDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the master spool forward device parameter.
    /// </summary>
    public NumericDeviceParameter MasterSpoolForwardDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the slave gain device parameter.
    /// </summary>
    public NumericDeviceParameter SlaveGainDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the rotation moter revolutions per minute time constant parameter.
    /// </summary>
    public NumericDeviceParameter RotationSpeedMotorRevolutionsPerMinuteTimeConstantParameter { get; private set; }

    /// <summary>
    ///     Gets the motor revolutions per second last scaled parameter.
    /// </summary>
    public NumericDeviceParameter RotationSpeedMotorRevolutionsPerMinuteLastScaledParameter { get; private set; }

    /// <summary>
    ///     Gets the hydraulic capability reference parameter.
    /// </summary>
    public NumericDeviceParameter HydraulicCapabilityReferenceParameter { get; private set; }

    /// <summary>
    ///     Gets the hydraulic capability set point parameter.
    /// </summary>
    public NumericDeviceParameter HydraulicCapabilitySetPointParameter { get; private set; }

    /// <summary>
    ///     Gets the main stage calculation.
    /// </summary>
    public MainStageCalculation MainStageCalculation { get; private set; }

    /// <summary>
    ///     Gets the master pump.
    /// </summary>
    public MasterPump MasterPump { get; private set; }

    /// <summary>
    ///     Gets the power limitation.
    /// </summary>
    public PowerLimitation PowerLimitation { get; private set; }
}
