/*
 * Describes one digital output of a hydraulic device. It holds the parameter with the output's
 * value, the parameters for its type and state, a flag for showing the value, and localized texts
 * read from a resource manager. A set of numeric output type codes is defined alongside it.
 */
using System.Resources;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public class DigitalOutput : Output
    {
        public DigitalOutput(
            IHydraulicDeviceModel deviceModel,
            NumericDeviceParameter valueDeviceParameter,
            ResourceManager resourceManager,
            string nameResourceKey,
            string descriptionResourceKey,
            NumericDeviceParameter digOutTypeDeviceParameter,
            NumericDeviceParameter digOutDeviceParameter,
            bool showOutputValue
            ) {
            DeviceModel = deviceModel;
            ValueDeviceParameter = valueDeviceParameter;
            DigOutTypeDeviceParameter = digOutTypeDeviceParameter;
            DigOutDeviceParameter = digOutDeviceParameter;
            ShowOutputValue = showOutputValue;

            // Each text is built from a lookup through the resource manager with the given key,
            // not a string fixed at construction, and the type text reuses the description text.
            LocalizedName = new LocalizedString(() => resourceManager.GetString(nameResourceKey));
            LocalizedDescription = new LocalizedString(() => resourceManager.GetString(descriptionResourceKey));
            LocalizedType = new LocalizedString(() => LocalizedDescription.ToString());
        }

        public override DeviceParameter DisplayDeviceParameter => ValueDeviceParameter;

        public DeviceParameter DigOutTypeDeviceParameter { get; set; }

        public DeviceParameter DigOutDeviceParameter { get; set; }

        /// <summary>
        /// Holds the hydraulic model passed in, exposed through the more general IDeviceModel type.
        /// </summary>
        public IDeviceModel DeviceModel { get; private set; }

        public LocalizedString LocalizedName { get; private set; }
        public LocalizedString LocalizedDescription { get; private set; }
        public LocalizedString LocalizedType { get; private set; }
    }

    /// <summary>
    /// Plain long codes 0 through 6 and 255, in the same numeric form as a numeric device parameter
    /// value.
    /// </summary>
    public class DigitalOutputType
    {
        public const long Digouttyp_0 = 0;
        public const long Digouttyp_1 = 1;
        public const long Digouttyp_2 = 2;
        public const long Digouttyp_3 = 3;
        public const long Digouttyp_4 = 4;
        public const long Digouttyp_5 = 5;
        public const long Digouttyp_6 = 6;
        public const long Digouttyp_255 = 255;

    }
}
