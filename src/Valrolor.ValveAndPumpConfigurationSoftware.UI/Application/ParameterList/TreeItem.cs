/*
 * Wraps one device parameter and its optional CANopen, Profibus and Sercos addresses as a row of
 * the parameter list, exposing display strings and string sort keys for each column. The
 * constructor subscribes to the parameter's change events, and Dispose removes that subscription,
 * so each item should be disposed when it leaves the list. Readability or writability changes are
 * forwarded to the assigned view model, so ViewModel must be set for them to refresh the list. A
 * missing address yields null or empty display text and an all-zero sort key.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
	public class TreeItem : NotifyPropertyChangedItem, ITreeItem
	{
		private int _treeIndex;
		private bool disposedValue;

		public TreeItem(DeviceParameter deviceParameter, CanOpenAddress canOpenAddress, ProfibusAddress profibusAddress, SercosAddress sercosAddress)
		{
			if (deviceParameter == null)
			{
				throw new ArgumentNullException("deviceParameter");
			}
			DeviceParameter = deviceParameter;
			if (DeviceParameter != null)
			{
				DeviceParameter.PropertyChanged += OnDeviceParameterPropertyChanged;
			}
			CanOpenAddress = canOpenAddress;
			ProfibusAddress = profibusAddress;
			SercosAddress = sercosAddress;
		}

		public int TreeLevel { get; set; }

		public int TreeIndex
		{
			get
			{
				return _treeIndex;
			}
			set
			{
				if (value != _treeIndex)
				{
					_treeIndex = value;
					// Change is raised only when the value really differs, so repeated renumbering
					// with the same index causes no UI updates.
					OnPropertyChanged<TreeItem>(x => x.TreeIndex);
				}
			}
		}

		public string UniqueId
		{
			get
			{
				return DeviceParameter.InternalName;
			}
		}

		public int FirmwareXmlIndex
		{
			get
			{
				if (DeviceParameter == null)
				{
					return 0;
				}

				return DeviceParameter.FirmwareXmlIndex;
			}
		}

		public string ObjectCode
		{
			get
			{
				// The first child of an array with CANopen subindex 0 has no meaningful code of
				// its own, so it borrows the code of the first other child in the list, or "" when
				// that child has none. This check uses the parameter's own CANopen address, not
				// the address passed to the constructor.
				if (DeviceParameter.ParentArrayDeviceParameter != null)
				{
					if ((DeviceParameter.CanOpenAddress?.SubIndex) == 0 && DeviceParameter == DeviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.FirstOrDefault())
					{
						return DeviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.Where(x => (x != DeviceParameter)).OfType<DeviceParameter>().Select(x => x.CanOpenAddress?.ObjectCode).FirstOrDefault() ?? "";
					}
				}

				if (CanOpenAddress == null)
				{
					return "";
				}

				return CanOpenAddress.ObjectCode ?? "";
			}
		}

		public string CanOpenAddressString
		{
			get
			{
				if (CanOpenAddress == null)
				{
					return null;
				}

				return CanOpenAddress.ToString();
			}
		}

		public string ProfibusAddressString
		{
			get
			{
				if (ProfibusAddress == null)
				{
					return null;
				}

				return ProfibusAddress.ToString();
			}
		}

		public string SercosAddressString
		{
			get
			{
				if (SercosAddress == null)
				{
					return null;
				}

				return SercosAddress.ToString();
			}
		}

		public string SercosAttrString
		{
			get
			{
				if (SercosAddress == null)
				{
					return null;
				}

				return SercosAddress.Attr;
			}
		}

		public string SercosProtocolsString
		{
			get
			{
				if (SercosAddress == null)
				{
					return null;
				}

				return SercosAddress.Protocols;
			}
		}

		public string ShortName
		{
			get
			{
				return DeviceParameter.InternalName;
			}
		}

		public string DataType
		{
			get
			{
				return DeviceParameter.DataTypeString;
			}
		}

		public string ParameterName
		{
			get
			{
				return DeviceParameter.ParameterName;
			}
		}

		public string Unit
		{
			get
			{
				// Only integer and double parameters carry a unit; every other parameter type
				// shows an empty string.
				if ((DeviceParameter) is IntegerDeviceParameter)
				{
					return (DeviceParameter as IntegerDeviceParameter).Unit;
				}
				else if ((DeviceParameter) is DoubleDeviceParameter)
				{
					return (DeviceParameter as DoubleDeviceParameter).Unit;
				}

				return "";
			}
		}

		public LocalizedString? LocalizedDescription
		{
			get
			{
				return DeviceParameter.LocalizedDescription;
			}
		}

		public string Blk
		{
			get
			{
				// Returns null when the attribute is absent rather than throwing on a missing key;
				// Def and Cmt follow the same rule.
				return DeviceParameter.Attributes.ContainsKey("blk") ? DeviceParameter.Attributes["blk"] : null;
			}
		}

		public string Def
		{
			get
			{
				return DeviceParameter.Attributes.ContainsKey("def") ? DeviceParameter.Attributes["def"] : null;
			}
		}

		public string Dsc
		{
			get
			{
				return DeviceParameter.Description;
			}
		}

		public string Cmt
		{
			get
			{
				return DeviceParameter.Attributes.ContainsKey("cmt") ? DeviceParameter.Attributes["cmt"] : null;
			}
		}

		public string AccessType
		{
			get
			{
				// A parameter that is neither readable nor writable gets null instead of an access
				// code.
				if (DeviceParameter.IsReadable && DeviceParameter.IsWritable)
				{
					return "RW";
				}
				else if(DeviceParameter.IsReadable && !DeviceParameter.IsWritable)
				{
					return "RO";
				}
				else if (!DeviceParameter.IsReadable && DeviceParameter.IsWritable)
				{
					return "WO";
				}

				return null;
			}
		}

		public string PdoMapping
		{
			get
			{
				if (CanOpenAddress != null)
				{
					return CanOpenAddress.Protocols;
				}

				return "";
			}
		}

		public string CanOpenAddressSort
		{
			get
			{
				if (CanOpenAddress == null)
				{
					return "00000000_0000";
				}
			
				// Zero padding makes text order match numeric order, e.g. index 4120 and subindex
				// 2 give "00004120_0002", which sorts before "00004121_0000".
				return string.Format("{0:D8}_{1:D4}", CanOpenAddress.Index, CanOpenAddress.SubIndex);
			}
		}

		public string CanOpenIndexSort
		{
			get
			{
				if (CanOpenAddress == null)
				{
					return "00000000";
				}
				return string.Format("{0:D8}", CanOpenAddress.Index);
			}
		}

		public string ProfibusAddressSort
		{
			get
			{
				if (ProfibusAddress == null)
				{
					return "00000000_0000";
				}
				return string.Format("{0:D8}_{1:D4}", ProfibusAddress.Slot, ProfibusAddress.Index);
			}
		}

		public string ProfibusSlotSort
		{
			get
			{
				if (ProfibusAddress == null)
				{
					return "00000000";
				}
				return string.Format("{0:D8}", ProfibusAddress.Slot);
			}
		}

		public string SercosAddressSort
		{
			get
			{
				if (SercosAddress == null)
				{
					return "";
				}

				// The Idn is formatted without padding, and an item without a Sercos address gets
				// an empty key.
				return string.Format("{0}", SercosAddress.Idn);
			}
		}

		public string FirmwareXmlIndexSort
		{
			get
			{
				if (DeviceParameter == null)
				{
					return "00000000";
				}
				return string.Format("{0:D8}", DeviceParameter.FirmwareXmlIndex);
			}
		}

		public string ObjectCodeSort
		{
			get
			{
				// Ranks TYP 1, VAR 2, ARR 3, REC 4 and any other code 0, compared without regard
				// to case, then appends the padded firmware index, e.g. VAR with index 17 gives
				// "200000017".
				int objectCodeSort = 0;
				switch (ObjectCode.ToUpperInvariant())
				{
					case "TYP":
						objectCodeSort = 1;
						break;
					case "VAR":
						objectCodeSort = 2;
						break;
					case "ARR":
						objectCodeSort = 3;
						break;
					case "REC":
						objectCodeSort = 4;
						break;
					default:
						break;
				}

				if (DeviceParameter == null)
				{
					return "00000000";
				}
				return string.Format("{0}{1:D8}", objectCodeSort, DeviceParameter.FirmwareXmlIndex);
			}
		}

		public string ShortNameSort
		{
			get
			{
				// Turns each "[digits" into an eight-digit placeholder and fills every placeholder
				// with the first number found, e.g. "abc[3]" becomes "abc[00000003]", so "abc[10]"
				// sorts after "abc[9]". A name without a bracketed number is returned unchanged.
				string fString = Regex.Replace(ShortName, @"(\[\d+)", "[{0:D8}", RegexOptions.None);
				string index = new Regex(@"(\[\d+)", RegexOptions.None).Match(ShortName).Value.Replace("[", "");
				return (index == "") ? ShortName : string.Format(fString, int.Parse(index));
			}
		}

		public string ParameterNameSort
		{
			get
			{
				return ParameterName;
			}
		}

		public DeviceParameter DeviceParameter { get; private set; }

		public ParameterListViewModel ViewModel { get; set; }

		internal CanOpenAddress CanOpenAddress { get; private set; } 

		internal ProfibusAddress ProfibusAddress { get; private set; }

		internal SercosAddress SercosAddress { get; private set; }

		private void OnDeviceParameterPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only these two properties matter here because AccessType is derived from them; the
			// notification is dropped while no view model is assigned.
			if (args.PropertyName == "IsReadable" || args.PropertyName == "IsWritable")
			{
				if (ViewModel != null)
				{
					this.ViewModel.UpdateRequired();
				}
			}
		}

		IDeviceParameter ITreeItem.DeviceParameter
		{
			get
			{
				return DeviceParameter;
			}
		}

		/// <summary>
		/// disposedValue makes repeated calls harmless, so the handler is removed at most once. A
		/// call with disposing false only marks the item as disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					DeviceParameter.PropertyChanged -= OnDeviceParameterPropertyChanged;
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
