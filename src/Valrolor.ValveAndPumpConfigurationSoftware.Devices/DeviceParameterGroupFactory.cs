/*
 * Builds the fixed tree of named parameter groups for a device model and stores it on that model.
 * Each group resolves its parameters from the model's shell parameter list in one of two ways.
 * Exact internal names go through Find, and any name that is not found is dropped. Names
 * containing wildcards go through FindAllByInternalNameSearchPattern, and the merged matches pass
 * through Distinct. Every lookup runs while the tree is being built, so the groups capture the
 * parameter list only as it stands at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
   /// <summary>
   /// Static holder with no state of its own, so the whole result lives on the device model passed
   /// to Create.
   /// </summary>
   public static class DeviceParameterGroupFactory
   {
      /// <summary>
      /// Replaces deviceModel.DeviceParameterGroups with a newly built tree of eight top-level
      /// groups, from AccessOverCanOpen through CanOpenArrayObject. Each group receives the same
      /// deviceModel instance. deviceModel, its DeviceShell and that shell's DeviceParameterList
      /// must be non-null, or member access throws NullReferenceException before anything is
      /// assigned. The shell's parameter list should already be filled, because every ToList runs
      /// its lookups right away. Parameters added afterwards do not appear in any group until
      /// Create runs again. Calling Create a second time discards the earlier tree and builds new
      /// group objects.
      /// </summary>
      public static void Create(IDeviceModel deviceModel)
      {
         // Leaf groups get an empty child DeviceParameterGroupList, and container groups nest
         // their children in the same constructor call. The Find-based lists keep the order of the
         // names as written and drop nulls, but they do not remove repeats, so a name listed twice
         // can yield the same parameter twice. The pattern-based lists use SelectMany, then
         // Distinct by the parameter type's default equality, so a parameter matched by two
         // patterns, such as "faudsc" and "faudsc_*", appears once. Index numbering follows a
         // fixed layout: PDO n uses slot n-1 and mapping entries 8(n-1) through 8(n-1)+7, so RPDO3
         // reads pdrcob[2] and pdrmap[16] to pdrmap[23].
         deviceModel.DeviceParameterGroups = new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
   new DeviceParameterGroup("AccessOverCanOpen", deviceModel, new List<string> { 
         ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
         new DeviceParameterGroup("CanOpenBitRateAndNodeId", deviceModel, new List<string> { 
               "modide", "canbdr"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
         new DeviceParameterGroup("CanOpenCommunicationProtocols", deviceModel, new List<string> { 
               ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
               new DeviceParameterGroup("SyncProtocol", deviceModel, new List<string> { 
                     "sncmsgcob"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("EmergencyProtocol", deviceModel, new List<string> { 
                     "emgmsgcob"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("RPDOProtocol", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("RPDO1", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("RPDO1Configuration", deviceModel, new List<string> { 
                                 "pdrcob[0]", "pdrtrn[0]", "pdrtim[0]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("RPDO1Mapping", deviceModel, new List<string> { 
                                 "pdrmapnum[0]", "pdrmap[0]", "pdrmap[1]", "pdrmap[2]", "pdrmap[3]", "pdrmap[4]", "pdrmap[5]", "pdrmap[6]", "pdrmap[7]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
                     new DeviceParameterGroup("RPDO2", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("RPDO2Configuration", deviceModel, new List<string> { 
                                 "pdrcob[1]", "pdrtrn[1]", "pdrtim[1]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("RPDO2Mapping", deviceModel, new List<string> { 
                                 "pdrmapnum[1]", "pdrmap[8]", "pdrmap[9]", "pdrmap[10]", "pdrmap[11]", "pdrmap[12]", "pdrmap[13]", "pdrmap[14]", "pdrmap[15]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
                     new DeviceParameterGroup("RPDO3", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("RPDO3Configuration", deviceModel, new List<string> { 
                                 "pdrcob[2]", "pdrtrn[2]", "pdrtim[2]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("RPDO3Mapping", deviceModel, new List<string> { 
                                 "pdrmapnum[2]", "pdrmap[16]", "pdrmap[17]", "pdrmap[18]", "pdrmap[19]", "pdrmap[20]", "pdrmap[21]", "pdrmap[22]", "pdrmap[23]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
                     new DeviceParameterGroup("RPDO4", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("RPDO4Configuration", deviceModel, new List<string> { 
                                 "pdrcob[3]", "pdrtrn[3]", "pdrtim[3]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("RPDO4Mapping", deviceModel, new List<string> { 
                                 "pdrmapnum[3]", "pdrmap[24]", "pdrmap[25]", "pdrmap[26]", "pdrmap[27]", "pdrmap[28]", "pdrmap[29]", "pdrmap[30]", "pdrmap[31]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   }))   })),
               new DeviceParameterGroup("TPDOProtocol", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("TPDO1", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("TPDO1Configuration", deviceModel, new List<string> { 
                                 "pdtcob[0]", "pdttrn[0]", "pdtinh[0]", "pdttim[0]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("TPDO1Mapping", deviceModel, new List<string> { 
                                 "pdtmapnum[0]", "pdtmap[0]", "pdtmap[1]", "pdtmap[2]", "pdtmap[3]", "pdtmap[4]", "pdtmap[5]", "pdtmap[6]", "pdtmap[7]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
                     new DeviceParameterGroup("TPDO2", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("TPDO2Configuration", deviceModel, new List<string> { 
                                 "pdtcob[1]", "pdttrn[1]", "pdtinh[1]", "pdttim[1]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("TPDO2Mapping", deviceModel, new List<string> { 
                                 "pdtmapnum[1]", "pdtmap[8]", "pdtmap[9]", "pdtmap[10]", "pdtmap[11]", "pdtmap[12]", "pdtmap[13]", "pdtmap[14]", "pdtmap[15]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
                     new DeviceParameterGroup("TPDO3", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("TPDO3Configuration", deviceModel, new List<string> { 
                                 "pdtcob[2]", "pdttrn[2]", "pdtinh[2]", "pdttim[2]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("TPDO3Mapping", deviceModel, new List<string> { 
                                 "pdtmapnum[2]", "pdtmap[16]", "pdtmap[17]", "pdtmap[18]", "pdtmap[19]", "pdtmap[20]", "pdtmap[21]", "pdtmap[22]", "pdtmap[23]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
                     new DeviceParameterGroup("TPDO4", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                           new DeviceParameterGroup("TPDO4Configuration", deviceModel, new List<string> { 
                                 "pdtcob[3]", "pdttrn[3]", "pdtinh[3]", "pdttim[3]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                           new DeviceParameterGroup("TPDO4Mapping", deviceModel, new List<string> { 
                                 "pdtmapnum[3]", "pdtmap[24]", "pdtmap[25]", "pdtmap[26]", "pdtmap[27]", "pdtmap[28]", "pdtmap[29]", "pdtmap[30]", "pdtmap[31]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   }))   })),
               new DeviceParameterGroup("SDOProtocol", deviceModel, new List<string> { 
                     "sdoclncob", "sdosrvcob"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
         new DeviceParameterGroup("NMTStateMachine", deviceModel, new List<string> { 
               "grdtim", "liftimfct"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
         new DeviceParameterGroup("DeviceIdentification", deviceModel, new List<string> { 
               ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
               new DeviceParameterGroup("CiA301", deviceModel, new List<string> { 
                     "devtyp", "mandevnam", "manhdwver", "mansfwver", "ideobj[0]", "ideobj[1]", "ideobj[2]", "ideobj[3]"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("CiA408", deviceModel, new List<string> { 
                     "devver", "devcodnum", "sernum", "devdsc", "devmdldsc", "devmdlurl", "devprmcod", "devvennam", "devcap"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
         new DeviceParameterGroup("DeviceControl", deviceModel, new List<string> { 
               ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
               new DeviceParameterGroup("LocalMode", deviceModel, new List<string> { 
                     "locmod"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("StateMachine", deviceModel, new List<string> { 
                     "ctllocdef", "ctlloc", "ctlwrd", "stswrd"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("Bootup", deviceModel, new List<string> { 
                     "pwrdly"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
         new DeviceParameterGroup("SignalRoutingAndScaling", deviceModel, new List<string> { 
               ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
               new DeviceParameterGroup("SetPointValuePath", deviceModel, new List<string> { 
                     "devmoddef", "devmod"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("SpoolPositionSetPointValuePath", deviceModel, new List<string> { 
                           "splpar", "splset", "spluni", "splprf", "splsethld", "spluni", "splprf"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("PressureSetPointValuePath", deviceModel, new List<string> { 
                           "prspar", "prsset", "prsuni", "prsprf", "prssethld", "prsuni", "prsprf"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
               new DeviceParameterGroup("PressureActualValuePath", deviceModel, new List<string> { 
                     "trditfval[*]"   }.SelectMany(x => deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(x)).Distinct().ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("TransducerInterfaceDefinition", deviceModel, new List<string> { 
                           "vlvtrdpar", "vlvtrdpar_*", "vlvtrdmax", "vlvtrditf", "vlvtrdtyp", "vlvtrdtyp_*", "vlvtrdsgn", "vlvtrdsgn_*", "vlvtrdval", "vlvtrdstc"   }.SelectMany(x => deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(x)).Distinct().ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))
,
                     new DeviceParameterGroup("PressureActualValueScaling", deviceModel, new List<string> { 
                           "trdprssigmin_*", "trdprssigmax_*", "trdprsofs_*", "trdprsmin_*", "trdprsmax_*", "trdprsmin", "trdprsmax", "trdprsofs", "trdprssigmin", "trdprssigmax"   }.SelectMany(x => deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(x)).Distinct().ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
               new DeviceParameterGroup("AnalogInputs", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("AnalogInput0", deviceModel, new List<string> { 
                           "an0typ", "an0val"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("AnalogInput1", deviceModel, new List<string> { 
                           "an1typ", "an1val"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("AnalogInput2", deviceModel, new List<string> { 
                           "an2typ", "an2val"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("AnalogInput3", deviceModel, new List<string> { 
                           "an3typ", "an3val"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("AnalogInput4", deviceModel, new List<string> { 
                           "an4typ", "an4val"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("InternalPressureTransducerInput", deviceModel, new List<string> { 
                           "prstrd"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))   })),
               new DeviceParameterGroup("AnalogOutputs", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("AnalogOutput0", deviceModel, new List<string> { 
                           "da0par", "da0typ", "da0val", "da0ref[0]", "da0ref[1]", "da0ref[2]", "da0sca[0]", "da0sca[1]", "da0ofs", "da0limup", "da0limlow", "da0raw"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("AnalogOutput1", deviceModel, new List<string> { 
                           "da1par", "da1typ", "da1val", "da1ref[0]", "da1ref[1]", "da1ref[2]", "da1sca[0]", "da1sca[1]", "da1ofs", "da1limup", "da1limlow", "da1raw"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
               new DeviceParameterGroup("DigitalInputs", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("DigitalInput0", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
               new DeviceParameterGroup("DigitalOutputs", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
                     new DeviceParameterGroup("DigitalOutput0", deviceModel, new List<string> { 
                           ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
                     new DeviceParameterGroup("DigitalOutput1", deviceModel, new List<string> { 
                           "faisaftyp"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
               new DeviceParameterGroup("FreeToUse", deviceModel, new List<string> { 
                     "dums08", "dums16", "dums32", "dumu08", "dumu16", "dumu32", "dumu64", "dumf32", "dumchr", "vars08[*]", "vars16[*]", "vars32[*]", "varu08[*]", "varu16[*]", "varu32[*]"   }.SelectMany(x => deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(x)).Distinct().ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
         new DeviceParameterGroup("ServoValveFunctions", deviceModel, new List<string> { 
               ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
               new DeviceParameterGroup("ControlModes", deviceModel, new List<string> { 
                     "ctlmoddef", "ctlmod"   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("SpoolPositionDemandValueGenerator", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("PressureDemandValueGenerator", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("SpoolPositionController", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("PressureController", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("PressureDemandSignalSign", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("SpoolPositionPressureSwitchOver", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("Monitoring", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("EventHandler", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("DataLogger", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("FunctionGenerator", deviceModel, new List<string> { 
                     ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
         new DeviceParameterGroup("Diagnostics", deviceModel, new List<string> { 
               ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup> { 
               new DeviceParameterGroup("FaultReaction", deviceModel, new List<string> { 
                     "errreg", "faudsc", "faudsc_*", "fauhis", "preerrnum", "preerrfld[*]", "faurea[*]", "fausts[*]", "faustsret[*]"   }.SelectMany(x => deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(x)).Distinct().ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
               new DeviceParameterGroup("InternalErrors", deviceModel, new List<string> { 
                     "errval[*]", "errtim[*]"   }.SelectMany(x => deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(x)).Distinct().ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())) })),
         new DeviceParameterGroup("StoringRestoringParameters", deviceModel, new List<string> { 
               "stopar[*]", "rstpar[*]"   }.SelectMany(x => deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(x)).Distinct().ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>())),
         new DeviceParameterGroup("CanOpenArrayObject", deviceModel, new List<string> { 
               ""   }.Select(x => deviceModel.DeviceShell.DeviceParameterList.Find(x)).Where(x => x != null).ToList(), new DeviceParameterGroupList(new List<DeviceParameterGroup>()))
 });
      }
   }
}
