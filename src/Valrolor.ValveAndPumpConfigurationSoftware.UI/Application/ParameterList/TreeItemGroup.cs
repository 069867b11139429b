using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
    /// <summary>
    /// Grouping item within a TreeView.
    /// </summary>
    public class TreeItemGroup : NotifyPropertyChangedItem, ITreeItem, IIdentifiable
    {
        //! \name Variables
        //@{
        private int _treeIndex;
        //@}

        //! \name Construction
        //@{
        /// <summary>
        /// Initializes a new instance of the TreeItemGroup class.
        /// </summary>
        public TreeItemGroup(string groupName, ArrayDeviceParameter arrayDeviceParameter, IList<ITreeItem> childTreeItems)
            : base()
        {
            GroupName = groupName;
            ArrayDeviceParameter = arrayDeviceParameter;
            ChildTreeItems = childTreeItems;
        }
        //@}

        //! \name Tree Properties
        //@{
        /// <summary>
        /// Is the tree item expanded?
        /// </summary>
        public bool IsExpanded
        {
            // The expansion state lives in SessionSettings for the session, not in a field of this
            // item.
            get => SessionSettings.Get(this, (TreeItemGroup x) => x.IsExpanded, false);
            set
            {
                // Setting the current value does nothing: no session write, no notification and no
                // update request.
                if (value != IsExpanded)
                {
                    SessionSettings.Set(this, (TreeItemGroup x) => x.IsExpanded, value);
                    OnPropertyChanged((TreeItemGroup x) => x.IsExpanded);
                    // No update is requested while CollapseAllTreeItems or ExpandAllTreeItems is
                    // set, so a bulk expand or collapse does not request one update per group.
                    if (!ViewModel.CollapseAllTreeItems && !ViewModel.ExpandAllTreeItems)
                    {
                        ViewModel.UpdateRequired();
                    }
                }
            }
        }

        /// <summary>
        /// Level determines the width of the indent.
        /// </summary>
        public int TreeLevel { get; set; }

        /// <summary>
        /// Indicates the original order of the items being sorted.
        /// </summary>
        public int TreeIndex
        {
            get => _treeIndex;
            set
            {
                if (value != _treeIndex)
                {
                    _treeIndex = value;
                    OnPropertyChanged((TreeItem x) => x.TreeIndex);
                }
            }
        }
        //@}

        //! \name TreeItemGroup Properties
        //@{
        /// <summary>
        /// Unique id of the tree item.
        /// Used for saving and restoring tree item state.
        /// </summary>
        public string UniqueId
        {
            // First() throws InvalidOperationException when there are no children, so a group
            // needs at least one. The id is GroupName followed directly by the first child's id,
            // which is itself composite when that child is a group.
            get => GroupName + ChildTreeItems.First().UniqueId;
        }
        /// <summary>
        /// Index of the item in the firmware xml file.
        /// </summary>
        public int FirmwareXmlIndex
        {
            get => 0;
        }
        /// <summary>
        /// Used as a unique identifier.
        /// </summary>
        public string ObjectCode
        {
            get
            {
                // Only direct children count. Null or empty codes are skipped and repeats removed,
                // so "A", "A", null, "B" gives "A/B".
                return string.Join("/", ChildTreeItems.Select(x => x.ObjectCode).Where(x => !string.IsNullOrEmpty(x)).Distinct());
            }
        }

        /// <summary>
        /// For CANopen array groups with same index and consecutive subindices.
        /// </summary>
        public string CanOpenAddressString
        {
            get
            {
                // The ", " separator is only added once text is non-empty. With no CANopen
                // addresses the result is an empty string.
                string text = string.Empty;
                foreach (var item in GetAllChildTreeItems()
                    .Where(x => x.CanOpenAddress != null)
                    .Select(x => x.CanOpenAddress)
                    .GroupBy(x => x.Index)
                    .OrderBy(x => x.Key)
                    .ToDictionary(x => x.Key))
                {
                    var subIndices = item.Value
                        .OrderBy(x => x.SubIndex)
                        .Select(x => x.SubIndex)
                        .ToList();
                    // Addresses come from all descendant leaf items, grouped per CANopen index in
                    // ascending order. Subindices 1, 2, 3 under index 0x2000 give "0x2000#01..03".
                    // A gap or a duplicate, as in 1, 2, 4 or 1, 1, 2, lists every address
                    // separately. One distinct subindex gives a single address.
                    var min = subIndices.First();
                    var max = subIndices.Last();
                    if (min == max)
                    {
                        text += (text == "" ? "" : ", ") + new CanOpenAddress(item.Key, min).ToString();
                    }
                    else if (max - min + 1 == subIndices.Count)
                    {
                        text += (text == "" ? "" : ", ") + string.Format("0x{0:X4}#{1:X2}..{2:X2}", item.Key, min, max);
                    }
                    else
                    {
                        foreach (var subIndex in subIndices)
                        {
                            text += (text == "" ? "" : ", ") + new CanOpenAddress(item.Key, subIndex).ToString();
                        }
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// For Profibus array groups with same slot and consecutive subindices.
        /// </summary>
        public string ProfibusAddressString
        {
            get
            {
                string text = string.Empty;
                foreach (var item in GetAllChildTreeItems()
                    .Where(x => x.ProfibusAddress != null)
                    .Select(x => x.ProfibusAddress)
                    .GroupBy(x => x.Slot)
                    .OrderBy(x => x.Key)
                    .ToDictionary(x => x.Key))
                {
                    // Get the min and max subindices.
                    var indices = item.Value
                        .OrderBy(x => x.Index)
                        .Select(x => x.Index)
                        .ToList();
                    // This uses the same scheme per Profibus slot, with decimal output: slot 3
                    // with indices 10, 11, 12 gives "3#10..12".
                    var min = indices.First();
                    var max = indices.Last();
                    if (min == max)
                    {
                        text += (text == "" ? "" : ", ") + new ProfibusAddress(item.Key, min).ToString();
                    }
                    else if (max - min + 1 == indices.Count)
                    {
                        text += (text == "" ? "" : ", ") + string.Format("{0}#{1}..{2}", item.Key, min, max);
                    }
                    else
                    {
                        foreach (var index in indices)
                        {
                            text += (text == "" ? "" : ", ") + new ProfibusAddress(item.Key, index).ToString();
                        }
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// For Sercos array groups with same IDN.
        /// </summary>
        public string SercosAddressString
        {
            get
            {
                string text = string.Empty;
                foreach (var item in GetAllChildTreeItems()
                    .Where(x => x.SercosAddress != null)
                    .Select(x => x.SercosAddress)
                    .GroupBy(x => x.Idn)
                    .OrderBy(x => x.Key)
                    .ToDictionary(x => x.Key))
                {
                    // Get the min and max IDNs.
                    var idns = item.Value
                        .OrderBy(x => x.Idn)
                        .Select(x => x.Idn)
                        .ToList();
                    // Items are grouped by IDN and the list holds that same IDN, so min equals
                    // max. Each distinct IDN gives one entry, in ascending order; IDNs 7, 5, 7
                    // give two entries.
                    var min = idns.First();
                    var max = idns.Last();
                    if (min == max)
                    {
                        text += (text == "" ? "" : ", ") + new SercosAddress(min).ToString();
                    }
                    else
                    {
                        foreach (var idn in idns)
                        {
                            text += (text == "" ? "" : ", ") + new SercosAddress(idn).ToString();
                        }
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// For Sercos, this is the attribute.
        /// </summary>
        public string? SercosAttrString
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The list of Sercos protocols with this parameter.
        /// </summary>
        public string? SercosProtocolsString
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The short name is a concatenation of the names of all the 
        /// child parameters.
        /// </summary>
        public string ShortName
        {
            get
            {
                string text = string.Empty;
                // Separate names that are shortened with an index (contain [) 
                // and names that are exact matches (do not contain [).
                var nameGroups = GetAllChildTreeItems()
                    .GroupBy(x => Regex.Replace(x.ShortName, @"(\[\d+)", "["))
                    .OrderBy(x => x.First().CanOpenAddressSort)
                    .ToDictionary(x => x.Key);
                // Each key is a child short name with every "[digits" cut to "[", so "Gain[3]" and
                // "Gain[7]" share the key "Gain[]". Groups are ordered by the CANopen sort key of
                // their first member. With more than one key, only GroupName is returned, and only
                // when every key contains GroupName (ordinal match).
                if (nameGroups.Count > 1 && !nameGroups.Any(x => x.Key.IndexOf(GroupName, StringComparison.Ordinal) < 0))
                {
                    // Array has multiple names. Usually lengthened or shortened names.
                    // Return the overall array name.
                    return GroupName;
                }
                foreach (var item in nameGroups)
                {
                    // Names starting with "0x" are left out of the text entirely. The format is
                    // built from the group's first name and passed to string.Format, so a literal
                    // brace in that name makes it throw.
                    if (!item.Key.StartsWith("0x"))
                    {
                        // Create an indexed format mask. 
                        var format = Regex.Replace(item.Value.First().ShortName, @"(\[\d+)", "[{0}");
                        // Get all the indices.
                        var indices = item.Value
                            .Select(x => new Regex(@"(\[\d+)").Match(x.ShortName).Value.Replace("[", ""))
                            .Where(x => x != string.Empty)
                            .Select(x => int.Parse(x))
                            .ToList();
                        // Only the first "[digits" of each name is read; int.Parse throws
                        // OverflowException for an index above int.MaxValue.
                        if (indices.Count > 0)
                        {
                            // Ignore the sort order and check for a consecutive range.
                            var min = indices.Min();
                            var max = indices.Max();
                            if (min == max)
                            {
                                text += (text == "" ? "" : ", ") + string.Format(format, min);
                            }
                            else if (max - min + 1 <= indices.Count)
                            {
                                // Duplicates count toward indices.Count, so indices 3, 1, 2, 2 still
                                // give "Gain[1..3]". The "{0}" slot becomes "{0}..{1}".
                                text += (text == "" ? "" : ", ") + string.Format(format.Replace("{0}", "{0}..{1}"), min, max);
                            }
                            else
                            {
                                // Indices are listed in child order, unsorted, so 5, 1 gives
                                // "Gain[5], Gain[1]".
                                foreach (var index in indices)
                                {
                                    text += (text == "" ? "" : ", ") + string.Format(format, index);
                                }
                            }
                        }
                        else
                        {
                            // No name in this group carries an index, so the key is the plain
                            // name.
                            text += (text == "" ? "" : ", ") + item.Key;
                        }
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// Data Type used by all child parameters.
        /// </summary>
        public string? DataType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The parameter name is a concatenation of the parameter names of all the 
        /// child parameters.
        /// </summary>
        public string ParameterName
        {
            get
            {
                // Only direct children count. Repeated names appear once; a nested group
                // contributes its own joined string.
                return string.Join(", ", ChildTreeItems.Select(x => x.ParameterName).Distinct());
            }
        }

        /// <summary>
        /// Have to get the unit after the child items are created.
        /// </summary>
        public string? Unit
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Get the description of the first child item if all child items share one CANopen address.
        /// </summary>
        public LocalizedString? LocalizedDescription
        {
            get
            {
                _ = ArrayDeviceParameter;
                // The description is only used for single indexed arrays.
                if (ChildTreeItems.GroupBy(x => x.CanOpenAddressSort).Count() == 1)
                {
                    // Children are compared by CanOpenAddressSort, direct children only. With no
                    // children the count is 0 and null is returned.
                    return ChildTreeItems.First().LocalizedDescription;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Block number for Sercos.
        /// </summary>
        public string? Blk
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Default value of the parameter.
        /// </summary>
        public string? Def
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Description of the parameter.
        /// </summary>
        public string? Dsc
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Comment about the parameter from Rexroth PLC definition file.
        /// </summary>
        public string? Cmt
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Access type. rw or ro.
        /// </summary>
        public string? AccessType
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Used to indicate whether pdo mapping is possible
        /// This is used to indicate in what PDO, TxPDO or RxPDO, the parameter is to be mapped, 
        /// as well as whether the mapping is optional or mandatory. Possible values: 
        /// no: Not possible, respectively not permissible. 
        /// optional: Optional mapping, i.e., the objects of this type can, but need not be 
        /// mapped in TxPDO and/or RxPDO. 
        /// TxPDO: The objects of this type shall be mapped in a TxPDO. 
        /// RxPDO: The objects of this type shall be mapped in a RxPDO. 
        /// TRxPDO: As TxPDO, but the mapping into a RxPDO is optional. 
        /// default: Default PDO mapping for this data type, for which PDO reference objects 
        /// and PDO mapping version objects (see subclauses 6.4.3.13.2.3 and 6.4.3.14.1.2) are 
        /// mandatory if their type is not ARR, REC, OS, or DOM. 
        /// If absent, the default value “no” shall be applied.
        /// </summary>
        public string? PdoMapping
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Sort item for CanOpenAddress.
        /// </summary>
        public string CanOpenAddressSort
        {
            // The smallest child key in string order is taken, so keys compare as text, not as
            // numbers. First() throws on a group without children. Nested groups supply their own
            // minimum.
            get
            {
                // Sort by the lowest address.
                return ChildTreeItems.OrderBy(x => x.CanOpenAddressSort).First().CanOpenAddressSort;
            }
        }
        /// <summary>
        /// Sort item for CanOpenIndex.
        /// </summary>
        public string CanOpenIndexSort
        {
            // This follows the same rule as CanOpenAddressSort, applied to the index key.
            get
            {
                // Sort by the lowest index.
                return ChildTreeItems.OrderBy(x => x.CanOpenIndexSort).First().CanOpenIndexSort;
            }
        }
        /// <summary>
        /// Sort item for ProfibusAddress.
        /// </summary>
        public string ProfibusAddressSort
        {
            get
            {
                // Sort by the lowest address.
                return ChildTreeItems.OrderBy(x => x.ProfibusAddressSort).First().ProfibusAddressSort;
            }
        }
        /// <summary>
        /// Sort item for ProfibusSlot.
        /// </summary>
        public string ProfibusSlotSort
        {
            get
            {
                // Sort by the lowest slot.
                return ChildTreeItems.OrderBy(x => x.ProfibusSlotSort).First().ProfibusSlotSort;
            }
        }
        /// <summary>
        /// Sort item for SercosAddress.
        /// </summary>
        public string SercosAddressSort
        {
            get
            {
                // Sort by the lowest IDN.
                return ChildTreeItems.OrderBy(x => x.SercosAddressSort).First().SercosAddressSort;
            }
        }
        /// <summary>
        /// Sort item for FirmwareXmlIndex.
        /// </summary>
        public string FirmwareXmlIndexSort
        {
            // This is a constant for every group, matching FirmwareXmlIndex returning 0.
            get => "00000000";
        }

        /// <summary>
        /// Sort item for ObjectCode.
        /// </summary>
        public string ObjectCodeSort
        {
            // This is a constant for every group, independent of the children's object codes.
            get => "000000000";
        }

        /// <summary>
        /// Sort item for ShortName.
        /// This pads the array index with leading zeroes so that the column can be sorted numerically.
        /// </summary>
        public string ShortNameSort
        {
            get
            {
                // Pad array index with leading zeroes.
                string format = Regex.Replace(ShortName, @"(\[\d+)", "[{0:D8}");
                // Only the first "[digits" match is parsed, while the format above replaces every
                // match. ShortName "Gain[1..3]" gives the format "Gain[{0:D8}..3]" and the result
                // "Gain[00000001..3]". ShortName is rebuilt on each read, three times in this
                // getter.
                var value = new Regex(@"(\[\d+)").Match(ShortName).Value.Replace("[", "");
                if (value != "")
                {
                    // This is an indexed name.
                    return string.Format(format, int.Parse(value));
                }
                else
                {
                    // No index, return the short name.
                    return ShortName;
                }
            }
        }

        /// <summary>
        /// Sort item for ParameterName.
        /// </summary>
        public string ParameterNameSort
        {
            get => ParameterName;
        }

        /// <summary>
        /// The parent container.
        /// </summary>
        public ParameterListViewModel ViewModel { get; set; }
        //@}

        //! \name TreeItemGroup Variables
        //@{
        /// <summary>
        /// Used to both identify the tree item in the ParameterListViewModel 
        /// and sort the items by Name.
        /// </summary>
        internal string GroupName { get; private set; }

        /// <summary>
        /// The variable in the Device tree.
        /// </summary>
        public ArrayDeviceParameter ArrayDeviceParameter { get; private set; }

        /// <summary>
        /// Contains the collection of child items.  
        /// Generally, this collection contains additional
        /// TreeItemGroups while the expander is expanded.
        /// </summary>
        public IList<ITreeItem> ChildTreeItems { get; private set; }
        //@}

        //! \name TreeItemGroup Methods
        //@{
        /// <summary>
        /// Get the child tree item.
        /// If there are grandchildren, get these as well.
        /// </summary>
        public IList<TreeItem> GetAllChildTreeItems()
        {
            // Direct TreeItem children come first, followed by the leaves of nested groups
            // collected depth first, so the result is not in child order. Children of any other
            // ITreeItem type are dropped. A new list is built on every call.
            return ChildTreeItems.OfType<TreeItem>()
                .Concat(ChildTreeItems.OfType<TreeItemGroup>().SelectMany(x => x.GetAllChildTreeItems()))
                .ToList();
        }

        /// <summary>
        /// There is at least one variable with an access of ro or rw in this list of TreeItems.
        /// </summary>
        internal bool ContainsReadOrWritableDeviceParameter()
        {
            // Only leaf items are checked. An item without a DeviceParameter throws if it is
            // reached before a match.
            return GetAllChildTreeItems().Any(x => x.DeviceParameter.IsReadable || x.DeviceParameter.IsWritable);
        }
        //@}

        IDeviceParameter ITreeItem.DeviceParameter { get => ArrayDeviceParameter; }

        string IIdentifiable.UniqueId { get => UniqueId; }
    }
}
