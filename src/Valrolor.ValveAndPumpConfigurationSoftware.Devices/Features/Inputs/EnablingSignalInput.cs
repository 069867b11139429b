/*
 * Models the enabling signal input and the parameters that configure it. Which parameters it looks
 * up depends on the hardware generation, and some lookups try a second name when the first is
 * missing. The constructor subscribes to those parameters and to the access-level monitor. It then
 * raises PropertyChanged for the derived properties, such as the signal bit, the AND-gate
 * selection and the readability flags, so bound views refresh without polling.
 */
using Valrolor.Common;
using System.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
	public class EnablingSignalInput : Input
	{
		public EnablingSignalInput(IDeviceModel deviceModel,
			NumericDeviceParameter valueDeviceParameter,
			ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
		{
			ValueDeviceParameter = valueDeviceParameter;

			// Div hardware uses sfwenasig, while other generations try vlvenamod and then
			// enasigmod. As a result, at most one of SfwenasigDeviceParameter and
			// VlvenamodDeviceParameter is set.
			if (deviceModel.DeviceShell.DeviceConfigurationShell.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
			{
				SfwenasigDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("sfwenasig") as NumericDeviceParameter;
			}
			else
			{
				// VLVENAMOD does not exist on PCS80V hydraulic device assembly and PVS
				VlvenamodDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("vlvenamod") as NumericDeviceParameter ??
					// enasigmod does not exist on PCS80J hydraulic device assembly (Split) 
					deviceModel.DeviceShell.DeviceParameterList.Find("enasigmod") as NumericDeviceParameter;
			}

			C43293optDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("C43293opt") as IntegerDeviceParameter;
			EnableSignalSwitchDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("enasigpar") as IntegerDeviceParameter;
			// The indexed name is tried first and the plain name is the fallback, so both naming
			// schemes work.
			EnableInputSwitch1DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("enainppar[0]") as IntegerDeviceParameter ??
				deviceModel.DeviceShell.DeviceParameterList.Find("enainppar") as IntegerDeviceParameter;
			// The second switch falls back to a differently named parameter, not to an unindexed
			// "enainppar".
			EnableInputSwitch2DeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("enainppar[1]") as IntegerDeviceParameter ??
				deviceModel.DeviceShell.DeviceParameterList.Find("enainp2par") as IntegerDeviceParameter;

			AddInputConsumer(this);

			// The resource manager and keys come from the caller, so one class serves several
			// enabling inputs.
			LocalizedName = new LocalizedString(() => resourceManager.GetString(nameResourceKey));
			LocalizedDescription = new LocalizedString(() => resourceManager.GetString(descriptionResourceKey));
			// The type text mirrors the name, unlike DigitalInput, which uses its description.
			LocalizedType = new LocalizedString(() => LocalizedName.ToString());

			// Both derived properties are computed from Value, so both are announced whenever
			// Value changes.
			if (!(ValueDeviceParameter is null))
				ValueDeviceParameter.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
					{
						OnPropertyChanged<EnablingSignalInput>(x => x.EnablingSignalValue);
						OnPropertyChanged<EnablingSignalInput>(x => x.IsEnablingSignalActive);
					}
				};

			// Handles only Value changes; IsReadable changes on the same parameter go to the next
			// handler.
			if (!(EnableSignalSwitchDeviceParameter is null))
				EnableSignalSwitchDeviceParameter.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
						OnPropertyChanged<EnablingSignalInput>(x => x.IsAndGateSelected);
				};

			if (!(EnableSignalSwitchDeviceParameter is null))
				EnableSignalSwitchDeviceParameter.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(DeviceParameter.IsReadable))
						OnPropertyChanged<EnablingSignalInput>(x => x.EnableSignalSwitchDeviceParameterIsReadable);
				};

			if (!(EnableInputSwitch1DeviceParameter is null))
				EnableInputSwitch1DeviceParameter.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(DeviceParameter.IsReadable))
						OnPropertyChanged<EnablingSignalInput>(x => x.EnableInputSwitch1DeviceParameterIsReadable);
				};

			if (!(EnableInputSwitch2DeviceParameter is null))
				EnableInputSwitch2DeviceParameter.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(DeviceParameter.IsReadable))
						OnPropertyChanged<EnablingSignalInput>(x => x.EnableInputSwitch2DeviceParameterIsReadable);
				};

			// needed, because the device parameters will change to operable when switching from user to engineer
			if (!(deviceModel?.AccessLevelMonitor is null))
				deviceModel.AccessLevelMonitor.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(AccessLevelMonitor.CurrentAccessLevel))
					{
						OnPropertyChanged(nameof(EnableSignalSwitchDeviceParameter));
						OnPropertyChanged(nameof(EnableInputSwitch1DeviceParameter));
						OnPropertyChanged(nameof(EnableInputSwitch2DeviceParameter));
					}
				};
		}

		public LocalizedString LocalizedName { get; private set; }

		public LocalizedString LocalizedDescription { get; private set; }

		public LocalizedString LocalizedType { get; private set; }

		/// <summary>
		/// Returns only bit 0 of the value. A value of 5 (binary 101) gives 1, 4 gives 0, and a
		/// parameter that is not an integer parameter gives null.
		/// </summary>
		public long? EnablingSignalValue
		{
			get
			{
				if (ValueDeviceParameter is IntegerDeviceParameter integerValueDeviceParameter)
					return integerValueDeviceParameter.Value & 0x01;
				return null;
			}
		}

		public bool IsEnablingSignalActive
		{
			// A null value is not equal to 1, so an unreadable or non-integer parameter counts as
			// inactive.
			get { return (1 == EnablingSignalValue); }
		}

		public NumericDeviceParameter SfwenasigDeviceParameter { get; private set; }

		/// <summary>
		/// Each readability helper returns false when its parameter was not found.
		/// </summary>
		public bool SfwenasigDeviceParameterIsReadable
		{
			get { return SfwenasigDeviceParameter?.IsReadable ?? false; }
		}

		// VLVENAMOD does not exist on PCS80V hydraulic device assembly and PVS
		public NumericDeviceParameter VlvenamodDeviceParameter { get; private set; }

		public bool VlvenamodDeviceParameterIsReadable
		{
			get { return VlvenamodDeviceParameter?.IsReadable ?? false; }
		}

		// A43293opt (No Cap Button Option) does not exist on PCS80J hydraulic device assembly (division version)
		public IntegerDeviceParameter C43293optDeviceParameter { get; private set; }

		public bool C43293optDeviceParameterIsReadable
		{
			get { return C43293optDeviceParameter?.IsReadable ?? false; }
		}

		// enainppar does not exist on DIV hydraulic device assembly
		public NumericDeviceParameter EnableInputSwitch1DeviceParameter { get; private set; }

		public bool EnableInputSwitch1DeviceParameterIsReadable
		{
			get { return EnableInputSwitch1DeviceParameter?.IsReadable ?? false; }
		}

		// enainp2par does not exist on DIV hydraulic device assembly
		public NumericDeviceParameter EnableInputSwitch2DeviceParameter { get; private set; }

		public bool EnableInputSwitch2DeviceParameterIsReadable
		{
			get { return EnableInputSwitch2DeviceParameter?.IsReadable ?? false; }
		}

		// enasigpar does not exist on DIV hydraulic device assembly
		public NumericDeviceParameter EnableSignalSwitchDeviceParameter { get; private set; }

		public bool EnableSignalSwitchDeviceParameterIsReadable
		{
			get { return EnableSignalSwitchDeviceParameter?.IsReadable ?? false; }
		}

		public bool IsAndGateSelected
		{
			// A missing switch parameter gives null, which never equals the constant, so the
			// result is false.
			get { return /* sensor-AND-gate*/ 1582301448 == EnableSignalSwitchDeviceParameter?.NumericValue; }
		}
	}
}
