/*
 * Pairs one event slot's enable flag with its expression text, finding both by names built from
 * the index; index 2 looks up "evtena[2]" and "ev2exp".
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceEventHandler
{
    public class DeviceEventHandlerExpression : NotifyPropertyChangedItem
    {
        public DeviceEventHandlerExpression(IDeviceModel deviceModel, int index)
        {
            // The "as" cast leaves a property null when the parameter is missing or has another
            // type; DeviceEventHandler checks only ExpressionDeviceParameter.
            EnabledDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("evtena[" + index + "]") as IntegerDeviceParameter;

            ExpressionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ev" + index + "exp") as StringDeviceParameter;
        }

        public IntegerDeviceParameter EnabledDeviceParameter { get; private set; }
        public StringDeviceParameter ExpressionDeviceParameter { get; private set; }
    }
}
