/*
 * Describes a digital input through its value parameter plus a fixed set of related setup and
 * status parameters, which the constructor looks up by name in the device's parameter list. These
 * cover sensor supply, incremental encoder referencing and Z-pulse handling, SSI encoder settings,
 * and SSI error counting and fault reaction. Any lookup that finds nothing, or finds a parameter
 * that is not numeric, leaves its property null, so callers must check each one.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
	public class DigitalInput : Input
	{
		public DigitalInput(IDeviceModel deviceModel, NumericDeviceParameter valueDeviceParameter)
		{
			ValueDeviceParameter = valueDeviceParameter;

			// Each lookup uses `as`, so a missing name and a parameter of the wrong type both give
			// null without throwing.
			ValueSetDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("encrawset") as NumericDeviceParameter;
			SensorSupplyEnableDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("snssup") as NumericDeviceParameter;
			IncrementalEncoderReferencingVelocityDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("refvel") as NumericDeviceParameter;
			IncrementalEncoderZPulseMaximalPressureDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("reffrc") as NumericDeviceParameter;
			IncrementalEncoderZPulseMaximalSearchLengthDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("refstp") as NumericDeviceParameter;
			IncrementalEncoderZPulseTriggerDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("zplstrg") as NumericDeviceParameter;
			IncrementalEncoderZPulseDetectedDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("zplsdet") as NumericDeviceParameter;
			IncrementalEncoderZPulseClearDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("zplsclr") as NumericDeviceParameter;
			IncrementalEncoderZPulseEnableDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("zplsena") as NumericDeviceParameter;
			IncrementalEncoderZPulseSetDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("zplsset") as NumericDeviceParameter;
			SsiEncoderMasterSlaveDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("drvtrdmstslv") as NumericDeviceParameter;
			SsiEncoderBitRateDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("drvtrdbdr") as NumericDeviceParameter;
			SsiErrorCounterDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ssierrcnt") as NumericDeviceParameter;
			// The name includes an element index in brackets and is looked up exactly as written.
			SsiErrorFaultReactionDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("faurea[44]") as NumericDeviceParameter;

			// Each localized text is given as a delegate, not as a fixed string.
			LocalizedName = new LocalizedString(() => Resources.DigitalInputName);
			LocalizedDescription = new LocalizedString(() => Resources.DigitalInputDescription);
			// The type text reuses the description, whereas EnablingSignalInput builds its type
			// from the name.
			LocalizedType = new LocalizedString(() => LocalizedDescription.ToString());
		}

		/// <summary>
		/// Every parameter property is set only in the constructor and is never reassigned.
		/// </summary>
		public NumericDeviceParameter ValueSetDeviceParameter { get; private set; }

		public NumericDeviceParameter SensorSupplyEnableDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderReferencingVelocityDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderZPulseMaximalPressureDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderZPulseMaximalSearchLengthDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderZPulseTriggerDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderZPulseDetectedDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderZPulseClearDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderZPulseEnableDeviceParameter { get; private set; }

		public NumericDeviceParameter IncrementalEncoderZPulseSetDeviceParameter { get; private set; }

		/// <summary>
		/// Null on devices whose list has no entry of this name.
		/// </summary>
		public NumericDeviceParameter SsiEncoderMasterSlaveDeviceParameter { get; private set; }

		public NumericDeviceParameter SsiEncoderBitRateDeviceParameter { get; private set; }

		public NumericDeviceParameter SsiErrorCounterDeviceParameter { get; private set; }

		public NumericDeviceParameter SsiErrorFaultReactionDeviceParameter { get; private set; }

		/// <summary>
		/// Set once in the constructor from the input's resources.
		/// </summary>
		public LocalizedString LocalizedName { get; private set; }

		public LocalizedString LocalizedDescription { get; private set; }

		public LocalizedString LocalizedType { get; private set; }
	}
}
