namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System.Collections.ObjectModel;

/// <summary>
///     Valve controller.
/// </summary>
public class ValveController : HydraulicDeviceController
{
    /// <summary>
    /// Null means the integrator state is neither of the two recognised values or is unknown.
    /// </summary>
    private bool? _isASideOfIntegratorSwitchActive;

    /// <summary>
    ///     The constructor of the <see cref = "ValveController" />.
    /// </summary>
    /// <param name = "deviceModel">The device model of the valve.</param>
    /// <param name = "stateMachine">The state machine of the connection handler.</param>
    public ValveController(IHydraulicDeviceModel deviceModel, StateMachine stateMachine)
        : base(deviceModel, stateMachine)
    {
        // The four position sensor references are elements 0 to 3 of one array, mapping to sensors
        // 1 to 4.
        this.PositionSensor1InterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("positfref[0]") as NumericDeviceParameter;
        if (this.PositionSensor1InterfaceNumberDeviceParameter is not null)
        {
            // The connected flags are computed with no backing field, so this handler is what
            // makes bindings see a change in the interface number.
            this.PositionSensor1InterfaceNumberDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                {
                    this.OnPropertyChanged<ValveController>(x => x.IsPositionSensor1Connected);
                }
            };
        }

        this.PositionSensor2InterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("positfref[1]") as NumericDeviceParameter;
        if (this.PositionSensor2InterfaceNumberDeviceParameter is not null)
        {
            this.PositionSensor2InterfaceNumberDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                {
                    this.OnPropertyChanged<ValveController>(x => x.IsPositionSensor2Connected);
                }
            };
        }

        this.PositionSensor3InterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("positfref[2]") as NumericDeviceParameter;
        if (this.PositionSensor3InterfaceNumberDeviceParameter is not null)
        {
            this.PositionSensor3InterfaceNumberDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                {
                    this.OnPropertyChanged<ValveController>(x => x.IsPositionSensor3Connected);
                }
            };
        }

        this.PositionSensor4InterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("positfref[3]") as NumericDeviceParameter;
        if (this.PositionSensor4InterfaceNumberDeviceParameter is not null)
        {
            this.PositionSensor4InterfaceNumberDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                {
                    this.OnPropertyChanged<ValveController>(x => x.IsPositionSensor4Connected);
                }
            };
        }

        // A velocity sensor counts as connected only when its interface number is greater than
        // zero; zero or negative means not connected.
        this.VelocitySensorInterfaceNumberDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("velitfref") as NumericDeviceParameter;
        if (this.VelocitySensorInterfaceNumberDeviceParameter is not null)
        {
            this.VelocitySensorInterfaceNumberDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                {
                    this.OnPropertyChanged<ValveController>(x => x.IsVelocitySensorConnected);
                }
            };
        }

        // The first element is only used to reach the parent array; Find is called twice, and a
        // missing element leaves the array reference null.
        var rampSlopeParameterSet = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsrmp[0]") is not null ? deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsrmp[0]").ParentArrayDeviceParameter : null;
        var switchingModeParameterSet = deviceModel.DeviceShell.DeviceParameterList.Find("splprsmod[0]") is not null ? deviceModel.DeviceShell.DeviceParameterList.Find("splprsmod[0]").ParentArrayDeviceParameter : null;

        // This must be initialized first because of the transparent parameter editors
        var pressureParameterSets = new Collection<PressureParameterSet>();
        // Set numbers run from 1 to 16 and map to zero-based child indexes, so set i takes
        // array element i - 1.
        for (var i = 1; i <= 16; i++)
        {
            var pressureParameterSet = new ValvePressureParameterSet(i, deviceModel);
            // The bound check skips sets whose index lies beyond the array length, leaving their
            // ramp slope null.
            if (rampSlopeParameterSet is not null && i - 1 < rampSlopeParameterSet.ChildDeviceParameterList.Count)
            {
                pressureParameterSet.RampSlopeDeviceParameter = rampSlopeParameterSet.ChildDeviceParameterList[i - 1] as NumericDeviceParameter;
            }

            // The same index rule applies to switching mode: a set gets a value only when i - 1 is
            // below the child count.
            if (switchingModeParameterSet is not null && i - 1 < switchingModeParameterSet.ChildDeviceParameterList.Count)
            {
                pressureParameterSet.SwitchingModeDeviceParameter = switchingModeParameterSet.ChildDeviceParameterList[i - 1] as NumericDeviceParameter;
            }

            pressureParameterSets.Add(pressureParameterSet);
        }

        // The collection is handed over only after ramp slope and switching mode are assigned,
        // because the editors rely on a fully populated set.
        this.PressureParameterSets = new PressureParameterSets(deviceModel, stateMachine, pressureParameterSets);

        this.ActualProportionalValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprspro") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualProportionalValueDeviceParameter);
        this.ActualIntegratorValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsint") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualIntegratorValueDeviceParameter);
        this.ActualIntegratorStateDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsignsts") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualIntegratorStateDeviceParameter);
        // Without the integrator state parameter, IsASideOfIntegratorSwitchActive stays null and
        // no handler is attached.
        if (this.ActualIntegratorStateDeviceParameter is not null)
        {
            // A value of 1 maps to true and 2 to false; any other value, such as 0 or 3, maps to
            // null.
            this.IsASideOfIntegratorSwitchActive = this.ActualIntegratorStateDeviceParameter.NumericValue == 1 ? true : this.ActualIntegratorStateDeviceParameter.NumericValue == 2 ? false : null;
            // The initial evaluation above covers the value present before any change notification
            // arrives; this handler keeps it current afterwards.
            this.ActualIntegratorStateDeviceParameter.PropertyChanged += (s, a) =>
            {
                // The property name is compared as a literal string here, whereas the sensor
                // handlers use nameof for the same Value property.
                if (a.PropertyName == "Value")
                {
                    this.IsASideOfIntegratorSwitchActive = this.ActualIntegratorStateDeviceParameter.NumericValue == 1 ? true : this.ActualIntegratorStateDeviceParameter.NumericValue == 2 ? false : null;
                }
            };
        }

        this.ActualDifferentiatorValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cmpprsdt1") as NumericDeviceParameter;
        this.AddMonitorDeviceParameter(this.ActualDifferentiatorValueDeviceParameter);
        // These two lookups keep the general DeviceParameter type, so a non-numeric parameter is
        // still kept and monitored.
        this.prsvalaDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsvala");
        this.AddMonitorDeviceParameter(this.prsvalaDeviceParameter);
        this.prsvalbDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("prsvalb");
        this.AddMonitorDeviceParameter(this.prsvalbDeviceParameter);

        // The sub-controllers are created last and resolve their own parameters from the device
        // model.
        this.AxisPositionController = new AxisPositionController(deviceModel, stateMachine);
        this.AxisVelocityController = new AxisVelocityController(deviceModel, stateMachine);
        this.PressureCompensatedFlowController = new PressureCompensatedFlowController(deviceModel, stateMachine);
    }

    /// <summary>
    ///     Gets a value indicating whether the position sensor 1 is connected.
    /// </summary>
    public bool IsPositionSensor1Connected => this.PositionSensor1InterfaceNumberDeviceParameter is not null
         && this.PositionSensor1InterfaceNumberDeviceParameter.NumericValue > 0;

    /// <summary>
    ///     Gets a value indicating whether the position sensor 2 is connected.
    /// </summary>
    public bool IsPositionSensor2Connected => this.PositionSensor2InterfaceNumberDeviceParameter is not null
         && this.PositionSensor2InterfaceNumberDeviceParameter.NumericValue > 0;

    /// <summary>
    ///     Gets a value indicating whether the position sensor 3 is connected.
    /// </summary>
    public bool IsPositionSensor3Connected => this.PositionSensor3InterfaceNumberDeviceParameter is not null
         && this.PositionSensor3InterfaceNumberDeviceParameter.NumericValue > 0;

    /// <summary>
    ///     Gets a value indicating whether the position sensor 4 is connected.
    /// </summary>
    public bool IsPositionSensor4Connected => this.PositionSensor4InterfaceNumberDeviceParameter is not null
         && this.PositionSensor4InterfaceNumberDeviceParameter.NumericValue > 0;

    /// <summary>
    ///     Gets a value indicating whether the velocity sensor is connected.
    /// </summary>
    public bool IsVelocitySensorConnected => this.VelocitySensorInterfaceNumberDeviceParameter is not null
         && this.VelocitySensorInterfaceNumberDeviceParameter.NumericValue > 0;

    /// <summary>
    ///     Gets the position sensor 1 interface number device parameter.
    /// </summary>
    public NumericDeviceParameter PositionSensor1InterfaceNumberDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the position sensor 2 interface number device parameter.
    /// </summary>
    public NumericDeviceParameter PositionSensor2InterfaceNumberDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the position sensor 3 interface number device parameter.
    /// </summary>
    public NumericDeviceParameter PositionSensor3InterfaceNumberDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the position sensor 4 interface number device parameter.
    /// </summary>
    public NumericDeviceParameter PositionSensor4InterfaceNumberDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the velocity sensor interface number device parameter.
    /// </summary>
    public NumericDeviceParameter VelocitySensorInterfaceNumberDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual proportional value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualProportionalValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual integrator value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualIntegratorValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual integrator state device parameter.
    /// </summary>
    public NumericDeviceParameter ActualIntegratorStateDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the actual differentiator value device parameter.
    /// </summary>
    public NumericDeviceParameter ActualDifferentiatorValueDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the prsvala device parameter.
    /// </summary>
    public DeviceParameter prsvalaDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the prsvalb device parameter.
    /// </summary>
    public DeviceParameter prsvalbDeviceParameter { get; private set; }

    /// <summary>
    ///     Gets the axis position controller.
    /// </summary>
    public AxisPositionController AxisPositionController { get; private set; }

    /// <summary>
    ///     Gets the axis velocity controller.
    /// </summary>
    public AxisVelocityController AxisVelocityController { get; private set; }

    /// <summary>
    ///     Gets the pressure compensated flow controller.
    /// </summary>
    public PressureCompensatedFlowController PressureCompensatedFlowController { get; private set; }

    /// <summary>
    ///     Gets a value indicating whether the A-side integrator switch is active.
    /// </summary>
    public bool? IsASideOfIntegratorSwitchActive
    {
        get => this._isASideOfIntegratorSwitchActive;
        private set
        {
            // Notifying only on an actual change prevents repeated monitor updates with the same
            // state from raising redundant UI refreshes.
            if (value != this._isASideOfIntegratorSwitchActive)
            {
                this._isASideOfIntegratorSwitchActive = value;
                this.OnPropertyChanged<ValveController>(x => x.IsASideOfIntegratorSwitchActive);
            }
        }
    }
}
