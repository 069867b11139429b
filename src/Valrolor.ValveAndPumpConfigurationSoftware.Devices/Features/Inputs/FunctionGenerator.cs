/*
 * Represents a function-generator input. The caller supplies its value parameter, and its seven
 * setting parameters are looked up by key in the device shell's parameter list. Each parameter
 * that is found goes into the base class's monitor list, so the input's whole state is watched
 * together. The description and type texts are set up for display.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public class FunctionGenerator : Input
    {
        public FunctionGenerator(IDeviceModel deviceModel, NumericDeviceParameter valueDeviceParameter)
        {
            ValueDeviceParameter = valueDeviceParameter;

            // Each lookup uses as, so a key that is missing or not a NumericDeviceParameter leaves
            // its property null; callers must check these properties before use.
            TypeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fcntyp") as NumericDeviceParameter;
            MagnitudeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fcnmag") as NumericDeviceParameter;
            OffsetDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fcnofs") as NumericDeviceParameter;
            FrequencyTypeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fcntim") as NumericDeviceParameter;
            FrequencyPrefixDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fcnprf") as NumericDeviceParameter;
            SignDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fcnsgn") as NumericDeviceParameter;
            OutputValueDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("fcndem") as NumericDeviceParameter;

            // Add to parameter monitor list; missing parameters and repeats are skipped there.
            AddToDeviceParameterMonitorList(ValueDeviceParameter);
            AddToDeviceParameterMonitorList(TypeDeviceParameter);
            AddToDeviceParameterMonitorList(MagnitudeDeviceParameter);
            AddToDeviceParameterMonitorList(OffsetDeviceParameter);
            AddToDeviceParameterMonitorList(FrequencyTypeDeviceParameter);
            AddToDeviceParameterMonitorList(FrequencyPrefixDeviceParameter);
            AddToDeviceParameterMonitorList(SignDeviceParameter);
            AddToDeviceParameterMonitorList(OutputValueDeviceParameter);

            // The description is read from resources through a lambda rather than stored as fixed
            // text.
            LocalizedDescription = new LocalizedString(() => Properties.Resources.FunctionGeneratorDescription);
            // The type text is produced by reading the description, so both show the same resource
            // string.
            LocalizedType = new LocalizedString(() => LocalizedDescription.ToString());
        }

        /// <summary>
        /// Set only in the constructor; any of these may be null when the device lacks the key.
        /// </summary>
        public NumericDeviceParameter TypeDeviceParameter { get; private set; }
        public NumericDeviceParameter MagnitudeDeviceParameter { get; private set; }
        public NumericDeviceParameter OffsetDeviceParameter { get; private set; }
        public NumericDeviceParameter FrequencyTypeDeviceParameter { get; private set; }
        public NumericDeviceParameter FrequencyPrefixDeviceParameter { get; private set; }
        public NumericDeviceParameter SignDeviceParameter { get; private set; }
        public NumericDeviceParameter OutputValueDeviceParameter { get; private set; }

        public LocalizedString LocalizedDescription { get; private set; }
        public LocalizedString LocalizedType { get; private set; }
    }
}
