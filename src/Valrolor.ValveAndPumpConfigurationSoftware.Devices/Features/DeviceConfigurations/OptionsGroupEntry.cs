/*
 * Models one six-bit slot of a device options group, identified by group number and sub-index, and
 * links it to the device configuration entries whose bit ranges reach into that slot. At
 * construction it collects those entries by reflection and builds six per-bit data items plus one
 * typed item per overlapping entry. When a device parameter changes,
 * HandleDeviceParameterValueChange looks up this slot's parameter through the
 * OptionsParameterManager and refreshes every data item from it. For an active entry it then
 * pushes values back to the configuration entries through a merged parent group.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Reflection;
   using Valrolor.Common;
   using Properties;

   public class OptionsGroupEntry : NotifyPropertyChangedItem
   {
      private string _description;
      private IntegerDeviceParameter _deviceParameter;
      private bool _isActive;
      private IDataCollection<OptionsGroupData> _bitData;
      private IDataCollection<OptionsGroupData> _propertyData;

      internal OptionsGroupEntry(int subIndex, OptionsGroupEntryBase parentOptionsGroupEntry, OptionsParameterManager optionsParameterManager)
      {
         {
            SubIndex = subIndex;
            ParentOptionsGroupEntry = parentOptionsGroupEntry;
            OptionsParameterManager = optionsParameterManager;

            IDeviceConfiguration deviceConfiguration = ParentOptionsGroupEntry.OptionsGroup.DeviceConfiguration;
            // Reads every non-public instance field of the configuration whose declared type
            // derives directly from OptionsConfigurationEntry, then keeps the entries that match
            // this slot's group and bit window.
            ConfigurationEntires =
            (from x in deviceConfiguration.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
             where x.FieldType.BaseType == typeof(OptionsConfigurationEntry)
             select x.GetValue(deviceConfiguration) as OptionsConfigurationEntry into x
             where isMatchingConfigurationEntry(x)
             select x).ToList();
            // Slot n covers global bits n*6 to n*6+5, so sub-index 2 gets one boolean item for
            // each of bits 12 to 17.
            BitDataInternal = new List<OptionsGroupData>((from x in Enumerable.Range(0, 6)
                                                          select new BooleanOptionsGroupData(SubIndex * 6 + x, this)).ToList<BooleanOptionsGroupData>());
            // Entries of a type that CreatePropertyData does not handle yield null and are dropped
            // here.
            PropertyDataInternal = new List<OptionsGroupData>((from x in ConfigurationEntires
                                                               select CreatePropertyData(x) into x
                                                               where x != null
                                                               select x).ToList());
         }
      }

      public string Description
      {
         get
         {
            // A null lookup leaves the cache empty, so a missing resource is looked up again on
            // the next read.
            if (_description == null)
            {
               // For group 10 and sub-index 3 the key is "GroupEntryDescription0x0A#3".
               _description = Resources.ResourceManager.GetString(
                  String.Format("GroupEntryDescription0x{0:X2}#{1}", ParentOptionsGroupEntry.OptionsGroup.GroupNumber, SubIndex));
            }
            // An empty resource string is cached but still reported as null.
            return !String.IsNullOrEmpty(_description) ? _description : null;
         }
      }

      public int SubIndex { get; }

      public IntegerDeviceParameter DeviceParameter
      {
         get
         {
            return _deviceParameter;
         }
         // Only a different value raises the notification and, when the parent is a
         // MergedOptionsGroupEntry, lets it re-evaluate which entry is active.
         private set
         {
            if (value != _deviceParameter)
            {
               _deviceParameter = value;

               OnPropertyChanged(nameof(DeviceParameter));
               (ParentOptionsGroupEntry as MergedOptionsGroupEntry)?.UpdateActiveOptionsGroupEntry();
            }
         }
      }

      public bool IsActive
      {
         get
         {
            return _isActive;
         }
         internal set
         {
            if (value != _isActive)
            {
               _isActive = value;
               OnPropertyChanged(nameof(IsActive));
            }
         }
      }

      /// <summary>
      /// Only sub-index 0 of group 253 is not removable.
      /// </summary>
      public bool IsRemovable => ParentOptionsGroupEntry.OptionsGroup.GroupNumber != 253 || SubIndex != 0;

      public IDataCollection<OptionsGroupData> BitData
      {
         get
         {
            // The public collection is created on first read and filled once from the internal
            // list.
            if (_bitData == null)
            {
               _bitData = CollectionFactory.Create<OptionsGroupData>();
               _bitData.AddRange(BitDataInternal);
            }
            return _bitData;
         }
      }

      internal List<OptionsGroupData> BitDataInternal { get; }

      public IDataCollection<OptionsGroupData> PropertyData
      {
         get
         {
            if (_propertyData == null)
            {
               _propertyData = CollectionFactory.Create<OptionsGroupData>();
               _propertyData.AddRange(PropertyDataInternal);
            }
            return _propertyData;
         }
      }

      internal List<OptionsGroupData> PropertyDataInternal { get; }

      internal OptionsGroupEntryBase ParentOptionsGroupEntry { get; }

      internal OptionsParameterManager OptionsParameterManager { get; }

      private List<OptionsConfigurationEntry> ConfigurationEntires { get; }

      public void AddDeviceParameter()
      {
         // Delegates to the manager by group number and sub-index; this method does not set
         // DeviceParameter itself.
         OptionsParameterManager.AddDeviceParameter(ParentOptionsGroupEntry.OptionsGroup.GroupNumber, SubIndex);
      }

      public void RemoveDeviceParameter()
      {
         OptionsParameterManager.RemoveDeviceParameter(ParentOptionsGroupEntry.OptionsGroup.GroupNumber, SubIndex);
      }

      internal void HandleDeviceParameterValueChange(IntegerDeviceParameter changedDeviceParameter)
      {
         // Values are pushed back when the changed parameter is the one this entry held, or when
         // the lookup now returns a different parameter.
         bool shouldUpdateValues = (changedDeviceParameter == DeviceParameter);
         IntegerDeviceParameter newDeviceParameter = OptionsParameterManager.Find(ParentOptionsGroupEntry.OptionsGroup.GroupNumber, SubIndex);
         if (newDeviceParameter != DeviceParameter)
         {
            shouldUpdateValues = true;
         }
         // Goes through the setter, so notifications fire only if the parameter actually changed.
         DeviceParameter = newDeviceParameter;

         // Iterates over copies of the lists, and refreshes data items on every call, even when no
         // values are pushed back.
         BitDataInternal.ToList().ForEach(x => x.UpdateFromDeviceParameter());
         PropertyDataInternal.ToList().ForEach(x => x.UpdateFromDeviceParameter());

         if (shouldUpdateValues && IsActive)
         {
            UpdateConfigurationEntriesValues();
         }
      }

      internal void UpdateConfigurationEntriesValues()
      {
         // Does nothing unless the owning group is a MergedOptionsGroup; each matched entry is
         // handed to it in turn.
         ConfigurationEntires.ForEach(x => (ParentOptionsGroupEntry.OptionsGroup as MergedOptionsGroup)?.UpdateConfigurationEntryValue(x));
      }

      /// <summary>
      /// Keeps an entry when its group matches and its range from GlobalStartIndex to
      /// GlobalEndIndex does not lie wholly before or wholly after the slot's six bits. For
      /// sub-index 2, covering bits 12 to 17, an entry spanning 10 to 13 matches, while one
      /// spanning 18 to 20 does not.
      /// </summary>
      private bool isMatchingConfigurationEntry(OptionsConfigurationEntry configurationEntry)
      {
         if (configurationEntry.GroupNumber != ParentOptionsGroupEntry.OptionsGroup.GroupNumber)
         {
            return false;
         }

         int subIndexBoundStart = SubIndex * 6;
         int subIndexBoundEnd = subIndexBoundStart + 5;
         if (configurationEntry.GlobalStartIndex < subIndexBoundStart && configurationEntry.GlobalEndIndex < subIndexBoundStart)
         {
            return false;
         }
         if (configurationEntry.GlobalStartIndex > subIndexBoundEnd && configurationEntry.GlobalEndIndex > subIndexBoundEnd)
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// An entry that begins before the slot's first bit gets UsedOptionsGroupData rather than a
      /// typed item; with bits 12 to 17, an entry spanning 10 to 13 takes that path. Other entries
      /// get enum, string or integer data, checked in that order, or null for any other type.
      /// </summary>
      private OptionsGroupData CreatePropertyData(OptionsConfigurationEntry configurationEntry)
      {
         int subIndexStart = SubIndex * 6;
         if (configurationEntry.GlobalStartIndex < subIndexStart)
         {
            return new UsedOptionsGroupData(configurationEntry.GlobalStartIndex, configurationEntry.GlobalEndIndex, this);
         }

         IEnumOptionsConfigurationEntry enumConfigurationEntry = configurationEntry as IEnumOptionsConfigurationEntry;
         if (enumConfigurationEntry != null)
         {
            return new EnumOptionsGroupData(enumConfigurationEntry.ValueType, configurationEntry.GlobalStartIndex, configurationEntry.GlobalEndIndex, this);
         }

         if (configurationEntry is StringOptionsConfigurationEntry)
         {
            return new StringOptionsGroupData(configurationEntry.GlobalStartIndex, configurationEntry.GlobalEndIndex, this);
         }

         if (configurationEntry is IntegerOptionsConfigurationEntry)
         {
            return new IntegerOptionsGroupData(configurationEntry.GlobalStartIndex, configurationEntry.GlobalEndIndex, this);
         }

         return null;
      }
   }
}
