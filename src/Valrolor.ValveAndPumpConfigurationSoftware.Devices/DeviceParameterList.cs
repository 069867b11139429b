/*
 * Keeps a device's plain and array parameters, gives flattened and sorted views of them, and finds
 * them by CANopen address or internal name. Add and Remove change the list under the inner
 * collection's SyncRoot, drop both cached views, and update the name cache here and in the list of
 * the parameter's device shell. CollectionChanged is raised only after the lock is released. Views
 * are rebuilt lazily on their next call. Find reads the name cache first and fills it when a name
 * matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
public class DeviceParameterList : Collection<IDeviceParameter>, IDeviceParameterList, INotifyCollectionChanged
{
	/// <summary>
	/// Flattened, sorted result of GetAll; null means it is rebuilt on the next call, and every
	/// change to Items must reset it and the GetNonChild cache.
	/// </summary>
	private IList<DeviceParameter> _allCache = null;
	private IList<DeviceParameter> _nonChildCache = null;
	private bool _raiseCollectionChangedEvent = true;

	/// <summary>
	/// Maps a lower-cased name or address string to its parameter; it is guarded by locking the
	/// dictionary itself.
	/// </summary>
	private Dictionary<string, DeviceParameter> _searchCache = new Dictionary<string, DeviceParameter>();
	private object _searchCacheLock = new object();

	public DeviceParameterList(IDeviceShell deviceShell) : base(new Collection<IDeviceParameter>())
	{
		Dispatcher = Dispatcher.CurrentDispatcher;
		DeviceShell = deviceShell;
	}

	public event NotifyCollectionChangedEventHandler CollectionChanged;

	public IDeviceShell DeviceShell { get; }

	public bool RaiseCollectionChangedEvent
	{
		get => _raiseCollectionChangedEvent;
		set
		{
			// Only a real change does anything; switching events back on raises one Reset, so
			// listeners resync after changes made while events were off.
			if (value != _raiseCollectionChangedEvent)
			{
				_raiseCollectionChangedEvent = value;
				if (value)
				{
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				}
			}
		}
	}

	private Dispatcher Dispatcher { get; }

	public void Add(IDeviceParameter deviceParameter)
	{
		if (deviceParameter == null)
		{
			return;
		}

		bool isChanged = false;

		// Null and duplicate parameters are ignored, and the event is raised after the lock so
		// handlers never run while it is held.
		lock (((ICollection)Items).SyncRoot)
		{
			if (!Items.Contains(deviceParameter))
			{
				Items.Add(deviceParameter);
				_allCache = null;
				_nonChildCache = null;
				isChanged = true;
				addToSearchCache(this, deviceParameter);
			}
		}

		if (isChanged)
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] {deviceParameter}));
		}
	}

	public void Remove(IDeviceParameter deviceParameter)
	{
		if (deviceParameter == null)
		{
			return;
		}

		bool isChanged = false;

		lock (((ICollection)Items).SyncRoot)
		{
			if (Items.Contains(deviceParameter))
			{
				Items.Remove(deviceParameter);
				_allCache = null;
				_nonChildCache = null;
				isChanged = true;
				removeFromSearchCache(this, deviceParameter);
			}
		}

		if (isChanged)
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] {deviceParameter}));
		}
	}

	public void ClearCache(IDeviceParameter deviceParameter)
	{
		_allCache = null;
		_nonChildCache = null;
		removeFromSearchCache(this, deviceParameter);
		// Besides the name key, every other key that points at this same instance is removed, such
		// as an address-form key that Find cached earlier.
		lock (_searchCache)
		{
			foreach (string key in _searchCache.Where(x => ReferenceEquals(x.Value, deviceParameter)).Select(x => x.Key).ToList())
			{
				_searchCache.Remove(key);
			}
		}
	}

	public IList<DeviceParameter> GetAll()
	{
		lock (((ICollection)Items).SyncRoot)
		{
			// Plain parameters plus all descendants of array parameters, through each child list's
			// GetAll; entries without SingleElement sort as index 0, and OrderBy keeps ties in
			// list order.
			return _allCache ?? (_allCache
				= Items.OfType<DeviceParameter>().Concat(Items.OfType<ArrayDeviceParameter>().SelectMany(x => x.ChildDeviceParameterList.GetAll())).OrderBy(x => x.SingleElement != null ? x.SingleElement.FirmwareXmlIndex : 0).ToList()
				);
		}
	}

	public IList<DeviceParameter> GetNonChild()
	{
		lock (((ICollection)Items).SyncRoot)
		{
			// An array whose first child is an IntegerDeviceParameter contributes only that first
			// child; any other array contributes all its direct children, with no recursion as in
			// GetAll.
			return _nonChildCache ?? (_nonChildCache
				= Items.OfType<DeviceParameter>()
					.Concat(Items.OfType<ArrayDeviceParameter>()
						.Where(x => !(x.ChildDeviceParameterList.FirstOrDefault() is IntegerDeviceParameter)).SelectMany(x => x.ChildDeviceParameterList.OfType<DeviceParameter>()))
					.Concat(Items.OfType<ArrayDeviceParameter>().Where(x => x.ChildDeviceParameterList.FirstOrDefault() is IntegerDeviceParameter).SelectMany(x => x.ChildDeviceParameterList.OfType<DeviceParameter>().Take(1))).OrderBy(x => x.SingleElement != null ? x.SingleElement.FirmwareXmlIndex : 0).ToList())
				;
		}
	}

	public IList<DeviceParameter> GetChild()
	{
		lock (((ICollection)Items).SyncRoot)
		{
			// Not cached. Takes the elements after the count child whose subindex is at most its
			// Value, or that have no address; with Value 2 and elements at subindices 1, 2 and 3,
			// only 1 and 2 are returned.
			return Items.OfType<ArrayDeviceParameter>().Where(x => x.ChildDeviceParameterList.FirstOrDefault() is IntegerDeviceParameter)
				.SelectMany(
					x => x.ChildDeviceParameterList.OfType<DeviceParameter>().Skip(1).Where(y => y.CanOpenAddress == null || y.CanOpenAddress.SubIndex <= x.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().First().Value))
				.OrderBy(x => x.SingleElement != null ? x.SingleElement.FirmwareXmlIndex : 0)
				.ToList();
		}
	}

	public DeviceParameter Find(ushort index, byte subIndex)
	{
		// Linear search over GetAll, so the first match in firmware order wins.
		return GetAll().FirstOrDefault(x => x.CanOpenAddress != null && (x.CanOpenAddress.Index == index && x.CanOpenAddress.SubIndex == subIndex));
	}

	public DeviceParameter Find(string searchString)
	{
		if (string.IsNullOrEmpty(searchString))
		{
			return null;
		}

		lock (_searchCache)
		{
			// Keys are lower-cased, so cache hits ignore case; this lookup uses the string before
			// any 0x prefix is stripped.
			if (_searchCache.TryGetValue(searchString.ToLowerInvariant(), out DeviceParameter cached))
			{
				return cached;
			}
		}

		ushort index = 0;
		byte subIndex = 0;

		// IIII#SS form with an optional 0x prefix: exactly four hex digits, '#', then two hex
		// digits; any other string containing '#' returns null without a name search.
		if (searchString.Contains('#'))
		{
			if (searchString.ToLower().StartsWith("0x"))
			{
				searchString = searchString.Substring(2);
			}

			if (searchString.IndexOf("#", StringComparison.Ordinal) == 4
				&& searchString.Length == 7)
			{
				if (!ushort.TryParse(searchString.Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out index)
					|| !byte.TryParse(searchString.Substring(5), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out subIndex))
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}
		else if (searchString.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
			&& searchString.Length == 10)
		{
			// 0x plus eight hex digits: characters 2 to 5 give the index, 6 and 7 the subindex,
			// and the last two are ignored, so 0x10180200 gives 0x1018 sub 02.
			if (!ushort.TryParse(searchString.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out index)
				|| !byte.TryParse(searchString.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out subIndex))
			{
				return null;
			}
		}
		else
		{
			// A decimal number holds the index in its top 16 bits and the subindex in the next 8;
			// 269025536 is 0x10090100, which gives 0x1009 sub 01, and the low byte is ignored.
			if (uint.TryParse(searchString, out uint rawValue))
			{
				index = (ushort)(rawValue >> 16);
				subIndex = (byte)((rawValue >> 8) & 0xFF);
			}
		}

		DeviceParameter found = null;

		// Index 0 means no address was parsed, so address 0x0000 is never looked up; address hits
		// return here without being cached.
		if (index != 0)
		{
			found = Find(index, subIndex);
			if (found != null)
			{
				return found;
			}
		}


		// Falls back to a case-insensitive name match on the string after any 0x strip; failed
		// address lookups also end up here.
		found = GetAll().FirstOrDefault(x => x.InternalName != null && x.InternalName.ToLowerInvariant() == searchString.ToLowerInvariant());
		if (found != null)
		{
			lock (_searchCache)
			{
				// A key is stored only once; an address-form key is kept only when it formats
				// exactly from the parameter's own address with four and two hex digits.
				if (!_searchCache.ContainsKey(searchString.ToLowerInvariant()))
				{
					if (searchString.ToLowerInvariant() == found.InternalName?.ToLowerInvariant())
					{
						_searchCache.Add(searchString.ToLowerInvariant(), found);
					}

					if (found.CanOpenAddress != null)
					{
						if ($"0x{found.CanOpenAddress.Index:X4}#{found.CanOpenAddress.SubIndex:X2}".ToLowerInvariant() == searchString.ToLowerInvariant()
							|| $"{found.CanOpenAddress.Index:X4}#{found.CanOpenAddress.SubIndex:X2}".ToLowerInvariant() == searchString.ToLowerInvariant())
						{
							_searchCache.Add(searchString.ToLowerInvariant(), found);
						}
					}
				}
			}
		}
		return found;
	}

	public IList<DeviceParameter> FindAllByInternalNameSearchPattern(string pattern)
	{
		// Turns a wildcard into a regex: brackets are escaped, * becomes .*, and other regex
		// characters pass through. The match is unanchored and case-sensitive, so Motor[1]*
		// matches any name containing Motor[1].
		return GetAll().Where(x => x.InternalName != null && System.Text.RegularExpressions.Regex.IsMatch(x.InternalName, pattern.Replace("[", "\\[").Replace("]", "\\]").Replace("*", ".*"))).ToList();
	}

	protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
	{
		// Nothing is sent while events are switched off or no handler is attached.
		if (CollectionChanged != null
			&& RaiseCollectionChangedEvent)
		{
			try
			{
				executeInSynchronizationContext(() =>
				{
					CollectionChanged(this, args);
				});
			}
			catch
			{
				// ignore exceptions because we notify other threads that should not affect this one
			}
		}
	}

	private void executeInSynchronizationContext(Action action)
	{
		// Uses the application-wide context first, then the calling thread's, and otherwise runs
		// inline; Send blocks until the handlers have run.
		if (ApplicationContext.SynchronizationContext != null)
		{
			ApplicationContext.SynchronizationContext.Send(x => action?.Invoke(), null);
		}
		else if (SynchronizationContext.Current != null)
		{
			SynchronizationContext.Current.Send(x => action?.Invoke(), null);
		}
		else
		{
			if (action != null)
			{
				action();
			}
		}
	}

	/// <summary>
	/// Arrays register each direct child by lower-cased name, plain parameters register themselves,
	/// and an existing key is never overwritten.
	/// </summary>
	private static void addToSearchCache(DeviceParameterList deviceParameterList, IDeviceParameter deviceParameter)
	{
		if (deviceParameterList == null)
		{
			return;
		}

		if (deviceParameter is ArrayDeviceParameter)
		{
			foreach (DeviceParameter subDeviceParameter in (deviceParameter as ArrayDeviceParameter).ChildDeviceParameterList.OfType<DeviceParameter>())
			{
				lock (deviceParameterList._searchCache)
				{
					if (subDeviceParameter.InternalName != null && !deviceParameterList._searchCache.ContainsKey(subDeviceParameter.InternalName.ToLowerInvariant()))
					{
						deviceParameterList._searchCache.Add(subDeviceParameter.InternalName.ToLowerInvariant(), subDeviceParameter);
					}
				}
			}
		}
		else if (deviceParameter is DeviceParameter)
		{
			lock (deviceParameterList._searchCache)
			{
				if ((deviceParameter as DeviceParameter).InternalName != null && !deviceParameterList._searchCache.ContainsKey((deviceParameter as DeviceParameter).InternalName.ToLowerInvariant()))
				{
					deviceParameterList._searchCache.Add((deviceParameter as DeviceParameter).InternalName.ToLowerInvariant(), deviceParameter as DeviceParameter);
				}
			}
		}

		// Repeats the step for the list of the parameter's device shell; the recursion stops there
		// because that list equals itself, or at once when it is not a DeviceParameterList.
		if (deviceParameterList != deviceParameter?.DeviceShell.DeviceParameterList)
		{
			addToSearchCache(deviceParameter?.DeviceShell.DeviceParameterList as DeviceParameterList, deviceParameter);
		}
	}

	/// <summary>
	/// Mirror of addToSearchCache: removes the name keys here and in the device shell's list.
	/// </summary>
	private static void removeFromSearchCache(DeviceParameterList deviceParameterList, IDeviceParameter deviceParameter)
	{
		if (deviceParameterList == null)
		{
			return;
		}

		if (deviceParameter is ArrayDeviceParameter)
		{
			foreach (DeviceParameter subDeviceParameter in (deviceParameter as ArrayDeviceParameter).ChildDeviceParameterList.OfType<DeviceParameter>())
			{
				lock (deviceParameterList._searchCache)
				{
					if (subDeviceParameter.InternalName != null && deviceParameterList._searchCache.ContainsKey(subDeviceParameter.InternalName.ToLowerInvariant()))
					{
						deviceParameterList._searchCache.Remove(subDeviceParameter.InternalName.ToLowerInvariant());
					}
				}
			}
		}
		else if (deviceParameter is DeviceParameter)
		{
			lock (deviceParameterList._searchCache)
			{
				if ((deviceParameter as DeviceParameter).InternalName != null && deviceParameterList._searchCache.ContainsKey((deviceParameter as DeviceParameter).InternalName.ToLowerInvariant()))
				{
					deviceParameterList._searchCache.Remove((deviceParameter as DeviceParameter).InternalName.ToLowerInvariant());
				}
			}
		}

		if (deviceParameterList != deviceParameter?.DeviceShell.DeviceParameterList)
		{
			removeFromSearchCache(deviceParameter?.DeviceShell.DeviceParameterList as DeviceParameterList, deviceParameter);
		}
	}
}
}
