/*
 * Links a set point to whichever fieldbus input drives its device parameter. The constructor
 * subscribes to the input collection's change notifications and resolves the link once at the
 * start. Each later change re-runs updateInput, which detaches this consumer from the old input
 * and attaches it to the first input whose ValueDeviceParameter is the same object as the
 * set-point parameter, or clears Input when none matches.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using System.Collections.Specialized;
using System.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints
{
    public class FieldBusSetPoint : SetPoint
    {
        private readonly DeviceParameter _setPointDeviceParameter;
        private readonly FieldBusInputs _fieldBusInputs;

        public FieldBusSetPoint(string uniqueId, string typeId, IDeviceModel deviceModel, DeviceParameter setPointDeviceParameter, FieldBusInputs fieldBusInputs, ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
            : base(uniqueId, typeId, deviceModel, null, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            _setPointDeviceParameter = setPointDeviceParameter;
            _fieldBusInputs = fieldBusInputs;

            // If fieldBusInputs is null, or its Items collection does not raise change
            // notifications, updateInput is never called and Input is never assigned here.
            INotifyCollectionChanged collectionChanged = fieldBusInputs?.Items as INotifyCollectionChanged;
            if (collectionChanged != null)
            {
                collectionChanged.CollectionChanged += (s, a) =>
                {
                    updateInput();
                };

                updateInput();
            }
        }

        private void updateInput()
        {
            if (Input != null)
            {
                Input.RemoveInputConsumer(this);
            }

            foreach (FieldBusInput fieldBusInput in _fieldBusInputs.Items)
            {
                if (fieldBusInput.ValueDeviceParameter == _setPointDeviceParameter)
                {
                    Input = fieldBusInput;

                    if (Input != null)
                    {
                        Input.AddInputConsumer(this);
                    }

                    return;
                }
            }

            Input = null;
        }
    }
}
