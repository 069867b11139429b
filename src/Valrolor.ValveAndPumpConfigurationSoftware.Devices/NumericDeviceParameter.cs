/*
 * An abstract device parameter exposing a decimal value with minimum and maximum bounds,
 * optionally paired with another numeric parameter.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public abstract class NumericDeviceParameter : DeviceParameter
    {
        /// <summary>
        /// The internal setter limits writes to code in the same assembly, while reads are public.
        /// </summary>
        public abstract decimal NumericValue { get; internal set; }

        public abstract decimal NumericMinValue { get; }

        public abstract decimal NumericMaxValue { get; }

        protected NumericDeviceParameter(IDeviceShell deviceShell, CanOpenAddress canOpenAddress)
            : base(deviceShell, canOpenAddress)
        {
        }

        public NumericDeviceParameter ShadowDeviceParameter { get; set; }
    }
}
