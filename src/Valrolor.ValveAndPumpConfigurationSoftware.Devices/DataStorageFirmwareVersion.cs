using telrotia.DataStorage;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
	{
	/// <summary>
	/// Storage record for one firmware version's XML, keyed by Name.
	/// </summary>
	public class DataStorageFirmwareVersion:IGenericObject
		{
		#region IGenericObject Members

		/// <summary>
		/// Name is the storage key, so two records with the same Name replace each other.
		/// </summary>
		string IGenericObject.GenericObjectId => Name;

		#endregion

		#region Public Properties

		public string Name { get; set; }

		/// <summary>
		/// The firmware XML string for the given firmware version.
		/// </summary>
		public string FirmwareXml { get; set; }

		/// <summary>
		/// Whether the firmware XML was read from the physical device or not.
		/// </summary>
		public bool HasBeenReadFromPhysicalDevice { get; set; }

		#endregion
		}
	}
