/*
 * Extends the analog input for a mainboard channel with related parameters found by name. The
 * constructor first lets the base class handle the shared fault and resource setup. It then takes
 * the first three characters of the value parameter's internal name as a prefix and looks up each
 * sibling parameter in the same device shell by appending a fixed suffix to it.
 */
using System.Resources;
using Valrolor.FirmwareXmlParser;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public class MainboardInput : AnalogInput
    {
        public MainboardInput(NumericDeviceParameter valueDeviceParameter, NumericDeviceParameter typeDeviceParameter, NumericDeviceParameter cableBreakFaultReactionDeviceParameter,
            NumericDeviceParameter currentTooLowFaultReactionDeviceParameter, NumericDeviceParameter circuitFailureFaultReactionDeviceParameter, ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
            : base(valueDeviceParameter, typeDeviceParameter, cableBreakFaultReactionDeviceParameter, currentTooLowFaultReactionDeviceParameter, circuitFailureFaultReactionDeviceParameter, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            // InternalName must have at least three characters, or Substring throws
            // ArgumentOutOfRangeException. Example: an internal name "xyzval" gives the prefix
            // "xyz", and the shift lookup then searches for "xyzshf".
            var prefix = valueDeviceParameter.InternalName.Substring(0, 3);
            // Each lookup leaves its property null when the name is absent or the parameter found
            // is not numeric, so users of these properties must allow null.
            HardwareShiftDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "shf") as NumericDeviceParameter;
            SignalRoutingDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "rte") as NumericDeviceParameter;
            RawValueDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "raw") as NumericDeviceParameter;
            // The indexed names select entries 0 and 1 of one scaling name, which back the
            // numerator and denominator properties.
            FactorNumeratorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "sca[0]") as NumericDeviceParameter;
            FactorDenominatorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "sca[1]") as NumericDeviceParameter;
            OffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "ofs") as NumericDeviceParameter;
            // The mainboard hardware correction uses the hdwgan and hdwofs suffixes, unlike the
            // piggyback input's pti entries.
            CorrectionFactorsHardwareGainDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "hdwgan") as NumericDeviceParameter;
            CorrectionFactorsHardwareOffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "hdwofs") as NumericDeviceParameter;
            ShutdownEnableDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "shnena") as NumericDeviceParameter;
        }

        /// <summary>
        /// These properties are assigned only in the constructor and are not refreshed if the
        /// device shell's parameter list changes later.
        /// </summary>
        public NumericDeviceParameter HardwareShiftDeviceParameter { get; private set; }
        public NumericDeviceParameter SignalRoutingDeviceParameter { get; private set; }
        public NumericDeviceParameter RawValueDeviceParameter { get; private set; }
        public NumericDeviceParameter FactorNumeratorDeviceParameter { get; private set; }
        public NumericDeviceParameter FactorDenominatorDeviceParameter { get; private set; }
        public NumericDeviceParameter OffsetDeviceParameter { get; private set; }

        public NumericDeviceParameter CorrectionFactorsHardwareGainDeviceParameter { get; private set; }
        public NumericDeviceParameter CorrectionFactorsHardwareOffsetDeviceParameter { get; private set; }

        public NumericDeviceParameter ShutdownEnableDeviceParameter { get; private set; }
    }
}
