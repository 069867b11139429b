/*
 * Turns a list of parameter tree items and the current filter and sort settings into the flat row
 * list a tree-shaped parameter view displays. Convert reads fourteen bound values, keeps the
 * TreeItem entries that pass every active filter, and adds extra rows for parameters that have
 * additional CANopen, Profibus or Sercos addresses. It then groups rows that share a key for the
 * chosen sort column into TreeItemGroup nodes and sorts them. It sets their depth with
 * updateTreeLevel and flattens the expanded parts with convertToFlatList. The static
 * CurrentTreeItems list holds the TreeItem rows handed out by one conversion, and the next
 * conversion disposes of and clears them before it builds new rows.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
    /// <summary>
    /// One-way multi-value converter whose output depends on the order of the bound values. Index 0
    /// is the items, 1 to 11 are the sort and filter settings, 12 is the group and 13 is the view
    /// model.
    /// </summary>
    public class TreeFilterConverter : IMultiValueConverter
    {
        /// <summary>
        /// Picks the array parameter that a group's children belong to, or null. It gathers the
        /// arrays of child groups and the parent arrays of child TreeItems without duplicates. It
        /// gives up with null as soon as any TreeItem has no parent array. For example, three items
        /// all under array A give A, while one under A and one under B give null. An empty list
        /// also gives null, because the count is zero.
        /// </summary>
        private static ArrayDeviceParameter findParentArrayDeviceParameter(IList<ITreeItem> childTreeItems)
        {
            List<ArrayDeviceParameter> parentArrayDeviceParameters = new(childTreeItems
                .OfType<TreeItemGroup>()
                .Where(x => x.ArrayDeviceParameter != null)
                .Select(x => x.ArrayDeviceParameter));

            foreach (TreeItem treeItem in childTreeItems.OfType<TreeItem>())
            {
                if (treeItem.DeviceParameter.ParentArrayDeviceParameter != null)
                {
                    // Keeps each array only once, so several elements of the same array still
                    // count as a single candidate.
                    if (!parentArrayDeviceParameters.Contains(treeItem.DeviceParameter.ParentArrayDeviceParameter))
                    {
                        parentArrayDeviceParameters.Add(treeItem.DeviceParameter.ParentArrayDeviceParameter);
                    }
                }
                // Invalid item was found in the group so no group can be used.
                else
                {
                    return null;
                }
            }

            // Only a single shared array is returned; mixed arrays or no arrays at all yield null.
            if (parentArrayDeviceParameters.Count == 1)
            {
                return parentArrayDeviceParameters.First();
            }

            return null;
        }

        /// <summary>
        /// Static, so it is shared by every converter instance; all access is locked on the list's
        /// SyncRoot. It holds the TreeItems from the last flattening so that Convert can dispose of
        /// them at the start of the next run.
        /// </summary>
        private static List<TreeItem> CurrentTreeItems { get; } = new List<TreeItem>();

        /// <summary>
        /// Sets the depth of every item recursively: top-level items get 1, their children 2,
        /// grandchildren 3. Collapsed groups are included too, so levels are already right when a
        /// group is expanded later.
        /// </summary>
        private static void updateTreeLevel(IList<ITreeItem> treeItems, int treeLevel = 1)
        {
            // ToList makes a copy first, because IList has no ForEach of its own.
            treeItems.ToList().ForEach(x => x.TreeLevel = treeLevel);
            treeItems.OfType<TreeItemGroup>().ToList().ForEach(x => updateTreeLevel(x.ChildTreeItems, treeLevel + 1));
        }

        /// <summary>
        /// Flattens the tree depth-first: each group is followed directly by its children, but only
        /// when the group is expanded. TreeIndex restarts at 0 in every call, so it numbers an item
        /// among its own listed siblings. For example, [A, G expanded with c1 and c2, B] becomes
        /// A(0), G(1), c1(0), c2(1), B(2). The isTopLevelCall flag marks the outermost call so that
        /// the one-shot expand and collapse flags are reset only once.
        /// </summary>
        private static IList<ITreeItem> convertToFlatList(IList<ITreeItem> treeItems, ParameterListViewModel viewModel, bool isTopLevelCall = true)
        {
            int treeIndex = 0;

            List<ITreeItem> treeViewFlatList = new List<ITreeItem>();

            // Readable parameters are visible in "Read only" view, writable parameters are visible in "Write" view,
            // and groups with both readable and writable child device parameters are visible in both views
            foreach (ITreeItem item in treeItems.Where(x => (x is TreeItem && (((TreeItem)x).DeviceParameter.IsReadable || ((TreeItem)x).DeviceParameter.IsWritable)) ||
                (x is TreeItemGroup && ((TreeItemGroup)x).ContainsReadOrWritableDeviceParameter())))
            {
                // The rows are rebuilt on every conversion, so the view model's selection is
                // pointed at the new object with the same UniqueId; this keeps the selection
                // across refreshes.
                if (viewModel.SelectedTreeItem != null &&
                    item.UniqueId == viewModel.SelectedTreeItem.UniqueId)
                {
                    viewModel.SelectedTreeItem = item;
                }

                // Each row keeps a reference to the view model it is shown in.
                item.ViewModel = viewModel;

                item.TreeIndex = treeIndex++;

                treeViewFlatList.Add(item);

                if (item is TreeItemGroup)
                {
                    // Collapse-all and expand-all are one-shot requests applied while walking the
                    // tree. If both are set, expand wins, because it is checked second.
                    if (viewModel.CollapseAllTreeItems)
                    {
                        ((TreeItemGroup)item).IsExpanded = false;
                    }

                    if (viewModel.ExpandAllTreeItems)
                    {
                        ((TreeItemGroup)item).IsExpanded = true;
                    }

                    // Children of a collapsed group are left out of the flat list completely, not
                    // merely hidden.
                    if (((TreeItemGroup)item).IsExpanded)
                    {
                        treeViewFlatList.AddRange(convertToFlatList(((TreeItemGroup)item).ChildTreeItems, viewModel, false));
                    }
                }
            }

            // The one-shot flags are cleared only after the outermost call, so that nested groups,
            // which are flattened in recursive calls, also see the request.
            if (viewModel != null &&
                isTopLevelCall)
            {
                viewModel.CollapseAllTreeItems = false;
                viewModel.ExpandAllTreeItems = false;
            }


            // Records the TreeItem rows being returned, so that the next Convert call can dispose
            // of them.
            lock (((ICollection)CurrentTreeItems).SyncRoot)
            {
                treeViewFlatList.OfType<TreeItem>().ToList().ForEach(x => CurrentTreeItems.Add(x));
            }

            return treeViewFlatList;
        }


        

        /// <summary>
        /// Returns null when fewer than fourteen values arrive, when the item list is not an IList
        /// of ITreeItem, or when anything throws. An example is a bound value of the wrong type,
        /// which makes one of the direct casts fail. The sort column chooses one of seven branches,
        /// and each branch returns its own flattened list.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 14)
            {              
                try
                {
                    // The list and the view model are read with as, so a wrong type gives null
                    // instead of an exception; the other values are cast directly and throw on a
                    // mismatch.
                    IList<ITreeItem> treeItems = values[0] as IList<ITreeItem>;
                    SortColumn sortColumn = (SortColumn)values[1];
                    ListSortDirection listSortDirection = (ListSortDirection)values[2];
                    string searchText = (string)values[3];
                    AccessFilterType accessFilterType = (AccessFilterType)values[4];
                    bool isIntegerDataTypeFilterActive = (bool)values[5];
                    bool isUnsignedDataTypeFilterActive = (bool)values[6];
                    bool isDoubleDataTypeFilterActive = (bool)values[7];
                    bool isStringDataTypeFilterActive = (bool)values[8];
                    bool isDatablockDataTypeFilterActive = (bool)values[9];
                    bool isMappableOnlyFilterActive = (bool)values[10];
                    bool isForceOnlyFilterActive = (bool)values[11]; 
                    DeviceParameterGroup deviceParameterGroup = (DeviceParameterGroup)values[12];
                    ParameterListViewModel parameterListViewModel = values[13] as ParameterListViewModel;

                    // A null item list skips all the work, and nothing already handed out is
                    // disposed of.
                    if (treeItems != null)
                    {                        

                        //dispose of CurrentTreeItems before creating new ones
                        lock (((ICollection)CurrentTreeItems).SyncRoot)
                        {
                            // The previous rows are disposed of and forgotten before any filtering
                            // happens. If a later step throws, CurrentTreeItems stays empty, and
                            // the catch returns null.
                            CurrentTreeItems.ForEach(x => x.Dispose());
                            CurrentTreeItems.Clear();
                        }
                        List<TreeItem> filteredTreeItems;

                        // Only TreeItem entries of the input are used; any TreeItemGroup in it is
                        // dropped, because grouping is rebuilt below. Four fixed internal names
                        // and every parameter marked internal are excluded.
                        filteredTreeItems = treeItems.OfType<TreeItem>().Where(x => !new List<string> { "botcmd", "pareep", "pareepopt", "xmldat" }.Contains(x.DeviceParameter.InternalName)).Where(x => !x.DeviceParameter.IsInternal).ToList();

                        // Filter on search text:
                        if (!string.IsNullOrEmpty(searchText))
                        {
                            // An empty or null search text applies no search filter.
                            filteredTreeItems = filteredTreeItems.Where(x => x.DeviceParameter.DoesSearchStringMatch(searchText)).ToList();
                        }

                        // Filter on access type:
                        switch (accessFilterType)
                        {
                            // Each access mode keeps an exact combination of flags; any other
                            // AccessFilterType value has no case, so it filters nothing.
                            case AccessFilterType.ReadableAndWritable:
                                filteredTreeItems = filteredTreeItems.Where(x => x.DeviceParameter.IsReadable && x.DeviceParameter.IsWritable).ToList();
                                break;
                            case AccessFilterType.ReadOnly:
                                filteredTreeItems = filteredTreeItems.Where(x => x.DeviceParameter.IsReadable && !x.DeviceParameter.IsWritable).ToList();
                                break;
                            case AccessFilterType.WriteOnly:
                                filteredTreeItems = filteredTreeItems.Where(x => !x.DeviceParameter.IsReadable && x.DeviceParameter.IsWritable).ToList();
                                break;
                        }

                        // Filter on data types:
                        if ((isIntegerDataTypeFilterActive ||
                            isUnsignedDataTypeFilterActive ||
                            isDoubleDataTypeFilterActive ||
                            isStringDataTypeFilterActive ||
                            isDatablockDataTypeFilterActive))
                        {
                            // The active type filters are combined with OR. With the integer and
                            // double filters on, for example, signed 8- to 64-bit integers and
                            // doubles are kept, and unsigned integers are dropped. When no type
                            // filter is active, this step is skipped and all types remain.
                            filteredTreeItems = filteredTreeItems.Where(x => (isIntegerDataTypeFilterActive && x.DeviceParameter is IntegerDeviceParameter && (((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Integer08 ||
                                ((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Integer16 ||
                                ((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Integer32 ||
                                ((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Integer64)) ||
                                (isUnsignedDataTypeFilterActive && x.DeviceParameter is IntegerDeviceParameter && (((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Unsigned08 ||
                                ((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Unsigned16 ||
                                ((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Unsigned32 ||
                                ((IntegerDeviceParameter)x.DeviceParameter).DataType == IntegerDataType.Unsigned64)) ||
                                (isDoubleDataTypeFilterActive && x.DeviceParameter is DoubleDeviceParameter) ||
                                (isStringDataTypeFilterActive && x.DeviceParameter is StringDeviceParameter) ||
                                (isDatablockDataTypeFilterActive && x.DeviceParameter is IntegerDataBlockDeviceParameter)).ToList();
                        }

                        // Filter on PDO mappable:
                        if (isMappableOnlyFilterActive)
                        {
                            // Keeps only parameters that can be mapped to a CANopen PDO.
                            filteredTreeItems = filteredTreeItems.Where(x => x.DeviceParameter.IsCanOpenPdoMappable).ToList();
                        }

                        // Filter on modified:
                        if (isForceOnlyFilterActive)
                        {
                            // Keeps only parameters whose value state is ChangedValue.
                            filteredTreeItems = filteredTreeItems.Where(x => x.DeviceParameter.ValueState == DeviceParameterValueState.ChangedValue).ToList();
                        }

                        // Filter on group:
                        if (deviceParameterGroup != null)
                        {
                            // Items are matched to the selected group by internal name. The names
                            // come from the group's own parameters plus the parameters of every
                            // group returned by GetAll on its child groups.
                            List<string> groupDeviceParameterInternalNames = deviceParameterGroup.ChildDeviceParameterList.Select(x => x.InternalName).ToList();
                            groupDeviceParameterInternalNames.AddRange(deviceParameterGroup.ChildDeviceParameterGroups.GetAll().SelectMany(x => x.ChildDeviceParameterList).Select(x => x.InternalName));
                            filteredTreeItems = filteredTreeItems.Where(x => groupDeviceParameterInternalNames.Contains(x.DeviceParameter.InternalName)).ToList();
                        }

                        // Add parameter/object dictinary combinations for parameters that have additional CAN addresses:
                        foreach (KeyValuePair<DeviceParameter, CanOpenAddress> parameterObjectDictionaryPair in filteredTreeItems.Where(x => x.DeviceParameter.AdditionalCanOpenAddresses.Count > 0)
                            .SelectMany(x => x.DeviceParameter.AdditionalCanOpenAddresses.Select(y => new KeyValuePair<DeviceParameter, CanOpenAddress>(x.DeviceParameter, y))).ToList())
                        {
                            // The (parameter, extra address) pairs are copied into a list first,
                            // so rows can be added to filteredTreeItems while the loop runs. A
                            // pair is skipped if a row with the same internal name and the same
                            // address text already exists. Because rows added earlier are checked
                            // as well, a repeated pair produces only one row.
                            if (!filteredTreeItems.Where(x => x.CanOpenAddress != null).Any(x => x.DeviceParameter.InternalName == parameterObjectDictionaryPair.Key.InternalName &&
                                x.CanOpenAddress.ToString() == parameterObjectDictionaryPair.Value.ToString()))
                            {
                                // The new row carries only the extra CANopen address; its Profibus
                                // and Sercos addresses are null.
                                filteredTreeItems.Add(new TreeItem(parameterObjectDictionaryPair.Key,
                                    parameterObjectDictionaryPair.Value,
                                    null,
                                    null));
                            }
                        }

                        // Add parameter/ObjectCode combinations for parameters that have additional Profibus addresses:
                        foreach (KeyValuePair<DeviceParameter, ProfibusAddress> parameterObjectCodePair in filteredTreeItems.Where(x => x.DeviceParameter.AdditionalProfibusAddresses.Count > 0)
                            .SelectMany(x => x.DeviceParameter.AdditionalProfibusAddresses.Select(y => new KeyValuePair<DeviceParameter, ProfibusAddress>(x.DeviceParameter, y))).ToList())
                        {
                            // Also sees the CANopen-only rows added above, since they share the
                            // same parameter. Their repeated Profibus pairs are caught by this
                            // existence check.
                            if (!filteredTreeItems.Where(x => x.ProfibusAddress != null).Any(x => x.DeviceParameter.InternalName == parameterObjectCodePair.Key.InternalName &&
                                x.ProfibusAddress.ToString() == parameterObjectCodePair.Value.ToString()))
                            {
                                // The new row carries only the Profibus address.
                                filteredTreeItems.Add(new TreeItem(parameterObjectCodePair.Key,
                                    null,
                                    parameterObjectCodePair.Value,
                                    null));
                            }
                        }

                        // Add parameter/Sercos combinations for parameters that have additional Sercos addresses:
                        foreach (KeyValuePair<DeviceParameter, SercosAddress> parameterSercosPair in filteredTreeItems.Where(x => x.DeviceParameter.AdditionalSercosAddresses.Count > 0)
                            .SelectMany(x => x.DeviceParameter.AdditionalSercosAddresses.Select(y => new KeyValuePair<DeviceParameter, SercosAddress>(x.DeviceParameter, y))).ToList())
                        {
                            // The same duplicate check is applied to the Sercos addresses, against
                            // all rows added so far.
                            if (!filteredTreeItems.Where(x => x.SercosAddress != null).Any(x => x.DeviceParameter.InternalName == parameterSercosPair.Key.InternalName &&
                                x.SercosAddress.ToString() == parameterSercosPair.Value.ToString()))
                            {
                                // The new row carries only the Sercos address.
                                filteredTreeItems.Add(new TreeItem(parameterSercosPair.Key,
                                    null,
                                    null,
                                    parameterSercosPair.Value));
                            }
                        }

                        // Sort/group items:

                        // Sort by CanOpen address:
                        if (sortColumn == SortColumn.CanOpenAddress)
                        {
                            // Rows without a CANopen address do not appear in this view. Rows are
                            // bucketed by CanOpenIndexSort. A bucket with a single row stays a
                            // plain row, and a bucket with several rows becomes one group named
                            // after the bucket key.
                            Dictionary<string, IGrouping<string, TreeItem>> canOpenAddressGroupInfo = filteredTreeItems.Where(x => x.CanOpenAddress != null).GroupBy(x => x.CanOpenIndexSort).ToDictionary(x => x.Key);
                            List<ITreeItem> canOpenAddressTreeItems = canOpenAddressGroupInfo.Where(x => x.Value.Count() == 1).Select(x => x.Value.First()).OfType<ITreeItem>().ToList();

                            foreach (KeyValuePair<string, IGrouping<string, TreeItem>> canOpenAddressGroup in canOpenAddressGroupInfo.Where(x => x.Value.Count() > 1))
                            {
                                List<ITreeItem> extraParameters = canOpenAddressGroup.Value.OfType<ITreeItem>().ToList();
    
                                // Children inside a group follow the same direction as the top
                                // level.
                                extraParameters = listSortDirection == ListSortDirection.Descending ? extraParameters.OrderByDescending(x => x.CanOpenAddressSort).ToList() : extraParameters.OrderBy(x => x.CanOpenAddressSort).ToList();

                                // The group is linked to the array its children share, if there is
                                // exactly one.
                                canOpenAddressTreeItems.Add(new TreeItemGroup(canOpenAddressGroup.Key,
                                    findParentArrayDeviceParameter(extraParameters),
                                    extraParameters));
                            }

                            // Plain rows and groups are sorted together as one top-level list.
                            List<ITreeItem> sortedCanOpenAddressTreeItems = listSortDirection == ListSortDirection.Descending ? canOpenAddressTreeItems.OrderByDescending(x => x.CanOpenAddressSort).ToList() :
                                canOpenAddressTreeItems.OrderBy(x => x.CanOpenAddressSort).ToList();

                            // Depths must be set before flattening, because convertToFlatList only
                            // walks the tree and does not compute levels.
                            updateTreeLevel(sortedCanOpenAddressTreeItems);

                            return convertToFlatList(sortedCanOpenAddressTreeItems, parameterListViewModel);
                        }
                        // Sort by Profibus address:
                        else if (sortColumn == SortColumn.ProfibusAddress)
                        {
                            // Same pattern as the CANopen branch. Rows are bucketed by Profibus
                            // slot and ordered by the full Profibus address; rows without a
                            // Profibus address are left out.
                            Dictionary<string, IGrouping<string, TreeItem>> profibusAddressGroupInfo = filteredTreeItems.Where(x => x.ProfibusAddress != null).GroupBy(x => x.ProfibusSlotSort).ToDictionary(x => x.Key);
                            List<ITreeItem> profibusAddressTreeItems = profibusAddressGroupInfo.Where(x => x.Value.Count() == 1).Select(x => x.Value.First()).OfType<ITreeItem>().ToList();

                            foreach (KeyValuePair<string, IGrouping<string, TreeItem>> profibusAddressGroup in profibusAddressGroupInfo.Where(x => x.Value.Count() > 1))
                            {
                                List<ITreeItem> extraParameters = profibusAddressGroup.Value.OfType<ITreeItem>().ToList();

                                extraParameters = listSortDirection == ListSortDirection.Descending ? extraParameters.OrderByDescending(x => x.ProfibusAddressSort).ToList() : extraParameters.OrderBy(x => x.ProfibusAddressSort).ToList();

                                // Groups several rows that share a slot under the slot key.
                                profibusAddressTreeItems.Add(new TreeItemGroup(profibusAddressGroup.Key,
                                    findParentArrayDeviceParameter(extraParameters),
                                    extraParameters));
                            }

                            List<ITreeItem> sortedProfibusAddressTreeItems = listSortDirection == ListSortDirection.Descending ? profibusAddressTreeItems.OrderByDescending(x => x.ProfibusAddressSort).ToList() :
                                profibusAddressTreeItems.OrderBy(x => x.ProfibusAddressSort).ToList();

                            updateTreeLevel(sortedProfibusAddressTreeItems);

                            return convertToFlatList(sortedProfibusAddressTreeItems, parameterListViewModel);
                        }
                        // Sort by Sercos address:
                        else if (sortColumn == SortColumn.SercosAddress)
                        {
                            // The bucket key and the sort key are the same value here, so rows
                            // inside a group tie on the sort key. OrderBy is stable, so their
                            // existing order is kept.
                            Dictionary<string, IGrouping<string, TreeItem>> sercosAddressGroupInfo = filteredTreeItems.Where(x => x.SercosAddress != null).GroupBy(x => x.SercosAddressSort).ToDictionary(x => x.Key);
                            List<ITreeItem> sercosAddressTreeItems = sercosAddressGroupInfo.Where(x => x.Value.Count() == 1).Select(x => x.Value.First()).OfType<ITreeItem>().ToList();

                            foreach (KeyValuePair<string, IGrouping<string, TreeItem>> sercosAddressGroup in sercosAddressGroupInfo.Where(x => x.Value.Count() > 1))
                            {
                                List<ITreeItem> extraParameters = sercosAddressGroup.Value.OfType<ITreeItem>().ToList();

                                extraParameters = listSortDirection == ListSortDirection.Descending ? extraParameters.OrderByDescending(x => x.SercosAddressSort).ToList() : extraParameters.OrderBy(x => x.SercosAddressSort).ToList();

                                sercosAddressTreeItems.Add(new TreeItemGroup(sercosAddressGroup.Key,
                                    findParentArrayDeviceParameter(extraParameters),
                                    extraParameters));
                            }

                            List<ITreeItem> sortedSercosAddressTreeItems = listSortDirection == ListSortDirection.Descending ? sercosAddressTreeItems.OrderByDescending(x => x.SercosAddressSort).ToList() :
                                sercosAddressTreeItems.OrderBy(x => x.SercosAddressSort).ToList();

                            updateTreeLevel(sortedSercosAddressTreeItems);

                            return convertToFlatList(sortedSercosAddressTreeItems, parameterListViewModel);
                        }
                        // Sort by parameter name:
                        else if (sortColumn == SortColumn.ParameterName)
                        {
                            // Rows with the same display name are grouped. Inside each group they
                            // are split again by CANopen index, so the same parameter at different
                            // addresses is kept apart.
                            Dictionary<string, IGrouping<string, TreeItem>> parameterNameGroupInfo = filteredTreeItems.Where(x => x.ParameterName != null).GroupBy(x => x.ParameterName).ToDictionary(x => x.Key);
                            List<ITreeItem> parameterNameTreeItems = parameterNameGroupInfo.Where(x => x.Value.Count() == 1).Select(x => x.Value.First()).OfType<ITreeItem>().ToList();

                            foreach (KeyValuePair<string, IGrouping<string, TreeItem>> parameterNameGroup in parameterNameGroupInfo.Where(x => x.Value.Count() > 1))
                            {
                                List<ITreeItem> extraParameters = null;

                                // Create subgroups for same parameters at different addresses first.
                                Dictionary<string, IGrouping<string, TreeItem>> extraGroupInfo = parameterNameGroup.Value.GroupBy(x => x.CanOpenIndexSort).ToDictionary(x => x.Key);

                                // If every row with this name has the same CANopen index, a single
                                // group level is enough.
                                if (extraGroupInfo.Count == 1)
                                {
                                    extraParameters = parameterNameGroup.Value.OfType<ITreeItem>().ToList();

                                    extraParameters = listSortDirection == ListSortDirection.Descending ? extraParameters.OrderByDescending(x => x.ParameterNameSort).ToList() : extraParameters.OrderBy(x => x.ParameterNameSort).ToList();

                                    parameterNameTreeItems.Add(new TreeItemGroup(parameterNameGroup.Key,
                                        findParentArrayDeviceParameter(extraParameters),
                                        extraParameters));
                                }
                                else
                                {
                                    // Otherwise the name group gets a mixed child list. An index
                                    // with one row adds that row directly, and an index with
                                    // several rows adds a nested group, also named after the
                                    // parameter. For example, "Speed" with two rows at one index
                                    // and one row at another becomes outer group "Speed" holding
                                    // [inner group "Speed" with two rows, the single row]. These
                                    // end up at levels 1, 2 and 3.
                                    List<ITreeItem> finalParentGroupTreeItems = extraGroupInfo.Where(x => x.Value.Count() == 1).Select(x => x.Value.First()).OfType<ITreeItem>().ToList();

                                    foreach (KeyValuePair<string, IGrouping<string, TreeItem>> childGroupPair in extraGroupInfo.Where(x => x.Value.Count() > 1))
                                    {
                                        List<ITreeItem> childGroupTreeItems = childGroupPair.Value.OfType<ITreeItem>().ToList();

                                        childGroupTreeItems = listSortDirection == ListSortDirection.Descending ? childGroupTreeItems.OrderByDescending(x => x.ParameterNameSort).ToList() : childGroupTreeItems.OrderBy(x => x.ParameterNameSort).ToList();

                                        finalParentGroupTreeItems.Add(new TreeItemGroup(parameterNameGroup.Key,
                                            findParentArrayDeviceParameter(childGroupTreeItems),
                                            childGroupTreeItems));
                                    }

                                    finalParentGroupTreeItems = listSortDirection == ListSortDirection.Descending ? finalParentGroupTreeItems.OrderByDescending(x => x.ParameterNameSort).ToList() : finalParentGroupTreeItems.OrderBy(x => x.ParameterNameSort).ToList();

                                    // The outer group's array link is worked out from its mixed
                                    // children. Any plain row without a parent array makes it
                                    // null.
                                    parameterNameTreeItems.Add(new TreeItemGroup(parameterNameGroup.Key,
                                        findParentArrayDeviceParameter(finalParentGroupTreeItems),
                                        finalParentGroupTreeItems));
                                }
                            }

                            List<ITreeItem> sortedParameterNameTreeItems = listSortDirection == ListSortDirection.Descending ? parameterNameTreeItems.OrderByDescending(x => x.ParameterNameSort).ToList() :
                                parameterNameTreeItems.OrderBy(x => x.ParameterNameSort).ToList();

                            updateTreeLevel(sortedParameterNameTreeItems);

                            return convertToFlatList(sortedParameterNameTreeItems, parameterListViewModel);
                        }
                            // Sort by firmware XML index:
                        else if (sortColumn == SortColumn.FirmwareXmlIndex)
                        {
                            // No grouping: every filtered row, including the extra address rows,
                            // is sorted flat by firmware XML index and sits at level 1.
                            List<ITreeItem> firmwareXmlIndexTreeItems = filteredTreeItems.OfType<ITreeItem>().ToList();

                            List<ITreeItem> sortedFirmwareXmlIndexTreeItems = listSortDirection == ListSortDirection.Descending ? firmwareXmlIndexTreeItems.OrderByDescending(x => x.FirmwareXmlIndexSort).ToList() :
                                firmwareXmlIndexTreeItems.OrderBy(x => x.FirmwareXmlIndexSort).ToList();

                            updateTreeLevel(sortedFirmwareXmlIndexTreeItems);

                            return convertToFlatList(sortedFirmwareXmlIndexTreeItems, parameterListViewModel);
                        }
                        // Sort by object code:
                        else if (sortColumn == SortColumn.ObjectCode)
                        {
                            // Also flat, sorted by object code.
                            List<ITreeItem> objectCodeTreeItems = filteredTreeItems.OfType<ITreeItem>().ToList();

                            List<ITreeItem> sortedObjectCodeTreeItems = listSortDirection == ListSortDirection.Descending ? objectCodeTreeItems.OrderByDescending(x => x.ObjectCodeSort).ToList() :
                                objectCodeTreeItems.OrderBy(x => x.ObjectCodeSort).ToList();

                            updateTreeLevel(sortedObjectCodeTreeItems);

                            return convertToFlatList(sortedObjectCodeTreeItems, parameterListViewModel);
                        }
                        // Sort by short name:
                        else
                        {
                            // The default branch for any other sort column. Rows without a short
                            // name are left out. The key removes array indices and a trailing
                            // numeric suffix, so related names fall together. For example,
                            // "abc[3]_2" becomes "abc[]_2", then "abc[]", then "abc".
                            Dictionary<string, IGrouping<string, TreeItem>> shortNameGroupInfo = filteredTreeItems.Where(x => x.ShortName != null).GroupBy(x =>
                            {
                                return Regex.Replace(Regex.Replace(x.ShortName, "(\\[\\d+)", "["), "(_\\d+)$", "").Replace("[]", "");
                            }).ToDictionary(x => x.Key);
                            List<ITreeItem> shortNameTreeItems = shortNameGroupInfo.Where(x => x.Value.Count() == 1).Select(x => x.Value.First()).OfType<ITreeItem>().ToList();

                            foreach (KeyValuePair<string, IGrouping<string, TreeItem>> shortNameGroup in shortNameGroupInfo.Where(x => x.Value.Count() > 1))
                            {
                                // A set that has a "_2" name but no "_1" name is not grouped; its
                                // rows are added as separate top-level rows. For example, "abc_2"
                                // and "abc_3" alone share the key "abc", but they stay apart.
                                if (shortNameGroup.Value.Any(x => x.ShortName.EndsWith("_2")) && !shortNameGroup.Value.Any(x => x.ShortName.EndsWith("_1")))
                                {
                                    shortNameTreeItems.AddRange(shortNameGroup.Value);

                                    continue;
                                }

                                List<ITreeItem> extraParameters = null;

                                // Create subgroups for same parameters at different addresses first.
                                Dictionary<string, IGrouping<string, TreeItem>> extraGroupInfo = shortNameGroup.Value.GroupBy(x => x.CanOpenIndexSort).ToDictionary(x => x.Key);

                                if (extraGroupInfo.Count == 1)
                                {
                                    extraParameters = shortNameGroup.Value.OfType<ITreeItem>().ToList();

                                    extraParameters = listSortDirection == ListSortDirection.Descending ? extraParameters.OrderByDescending(x => x.ShortNameSort).ToList() : extraParameters.OrderBy(x => x.ShortNameSort).ToList();

                                    shortNameTreeItems.Add(new TreeItemGroup(shortNameGroup.Key,
                                        findParentArrayDeviceParameter(extraParameters),
                                        extraParameters));
                                }
                                else
                                {
                                    // Single rows per index go directly under the outer group, and
                                    // indices with several rows get a nested group with the same
                                    // key.
                                    List<ITreeItem> finalParentGroupTreeItems = extraGroupInfo.Where(x => x.Value.Count() == 1).Select(x => x.Value.First()).OfType<ITreeItem>().ToList();

                                    foreach (KeyValuePair<string, IGrouping<string, TreeItem>> childGroupPair in extraGroupInfo.Where(x => x.Value.Count() > 1))
                                    {
                                        List<ITreeItem> childGroupTreeItems = childGroupPair.Value.OfType<ITreeItem>().ToList();

                                        childGroupTreeItems = listSortDirection == ListSortDirection.Descending ? childGroupTreeItems.OrderByDescending(x => x.ShortNameSort).ToList() : childGroupTreeItems.OrderBy(x => x.ShortNameSort).ToList();

                                        finalParentGroupTreeItems.Add(new TreeItemGroup(shortNameGroup.Key,
                                            findParentArrayDeviceParameter(childGroupTreeItems),
                                            childGroupTreeItems));
                                    }

                                    finalParentGroupTreeItems = listSortDirection == ListSortDirection.Descending ? finalParentGroupTreeItems.OrderByDescending(x => x.ShortNameSort).ToList() : finalParentGroupTreeItems.OrderBy(x => x.ShortNameSort).ToList();

                                    shortNameTreeItems.Add(new TreeItemGroup(shortNameGroup.Key,
                                        findParentArrayDeviceParameter(finalParentGroupTreeItems),
                                        finalParentGroupTreeItems));
                                }
                            }

                            // Final ordering of plain rows and groups by short name. Levels are
                            // then set and the tree is flattened, as in the other branches.
                            List<ITreeItem> sortedShortNameTreeItems = listSortDirection == ListSortDirection.Descending ? shortNameTreeItems.OrderByDescending(x => x.ShortNameSort).ToList() :
                                shortNameTreeItems.OrderBy(x => x.ShortNameSort).ToList();

                            updateTreeLevel(sortedShortNameTreeItems);

                            return convertToFlatList(sortedShortNameTreeItems, parameterListViewModel);
                        }
                    }
                }
                catch
                {
                    // Any exception turns into a null result instead of reaching the binding
                    // engine.
                    return null;
                }
            }

            // Reached when fewer than fourteen values arrive or when the item list is null.
            return null;
        }

        /// <summary>
        /// The filtered view cannot be turned back into the bound settings, so converting back
        /// always throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
