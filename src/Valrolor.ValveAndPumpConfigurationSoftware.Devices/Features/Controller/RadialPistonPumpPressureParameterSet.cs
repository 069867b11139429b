/*
 * Binds the gains, limits and filter constants of one radial piston pump pressure parameter set to
 * the device's indexed parameter arrays. The base class handles the set number, the name and the
 * input interfaces. This constructor adds thirteen more lookups, each using the same number - 1
 * index. SuckLimitation is not filled here; the controller that creates the set attaches it
 * afterwards.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    using Valrolor.Common;

    public class RadialPistonPumpPressureParameterSet : PressureParameterSet
    {
        public NumericDeviceParameter ProportionalGainDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorRangeDeviceParameter { get; private set; }

        public NumericDeviceParameter IntegratorGainDeviceParameter { get; private set; }

        public NumericDeviceParameter DifferentiatorT1DeviceParameter { get; private set; }

        public NumericDeviceParameter DifferentiatorGainDeviceParameter { get; private set; }

        public NumericDeviceParameter DifferentiatorGainDecompressDeviceParameter { get; private set; }

        public NumericDeviceParameter PositionFeedbackTimeConstantDeviceParameter { get; private set; }

        public NumericDeviceParameter PositionFeedbackGainHighPassFilteredDeviceParameter { get; private set; }

        public NumericDeviceParameter PositionFeedbackGainDeviceParameter { get; private set; }

        public NumericDeviceParameter UpperLimitDeviceParameter { get; private set; }

        public NumericDeviceParameter LowerLimitDeviceParameter { get; private set; }

        public NumericDeviceParameter SpoolPositionFeedForwardGainDeviceParameter { get; private set; }
        public NumericDeviceParameter PressureAreaRatioDeviceParameter { get; private set; }

        /// <summary>
        /// The internal setter lets the creating controller attach this after construction; it is
        /// null when the device has no matching limit parameter.
        /// </summary>
        public SuckLimitation SuckLimitation { get; internal set; }

        /// <summary>
        /// number is 1-based, so set 16 reads index 15 in every array, e.g. "cmpprspgn[15]" and
        /// "cmpprsarerat[15]".
        /// </summary>
        public RadialPistonPumpPressureParameterSet(int number, IDeviceModel deviceModel)
            : base(number, deviceModel)
        {
            // Each result is null when the name is absent or the parameter is not numeric, so
            // users of these properties must handle missing entries per device.
            ProportionalGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprspgn[{number - 1}]") as NumericDeviceParameter;
            IntegratorRangeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsicr[{number - 1}]") as NumericDeviceParameter;
            IntegratorGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsign[{number - 1}]") as NumericDeviceParameter;
            DifferentiatorT1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsdtm[{number - 1}]") as NumericDeviceParameter;
            DifferentiatorGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsdgn[{number - 1}]") as NumericDeviceParameter;
            DifferentiatorGainDecompressDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsdgndwn[{number - 1}]") as NumericDeviceParameter;
            PositionFeedbackTimeConstantDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprshpsdtm[{number - 1}]") as NumericDeviceParameter;
            PositionFeedbackGainHighPassFilteredDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprshpssgn[{number - 1}]") as NumericDeviceParameter;
            PositionFeedbackGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprssgn[{number - 1}]") as NumericDeviceParameter;
            UpperLimitDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsupp[{number - 1}]") as NumericDeviceParameter;
            LowerLimitDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprslow[{number - 1}]") as NumericDeviceParameter;
            SpoolPositionFeedForwardGainDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsfbspgn[{number - 1}]") as NumericDeviceParameter;
            PressureAreaRatioDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find($"cmpprsarerat[{number - 1}]") as NumericDeviceParameter;
        }
    }
}
