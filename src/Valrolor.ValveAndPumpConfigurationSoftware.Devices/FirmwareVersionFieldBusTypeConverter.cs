using System;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// This converter is used to retrieve available fieldbus versions for a given firmware version
    /// </summary>
    public static class FirmwareVersionFieldBusTypeConverter
    {
        #region Methods

        /// <summary>
        /// Converts the specified firmware version into the corresponding fieldbus type.
        /// </summary>
        /// <param name="firmwareVersion">The firmware version to convert.</param>
        /// <returns>
        /// One of the enumeration values from FieldBusType that represents the given firmware version.
        /// </returns>
        public static FieldBusType Convert(string firmwareVersion)
        {
            return FirmwareVersionProvider.GetFieldBusType(firmwareVersion);
        }

        /// <summary>
        /// Converts the specified device configuration fieldbus into the corresponding fieldbus type.
        /// </summary>
        /// <param name="fieldBus">The device configuration fieldbus to convert.</param>
        /// <returns>
        /// One of the enumeration values from FieldBusType that represents the given fieldbus.
        /// </returns>
        public static FieldBusType Convert(DeviceConfiguration.FieldBusHardwareType fieldBus)
        {
            // Unlisted fieldbus values map to Unknown, the same as None, so new enumeration
            // members do not throw.
            switch (fieldBus)
            {
                case DeviceConfiguration.FieldBusHardwareType.None:
                    return FieldBusType.Unknown;
                case DeviceConfiguration.FieldBusHardwareType.Can:
                    return FieldBusType.CanOpen;
                case DeviceConfiguration.FieldBusHardwareType.Profibus:
                    return FieldBusType.Profibus;
                case DeviceConfiguration.FieldBusHardwareType.EtherCat:
                    return FieldBusType.EtherCat;
                case DeviceConfiguration.FieldBusHardwareType.Varan:
                    return FieldBusType.Varan;
                case DeviceConfiguration.FieldBusHardwareType.Powerlink:
                    return FieldBusType.Powerlink;
                case DeviceConfiguration.FieldBusHardwareType.Profinet:
                    return FieldBusType.Profinet;
                default:
                    return FieldBusType.Unknown;
            }
        }

        #endregion
    }
}
