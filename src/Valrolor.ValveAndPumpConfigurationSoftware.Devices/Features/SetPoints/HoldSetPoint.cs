using System.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints
{
    /// <summary>
    /// Manages a setpoint used in hold mode.
    /// </summary>
    public class HoldSetPoint : SetPoint
    {
        #region constructors, destructors

        /// <summary>
        /// Constructs an instance of the HoldSetPoint class.
        /// </summary>
        /// <param name="uniqueId">Represents the runtime type of the setpoint.</param>
        /// <param name="typeId">Represents the set point type.</param>
        /// <param name="deviceModel">Device model to search for needed device parameters.</param>
        /// <param name="holdValueDeviceParameter">Device parameter used to store the hold set point value.</param>
        /// <param name="resourceManager">Application resource manager.</param>
        /// <param name="nameResourceKey">Key of name resource string.</param>
        /// <param name="descriptionResourceKey">Key of description resource string.</param>
        public HoldSetPoint(string uniqueId, string typeId, IDeviceModel deviceModel, DeviceParameter holdValueDeviceParameter, ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
            : base(uniqueId, typeId, deviceModel, null, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            // The base receives null as its input parameter; InputDeviceParameter is overridden to
            // return this hold value instead.
            HoldValueDeviceParameter = holdValueDeviceParameter;
        }

        #endregion

        #region properties

        /// <summary>
        /// Device parameter used to store the hold set point value.
        /// </summary>
        public DeviceParameter HoldValueDeviceParameter { get; private set; }

        /// <summary>
        /// Device parameter used as input of the set point.
        /// </summary>
        public override DeviceParameter InputDeviceParameter { get { return HoldValueDeviceParameter; } }

        #endregion
    }
}
