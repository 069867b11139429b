/*
 * Keeps a tree of parameter groups. Callers get a read-only view, but Add and Remove change the
 * wrapped list directly and skip null or duplicate groups. GetAll flattens the whole tree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
public class DeviceParameterGroupList : ReadOnlyCollection<DeviceParameterGroup>
{
	public DeviceParameterGroupList(IList<DeviceParameterGroup> items = null) : base(items ?? new List<DeviceParameterGroup>())
	{
	}

	public void Add(DeviceParameterGroup group)
	{
		if (group == null)
		{
			return;
		}

		if (!Items.Contains(group))
		{
			Items.Add(group);
		}
	}

	public void Remove(DeviceParameterGroup group)
	{
		if (group == null)
		{
			return;
		}

		if (Items.Contains(group))
		{
			Items.Remove(group);
		}
	}

	public IList<DeviceParameterGroup> GetAll()
	{
		// Direct groups come first, then every descendant, because each child list's GetAll
		// recurses.
		return Items.Concat(Items.SelectMany(x => x.ChildDeviceParameterGroups.GetAll())).ToList();
	}
}
}
