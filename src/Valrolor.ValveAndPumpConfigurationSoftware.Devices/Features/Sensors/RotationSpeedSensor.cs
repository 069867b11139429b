/*
 * Represents the rotation speed sensor on one transducer interface and lets it be moved to another
 * interface. A sensor with no reference parameters, as created by hand, switches interface
 * locally. A sensor built from reference parameters instead writes the new interface number to
 * those device parameters. The owning RotationSpeedSensors then rebuilds when those parameters
 * report a new Value.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors
{
    public class RotationSpeedSensor : Sensor
    {
        private readonly IDeviceModel _deviceModel;

        public RotationSpeedSensor(IDeviceModel deviceModel, TransducerInterface transducerInterface, System.Resources.ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
            :base(transducerInterface, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            _deviceModel = deviceModel;
            ReferenceDeviceParameterList = new System.Collections.Generic.List<IntegerDeviceParameter>();
        }

        /// <summary>
        /// Gives ConnectionId values such as 3_RotationSpeed.
        /// </summary>
        protected override string TypeId => "RotationSpeed";

        /// <summary>
        /// False while no interface is attached.
        /// </summary>
        public override bool IsInputErrorActive => TransducerInterface != null && TransducerInterface.IsInputErrorActive;

        /// <summary>
        /// Filled by RotationSpeedSensors.updateList; stays empty for sensors created through
        /// AddRotationSpeedSensor.
        /// </summary>
        internal System.Collections.Generic.List<IntegerDeviceParameter> ReferenceDeviceParameterList { get; private set; }

        public void ChangeTransducerInterface(TransducerInterface newTransducerInterface)
        {
            // An empty list marks a hand-added sensor: there is no device parameter to write, so
            // the interface is swapped in place.
            if (ReferenceDeviceParameterList.Count == 0)
            {
                TransducerInterface = newTransducerInterface;
                return;
            }

            if (newTransducerInterface != null)
            {
                foreach (IntegerDeviceParameter referenceDeviceParameter in ReferenceDeviceParameterList)
                {
                    // SetWriteLock receives the same value that is then written to the parameter.
                    referenceDeviceParameter.SetWriteLock(newTransducerInterface.Number);
                    _deviceModel.DeviceShell.Write(referenceDeviceParameter, referenceDeviceParameter.ToByteArray(newTransducerInterface.Number), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
            else
            {
                // Passing null writes 0 to every reference parameter.
                foreach (IntegerDeviceParameter referenceDeviceParameter in ReferenceDeviceParameterList)
                {
                    referenceDeviceParameter.SetWriteLock(0);
                    _deviceModel.DeviceShell.Write(referenceDeviceParameter, referenceDeviceParameter.ToByteArray(0), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Replaces both strings; the resource lookup runs inside the delegates, using the keys
        /// captured here.
        /// </summary>
        internal void ChangeLocalizedNameAndDescription(System.Resources.ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
        {
            LocalizedName = new LocalizedString(() => resourceManager.GetString(nameResourceKey));
            LocalizedDescription = new LocalizedString(() => resourceManager.GetString(descriptionResourceKey));
        }
    }
}
