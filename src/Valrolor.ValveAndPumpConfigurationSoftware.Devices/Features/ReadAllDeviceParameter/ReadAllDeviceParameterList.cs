/*
 * Builds the set of device parameters that a read-all pass should read from a device, starting
 * from another parameter list and dropping entries by the rules in IsValid. The three flags are
 * fixed at construction and steer that filter: whether to keep only parameters that were never
 * uploaded, whether to admit a small fixed set of high access level parameters, and whether to
 * keep parameters gated by a transducer interface. After a read,
 * GetUninitializedHighAccessLevelDeviceParameter reports which high access level parameters still
 * lack a successful upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ReadAllDeviceParameter;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ReadAllDeviceParameter
{
   public class ReadAllDeviceParameterList:FilteredDeviceParameterList
   {
      /// <summary>
      /// The flags are assigned before Initialize so they already hold their values when the source
      /// list is handed over.
      /// </summary>
      public ReadAllDeviceParameterList(IDeviceParameterList deviceParameterList, bool readOnlyUninitialized, bool readHighAccessLevel, bool readTransducerInterfaceStructureContained = true)
      {
         ReadOnlyUninitialized = readOnlyUninitialized;
         ReadHighAccessLevel = readHighAccessLevel;
         ReadTransducerInterfaceStructureContained = readTransducerInterfaceStructureContained;
         Initialize(deviceParameterList);
      }

      public bool ReadOnlyUninitialized { get; }

      public bool ReadHighAccessLevel { get; }

      public bool ReadTransducerInterfaceStructureContained { get; }



      /// <summary>
      /// Walks HighAccessLevelList in its own order and takes the first parameter in this list with
      /// each name, dropping names that are absent. It keeps a parameter if it has never been
      /// uploaded or if its last upload carried an abort code, so only a clean last upload excludes
      /// it.
      /// </summary>
      public IList<Valrolor.ValveAndPumpConfigurationSoftware.Devices.DeviceParameter> GetUninitializedHighAccessLevelDeviceParameter()
      {
         return HighAccessLevelList.Select((string x) => this.FirstOrDefault((Valrolor.ValveAndPumpConfigurationSoftware.Devices.DeviceParameter y) => y.InternalName == x)).Where((Valrolor.ValveAndPumpConfigurationSoftware.Devices.DeviceParameter x) => x is not null && (x.LastUploadTransmission is null || x.LastUploadTransmission.AbortCode is not null)).ToList();
      }

      protected override bool IsValid(DeviceParameter deviceParameter)
      {
         // Finds the first parameter in the owning shell's full list with the same internal name;
         // without a shell this is null.
         var item = deviceParameter?.DeviceShell?.DeviceParameterList.GetAll().Where(x => x.InternalName == deviceParameter.InternalName).FirstOrDefault();
         // Reference equality, so only that first occurrence of a name passes and later duplicates
         // are rejected.
         var uniqueParameter = item == deviceParameter;
         // Every condition must hold. A high access level name passes even when not readable, but
         // only with ReadHighAccessLevel set. ReadOnlyUninitialized admits only parameters with no
         // recorded upload.
         if (base.IsValid(deviceParameter) && (this.ReadTransducerInterfaceStructureContained || !this.isTransducerInterfaceStructureContained(deviceParameter)) && (IsReadable(deviceParameter) || (this.ReadHighAccessLevel && HighAccessLevelList.Contains(deviceParameter.InternalName))) && (!IsDataBlockChild(deviceParameter) && !this.RequiresPreCondition(deviceParameter) && !deviceParameter.IsInternal) && !IgnoreList.Contains(deviceParameter.InternalName) && uniqueParameter && (!this.ReadOnlyUninitialized || deviceParameter.LastUploadTransmission is null))
            return !deviceParameter.InternalName.EndsWith("#00");
         // Any parameter failing one of the conditions above, or whose internal name ends with
         // "#00", ends up here.
         return false;
      }

      private static List<string> IgnoreList { get; } = new List<string>()
      {
        "xmldat",
        "dlgmem"
      };

      /// <summary>
      /// Entries here are pushed behind all others by GetSortIndex; the list is empty, so no
      /// parameter is moved.
      /// </summary>
      private static List<string> MoveToTheEndList { get; } = new List<string>();

      private static List<string> HighAccessLevelList { get; } = new List<string>()
      {
        "C43293opt",
        "C43295opt",
        "lvdfrq"
      };

      protected override int GetSortIndex(Valrolor.ValveAndPumpConfigurationSoftware.Devices.DeviceParameter deviceParameter)
      {
         // Adding 100000 keeps the base ordering among moved parameters while placing them after
         // the rest.
         return base.GetSortIndex(deviceParameter) + (MoveToTheEndList.Contains(deviceParameter.InternalName) ? 100000 : 0);
      }

      /// <summary>
      /// True only when the precondition parameter has one of the two transducer interface names; a
      /// missing precondition gives false.
      /// </summary>
      private bool isTransducerInterfaceStructureContained(Valrolor.ValveAndPumpConfigurationSoftware.Devices.DeviceParameter deviceParameter)
      {
         Valrolor.ValveAndPumpConfigurationSoftware.Devices.DeviceParameter preConditionDeviceParameter = deviceParameter.PreConditionDeviceParameter;
         if (!(preConditionDeviceParameter?.InternalName == "vlvtrditf"))
         {
            return preConditionDeviceParameter?.InternalName == "drvtrdnum";
         }
         return true;
      }
   }
}
