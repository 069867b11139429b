namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>This class defines the difference pressure signal conditioning handling</summary>
    public class DifferencePressureSignalConditioning : SignalConditioning
    {
        #region construction

        /// <summary>Specific constructor</summary>
        /// <param name="uniqueId">Unique ID of the this conditioning</param>
        /// <param name="cylinderPistonDiameterDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the piston diameter</param>
        /// <param name="cylinderRodDiameterADeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the rod diameter of A-side</param>
        /// <param name="cylinderRodDiameterBDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the rod diameter of B-side</param>
        /// <param name="cylinderAlphaDeviceParameter">Related device parameter <see cref="NumericDeviceParameter"/> to retrieve/change the cylinder alpha</param>
        public DifferencePressureSignalConditioning(string uniqueId, NumericDeviceParameter cylinderPistonDiameterDeviceParameter, NumericDeviceParameter cylinderRodDiameterADeviceParameter, NumericDeviceParameter cylinderRodDiameterBDeviceParameter, NumericDeviceParameter cylinderAlphaDeviceParameter) : base(SignalConditioningType.DifferencePressure, uniqueId)
        {
            // No events are attached here, so the flag below does not follow the parameter values.
            CylinderPistonDiameterDeviceParameter = cylinderPistonDiameterDeviceParameter;
            CylinderRodDiameterADeviceParameter = cylinderRodDiameterADeviceParameter;
            CylinderRodDiameterBDeviceParameter = cylinderRodDiameterBDeviceParameter;
            CylinderAlphaDeviceParameter = cylinderAlphaDeviceParameter;

            // This stage is always effective, whatever the parameters hold, including null ones.
            IsEffective = true;
        }

        #endregion construction

        #region properties

        /// <summary>Gets the device parameter related to piston diameter</summary>
        public NumericDeviceParameter CylinderPistonDiameterDeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to rod diameter of A-side</summary>
        public NumericDeviceParameter CylinderRodDiameterADeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to rod diameter of B-side</summary>
        public NumericDeviceParameter CylinderRodDiameterBDeviceParameter { get; private set; }
        /// <summary>Gets the device parameter related to cylinder alpha</summary>
        public NumericDeviceParameter CylinderAlphaDeviceParameter { get; private set; }

        #endregion properties
    }
}
