namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings
{
    using System.Windows;

    /// <summary>
    /// Represents the user control that hosts the signal-conditionings controller block for an actuator device.
    /// </summary>
    /// <seealso cref="SignalConditioningsContentUserControl" />
    public partial class ActuatorSignalConditioningsContentUserControl : SignalConditioningsContentUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorSignalConditioningsContentUserControl"/> class.
        /// </summary>
        public ActuatorSignalConditioningsContentUserControl()
        {
            // Loads the XAML and creates ActuatorSignalConditioningsControllerBlock; that field
            // stays null until this call.
            InitializeComponent();
        }
    }
}
