using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using System.Collections.Generic;
using System.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors
{
    /// <summary>
    /// Sensor class for a pressure sensor.
    /// </summary>
    public class PressureSensor : Sensor
    {
        /// <summary>
        /// Kept so ChangeTransducerInterface can write the referencing parameters to the device
        /// through its DeviceShell.
        /// </summary>
        private readonly IDeviceModel _deviceModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="transducerInterface">The transducer interface.</param>
        /// <param name="resourceManager">The resource manager of the language file.</param>
        /// <param name="nameResourceKey">The key for the language entry in the resource manager for the name.</param>
        /// <param name="descriptionResourceKey">The key for the language entry in the resource manager for the description.</param>
        public PressureSensor(IDeviceModel deviceModel, TransducerInterface transducerInterface, ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
            : base(transducerInterface, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            _deviceModel = deviceModel;
            // Starts empty. A collection that maps reference parameters to interfaces is expected
            // to fill it.
            ReferenceDeviceParameterList = new List<IntegerDeviceParameter>();
        }

        /// <summary>
        /// TypeId identifies the type of the <see cref="Sensor"/>.
        /// </summary>
        protected override string TypeId => "Pressure";

        /// <summary>
        /// Gets whether there is an active error at the <see cref="FieldbusCommunication.TransducerInterface"/>.
        /// </summary>
        public override bool IsInputErrorActive => TransducerInterface != null && TransducerInterface.IsInputErrorActive;

        /// <summary>
        /// Holds the device parameters that point at this sensor's interface. When it is empty, the
        /// sensor has no device-side reference.
        /// </summary>
        internal List<IntegerDeviceParameter> ReferenceDeviceParameterList { get; private set; }

        /// <summary>
        /// Changes the <see cref="TransducerInterface" /> to the specified value and gives it to the device.
        /// </summary>
        /// <param name="newTransducerInterface">The new transducer interface.</param>
        public void ChangeTransducerInterface(TransducerInterface newTransducerInterface)
        {
            // With no referencing parameters, only the local interface is changed and nothing is
            // written to the device.
            if (ReferenceDeviceParameterList.Count == 0)
            {
                // For a referenced sensor, this property is not set here. The device write is what
                // changes the reference.
                TransducerInterface = newTransducerInterface;
                return;
            }

            if (newTransducerInterface != null)
            {
                foreach (var item in ReferenceDeviceParameterList)
                {
                    // The write lock takes the same value that is about to be written, once for
                    // each referencing parameter.
                    item.SetWriteLock(newTransducerInterface.Number);
                    _deviceModel.DeviceShell.Write(item, item.ToByteArray(newTransducerInterface.Number));
                }
            }
            else
            {
                // A null interface is written to the device as interface number 0.
                foreach (var item in ReferenceDeviceParameterList)
                {
                    item.SetWriteLock(0);
                    _deviceModel.DeviceShell.Write(item, item.ToByteArray(0));
                }
            }
        }

        /// <summary>
        /// Changes the name and description according to the language entry in the resource manager.
        /// </summary>
        /// <param name="resourceManager">The resource manager of the language file.</param>
        /// <param name="nameResourceKey">The key for the language entry in the resource manager for the name.</param>
        /// <param name="descriptionResourceKey">The key for the language entry in the resource manager for the description.</param>
        internal void ChangeLocalizedNameAndDescription(ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
        {
            // The lambdas capture the manager and keys, so every read looks the text up again.
            LocalizedName = new Common.LocalizedString(() => { return resourceManager.GetString(nameResourceKey); });
            LocalizedDescription = new Common.LocalizedString(() => { return resourceManager.GetString(descriptionResourceKey); });
        }
    }
}
