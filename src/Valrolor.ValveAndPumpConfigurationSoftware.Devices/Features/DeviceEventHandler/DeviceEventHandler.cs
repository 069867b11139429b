/*
 * Builds the set of device event handlers from the device's parameter list, taking the slot count
 * from the "num" attribute of the "evtena[0]" parameter. Each slot index becomes a
 * DeviceEventHandlerExpression and is kept only when its expression parameter exists. A change to
 * any kept slot's enable Value raises a notification for IsAnyEnabled, so bound views recompute
 * it.
 */
using Valrolor.Common;
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceEventHandler
{
    public class DeviceEventHandler : NotifyChangeCollection<DeviceEventHandlerExpression>
    {
        public DeviceEventHandler(IDeviceModel deviceModel, Action changeAction) : base()
        {
            var numDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("evtena[0]");

            // Without "evtena[0]" the collection stays empty and ChangeAction is never assigned.
            if (numDeviceParameter != null)
            {
                int num = System.Convert.ToInt32(numDeviceParameter.Attributes["num"]);

                for (int index = 0; index < num; index++)
                {
                    var expression = new DeviceEventHandlerExpression(deviceModel, index);

                    // Skipped slots leave gaps, so with num 4 and no "ev1exp", Items holds three
                    // entries and a position no longer equals the slot index.
                    if (expression.ExpressionDeviceParameter != null)
                    {
                        Items.Add(expression);

                        expression.EnabledDeviceParameter.PropertyChanged += (s, a) =>
                        {
                            if (a.PropertyName.Equals(nameof(IntegerDeviceParameter.Value)))
                            {
                                OnPropertyChanged(nameof(IsAnyEnabled));
                            }
                        };
                    }
                }

                ChangeAction = changeAction;
            }
        }

        public bool IsAnyEnabled { get => Items.Any(x => x.EnabledDeviceParameter.Value != 0); }
    }
}
