/*
 * An analog output that, beyond what AnalogOutput takes, resolves companion scaling, offset,
 * output and limit parameters from the device's parameter list. Each companion is found by the
 * first three characters of the value parameter's internal name plus a fixed suffix. For example,
 * for a value parameter named "da0val", as ExternalOutputs passes, the lookups are "da0ref[0]",
 * "da0sca[1]", "da0ofs", "da0limupp" and so on.
 */
using System.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public class MainboardOutput : AnalogOutput
    {
        public NumericDeviceParameter CustomerSlopeNumeratorDeviceParameter { get; private set; }
        public NumericDeviceParameter CustomerSlopeDenominatorDeviceParameter { get; private set; }
        public NumericDeviceParameter CustomerOffsetDeviceParameter { get; private set; }
        public NumericDeviceParameter ManufacturerSlopeNumeratorDeviceParameter { get; private set; }
        public NumericDeviceParameter ManufacturerSlopeDenominatorDeviceParameter { get; private set; }
        public NumericDeviceParameter ManufacturerOffsetDeviceParameter { get; private set; }
        public NumericDeviceParameter OutputValueDeviceParameter { get; private set; }
        public NumericDeviceParameter OutputValueRawDeviceParameter { get; private set; }
        public NumericDeviceParameter LimitUpperDeviceParameter { get; private set; }
        public NumericDeviceParameter LimitLowerDeviceParameter { get; private set; }

        public MainboardOutput(IHydraulicDeviceModel deviceModel, NumericDeviceParameter valueDeviceParameter, NumericDeviceParameter typeDeviceParameter, IntegerDeviceParameter referenceDeviceParameter,
            ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
           : base(deviceModel, valueDeviceParameter, typeDeviceParameter, referenceDeviceParameter, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            // With no value parameter the base constructor has still run, but every companion
            // property stays null.
            if (valueDeviceParameter == null)
            {
                return;
            }
            // Needs an internal name of at least three characters, since Substring(0, 3) throws
            // ArgumentOutOfRangeException otherwise.
            var shortName = valueDeviceParameter.InternalName.Substring(0, 3);
            // Each lookup casts with as, so a parameter that is missing or not numeric leaves its
            // property null rather than throwing; callers must check each property before use.
            CustomerSlopeNumeratorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "ref[0]") as NumericDeviceParameter;
            CustomerSlopeDenominatorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "ref[1]") as NumericDeviceParameter;
            CustomerOffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "ref[2]") as NumericDeviceParameter;
            ManufacturerSlopeNumeratorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "sca[0]") as NumericDeviceParameter;
            ManufacturerSlopeDenominatorDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "sca[1]") as NumericDeviceParameter;
            ManufacturerOffsetDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "ofs") as NumericDeviceParameter;
            // For a value parameter whose name ends in "val", this looks up that same name again.
            OutputValueDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "val") as NumericDeviceParameter;
            OutputValueRawDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "raw") as NumericDeviceParameter;
            LimitUpperDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "limupp") as NumericDeviceParameter;
            LimitLowerDeviceParameter = valueDeviceParameter.DeviceShell.DeviceParameterList.Find(shortName + "limlow") as NumericDeviceParameter;
        }
    }
}
