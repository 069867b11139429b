/*
 * Builds the list of field-bus inputs that CANopen PDO mapping parameters point to, and keeps it
 * in step with those parameters. The constructor walks the parameter indices from startIndex to
 * endIndex. Subindex 0 of each index holds a count, and subindices 1 onward hold mapping entries.
 * It subscribes to each parameter it finds and then builds the list once. Every later Value change
 * starts updateList on a new thread. That method resolves the active mapping entries into numeric
 * parameters, replaces Items only when the set of parameters differs, and passes dropped
 * parameters to a registered AdditionalInputs.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
	public class CanOpenPdoInputs : NotifyPropertyChangedItem
	{
		private readonly IDeviceModel _deviceModel;
		private IDataCollection<FieldBusInput> _items;

		public CanOpenPdoInputs(IDeviceModel deviceModel)
			: this(deviceModel, 0x1600, 0x17FF)
		{

		}

		public CanOpenPdoInputs(IDeviceModel deviceModel, ushort startIndex, ushort endIndex)
		{
			_deviceModel = deviceModel;

			// Collect all deviceparameter
			for (ushort i = startIndex; i <= endIndex; i++)
			{
				// read saved count
				IntegerDeviceParameter countDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find(i, 0) as IntegerDeviceParameter;
				// The scan stops at the first index with no integer count parameter, so later
				// indices are never looked at, even if they exist.
				if (countDeviceParameter is null)
					break;

				// update inputs if value is changed
				countDeviceParameter.PropertyChanged += (s, a) =>
				{
					if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
						updateListInBackground();
				};
				// Instance field initializers run before the constructor body, so _deviceParameter
				// already exists here even though it is declared further down.
				_deviceParameter.Add(countDeviceParameter, new List<IntegerDeviceParameter>());

				// read saved mappings
				for (byte j = 0x01; j <= 0x40; j++)
				{
					IntegerDeviceParameter mappingDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find(i, j) as IntegerDeviceParameter;
					if (mappingDeviceParameter is null)
						break;
					// update inputs if value is changed
					mappingDeviceParameter.PropertyChanged += (s, a) =>
					{
						if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
							updateListInBackground();
					};
					_deviceParameter[countDeviceParameter].Add(mappingDeviceParameter);
				}
			}

			// The first build runs synchronously, so Items is filled when the constructor returns.
			updateList();
		}

		private readonly Dictionary<IntegerDeviceParameter, List<IntegerDeviceParameter>> _deviceParameter = new Dictionary<IntegerDeviceParameter, List<IntegerDeviceParameter>>();

		public IDataCollection<FieldBusInput> Items
		{
			// The collection is created on first access; updateList also uses it as its lock
			// object.
			get { return _items ?? (_items = CollectionFactory.Create<FieldBusInput>()); }
		}

		private AdditionalInputs AdditionalInputs { get; set; }

		/// <summary>
		/// Only rebuilds after this call pass removed parameters on; the constructor's first build
		/// runs before any registration.
		/// </summary>
		public void Register(AdditionalInputs additionalInputs)
		{
			AdditionalInputs = additionalInputs;
		}

		private void updateListInBackground()
		{
			// Each change event starts its own thread; the lock in updateList makes these rebuilds
			// run one at a time.
			Thread thread = new Thread(() =>
			{
				updateList();
			});
			thread.Start();
		}

		private void updateList()
		{
			lock (Items.SyncRoot)
			{
				// creates a temporary SortedList with the new list of FieldBusInputs
				SortedList<string, FieldBusInput> sortedList = new SortedList<string, FieldBusInput>();
				foreach (KeyValuePair<IntegerDeviceParameter, List<IntegerDeviceParameter>> pair in _deviceParameter)
				{
					// Only the first Value entries count, capped by how many mapping parameters
					// were found. For example, a count of 3 with 5 mappings uses entries 0 to 2,
					// while a count of 0 or less uses none.
					for (int j = 0; j < Math.Min(pair.Key.Value, pair.Value.Count); ++j)
					{
						if (DeviceParameter.CalcReferencedParameter(pair.Value[j].Value, _deviceModel.DeviceShell) is NumericDeviceParameter numericDeviceParameter)
						{
							// Index 0x6041 with subindex 0x02 gives the key "604102". The
							// SortedList therefore orders inputs by address, and a repeated
							// address keeps only its first mapping.
							string key = string.Format(CultureInfo.InvariantCulture, "{0:X4}", numericDeviceParameter.CanOpenAddress.Index) +
								string.Format(CultureInfo.InvariantCulture, "{0:X2}", numericDeviceParameter.CanOpenAddress.SubIndex);
							if (!sortedList.ContainsKey(key))
								sortedList.Add(key, new FieldBusInput(FieldBusInputType.CanOpenPdo, numericDeviceParameter));
						}
					}
				}

				// check if the list has changed
				bool isDifferent = false;
				foreach (KeyValuePair<string, FieldBusInput> pair in sortedList)
				{
					// Compares by ValueDeviceParameter with ==, not by key, so a new parameter
					// counts as a change.
					if (!Items.Any(x => x.ValueDeviceParameter == pair.Value.ValueDeviceParameter))
					{
						isDifferent = true;
						break;
					}
				}

				List<DeviceParameter> removedList = new List<DeviceParameter>();
				// also check if the old list contains an element that is not in the new list
				foreach (FieldBusInput fieldBusInput in Items)
				{
					bool fieldBusInputFound = false;
					foreach (KeyValuePair<string, FieldBusInput> pair in sortedList)
					{
						if (fieldBusInput.ValueDeviceParameter == pair.Value.ValueDeviceParameter)
						{
							fieldBusInputFound = true;
							break;
						}
					}
					if (!fieldBusInputFound)
						removedList.Add(fieldBusInput.ValueDeviceParameter);
				}

				// if the list has really changed, the old list is replaced with the new one
				if (isDifferent || removedList.Any())
				{
					// The whole collection is replaced in sorted order, not patched entry by
					// entry.
					Items.Reset(sortedList.Values);
					// update registered AdditionalInput
					if (!(AdditionalInputs is null))
					{
						// The removed parameters are added on another thread, so this call does
						// not wait for AdditionalInputs.
						Thread thread = new Thread(() =>
						{
							removedList.ForEach(x => AdditionalInputs.Add(x));
						});
						thread.Start();
					}
				}
			}
		}
	}
}
