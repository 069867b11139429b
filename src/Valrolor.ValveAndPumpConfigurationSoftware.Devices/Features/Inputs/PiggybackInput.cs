/*
 * Extends the analog input for a piggyback channel with related parameters found by name. After
 * base construction, most parameters are found by appending a suffix to the first three characters
 * of the value parameter's internal name. The two sensor-wire monitoring parameters use fixed,
 * unprefixed names, so every piggyback input on the same device shell looks up the same two names.
 */
using System.Resources;
using Valrolor.FirmwareXmlParser;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public class PiggybackInput : AnalogInput
    {
        public PiggybackInput(NumericDeviceParameter valueDeviceParameter, NumericDeviceParameter typeDeviceParameter, NumericDeviceParameter cableBreakFaultReactionDeviceParameter,
            NumericDeviceParameter currentTooLowFaultReactionDeviceParameter, NumericDeviceParameter circuitFailureFaultReactionDeviceParameter,
            ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
            : base(valueDeviceParameter, typeDeviceParameter, cableBreakFaultReactionDeviceParameter,
                currentTooLowFaultReactionDeviceParameter, circuitFailureFaultReactionDeviceParameter, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            // InternalName must have at least three characters, or Substring throws
            // ArgumentOutOfRangeException.
            var prefix = valueDeviceParameter.InternalName.Substring(0, 3);
            MonitorCurrentDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "mon") as NumericDeviceParameter;
            // Not prefixed, so this lower current border and the monitoring time are looked up
            // under the same names for every channel.
            SensorWireLowerCurrentBorderDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("anamonlow") as NumericDeviceParameter;
            SensorWireMonitoringTimeDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find("anamontim") as NumericDeviceParameter;
            // Hardware gain and offset come from entries 0 and 1 of the pti name, unlike the
            // separate hdwgan and hdwofs names used by the mainboard input.
            HardwareGainDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "pti[0]") as NumericDeviceParameter;
            HardwareOffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "pti[1]") as NumericDeviceParameter;
            SignalRoutingDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "rte") as NumericDeviceParameter;
            RawValueDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "raw") as NumericDeviceParameter;
            FactorNumeratorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "sca[0]") as NumericDeviceParameter;
            FactorDenominatorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "sca[1]") as NumericDeviceParameter;
            OffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(prefix + "ofs") as NumericDeviceParameter;
        }
        /// <summary>
        /// Like the others, this property is null when its lookup finds nothing numeric. It is
        /// assigned only during construction.
        /// </summary>
        public NumericDeviceParameter MonitorCurrentDeviceParameter { get; private set; }
        public NumericDeviceParameter SensorWireLowerCurrentBorderDeviceParameter { get; private set; }
        public NumericDeviceParameter SensorWireMonitoringTimeDeviceParameter { get; private set; }
        public NumericDeviceParameter HardwareGainDeviceParameter { get; private set; }
        public NumericDeviceParameter HardwareOffsetDeviceParameter { get; private set; }
        public NumericDeviceParameter SignalRoutingDeviceParameter { get; private set; }
        public NumericDeviceParameter RawValueDeviceParameter { get; private set; }
        public NumericDeviceParameter FactorNumeratorDeviceParameter { get; private set; }
        public NumericDeviceParameter FactorDenominatorDeviceParameter { get; private set; }
        public NumericDeviceParameter OffsetDeviceParameter { get; private set; }
    }
}
