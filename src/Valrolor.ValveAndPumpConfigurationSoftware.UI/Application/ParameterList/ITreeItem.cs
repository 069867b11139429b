using System.ComponentModel;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
	/// <summary>
	/// Base interface of all types used in the parameter tree view.
	/// </summary>
	public interface ITreeItem : INotifyPropertyChanged
	{
		#region Properties

		/// <summary>
		/// Gets or sets the tree level of the control.
		/// </summary>
		int TreeLevel { get; set; }

		/// <summary>
		/// Gets or sets the index of the tree index.
		/// </summary>
		int TreeIndex { get; set; }

		/// <summary>
		/// Gets an unique identifier.
		/// </summary>
		string UniqueId { get; }

		/// <summary>
		/// Gets the firmware index of an parameter.
		/// </summary>
		int FirmwareXmlIndex { get; }

		/// <summary>
		/// Gets the object code of an parameter.
		/// </summary>
		string ObjectCode { get; }

		/// <summary>
		/// Gets the can open address of an parameter.
		/// </summary>
		string CanOpenAddressString { get; }

		/// <summary>
		/// Gets the PROFIBUS address of an parameter.
		/// </summary>
		string ProfibusAddressString { get; }

		/// <summary>
		/// Gets the Sercos address of an parameter.
		/// </summary>
		string SercosAddressString { get; }

		/// <summary>
		/// Gets the Sercos attribute of an parameter.
		/// </summary>
		string SercosAttrString { get; }

		/// <summary>
		/// Gets the Sercos protocols of an parameter.
		/// </summary>
		string SercosProtocolsString { get; }

		/// <summary>
		/// Gets the name of an parameter.
		/// </summary>
		string ShortName { get; }

		/// <summary>
		/// Gets the data type of an parameter.
		/// </summary>
		string DataType { get; }

		/// <summary>
		/// Gets the full name of an parameter.
		/// </summary>
		string ParameterName { get; }

		/// <summary>
		/// Gets the unit of an parameter.
		/// </summary>
		string Unit { get; }

		/// <summary>
		/// Gets the localized description of an parameter.
		/// </summary>
		LocalizedString? LocalizedDescription { get; }

		/// <summary>
		/// Gets the block id of an parameter.
		/// </summary>
		string Blk { get;  }

		/// <summary>
		/// Gets the default value of an parameter.
		/// </summary>
		string Def { get; }

		/// <summary>
		/// Gets the description of an parameter.
		/// </summary>
		string Dsc { get; }

		/// <summary>
		/// Gets the comment of an parameter.
		/// </summary>
		string Cmt { get; }

		/// <summary>
		/// Gets the access type of an parameter.
		/// </summary>
		string AccessType { get; }

		/// <summary>
		/// Gets the PDO mapping of an parameter.
		/// </summary>
		string PdoMapping { get; }

		/// <summary>
		/// Gets the can open address (used for sorting).
		/// </summary>
		string CanOpenAddressSort { get; }

		/// <summary>
		/// Gets the index address (used for sorting).
		/// </summary>
		string CanOpenIndexSort { get; }

		/// <summary>
		/// Gets the PROFIBUS address (used for sorting).
		/// </summary>
		string ProfibusAddressSort { get; }

		/// <summary>
		/// Gets the PROFIBUS slot (used for sorting).
		/// </summary>
		string ProfibusSlotSort { get; }

		/// <summary>
		/// Gets the Sercos address (used for sorting).
		/// </summary>
		string SercosAddressSort { get; }

		/// <summary>
		/// Gets the firmware index of an parameter (used for sorting).
		/// </summary>
		string FirmwareXmlIndexSort { get; }

		/// <summary>
		/// Gets the object code of an parameter (used for sorting).
		/// </summary>
		string ObjectCodeSort { get; }

		/// <summary>
		/// Gets the short name of an parameter in a sortable foramt (used for sorting).
		/// </summary>
		string ShortNameSort { get; }

		/// <summary>
		/// Gets the name of an parameter in a sortable format (used for sorting).
		/// </summary>
		string ParameterNameSort { get; }

		/// <summary>
		/// Gets the device parameter of an parameter.
		/// </summary>
		IDeviceParameter DeviceParameter { get; }

		/// <summary>
		/// Gets or sets the parameter list view model. 
		/// </summary>
		ParameterListViewModel ViewModel { get; set; }

		#endregion
	}
}
