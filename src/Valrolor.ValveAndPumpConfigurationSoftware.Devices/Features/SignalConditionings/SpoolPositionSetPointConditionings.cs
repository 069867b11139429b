/*
 * Reuses the position set-point conditioning chain unchanged and only replaces its localized name.
 * The name is read through a delegate, so it is resolved from the resources each time.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    public class SpoolPositionSetPointConditionings : PositionSetPointConditionings
    {
        public SpoolPositionSetPointConditionings(IHydraulicDeviceModel deviceModel,
                                                  StateMachine.StateMachine stateMachine,
                                                  System.Action changeAction) : base(deviceModel, stateMachine, changeAction)
        {
            // set localized name
            LocalizedName = new Common.LocalizedString(() => Resources.SpoolPositionSetPointConditioningsName);
        }
    }
}
