/*
 * Represents one device reached over a CANopen or CANopen-over-EtherCAT field bus, or a virtual
 * one with no bus. It builds a fixed set of identity and detection parameters from an embedded XML
 * definition and reads or writes any parameter as SDO transmissions. Control starts in Add, which
 * attaches a field bus device and copies its address and interface. Initialize then reads the
 * identification parameters, and once every answer is in, InitializeDeviceModel reads the
 * model-defining ones and EnsureDeviceModel picks a device model. Read and Write queue a
 * transmission and return its GUID strings at once; later completion callbacks store the
 * transmission on the parameter, update the communication log and run per-parameter actions kept
 * in two dictionaries. Connection type and field bus type are derived on demand from the
 * interface, address, current device, configuration and upload results.
 */
using Valrolor.Common;
using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.EtherCat;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class DeviceShell : NotifyPropertyChangedItem, IDeviceShell, IStatusReporter, IDisposable, IComparable<DeviceShell>
    {
        #region Private Members

        /// <summary>
        /// Node id placed in SDO requests whenever the interface is not a plain CanOpenInterface,
        /// that is on the CANopen-over-EtherCAT path. Every block transfer also passes it as a
        /// separate argument.
        /// </summary>
        private const byte ServiceInterfaceNodeId = 127;
        /// <summary>
        /// Passed to block uploads made for the Block read transfer type. The Expedited read path
        /// passes 0x00 in the same argument position instead.
        /// </summary>
        private const byte DefaultProtocolSwitchThreshold = 28;

        /// <summary>
        /// Static, so one lock is shared by every shell. _indexLock guards NextIndex.
        /// _updateDeviceModelLock serializes model re-evaluation across all shells, including its
        /// waits.
        /// </summary>
        private static object _indexLock = "INDEX_LOCK";
        private static object _updateDeviceModelLock = "UPDATE_DEVICE_MODEL_LOCK";

        /// <summary>
        /// An additional shell never initializes: Initialize returns at once while this is true.
        /// </summary>
        private bool _isAdditional = false;
        private bool _isInErrorState;
        private bool _isInitializing;
        private bool _isInitialized;

        /// <summary>
        /// Null when there is no bus address. A null address or a null interface makes
        /// UpdateDeviceConnectionType report Virtual.
        /// </summary>
        private int? _address;
        private string _uniqueId;

        private IFieldBusInterface _fieldBusInterface;
        private IDeviceModel _deviceModel;

        /// <summary>
        /// These fields are resolved once in the constructor by internal name and may be null if a
        /// lookup fails or the type differs. The four ideobj elements, device type and firmware
        /// version form CreateUniqueId.
        /// </summary>
        private readonly IntegerDeviceParameter _vendorIdDeviceParameter;
        private readonly IntegerDeviceParameter _productCodeDeviceParameter;
        private readonly IntegerDeviceParameter _revisionNumberDeviceParameter;
        private readonly IntegerDeviceParameter _serialNumberDeviceParameter;
        private readonly IntegerDeviceParameter _deviceTypeDeviceParameter;
        private readonly IntegerDeviceParameter _deviceCapabilityDeviceParameter;
        private readonly IntegerDeviceParameter _statusWordDeviceParameter;
        /// <summary>
        /// Read as an additional parameter during model initialization. Each change of its value
        /// raises FieldBusType.
        /// </summary>
        private readonly IntegerDeviceParameter _canOpenNodeIdDeviceParameter;

        /// <summary>
        /// A complete, abort-free upload of this parameter makes FieldBusType report CanOpen when
        /// no earlier rule has decided.
        /// </summary>
        private readonly IntegerDeviceParameter _canFieldbusDeviceParameter;

        /// <summary>
        /// PROFIBUS fieldbus ID - number 1
        /// </summary>
        private readonly IntegerDeviceParameter _profibusFieldbus1DeviceParameter;

        /// <summary>
        /// PROFIBUS fieldbus ID - number 2
        /// </summary>
        private readonly IntegerDeviceParameter _profibusFieldbus2DeviceParameter;

        /// <summary>
        /// A complete, abort-free upload of this parameter makes FieldBusType report EtherCat, but
        /// only after the Profibus and CAN checks fail.
        /// </summary>
        private readonly IntegerDeviceParameter _etherCatFieldbusDeviceParameter;

        private readonly IntegerDeviceParameter _C43293optDeviceParameter;
        private readonly IntegerDeviceParameter _C43295optDeviceParameter;

        /// <summary>
        /// Actual CommunicationInterface, like USB, Service or FieldBus
        /// </summary>
        private readonly IntegerDeviceParameter _actualCommunicationInterfaceDeviceParameter;

        /// <summary>
        /// Holds the 71 vlvopt elements, read first during Initialize. Aborts limited to these
        /// elements do not make the device unsupported; they only skip creating the
        /// DeviceConfiguration.
        /// </summary>
        private readonly List<IntegerDeviceParameter> _vlvopts = new List<IntegerDeviceParameter>();

        /// <summary>
        /// The firmware version drives FieldBusType, BlockByteOrder and the unique id, and its
        /// upload gates FieldBusType on non-virtual shells.
        /// </summary>
        private readonly StringDeviceParameter _firmwareVersionDeviceParameter;
        private readonly StringDeviceParameter _manufacturerDeviceNameDeviceParameter;
        private readonly StringDeviceParameter _deviceDescriptionDeviceParameter;

        /// <summary>
        /// Per-parameter callbacks added by RegisterReadCompleteAction and
        /// RegisterWriteCompleteAction. After a real transfer they run on a new thread, each
        /// wrapped in its own try. On the disconnected path they run inline, before the caller's
        /// actions.
        /// </summary>
        private readonly Dictionary<DeviceParameter, IList<Action<DeviceParameter>>> _readCompleteActions = new Dictionary<DeviceParameter, IList<Action<DeviceParameter>>>();
        private readonly Dictionary<DeviceParameter, IList<Action<DeviceParameter>>> _writeCompleteActions = new Dictionary<DeviceParameter, IList<Action<DeviceParameter>>>();

        /// <summary>
        /// Created lazily by FieldBusDevices. Its first entry is CurrentFieldBusDevice.
        /// </summary>
        private NotifyChangeCollection<IFieldBusDevice> _fieldBusDevices;

        /// <summary>
        /// Stays None until DeviceGeneration finds a configuration shell, then keeps that value.
        /// </summary>
        private HydraulicDeviceHardwareGeneration _deviceGeneration = HydraulicDeviceHardwareGeneration.None;

        /// <summary>
        /// Null until the first computation. The DeviceConnectionType getter fills it lazily.
        /// </summary>
        private DeviceConnectionType? _deviceConnectionType;

        /// <summary>
        /// Only stored and notified here. CompareTo orders shells by SortString, not by this value.
        /// </summary>
        private int _sortIndex = int.MinValue;

        /// <summary>
        /// Fallback for DeviceConfigurationShell, used only when the model is not an
        /// IHydraulicDeviceModel.
        /// </summary>
        private IDeviceConfiguration _deviceConfigurationShell;

        public bool _isSelected;

        /// <summary>
        /// Guards only the DeviceConnectionType setter's compare-and-assign. The getter reads
        /// without it.
        /// </summary>
        private object _deviceConnectionTypeLock = new object();

        #endregion Private Members

        #region Public Constructors

        /// <summary>
        /// Firmware version prefixes. When no configuration shell exists, InitBlockByteOrder picks
        /// BigEndian for a version starting with any entry and LittleEndian for any other non-blank
        /// version.
        /// </summary>
        private static List<string> BigEndianList = new List<string>() {
            "B99125",
            "B99224",
            "B99225",
            "B99226",
            "B99282",
            "B99344",
            "CA56962",
            "CA56963",
            "CB68758",
            "CB89143"
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceShell" /> class.
        /// </summary>
        private DeviceShell()
            : base()
        {
            // Gives each instance a distinct Index in creation order. The counter is static, so
            // the increment is locked. The constructor then subscribes
            // OnFieldBusInterfacesCollectionChanged to the gateway's interface collection.
            lock (_indexLock)
            {
                Index = NextIndex++;
            }

            ((INotifyCollectionChanged)FieldBusGateway.Current.FieldBusInterfaces).CollectionChanged += OnFieldBusInterfacesCollectionChanged;

            // Creates three named message buffers of 500 entries each and registers with
            // StatusReporter. Add writes to Info, and Read's completion writes to Errors.
            Status = new StatusReporterStatus();
            Status.AddMessageBuffer("Info", 500, true);
            Status.AddMessageBuffer("Errors", 500, true);
            Status.AddMessageBuffer("Import Command Errors", 500, true);
            StatusReporter.Current.Register(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceShell" /> class.
        /// </summary>
        /// <param name="fieldBusDevice">Field bus device.</param>
        public DeviceShell(IFieldBusDevice fieldBusDevice, bool isAdditional = false)
            : this()
        {
            // The list is created before the XML is loaded. Its collection changes re-raise
            // DeviceParameterList so bindings see parameters added later.
            DeviceParameterList = new DeviceParameterList(this);
            DeviceParameterList.CollectionChanged += (s, a) =>
                {
                    OnPropertyChanged<DeviceShell>(x => x.DeviceParameterList);
                };

            // Each Object gives one parameter's name, type, element count and range, plus its
            // CANopen index and subindex range, and for some a PROFIBUS mapping. For example,
            // vlvopt has num 71 at 0x200C subindices 1 to 71, so it yields vlvopt[0] to
            // vlvopt[70]. ideobj has num 4 at 0x1018 subindices 1 to 4, giving ideobj[0] to
            // ideobj[3].
            string xml = @"<?xml version=""1.0""?>
<Div>
  <Objects>
    <Object>
      <Basic val=""vlvopt"" typ=""u16"" uni=""dimensionless"" num=""71"" sty=""ram"" grp=""man"" accrea=""2"" accwri=""a"" def=""0x0000"" dsc=""ValveOptionWord"" blk=""DCV_NonVolatile_Parameter_Data""/>
      <CANopen ref=""vlvopt"" idx=""0x200C"" fst=""1"" lst=""71"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""mansfwver"" typ=""chr"" uni=""dimensionless"" num=""64"" sty=""rom"" grp=""com"" accrea=""2"" dsc=""ManufacturerSoftwareVersion"" blk=""DS301_Device""/>
      <CANopen ref=""mansfwver"" idx=""0x100A"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""devdsc"" typ=""chr"" uni=""dimensionless"" num=""64"" sty=""cus"" grp=""app"" accrea=""2"" accwri=""2"" dsc=""Description"" blk=""DS408_Device""/>
      <CANopen ref=""devdsc"" idx=""0x6053"" fst=""0"" lst=""0"" pcl=""SDO""/>
      <PROFIBUS ref=""devdsc"" slt=""0"" fst=""33"" lst=""33"" pcl=""ACY""/>
    </Object>
    <Object>
      <Basic val=""mandevnam"" typ=""chr"" uni=""dimensionless"" num=""64"" sty=""fac"" grp=""com"" accrea=""2"" accwri=""a"" dsc=""ManufacturerDeviceName"" blk=""DS301_Device""/>
      <CANopen ref=""mandevnam"" idx=""0x1008"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""stopar"" typ=""u32"" uni=""dimensionless"" num=""4"" sty=""ram"" grp=""com"" accrea=""2"" accwri=""2"" def=""1,1,1,1"" flg=""1"" dsc=""StoreParameters SaveAllParameters SaveCommunicationParameters SaveApplicationParameters SaveManufacturerDefinedParameters"" blk=""DS301_Device""/>
      <CANopen ref=""stopar"" idx=""0x1010"" fst=""1"" lst=""4"" pcl=""SDO""/>
      <PROFIBUS ref=""stopar"" elm=""0"" slt=""0"" fst=""51"" lst=""51"" pcl=""PAR|ACY""/>
      <PROFIBUS ref=""stopar"" elm=""1"" slt=""0"" fst=""212"" lst=""212"" pcl=""PAR|ACY""/>
      <PROFIBUS ref=""stopar"" elm=""2"" slt=""0"" fst=""213"" lst=""213"" pcl=""PAR|ACY""/>
      <PROFIBUS ref=""stopar"" elm=""3"" slt=""0"" fst=""214"" lst=""214"" pcl=""PAR|ACY""/>
    </Object>
    <Object>
      <Basic val=""devtyp"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""rom"" grp=""com"" accrea=""2"" dsc=""DeviceType"" blk=""DS301_Device""/>
      <CANopen ref=""devtyp"" idx=""0x1000"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""devcap"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""fac"" grp=""app"" accrea=""2"" accwri=""a"" min=""16777216"" max=""1061134336"" dsc=""Capability"" blk=""DS408_Device""/>
      <CANopen ref=""devcap"" idx=""0x605F"" fst=""0"" lst=""0"" pcl=""SDO|PDO""/>
      <PROFIBUS ref=""devcap"" slt=""0"" fst=""50"" lst=""50"" pcl=""CYC|PAR|ACY""/>
    </Object>
    <Object>
      <Basic val=""stswrd"" typ=""u16"" uni=""dimensionless"" num=""1"" sty=""ram"" grp=""app"" accrea=""2"" dsc=""StatusWord"" blk=""DS408_Device""/>
      <CANopen ref=""stswrd"" idx=""0x6041"" fst=""0"" lst=""0"" pcl=""SDO|PDO""/>
      <PROFIBUS ref=""stswrd"" slt=""0"" fst=""38"" lst=""38"" pcl=""CYC|PAR|ACY""/>
    </Object>
    <Object>
      <Basic val=""locmodide"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""cus"" grp=""man"" accrea=""2"" accwri=""2"" def=""0x7f"" min=""1"" max=""127"" dsc=""LocalCANModuleIdentifier"" blk=""DCV_LocalCAN""/>
      <CANopen ref=""locmodide"" idx=""0x5B00"" fst=""0"" lst=""0"" pcl=""SDO""/>
      <PROFIBUS ref=""locmodide"" slt=""73"" fst=""1"" lst=""1"" pcl=""PAR|ACY""/>
    </Object>
    <Object>
      <Basic val=""locmodideNEW"" typ=""u08"" uni=""tbd"" num=""1"" sty=""cus"" grp=""man"" accrea=""2"" accwri=""2"" def=""127"" min=""1"" max=""255"" flg=""1"" dsc=""LocalCAN_ModuleIdentifier"" blk=""DCV_Can""/>
      <CANopen ref=""locmodideNEW"" idx=""0x5102"" obc=""VAR"" fst=""0"" lst=""0"" pcl=""SDO|LSS""/>
    </Object>
    <Object>
      <Basic val=""modide"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""ext"" grp=""com"" accrea=""2"" accwri=""2"" def=""0x7f"" min=""1"" max=""127"" flg=""1"" dsc=""ModuleIdentifier"" blk=""DCV_CAN""/>
      <CANopen ref=""modide"" idx=""0x3002"" fst=""0"" lst=""0"" pcl=""SDO|LSS""/>
    </Object>
    <Object>
      <Basic val=""locbdr"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""cus"" grp=""man"" accrea=""2"" accwri=""2"" def=""500000"" max=""1000000"" dsc=""LocalCAN_Bitrate"" blk=""DCV_LocalCAN""/>
      <CANopen ref=""locbdr"" idx=""0x5B01"" fst=""0"" lst=""0"" pcl=""SDO""/>
      <PROFIBUS ref=""locbdr"" slt=""73"" fst=""2"" lst=""2"" pcl=""PAR|ACY""/>
    </Object>
    <Object>
      <Basic val=""loccanbdr"" typ=""u32"" uni=""tbd"" num=""1"" sty=""ext"" grp=""man"" accrea=""2"" accwri=""2"" def=""500000"" min=""10000"" max=""1000000"" flg=""1"" dsc=""LocalCAN_Bitrate"" blk=""DCV_Can""/>
      <CANopen ref=""loccanbdr"" idx=""0x5103"" fst=""0"" lst=""0"" pcl=""SDO|LSS""/>
    </Object>
    <Object>
      <Basic val=""canbdr"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""ext"" grp=""com"" accrea=""2"" accwri=""2"" def=""500000"" min=""10000"" max=""1000000"" flg=""1"" dsc=""Bitrate"" blk=""DCV_CAN""/>
      <CANopen ref=""canbdr"" idx=""0x3003"" fst=""0"" lst=""0"" pcl=""SDO|LSS""/>
    </Object>
    <Object>
      <Basic val=""locnodide"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""ram"" grp=""man"" accrea=""2"" def=""127"" dsc=""LocalCAN_NodeId"" blk=""CiA301""/>
      <CANopen ref=""locnodide"" idx=""0x500B"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""nodide"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""ram"" grp=""com"" accrea=""2"" dsc=""NodeId"" blk=""DS301_CAN""/>
      <CANopen ref=""nodide"" idx=""0x100B"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <!-- Used to detect CAN fieldbus (not service CAN) -->
      <Basic val=""emgmsgcob"" typ=""u32"" uni=""tbd"" num=""1"" sty=""cus"" grp=""com"" accrea=""2"" def=""0x000000ff"" min=""0x00000081"" max=""0x000000ff"" dsc=""CobIdEmergencyMessage"" blk=""CiA301_CAN""/>
      <CANopen ref=""emgmsgcob"" idx=""0x1014"" obc=""VAR"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <!-- Used to detect Profibus fieldbus -->
      <Basic val=""promodide"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""cus"" grp=""man"" accrea=""2"" accwri=""2"" min=""1"" max=""126"" dsc=""ModuleIdentifier"" blk=""DCV_Profibus""/>
      <CANopen ref=""promodide"" idx=""0x4446"" fst=""0"" lst=""0"" pcl=""SDO""/>
      <PROFIBUS ref=""promodide"" slt=""64"" fst=""0"" lst=""0"" pcl=""PAR|ACY""/>
    </Object>
    <Object>
      <Basic val=""ideobj"" typ=""u32"" uni=""dimensionless"" num=""4"" sty=""fac"" grp=""com"" accrea=""2"" accwri=""a"" min=""0x00000028,0,0,0"" max=""0x00000028,0xffffffff,0xffffffff,0xffffffff"" dsc=""IdentityObject VendorId ProductCode RevisionNumber SerialNumber"" blk=""DS301_Device""/>
      <CANopen ref=""ideobj"" idx=""0x1018"" fst=""1"" lst=""4"" pcl=""SDO""/>
    </Object>
    <Object>
      <!-- Used to detect Profibus fieldbus -->
      <Basic val=""pronodide"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""ram"" grp=""man"" accrea=""2"" min=""1"" max=""126"" dsc=""ActualNodeIdentifier"" blk=""DCV_Profibus""/>
      <CANopen ref=""pronodide"" idx=""0x4449"" fst=""0"" lst=""0"" pcl=""SDO""/>
      <PROFIBUS ref=""pronodide"" slt=""64"" fst=""33"" lst=""33"" pcl=""PAR|ACY""/>
    </Object>
    <Object>
      <Basic val=""vlvtrdmax"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""rom"" grp=""app"" accrea=""2"" def=""4"" dsc=""MaxInterfaceNumber"" blk=""CiA408_Valve_ActualValueConditioning""/>
      <CANopen ref=""vlvtrdmax"" idx=""0x6100"" obc=""VAR"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""drvtrdmax"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""rom"" grp=""app"" accrea=""2"" def=""8"" dsc=""MaxInterfaceNo"" blk=""DS408_Drive_ActualValueConditioning"" cmt=""""/>
      <CANopen ref=""drvtrdmax"" idx=""0x6200"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""evtena"" typ=""u08"" uni=""dimensionless"" num=""8"" sty=""cus"" grp=""man"" flg=""0"" accrea=""2"" accwri=""2"" def=""0,0,0,0,0,0,0,0"" min=""0,0,0,0,0,0,0,0"" max=""1,1,1,1,1,1,1,1"" dsc=""Event_Enable"" blk=""EventHandler""/>
      <CANopen ref=""evtena"" idx=""0x2909"" fst=""1"" lst=""8"" obc=""ARR"" pcl=""SDO|PDO"" ObjectName="""" EntryName=""""/>
    </Object>
    <Object>
      <Basic val=""C43293opt"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""ram"" grp=""man"" accrea=""a"" accwri=""a"" flg=""1"" dsc=""C43293IdentifcationEEPROM"" blk=""DCV_NonVolatile_Parameter_Data""/>
      <CANopen ref=""C43293opt"" idx=""0x2008"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""C43295opt"" typ=""u32"" uni=""dimensionless"" num=""1"" sty=""ram"" grp=""man"" accrea=""a"" accwri=""a"" flg=""1"" dsc=""C43295IdentifcationEEPROM"" blk=""DCV_NonVolatile_Parameter_Data""/>
      <CANopen ref=""C43295opt"" idx=""0x2009"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <!-- Used to detect EtherCAT fieldbus -->
      <Basic val=""smctnchn"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""rom"" grp=""com"" accrea=""4"" accwri=""a"" def=""4"" dsc=""SM_CommunicationType_NoOfChannels"" blk=""DCV_EtherCAT""/>
      <CANopen ref=""smctnchn"" idx=""0x1C00"" fst=""0"" lst=""0"" pcl=""SDO""/>
    </Object>
    <Object>
      <Basic val=""actcomitf"" typ=""u08"" uni=""dimensionless"" num=""1"" sty=""ram"" grp=""man"" accrea=""2"" dsc=""ActualCommunicationInterface"" blk=""DCV_Hardware""/>
      <CANopen ref=""actcomitf"" idx=""0x2020"" obc=""REC"" fst=""1"" lst=""1"" pcl=""SDO""/>
    </Object>  </Objects>
</Div>
";
            // The XML is encoded as UTF-8 into a memory stream and handed to
            // DeviceParameterFactory with this shell. The out dictionary and the empty callback
            // are not used afterwards. Every Find below depends on this step having put the
            // definitions into DeviceParameterList.
            using (var source = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
            {
                SortedDictionary<int, string> dictionary;

                DeviceParameterFactory.EnsureDeviceParameterList(this, "",
                    out dictionary, x =>
                    {
                    },
                    source);
            }

            // Array elements are found as name[i] with a zero-based i, matching the dsc order
            // VendorId, ProductCode, RevisionNumber, SerialNumber. The as cast yields null when a
            // name is missing or of another parameter type.
            _vendorIdDeviceParameter = DeviceParameterList.Find("ideobj[0]") as IntegerDeviceParameter;
            _productCodeDeviceParameter = DeviceParameterList.Find("ideobj[1]") as IntegerDeviceParameter;
            _revisionNumberDeviceParameter = DeviceParameterList.Find("ideobj[2]") as IntegerDeviceParameter;
            _serialNumberDeviceParameter = DeviceParameterList.Find("ideobj[3]") as IntegerDeviceParameter;

            _deviceTypeDeviceParameter = DeviceParameterList.Find("devtyp") as IntegerDeviceParameter;
            _deviceCapabilityDeviceParameter = DeviceParameterList.Find("devcap") as IntegerDeviceParameter;
            _statusWordDeviceParameter = DeviceParameterList.Find("stswrd") as IntegerDeviceParameter;
            _canOpenNodeIdDeviceParameter = DeviceParameterList.Find("nodide") as IntegerDeviceParameter;
            _canFieldbusDeviceParameter = DeviceParameterList.Find("emgmsgcob") as IntegerDeviceParameter;
            _profibusFieldbus1DeviceParameter = DeviceParameterList.Find("pronodide") as IntegerDeviceParameter;
            _profibusFieldbus2DeviceParameter = DeviceParameterList.Find("promodide") as IntegerDeviceParameter;
            _etherCatFieldbusDeviceParameter = DeviceParameterList.Find("smctnchn") as IntegerDeviceParameter;

            _actualCommunicationInterfaceDeviceParameter = DeviceParameterList.Find("actcomitf") as IntegerDeviceParameter;

            // Must match num in the vlvopt definition. Any index Find cannot resolve adds a null
            // entry, which GetInitializingDeviceParameter filters out.
            int vlvoptCount = 71;
            _vlvopts = new List<IntegerDeviceParameter>();
            for (int i = 0; i < vlvoptCount; i++)
            {
                string path = string.Format("vlvopt[{0}]", i);
                _vlvopts.Add(DeviceParameterList.Find(path) as IntegerDeviceParameter);
            }

            _firmwareVersionDeviceParameter = DeviceParameterList.Find("mansfwver") as StringDeviceParameter;
            _manufacturerDeviceNameDeviceParameter = DeviceParameterList.Find("mandevnam") as StringDeviceParameter;
            _deviceDescriptionDeviceParameter = DeviceParameterList.Find("devdsc") as StringDeviceParameter;

            // FieldBusType reads these parameters, so every change of their Value re-raises it.
            new List<DeviceParameter>()
            {
                _firmwareVersionDeviceParameter,
                _canFieldbusDeviceParameter,
                _profibusFieldbus1DeviceParameter,
                _profibusFieldbus2DeviceParameter,
                _etherCatFieldbusDeviceParameter,
                _canOpenNodeIdDeviceParameter
            }
            .ForEach(x =>
            {
                x.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged<DeviceShell>(y => y.FieldBusType);
                    }
                };
            });

            // Vendor id, device type and capability decide the model kind, so changing any of them
            // re-runs EnsureDeviceModel. Nothing happens while DeviceModel is null; the first
            // model comes from InitializeDeviceModel.
            new List<DeviceParameter>()
            {
                _vendorIdDeviceParameter,
                _deviceTypeDeviceParameter,
                _deviceCapabilityDeviceParameter
            }
            .ForEach(x =>
                {
                    x.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Value" &&
                            DeviceModel != null)
                        {
                            // Held across all shells. Even the polling thread below takes it again
                            // before ensuring the model.
                            lock (_updateDeviceModelLock)
                            {
                                if (DeviceModel.State == DeviceModelState.Initializing)
                                {
                                    // While the model is still initializing, a background thread
                                    // polls every 100 ms until the state changes, then ensures the
                                    // model under the lock. The handler itself returns at once.
                                    var thread = new Thread(() =>
                                    {
                                        while (DeviceModel.State == DeviceModelState.Initializing)
                                        {
                                            Thread.Sleep(100);
                                        }

                                        lock (_updateDeviceModelLock)
                                        {
                                            EnsureDeviceModel();
                                        }
                                    });
                                    thread.Start();
                                    return;
                                }

                                // Otherwise the handler waits 2500 ms before re-evaluating. The
                                // static lock is held during the wait, so model updates of every
                                // other shell wait as well.
                                Thread.Sleep(2500);
                                EnsureDeviceModel();
                            }
                        }
                    };
                });

            // Error state is recomputed from the status word on every value change. NotReady
            // counts as an error alongside the three fault states.
            if (_statusWordDeviceParameter != null)
            {
                _statusWordDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        IsInErrorState = new[]
                            {
                                StateMachineState.NotReady,
                                StateMachineState.Fault,
                                StateMachineState.FaultHold,
                                StateMachineState.FaultReaction
                            }
                            .Contains(Features.StateMachine.StateMachine.GetCurrentState(_statusWordDeviceParameter));
                    }
                };
            }

            // DeviceConnectionInterface falls back to this parameter's value, so each change
            // re-raises it.
            if (_actualCommunicationInterfaceDeviceParameter != null)
            {
                _actualCommunicationInterfaceDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged<DeviceShell>(y => y.DeviceConnectionInterface);
                    }
                };
            }

            // The same delegate instance is later registered in Add and unregistered in Remove.
            TransmissionReceivedAction = HandleTransmissionReceived;

            // With the default false this is no change, so no Initialize runs here. Add then
            // starts initialization when it receives the first device; a null device is ignored.
            IsAdditional = isAdditional;
            Add(fieldBusDevice);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceShell" /> class.
        /// </summary>
        /// <param name="fieldBusInterface">Field bus interface.</param>
        /// <param name="address">Address.</param>
        /// <param name="vendorId">Vendor id.</param>
        /// <param name="productCode">Product code.</param>
        /// <param name="revisionNumber">Revision number.</param>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="deviceProfilNumber">Device profile number.</param>
        /// <param name="firmwareVersion">Firmware version.</param>
        /// <param name="manufacturerDeviceName">Manufacturer device name.</param>
        /// <param name="deviceDescription">Device description.</param>
        public DeviceShell(FieldBusInterface fieldBusInterface, int? address, long vendorId, long productCode, long revisionNumber, long serialNumber, long deviceProfilNumber, long deviceCapability, string firmwareVersion, string manufacturerDeviceName, string deviceDescription)
            : this(null, false)
        {
            // Chained with a null device, so the shell has no CurrentFieldBusDevice. These two
            // setters therefore make it Offline when both are set, or Virtual otherwise.
            FieldBusInterface = fieldBusInterface;
            Address = address;

            // DeviceModel is still null, so the model handler ignores these changes. FieldBusType
            // notifications still fire.
            _vendorIdDeviceParameter.Value = vendorId;
            _productCodeDeviceParameter.Value = productCode;
            _revisionNumberDeviceParameter.Value = revisionNumber;
            _serialNumberDeviceParameter.Value = serialNumber;

            _deviceTypeDeviceParameter.Value = deviceProfilNumber;
            _deviceCapabilityDeviceParameter.Value = deviceCapability;
            _firmwareVersionDeviceParameter.Value = firmwareVersion;
            _manufacturerDeviceNameDeviceParameter.Value = manufacturerDeviceName;
            _deviceDescriptionDeviceParameter.Value = deviceDescription;

            // Computed once here; Initialize computes it again when it finishes.
            UniqueId = CreateUniqueId();
            // The shell is not Online, so Initialize runs every completion synchronously. It
            // creates the DeviceConfiguration when vlvopt[0] has a parent array, sets the byte
            // order, builds the model and sets IsInitialized before returning.
            Initialize();

            // Runs model selection again. EnsureDeviceModel keeps the existing model when its kind
            // is unchanged.
            InitializeDeviceModel();

            // With no configuration shell, a blank firmwareVersion makes InitBlockByteOrder log
            // and throw, both here and inside Initialize, so construction fails.
            InitBlockByteOrder();
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets a flag indicating whether this shell is an additional shell.
        /// </summary>
        public bool IsAdditional
        {
            get
            {
                return _isAdditional;
            }
            // Switching to true stops initialization before it begins. Initialize returns at once
            // when IsAdditional is true, so only a change to false starts work, and only if the
            // shell is not already initializing or removed.
            internal set
            {
                if (value != _isAdditional)
                {
                    _isAdditional = value;
                    OnPropertyChanged<DeviceShell>(x => x.IsAdditional);

                    Initialize();
                }
            }
        }

        /// <summary>
        /// Gets a flag indicating whether atleast one field bus device of this shell is in an error state.
        /// </summary>
        public bool IsInErrorState
        {
            get
            {
                return _isInErrorState;
            }
            // Set from the status word handler. Notifies only on real changes.
            internal set
            {
                if (value != _isInErrorState)
                {
                    _isInErrorState = value;
                    OnPropertyChanged<DeviceShell>(x => x.IsInErrorState);
                }
            }
        }

        /// <summary>
        /// Gets a flag indicating whether this shell is in initialization state.
        /// </summary>
        public bool IsInitializing
        {
            get
            {
                return _isInitializing;
            }
            // Set true when Initialize starts and cleared from InitializeDeviceModel's completion.
            internal set
            {
                if (value != _isInitializing)
                {
                    _isInitializing = value;
                    OnPropertyChanged<DeviceShell>(x => x.IsInitializing);
                }
            }
        }

        /// <summary>
        /// When true, both Initialize and InitializeDeviceModel return without reading anything.
        /// </summary>
        internal bool IsRemoved { get; set; }

        /// <summary>
        /// Gets a flag indicating whether this shell has been initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            // Set when Initialize finishes, or when the device is judged unknown or unsupported.
            internal set
            {
                if (value != _isInitialized)
                {
                    _isInitialized = value;
                    OnPropertyChanged<DeviceShell>(x => x.IsInitialized);
                }
            }
        }

        /// <summary>
        /// Notifies by string name, unlike most setters here, which use the expression overload.
        /// </summary>
        public int SortIndex
        {
            get
            {
                return _sortIndex;
            }
            set
            {
                if (value != _sortIndex)
                {
                    _sortIndex = value;
                    OnPropertyChanged("SortIndex");
                }
            }
        }

        /// <summary>
        /// False only when the current device is a CanOpenOverEtherCatDevice flagged unknown. With
        /// no device, null != true gives true, and other device types also give true.
        /// </summary>
        public bool IsConfigurable
        {
            get
            {
                return (CurrentFieldBusDevice as CanOpenOverEtherCatDevice)?.IsUnknown != true;
            }
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        public int? Address
        {
            get
            {
                return _address;
            }
            // Private; each change recomputes the connection type.
            private set
            {
                if (value != _address)
                {
                    _address = value;
                    OnPropertyChanged<DeviceShell>(x => x.Address);

                    UpdateDeviceConnectionType();
                }
            }
        }

        /// <summary>
        /// Gets the unique id.
        /// </summary>
        public string UniqueId
        {
            get
            {
                return _uniqueId;
            }
            // When the detector already holds shells, the notification is raised from a new thread
            // after 500 ms rather than inline. The field itself is updated at once.
            private set
            {
                if (value != _uniqueId)
                {
                    _uniqueId = value;
                    if (DeviceShellDetector.Current.DeviceShells.Any())
                    {
                        var thread = new Thread(() =>
                            {
                                Thread.Sleep(500);
                                OnPropertyChanged<DeviceShell>(x => x.UniqueId);
                            });
                        thread.Start();
                    }
                    else
                    {
                        OnPropertyChanged<DeviceShell>(x => x.UniqueId);
                    }
                }
            }
        }

        /// <summary>
        /// Computed on first read. The .Value access is safe because UpdateDeviceConnectionType
        /// assigns a value on every path.
        /// </summary>
        public DeviceConnectionType DeviceConnectionType
        {
            get
            {
                if (_deviceConnectionType == null)
                {
                    UpdateDeviceConnectionType();
                }

                return _deviceConnectionType.Value;
            }
            private set
            {
                lock (_deviceConnectionTypeLock)
                {
                    if (value != _deviceConnectionType)
                    {
                        _deviceConnectionType = value;
                        OnPropertyChanged("DeviceConnectionType");
                    }
                }
            }
        }

        /// <summary>
        /// Virtual when there is no interface or no address. Otherwise Offline without a current
        /// device and Online with one. For example, after Remove takes the last device, Address and
        /// interface are kept, so the shell becomes Offline rather than Virtual.
        /// </summary>
        private void UpdateDeviceConnectionType()
        {
            if (FieldBusInterface == null ||
                !Address.HasValue)
            {
                DeviceConnectionType = DeviceConnectionType.Virtual;
                return;
            }

            DeviceConnectionType = CurrentFieldBusDevice == null ? DeviceConnectionType.Offline : DeviceConnectionType.Online;
        }

        /// <summary>
        /// Checks run in order: Virtual shells report Virtual, EtherCAT shells with a
        /// CanOpenOverEtherCatDevice report EtherCAT, and everything else uses the actcomitf value
        /// cast to the enum, or Uninitialized when that parameter is missing.
        /// </summary>
        public DeviceConnectionInterfaces DeviceConnectionInterface
        {
            get
            {
                // If virtual -> return virtual
                if (DeviceConnectionType == DeviceConnectionType.Virtual)
                {
                    return DeviceConnectionInterfaces.Virtual;
                }

                // EtherCat special case
                if (FieldBusType == FieldBusType.EtherCat &&
                    CurrentFieldBusDevice is CanOpenOverEtherCatDevice)
                {
                    return DeviceConnectionInterfaces.EtherCAT;
                }

                // Anything else
                return _actualCommunicationInterfaceDeviceParameter == null ?
                    DeviceConnectionInterfaces.Uninitialized :
                    (DeviceConnectionInterfaces)_actualCommunicationInterfaceDeviceParameter.Value;
            }
        }

        public FieldBusType FieldBusType
        {
            get
            {
                // Decided by the first rule that matches: unsupported or not-yet-uploaded firmware
                // gives Unknown, then the configuration's own fieldbus, then its hardware string,
                // then its CAN service-interface flag, then the firmware version text, then
                // successful uploads of the Profibus, CAN and EtherCAT detection parameters in
                // that order.
                FieldBusType t = FieldBusType.Unknown;

                // If CAN shell and FW file not downloaded
                if (DeviceModel is UnsupportedDeviceModel ||
                    (_firmwareVersionDeviceParameter.LastUploadTransmission == null &&
                    DeviceConnectionType != DeviceConnectionType.Virtual))
                {
                    // On an Offline or Online shell nothing is reported until the firmware version
                    // has been uploaded at least once. A Virtual shell skips this gate.
                    return FieldBusType.Unknown;
                }

                // If Virtual shell
                if (DeviceConfigurationShell != null && DeviceConfigurationShell.DeviceFieldbus != FieldBusType.Unknown)
                {
                    // A virtual configuration that names its fieldbus takes precedence over every
                    // other source.
                    return DeviceConfigurationShell.DeviceFieldbus;
                }

                // First HW files
                if (DeviceConfigurationShell != null)
                {
                    // Hardware information from the configuration is converted with the same
                    // converter used for the firmware version below.
                    t = FirmwareVersionFieldBusTypeConverter.Convert(DeviceConfigurationShell.FieldBusHardware);
                    if (t != FieldBusType.Unknown)
                    {
                        return t;
                    }

                    // A CAN service interface counts as CanOpen only when the hardware string gave
                    // no type.
                    if (DeviceConfigurationShell.IsCanServiceInterface)
                    {
                        return FieldBusType.CanOpen;
                    }
                }

                // Then with firmware
                t = FirmwareVersionFieldBusTypeConverter.Convert(_firmwareVersionDeviceParameter.Value);
                // Unknown from the firmware text falls through to the detection parameters.
                if (t != FieldBusType.Unknown)
                {
                    return t;
                }

                // and with parameters
                if ((_profibusFieldbus1DeviceParameter.LastUploadTransmission != null &&
                     _profibusFieldbus1DeviceParameter.LastUploadTransmission.IsComplete &&
                     _profibusFieldbus1DeviceParameter.LastUploadTransmission.AbortCode == null) ||
                    (_profibusFieldbus2DeviceParameter.LastUploadTransmission != null &&
                    _profibusFieldbus2DeviceParameter.LastUploadTransmission.IsComplete &&
                    _profibusFieldbus2DeviceParameter.LastUploadTransmission.AbortCode == null))
                {
                    // Either Profibus parameter answering without abort is enough. Profibus is
                    // checked before CAN and EtherCAT, so a device answering several is reported
                    // as Profibus.
                    return FieldBusType.Profibus;
                }
                if (_canFieldbusDeviceParameter.LastUploadTransmission != null &&
                    _canFieldbusDeviceParameter.LastUploadTransmission.IsComplete &&
                    _canFieldbusDeviceParameter.LastUploadTransmission.AbortCode == null)
                {
                    // Reached only when neither Profibus parameter answered cleanly.
                    return FieldBusType.CanOpen;
                }
                if (_etherCatFieldbusDeviceParameter.LastUploadTransmission != null &&
                    _etherCatFieldbusDeviceParameter.LastUploadTransmission.IsComplete &&
                    _etherCatFieldbusDeviceParameter.LastUploadTransmission.AbortCode == null)
                {
                    // Last detection rule. With no clean answers at all, the result is Unknown.
                    return FieldBusType.EtherCat;
                }

                return FieldBusType.Unknown;
            }
        }

        public FieldbusOdiProtocolType DeviceFieldbusOdiProtocol
        {
            get
            {
                // Precondition: DeviceConfigurationShell must be non-null when this is read.
                return DeviceConfigurationShell.DeviceFieldbusOdiProtocol;
            }
        }

        /// <summary>
        /// Gets the field bus interface.
        /// </summary>
        public IFieldBusInterface FieldBusInterface
        {
            get
            {
                return _fieldBusInterface;
            }
            private set
            {
                if (value != _fieldBusInterface)
                {
                    _fieldBusInterface = value;
                    OnPropertyChanged<DeviceShell>(x => x.FieldBusInterface);

                    UpdateDeviceConnectionType();
                }
            }
        }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        public IDeviceModel DeviceModel
        {
            get
            {
                return _deviceModel;
            }
            // Replacing the model disposes the previous one first. Assigning null, as Dispose
            // does, just disposes the current model.
            private set
            {
                if (value != _deviceModel)
                {
                    // The old model is disposed before the field changes, so the notifications
                    // below see only the new model.
                    if (_deviceModel != null)
                    {
                        _deviceModel.Dispose();
                    }

                    _deviceModel = value;
                    OnPropertyChanged<DeviceShell>(x => x.DeviceModel);
                    OnPropertyChanged<DeviceShell>(x => x.FieldBusType);
                    OnPropertyChanged<DeviceShell>(x => x.DeviceConnectionInterface);
                    OnPropertyChanged<DeviceShell>(x => x.ValrolorDevice);
                }
            }
        }

        /// <summary>
        /// Scales the 2000 ms timeout set on every write transmission; reads set no timeout here.
        /// Null counts as 1 and negatives as 0. For example, 1.5 gives 3000 ms and -2 gives 0 ms.
        /// </summary>
        public double? TransferTimeoutFactor { get; set; }

        /// <summary>
        /// Gets the list of device parameter.
        /// </summary>
        public IDeviceParameterList DeviceParameterList { get; private set; }

        /// <summary>
        /// Gets the active field bus device.
        /// </summary>
        public IFieldBusDevice CurrentFieldBusDevice
        {
            // Null when no device is attached. Every derived property treats that as offline or
            // virtual.
            get
            {
                return FieldBusDevices.FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the field bus devices.
        /// </summary>
        public NotifyChangeCollection<IFieldBusDevice> FieldBusDevices
        {
            get
            {
                // Created on first access. The collection's change callback re-raises
                // FieldBusDevices.
                return _fieldBusDevices ?? (_fieldBusDevices = new NotifyChangeCollection<IFieldBusDevice>(() =>
                {
                    OnPropertyChanged<DeviceShell>(x => x.FieldBusDevices);
                }));
            }
        }

        /// <summary>
        /// Assigned once from the static counter and never reused within the process.
        /// </summary>
        internal int Index { get; private set; }

        /// <summary>
        /// Counts timeout retries in Initialize. It is not reset in this class, so the limit
        /// applies over the shell's lifetime.
        /// </summary>
        private int InitializationCounter { get; set; }

        /// <summary>
        /// Holds the delegate registered on each device's interface.
        /// </summary>
        private Action<IFieldBusTransmission> TransmissionReceivedAction { get; set; }

        /// <summary>
        /// Static counter read and incremented only under _indexLock.
        /// </summary>
        private static int NextIndex { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Reads the specified device parameter.
        /// </summary>
        /// <param name="deviceParameter">Device parameter.</param>
        public IList<string> Read(DeviceParameter deviceParameter, bool readShadowParameter = true, bool handlePreConditions = true, bool addCommunicationLogEntry = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
        {
            // Each Read writes a start entry and a finish entry. addCommunicationLogEntry only
            // decides whether they go to Logger.Add or Logger.AddDetail.
            var logEntry = new LogEntry(GetType(), string.Format(" -> Read {0}",
                deviceParameter != null && deviceParameter.InternalName != null ? deviceParameter.InternalName :
                deviceParameter != null && deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);

            if (addCommunicationLogEntry)
            {
                Logger.Add(logEntry);
            }
            else
            {
                Logger.AddDetail(logEntry);
            }

            List<string> result = new List<string>();

            // Interface, address and device are taken from the parameter's own shell, not from
            // this one. A parameter of another shell is therefore sent over that shell's bus,
            // while callbacks and the log stay here.
            var fieldBusInterface = (deviceParameter == null) ? null : deviceParameter.DeviceShell == null ? null : deviceParameter.DeviceShell.FieldBusInterface;
            var address = (deviceParameter == null) ? null : deviceParameter.DeviceShell == null ? null : deviceParameter.DeviceShell.Address;
            var currentFieldBusDevice = ((deviceParameter == null) ? null : deviceParameter.DeviceShell == null ? null : deviceParameter.DeviceShell.CurrentFieldBusDevice) as CanOpenOverEtherCatDevice;

            // Disconnected path: registered read actions run inline, then completeAction, then
            // failCompleteAction; successCompleteAction never runs. The returned list is empty, so
            // there are no ids to match.
            if (deviceParameter == null ||
                deviceParameter.CanOpenAddress == null ||
                fieldBusInterface == null ||
                address == null)
            {
                if (deviceParameter != null &&
                    this._readCompleteActions.ContainsKey(deviceParameter))
                {
                    this._readCompleteActions[deviceParameter].ToList().ForEach(x =>
                        {
                            x.Invoke(deviceParameter);
                        });
                }

                if (completeAction != null)
                {
                    completeAction.Invoke(deviceParameter);
                }

                if (failCompleteAction != null)
                {
                    failCompleteAction.Invoke(deviceParameter);
                }

                logEntry = new LogEntry(GetType(), string.Format(" <- No Read for {0} - disconnected",
                    deviceParameter != null && deviceParameter.InternalName != null ? deviceParameter.InternalName :
                    deviceParameter != null && deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);

                if (addCommunicationLogEntry)
                {
                    Logger.Add(logEntry);
                }
                else
                {
                    Logger.AddDetail(logEntry);
                }

                return result;
            }

            // precondition
            if (handlePreConditions && deviceParameter.PreConditionDeviceParameter != null)
            {
                // Pins the precondition parameter to its required value, so incoming answers
                // cannot overwrite it before it is written. The write's completion releases the
                // lock.
                deviceParameter.PreConditionDeviceParameter.SetWriteLock(deviceParameter.PreConditionDeviceParameterValue);

                // The precondition write is queued before the read, writes only a detail log
                // entry, but still updates the communication log. Its completion copies the
                // download transmission onto the read parameter so the read's error check can
                // include it. Its ids come first in the result.
                var tmpResult = this.Write(deviceParameter.PreConditionDeviceParameter, deviceParameter.PreConditionDeviceParameter.ToByteArray(deviceParameter.PreConditionDeviceParameterValue),
                    writeShadowParameter: false, handlePreConditions: false, addCommunicationLogEntry: false, forceUpdateCommunicationLog: true, completeAction: x =>
                        {
                            deviceParameter.LastPreConditionDownloadTransmission = deviceParameter.PreConditionDeviceParameter.LastDownloadTransmission;
                        });

                result.AddRange(tmpResult);
            }

            // A device whose configuration supports expedited SDO but neither segmented nor block
            // transfer cannot upload strings in one go. Such string parameters are read one
            // character per subindex instead, and that method's ids are returned.
            bool tmpSegmentedNotSupported = false;
            {
                if (DeviceConfigurationShell != null)
                {
                    tmpSegmentedNotSupported = (DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported && !DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported && !DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported);
                }
                // Only string parameters are diverted. Integer parameters still use the normal
                // transmission below.
                if ((tmpSegmentedNotSupported) && (deviceParameter is StringDeviceParameter))
                {
                    result.AddRange(ReadStingDeviceParameterByteByByte(deviceParameter as StringDeviceParameter, addCommunicationLogEntry, completeAction, successCompleteAction, failCompleteAction, communicationLogEntityAction));

                    return result;
                }
            }

            // Runs when the transmission finishes, in the order written: apply data, store the
            // transmission, update the log, start registered actions, then the caller's callbacks
            // in finally, then the final log entry.
            Action<IFieldBusTransmission> internalCompleteAction = x =>
                {
                    try
                    {
                        // Sets the application's culture on whatever thread runs the completion,
                        // so value conversion and messages use it.
                        Thread.CurrentThread.CurrentCulture = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture;
                        Thread.CurrentThread.CurrentUICulture = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture;

                        // Data is applied only from a complete transfer with no abort code, and
                        // only while the parameter is not write-locked, so a pending write's value
                        // is not replaced by an older read.
                        if (x.IsComplete)
                        {
                            if (((x as IServiceDataObjectUploadTransmission))?.AbortCode == null &&
                                deviceParameter.IsWriteLockEnabled == false)
                            {
                                deviceParameter.FromByteArray((IServiceDataObjectUploadTransmission)x, true);
                            }
                        }

                        // The transmission is stored even when incomplete or aborted. FieldBusType
                        // and the initialization checks inspect it.
                        deviceParameter.LastUploadTransmission = (IServiceDataObjectUploadTransmission)x;
                        if (addCommunicationLogEntry &&
                            this.DeviceModel != null &&
                            this.DeviceModel.CommunicationLog != null)
                        {
                            this.DeviceModel.CommunicationLog.UpdateCommunicationLog(x);
                        }

                        // Registered actions run on a new thread so a slow action cannot delay the
                        // caller's callbacks. Exceptions from each action are swallowed one by
                        // one.
                        if (this._readCompleteActions.ContainsKey(deviceParameter))
                        {
                            new Thread(() =>
                            {
                                this._readCompleteActions[deviceParameter].ToList().ForEach(y =>
                                {
                                    try
                                    {
                                        y.Invoke(deviceParameter);
                                    }
                                    catch {}
                                });
                            }).Start();
                        }
                    }
                    catch (Exception e)
                    {
                        this.Status.AddMessage("Errors", e, "Internal Complete Action failed for {0}", deviceParameter.InternalName);
                        logEntry = new LogEntry(GetType(), string.Format(" <- Read for {0} - failed",
                            deviceParameter.InternalName != null ? deviceParameter.InternalName :
                            deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), e);
                    }
                    finally
                    {
                        try
                        {
                            // A read counts as failed when it is incomplete or the upload reports
                            // an abort error.
                            bool isError = !(x.IsComplete) ||
                                       (x is IServiceDataObjectUploadTransmission) &&
                                       (x as
                                       IServiceDataObjectUploadTransmission).IsAbortError;

                            // HasNoData tracks only the NoDataAvailable abort code and is reset by
                            // any other result.
                            if ((x as
                                IServiceDataObjectUploadTransmission).AbortCode?.Equals(ServiceDataObjectAbortCode.NoDataAvailable) == true)
                            {
                                deviceParameter.HasNoData = true;
                            }
                            else
                            {
                                deviceParameter.HasNoData = false;
                            }

                            // A failed precondition write marks the read as failed too, even when
                            // the read itself succeeded.
                            if (deviceParameter.PreConditionDeviceParameter != null &&
                                    deviceParameter.LastPreConditionDownloadTransmission != null)
                            {
                                isError = isError ||
                                    !deviceParameter.LastPreConditionDownloadTransmission.IsComplete ||
                                    deviceParameter.LastPreConditionDownloadTransmission.AbortCode != null;
                            }

                            // completeAction always runs first. Then exactly one of
                            // successCompleteAction, with the uploaded bytes, or
                            // failCompleteAction runs.
                            if (completeAction != null)
                            {
                                completeAction.Invoke(deviceParameter);
                            }

                            if (successCompleteAction != null &&
                                isError == false)
                            {
                                successCompleteAction.Invoke(deviceParameter, (x as IServiceDataObjectUploadTransmission)?.Data);
                            }

                            if (failCompleteAction != null &&
                                isError == true)
                            {
                                failCompleteAction.Invoke(deviceParameter);
                            }
                            // Any abort code is also passed on with this shell's address, or 0
                            // when no address is set.
                            if (deviceParameter.LastUploadTransmission?.AbortCode != null)
                            {
                                deviceParameter.LastUploadTransmission?.AddToDeveloperMessages(Address.GetValueOrDefault());
                            }
                        }
                        catch { }
                    }

                    // The last matching message wins, so an abort is logged as failed even when
                    // the transfer also reports incomplete.
                    try
                    {
                        logEntry = new LogEntry(GetType(), string.Format(" <- Read for {0} successful",
                            deviceParameter.InternalName != null ? deviceParameter.InternalName :
                            deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);

                        if (!x.IsComplete)
                        {
                            logEntry = new LogEntry(GetType(), string.Format(" <- Read for {0} - incomplete",
                                deviceParameter.InternalName != null ? deviceParameter.InternalName :
                                deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);
                        }

                        if ((x as IServiceDataObjectUploadTransmission).AbortCode != null)
                        {
                            logEntry = new LogEntry(GetType(), string.Format(" <- Read for {0} - failed ({1})",
                            deviceParameter.InternalName != null ? deviceParameter.InternalName :
                            deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL",
                            (x as IServiceDataObjectUploadTransmission).AbortCode.ToString()), null);
                        }

                        if (addCommunicationLogEntry)
                        {
                            Logger.Add(logEntry);
                        }
                        else
                        {
                            Logger.AddDetail(logEntry);
                        }
                    }
                    catch { }
                };

            // A CanOpenInterface receives the CANopen transmission directly. A
            // CanOpenOverEtherCatInterface receives it wrapped in an EtherCAT mailbox
            // transmission.
            var canOpenInterface = fieldBusInterface as CanOpenInterface;
            var etherCatOverCanOpenInterface = fieldBusInterface as CanOpenOverEtherCatInterface;

            ICanOpenTransmission canOpenTransmission = null;
            IEtherCatTransmission etherCatTransmission = null;

            // Service data COB-IDs come from whichever of the two interface types is present.
            var cobIdConfiguration = (canOpenInterface?.CobIdConfiguration ?? etherCatOverCanOpenInterface?.CobIdConfiguration);

            // A fresh GUID identifies this transmission. The same id is set on the EtherCAT
            // wrapper and returned to the caller.
            var uniqueId = Guid.NewGuid().ToString();
            result.Add(uniqueId);

            // Block reads use a block upload only for data block parameters. Other parameter types
            // fall back to a normal upload.
            if (deviceParameter.ReadTransferTypeToUse == ServiceDataObjectTransferType.Block)
            {
                if (deviceParameter is IntegerDataBlockDeviceParameter)
                {
                    // Plain CAN addresses the device's own node id; the EtherCAT path uses
                    // ServiceInterfaceNodeId. Errors are tolerated only for the parameter named
                    // dlgmem.
                    canOpenTransmission = new ServiceDataObjectBlockUploadTransmission(
                        canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                        deviceParameter.CanOpenAddress.Index,
                        deviceParameter.CanOpenAddress.SubIndex,
                        null,
                        ServiceInterfaceNodeId, DefaultProtocolSwitchThreshold,
                        cobIdConfiguration.TransmitServiceDataCobId,
                        cobIdConfiguration.ReceiveServiceDataCobId,
                        x => internalCompleteAction.Invoke(x))
                    {
                        Description = deviceParameter.InternalName,
                        UniqueId = uniqueId,
                        ErrorTolerant = deviceParameter.InternalName == "dlgmem"
                    };

                    // The mailbox-in size comes from the EtherCAT master configuration, with 1
                    // used when no size is known.
                    if (etherCatOverCanOpenInterface != null)
                    {
                        etherCatTransmission =
                            new ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission(
                            (int)address.Value,
                            canOpenTransmission as ServiceDataObjectBlockUploadTransmission,
                            currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1)
                            {
                                UniqueId = uniqueId
                            };
                    }
                }
                else
                {
                    canOpenTransmission = new ServiceDataObjectUploadTransmission(
                        canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                        deviceParameter.CanOpenAddress.Index,
                        deviceParameter.CanOpenAddress.SubIndex,
                        cobIdConfiguration.TransmitServiceDataCobId,
                        cobIdConfiguration.ReceiveServiceDataCobId,
                        x => internalCompleteAction.Invoke(x))
                    {
                        Description = deviceParameter.InternalName,
                        UniqueId = uniqueId
                    };

                    if (etherCatOverCanOpenInterface != null)
                    {
                        etherCatTransmission =
                            new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                            (int)address.Value,
                            canOpenTransmission as ServiceDataObjectUploadTransmission,
                            currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1)
                            {
                                UniqueId = uniqueId
                            };
                    }
                }
            }
            else if (deviceParameter.ReadTransferTypeToUse == ServiceDataObjectTransferType.Expedited)
            {
                // Expedited reads also use a block upload transmission, for every parameter type,
                // with 0x00 in the threshold position.
                canOpenTransmission = new ServiceDataObjectBlockUploadTransmission(
                    canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                    deviceParameter.CanOpenAddress.Index,
                    deviceParameter.CanOpenAddress.SubIndex,
                    null,
                    ServiceInterfaceNodeId,
                    0x00,
                    cobIdConfiguration.TransmitServiceDataCobId,
                    cobIdConfiguration.ReceiveServiceDataCobId,
                    x => internalCompleteAction.Invoke(x))
                {
                    Description = deviceParameter.InternalName,
                    UniqueId = uniqueId,
                    ErrorTolerant = deviceParameter.InternalName == "dlgmem"
                };

                if (etherCatOverCanOpenInterface != null)
                {
                    etherCatTransmission =
                        new ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission(
                        (int)address.Value,
                        canOpenTransmission as ServiceDataObjectBlockUploadTransmission,
                        currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1)
                        {
                            UniqueId = uniqueId
                        };
                }
            }
            else
            {
                // Any other read transfer type uses a normal upload.
                canOpenTransmission = new ServiceDataObjectUploadTransmission(
                        canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                        deviceParameter.CanOpenAddress.Index,
                        deviceParameter.CanOpenAddress.SubIndex,
                        cobIdConfiguration.TransmitServiceDataCobId,
                        cobIdConfiguration.ReceiveServiceDataCobId,
                        x => internalCompleteAction.Invoke(x))
                {
                    Description = deviceParameter.InternalName,
                    UniqueId = uniqueId
                };

                if (etherCatOverCanOpenInterface != null)
                {
                    etherCatTransmission =
                        new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                        (int)address.Value,
                        canOpenTransmission as ServiceDataObjectUploadTransmission,
                        currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1)
                        {
                            UniqueId = uniqueId
                        };
                }
            }

            // A transmission is queued on at most one interface, and a plain CAN interface is
            // tried first.
            if (canOpenInterface != null &&
                canOpenTransmission != null)
            {
                canOpenInterface.Add(canOpenTransmission);
            }
            else
            {
                if (etherCatOverCanOpenInterface != null &&
                    etherCatTransmission != null)
                {
                    etherCatOverCanOpenInterface.Add(etherCatTransmission);
                }
            }

            // The log entity is created at once from the ids. The completion later calls
            // UpdateCommunicationLog with the finished transmission.
            var communicationLogEntity = new CommunicationLogEntity(CommunicationType.Read, deviceParameter, result, null);

            if (communicationLogEntityAction != null)
            {
                communicationLogEntityAction.Invoke(communicationLogEntity);
            }

            if (addCommunicationLogEntry &&
                this.DeviceModel != null &&
                this.DeviceModel.CommunicationLog != null)
            {
                this.DeviceModel.CommunicationLog.Add(communicationLogEntity);
            }

            // Returns right after queueing; the value arrives later through the completion.
            return result;
        }

        public IList<string> ReadWaiting(DeviceParameter deviceParameter, bool readShadowParameter = true, bool handlePreConditions = true, bool addCommunicationLogEntry = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
        {
            // Blocks for up to 10 s until the wrapped completeAction signals. On the disconnected
            // path Read signals before WaitOne is reached, and the AutoResetEvent stays set, so
            // the wait returns immediately.
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            AutoResetEventMonitor.Current.Add(resetEvent);

            var tmpResult = this.Read(deviceParameter, readShadowParameter, handlePreConditions, addCommunicationLogEntry, x =>
            {
                if (completeAction != null)
                {
                    completeAction.Invoke(x);
                }

                resetEvent.Set();
            }, successCompleteAction, failCompleteAction, communicationLogEntityAction);

            // The wait result is ignored. After a timeout the ids are returned while the read may
            // still complete and run its callbacks later.
            resetEvent.WaitOne(10000);
            AutoResetEventMonitor.Current.Remove(resetEvent);

            return tmpResult;
        }

        /// <summary>
        /// Reads a string device parameter byte by byte, one sub index per character.
        /// </summary>
        /// <param name="deviceParameter"></param>
        /// <param name="addCommunicationLogEntry"></param>
        /// <param name="completeAction"></param>
        /// <param name="successCompleteAction"></param>
        /// <param name="failCompleteAction"></param>
        /// <param name="communicationLogEntityAction"></param>
        /// <returns></returns>
        public IList<string> ReadStingDeviceParameterByteByByte(StringDeviceParameter deviceParameter, bool addCommunicationLogEntry = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
        {
            // Reads up to 64 characters: subindices 1 to 64 of the string's index, each one read
            // as a temporary Integer32 parameter.
            List<string> result = new List<string>();
            // Ensure byte wise read for edit fields, e.g. Prod, serial
            List<DeviceParameter> devParameterList = new List<DeviceParameter>();
            // The temporary parameters belong to this shell and carry no name or precondition.
            // They are read with handlePreConditions false.
            for (int index = 0x0001; index <= 0x0040; index++)
            {
                devParameterList.Add(new IntegerDeviceParameter(this, new CanOpenAddress(deviceParameter.CanOpenAddress.Index, (byte)index), IntegerDataType.Integer32));
            }

            IServiceDataObjectUploadTransmission lastTransmission = null;
            List<DeviceParameter> unreadList = new List<DeviceParameter>(devParameterList);
            bool errorOccurred = false;
            bool isComplete = false;

            List<byte> bytes = new List<byte>();

            // Any of these abort codes marks the end of the string.
            ServiceDataObjectAbortCode[] allowedAbortCodes = new ServiceDataObjectAbortCode[]
            {
                ServiceDataObjectAbortCode.ObjectDoesNotExistError,
                ServiceDataObjectAbortCode.SubIndexDoesNotExistError,
                ServiceDataObjectAbortCode.UnsupportedAccessError,
            };

            Action<DeviceParameter> internalCompleteAction = x =>
                {
                    bool completedNow = false;
                    // The lock serializes answers arriving on different threads for the list
                    // update and the completion flag.
                    lock (((ICollection)unreadList).SyncRoot)
                    {
                        unreadList.Remove(x);
                        bool wasComplete = isComplete;
                        // The string is complete once all 64 sub-indices have answered, or as soon
                        // as any answer carries one of the three "does not exist / unsupported"
                        // abort codes. Such an answer is taken as the end of the string. All 64
                        // requests are queued up front, so answers can still arrive after this
                        // becomes true; only the answer that completes it runs the actions below.
                        isComplete = isComplete ||
                            unreadList.Any() == false ||
                            allowedAbortCodes.Contains(x.LastUploadTransmission?.AbortCode);
                        completedNow = wasComplete == false && isComplete;
                    }

                    try
                    {
                        // Sticky once set. A missing or incomplete transmission fails the read,
                        // and so does any abort error other than SubIndexDoesNotExistError, which
                        // only ends the string.
                        errorOccurred = errorOccurred ||
                           x.LastUploadTransmission == null ||
                           x.LastUploadTransmission.IsComplete == false ||
                           (x.LastUploadTransmission.IsAbortError == true &&
                            !(x.LastUploadTransmission.AbortCode).Equals(ServiceDataObjectAbortCode.SubIndexDoesNotExistError));

                        if (errorOccurred == false &&
                            x.LastUploadTransmission != null &&
                            x.LastUploadTransmission.AbortCode == null)
                        {
                            // Keeps only the first byte of each answer, or 0 for an empty answer,
                            // in the order the answers arrive. For example, if answers A and B
                            // arrive and then subindex 3 aborts with SubIndexDoesNotExistError,
                            // the value becomes the bytes A, B. After an error, no further bytes
                            // are kept.
                            bytes.Add(x.LastUploadTransmission.Data.FirstOrDefault());
                            lastTransmission = x.LastUploadTransmission;
                        }

                        if (completedNow)
                        {
                            // The assembled bytes are applied only when nothing failed and the
                            // parameter is not write-locked.
                            if (errorOccurred == false &&
                                deviceParameter.IsWriteLockEnabled == false)
                            {
                                deviceParameter.FromByteArray(bytes, true);
                            }

                            deviceParameter.LastUploadTransmission = lastTransmission;

                            // Returning here still runs the finally block, so the caller's
                            // callbacks fire even when no actions are registered.
                            if (!this._readCompleteActions.ContainsKey(deviceParameter))
                            {
                                return;
                            }

                            new Thread(() =>
                            {
                                this._readCompleteActions[deviceParameter].ToList().ForEach(y =>
                                {
                                    try
                                    {
                                        y.Invoke(deviceParameter);
                                    }
                                    catch
                                    {
                                    }
                                });
                            }).Start();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // The caller's callbacks run once, from the answer that completed the
                        // string, with success or fail chosen by the sticky error flag.
                        if (completedNow)
                        {
                            try
                            {
                                if (completeAction != null)
                                {
                                    completeAction.Invoke(deviceParameter);
                                }

                                if (successCompleteAction != null &&
                                        errorOccurred == false)
                                {
                                    successCompleteAction.Invoke(deviceParameter, bytes);
                                }

                                if (failCompleteAction != null &&
                                    errorOccurred == true)
                                {
                                    failCompleteAction.Invoke(deviceParameter);
                                }
                            }
                            catch { }
                        }
                    }
                };

            // All 64 reads are queued at once without waiting. The returned list holds every one
            // of their ids.
            devParameterList.ForEach(x =>
            {
                result.AddRange(this.Read(x, false, false, addCommunicationLogEntry, internalCompleteAction, null, null, communicationLogEntityAction));
            });

            return result;
        }

        /// <summary>
        /// Writes the specified device parameter.
        /// </summary>
        /// <param name="deviceParameter">Device parameter.</param>
        public IList<string> Write(DeviceParameter deviceParameter, IList<byte> byteValue, bool writeShadowParameter = true, bool handlePreConditions = true, bool readInfluencedDeviceParameter = true, bool addCommunicationLogEntry = true, bool readAfterFailedWrite = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null, bool forceUpdateCommunicationLog = false, bool useParentBlockParameter = true)
        {
            // Logging mirrors Read: a start entry, then a finish entry, routed by
            // addCommunicationLogEntry.
            var logEntry = new LogEntry(GetType(), string.Format(" -> Write {0}",
                deviceParameter != null && deviceParameter.InternalName != null ? deviceParameter.InternalName :
                deviceParameter != null && deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);

            if (addCommunicationLogEntry)
            {
                Logger.Add(logEntry);
            }
            else
            {
                Logger.AddDetail(logEntry);
            }

            List<string> result = new List<string>();

            // As in Read, the parameter's own shell supplies the interface, address and device.
            var fieldBusInterface = deviceParameter != null && deviceParameter.DeviceShell != null ? deviceParameter.DeviceShell.FieldBusInterface : null;
            var address = deviceParameter != null && deviceParameter.DeviceShell != null ? deviceParameter.DeviceShell.Address : null;
            var currentFieldBusDevice = (deviceParameter != null && deviceParameter.DeviceShell != null ? deviceParameter.DeviceShell.CurrentFieldBusDevice : null) as CanOpenOverEtherCatDevice;

            if (deviceParameter == null ||
                deviceParameter.CanOpenAddress == null ||
                fieldBusInterface == null ||
                address == null)
            {
                // Some array elements have no CANopen address of their own. Writing one of them is
                // redirected to the parent's block parameter, which is write-locked with its
                // current value and written whole with default options. On this path the caller's
                // complete, success and fail actions follow the block's write, and no write-complete
                // actions run for the element.
                if (deviceParameter != null &&
                    deviceParameter.CanOpenAddress == null &&
                    deviceParameter.ParentArrayDeviceParameter != null &&
                    useParentBlockParameter)
                {
                    // The first data block child of the parent array stands in for the element.
                    var parentBlockDeviceParameter = deviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.OfType<IntegerDataBlockDeviceParameter>().FirstOrDefault();
                    if (parentBlockDeviceParameter != null)
                    {
                        // Locks the block at its current value, so read answers arriving before
                        // the write cannot replace it. The block write's completion releases the
                        // lock.
                        parentBlockDeviceParameter.SetWriteLock(parentBlockDeviceParameter.Value);

                        result = Write(parentBlockDeviceParameter, parentBlockDeviceParameter.ToByteArray(),
                            completeAction: x => completeAction?.Invoke(deviceParameter),
                            successCompleteAction: x => successCompleteAction?.Invoke(deviceParameter),
                            failCompleteAction: x => failCompleteAction?.Invoke(deviceParameter)).ToList();

                        return result;
                    }
                }

                // Without a redirect, the write is dropped: registered write actions run inline,
                // then completeAction and failCompleteAction. The returned list is empty.
                if (deviceParameter != null &&
                    this._writeCompleteActions.ContainsKey(deviceParameter))
                {
                    this._writeCompleteActions[deviceParameter].ToList().ForEach(x =>
                    {
                        x.Invoke(deviceParameter);
                    });
                }

                if (completeAction != null)
                {
                    completeAction.Invoke(deviceParameter);
                }

                if (failCompleteAction != null)
                {
                    failCompleteAction.Invoke(deviceParameter);
                }

                // Clears any write lock the caller set, since no completion will come to release
                // it.
                deviceParameter?.ReleaseWriteLock();

                logEntry = new LogEntry(GetType(), string.Format(" <- No Write for {0} - disconnected",
                    deviceParameter != null && deviceParameter.InternalName != null ? deviceParameter.InternalName :
                    deviceParameter != null && deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);

                if (addCommunicationLogEntry)
                {
                    Logger.Add(logEntry);
                }
                else
                {
                    Logger.AddDetail(logEntry);
                }

                return result;
            }

            // precondition
            if (handlePreConditions && deviceParameter.PreConditionDeviceParameter != null)
            {
                // Same precondition handling as in Read. The precondition is locked, written first
                // without its own log entry, and its result is folded into this write's error
                // check.
                deviceParameter.PreConditionDeviceParameter.SetWriteLock(deviceParameter.PreConditionDeviceParameterValue);

                var tmpResult = this.Write(deviceParameter.PreConditionDeviceParameter, deviceParameter.PreConditionDeviceParameter.ToByteArray(deviceParameter.PreConditionDeviceParameterValue),
                    writeShadowParameter: false, handlePreConditions: false, addCommunicationLogEntry: false, forceUpdateCommunicationLog: true, completeAction: x =>
                        {
                            deviceParameter.LastPreConditionDownloadTransmission = deviceParameter.PreConditionDeviceParameter.LastDownloadTransmission;
                        });

                result.AddRange(tmpResult);
            }

            // Runs when the download finishes: release the lock, store the transmission, update
            // the log, start registered actions, compute the error, run callbacks, then re-read as
            // configured and log.
            Action<IFieldBusTransmission> internalCompleteAction = x =>
            {
                try
                {
                    // The lock is released first. Read skips applying data while it is on, so the
                    // read-back and influenced reads below need it cleared.
                    deviceParameter.ReleaseWriteLock();
                    deviceParameter.LastDownloadTransmission = (IServiceDataObjectDownloadTransmission)x;
                    if ((addCommunicationLogEntry || forceUpdateCommunicationLog) &&
                        this.DeviceModel != null &&
                        this.DeviceModel.CommunicationLog != null)
                    {
                        this.DeviceModel.CommunicationLog.UpdateCommunicationLog(x);
                    }

                    if (this._writeCompleteActions.ContainsKey(deviceParameter))
                    {
                        new Thread(() =>
                        {
                            this._writeCompleteActions[deviceParameter].ToList().ForEach(y =>
                            {
                                try
                                {
                                    y.Invoke(deviceParameter);
                                }
                                catch
                                {
                                }
                            });
                        }).Start();
                    }

                    // A write counts as failed when it is incomplete or carries any abort code, or
                    // when its precondition write failed.
                    bool isError = !x.IsComplete ||
                        ((IServiceDataObjectDownloadTransmission)x).AbortCode != null;
                    if (deviceParameter.PreConditionDeviceParameter != null &&
                            deviceParameter.LastPreConditionDownloadTransmission != null)
                    {
                        isError = isError ||
                            !deviceParameter.LastPreConditionDownloadTransmission.IsComplete ||
                            deviceParameter.LastPreConditionDownloadTransmission.AbortCode != null;
                    }

                    if (completeAction != null)
                    {
                        completeAction.Invoke(deviceParameter);
                    }

                    if (successCompleteAction != null &&
                        isError == false)
                    {
                        successCompleteAction.Invoke(deviceParameter);
                    }

                    if (failCompleteAction != null &&
                        isError == true)
                    {
                        failCompleteAction.Invoke(deviceParameter);
                    }

                    if (readAfterFailedWrite &&
                        isError == true)
                    {
                        // this is not a good solution because the failed write parameter will be parsed twice in the communication log

                        this.Read(deviceParameter, true, handlePreConditions, addCommunicationLogEntry);
                    }

                    // Every completed write, successful or not, re-reads the readable parameters
                    // that the written one influences. They use the write's precondition and log
                    // flags.
                    if (readInfluencedDeviceParameter &&
                        deviceParameter.InfluencedDeviceParameterList.Any())
                    {
                        deviceParameter.InfluencedDeviceParameterList.Where(y => y.IsReadable).ToList().ForEach(y =>
                        {
                            this.Read(y, true, handlePreConditions, addCommunicationLogEntry);
                        });
                    }
                    // Abort codes are passed on with this shell's address, or 0 when no address is
                    // set.
                    if (deviceParameter.LastDownloadTransmission?.AbortCode != null)
                    {
                        deviceParameter.LastDownloadTransmission?.AddToDeveloperMessages(Address.GetValueOrDefault());
                    }
                    logEntry = new LogEntry(GetType(), string.Format(" <- Write for {0} successful",
                        deviceParameter.InternalName != null ? deviceParameter.InternalName :
                        deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);

                    if (!x.IsComplete)
                    {
                        logEntry = new LogEntry(GetType(), string.Format(" <- Write for {0} - incomplete",
                            deviceParameter.InternalName != null ? deviceParameter.InternalName :
                            deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), null);
                    }

                    if (((IServiceDataObjectDownloadTransmission)x).AbortCode != null)
                    {
                        logEntry = new LogEntry(GetType(), string.Format(" <- Write for {0} - failed ({1})",
                            deviceParameter.InternalName != null ? deviceParameter.InternalName :
                            deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL",
                            ((IServiceDataObjectDownloadTransmission)x).AbortCode.ToString()), null);
                    }

                    if (addCommunicationLogEntry)
                    {
                        Logger.Add(logEntry);
                    }
                    else
                    {
                        Logger.AddDetail(logEntry);
                    }
                }
                catch (Exception e)
                {
                    logEntry = new LogEntry(GetType(), string.Format(" <- Write for {0} - failed",
                        deviceParameter.InternalName != null ? deviceParameter.InternalName :
                        deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), e);
                }
            };

            // Interface selection and wrapping work as in Read, but the EtherCAT wrapper uses the
            // mailbox-out size.
            var canOpenInterface = fieldBusInterface as CanOpenInterface;
            var etherCatOverCanOpenInterface = fieldBusInterface as CanOpenOverEtherCatInterface;

            ICanOpenTransmission canOpenTransmission = null;
            IEtherCatTransmission etherCatTransmission = null;

            var cobIdConfiguration = (canOpenInterface?.CobIdConfiguration ?? etherCatOverCanOpenInterface?.CobIdConfiguration);

            // Payload size per SDO segment. A plain CAN device (no CanOpenOverEtherCatDevice) gets
            // the classic 8 bytes. An EtherCAT device gets its mailbox-out size minus 8, with 16
            // assumed when the size is unset. For example, a 128-byte mailbox gives 120 bytes per
            // segment, and an unset size or no master configuration gives 16 - 8 = 8.
            var serviceDataObjectMaximumTransmitDataSize = (currentFieldBusDevice == null) ? 8 : (currentFieldBusDevice.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 16) - 8;

            // One GUID per write. Precondition ids, if any, come before it in the result.
            var uniqueId = Guid.NewGuid().ToString();
            result.Add(uniqueId);

            // Block writes use a block download only for data block parameters. Other types get a
            // normal download in Block mode with the computed segment size.
            if (deviceParameter.WriteTransferTypeToUse == ServiceDataObjectTransferType.Block)
            {
                if (deviceParameter is IntegerDataBlockDeviceParameter)
                {
                    // The raw bytes are sent unchanged. The timeout follows TransferTimeoutFactor,
                    // as on every download below.
                    canOpenTransmission = new ServiceDataObjectBlockDownloadTransmission(
                        canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                        deviceParameter.CanOpenAddress.Index,
                        deviceParameter.CanOpenAddress.SubIndex,
                        byteValue,
                        ServiceInterfaceNodeId,
                        null,
                        true,
                        cobIdConfiguration.TransmitServiceDataCobId,
                        cobIdConfiguration.ReceiveServiceDataCobId,
                        x => internalCompleteAction.Invoke(x))
                        {
                            Description = deviceParameter.InternalName,
                            UniqueId = uniqueId,
                            TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000 * Math.Max(0, TransferTimeoutFactor ?? 1)))
                        };

                    if (etherCatOverCanOpenInterface != null)
                    {
                        etherCatTransmission =
                            new ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission(
                            (int)address.Value,
                            canOpenTransmission as ServiceDataObjectBlockDownloadTransmission,
                            currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1)
                            {
                                UniqueId = uniqueId
                            };
                    }
                }
                else
                {
                    // This download carries the segment size computed above, which the block
                    // download does not take.
                    canOpenTransmission = new ServiceDataObjectDownloadTransmission(
                        canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                        deviceParameter.CanOpenAddress.Index,
                        deviceParameter.CanOpenAddress.SubIndex,
                        byteValue,
                        ServiceDataObjectTransferType.Block,
                        true,
                        cobIdConfiguration.TransmitServiceDataCobId,
                        cobIdConfiguration.ReceiveServiceDataCobId,
                        serviceDataObjectMaximumTransmitDataSize,
                        x => internalCompleteAction.Invoke(x))
                        {
                            Description = deviceParameter.InternalName,
                            UniqueId = uniqueId,
                            TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000 * Math.Max(0, TransferTimeoutFactor ?? 1)))
                        };

                    if (etherCatOverCanOpenInterface != null)
                    {
                        etherCatTransmission =
                            new ServiceDataObjectDownloadOverEtherCatMailboxTransmission(
                            (int)address.Value,
                            canOpenTransmission as ServiceDataObjectDownloadTransmission,
                            currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1)
                            {
                                UniqueId = uniqueId
                            };
                    }
                }
            }
            else if (deviceParameter.WriteTransferTypeToUse == ServiceDataObjectTransferType.Expedited)
            {
                // Expedited writes are sent as a block download for every parameter type.
                canOpenTransmission = new ServiceDataObjectBlockDownloadTransmission(
                    canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                    deviceParameter.CanOpenAddress.Index,
                    deviceParameter.CanOpenAddress.SubIndex,
                    byteValue,
                    ServiceInterfaceNodeId,
                    null,
                    true,
                    cobIdConfiguration.TransmitServiceDataCobId,
                    cobIdConfiguration.ReceiveServiceDataCobId,
                    x => internalCompleteAction.Invoke(x))
                {
                    Description = deviceParameter.InternalName,
                    UniqueId = uniqueId,
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000 * Math.Max(0, TransferTimeoutFactor ?? 1)))
                };

                if (etherCatOverCanOpenInterface != null)
                {
                    etherCatTransmission =
                        new ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission(
                        (int)address.Value,
                        canOpenTransmission as ServiceDataObjectBlockDownloadTransmission,
                        currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1)
                        {
                            UniqueId = uniqueId
                        };
                }
            }
            else if (deviceParameter.WriteTransferTypeToUse == ServiceDataObjectTransferType.Segmented)
            {
                // Data block values are reordered with EnsureByteOrderForSegmentedTransmission
                // before a segmented download. The reordered bytes are also what the log entity
                // records.
                if (deviceParameter is IntegerDataBlockDeviceParameter)
                {
                    byteValue =
                        (deviceParameter as IntegerDataBlockDeviceParameter).EnsureByteOrderForSegmentedTransmission(byteValue.ToList());
                }
                canOpenTransmission = new ServiceDataObjectDownloadTransmission(
                        canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                        deviceParameter.CanOpenAddress.Index,
                        deviceParameter.CanOpenAddress.SubIndex,
                        byteValue,
                        ServiceDataObjectTransferType.Segmented,
                        true,
                        cobIdConfiguration.TransmitServiceDataCobId,
                        cobIdConfiguration.ReceiveServiceDataCobId,
                        serviceDataObjectMaximumTransmitDataSize,
                        x => internalCompleteAction.Invoke(x))
                {
                    Description = deviceParameter.InternalName,
                    UniqueId = uniqueId,
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000 * Math.Max(0, TransferTimeoutFactor ?? 1)))
                };

                if (etherCatOverCanOpenInterface != null)
                {
                    etherCatTransmission =
                        new ServiceDataObjectDownloadOverEtherCatMailboxTransmission(
                            (int)address.Value,
                            canOpenTransmission as ServiceDataObjectDownloadTransmission,
                            currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1)
                        {
                            UniqueId = uniqueId
                        };
                }
            }
            else
            {
                // Any other write transfer type is handled exactly like Segmented, including the
                // reordering.
                if (deviceParameter is IntegerDataBlockDeviceParameter)
                {
                    byteValue =
                        (deviceParameter as IntegerDataBlockDeviceParameter).EnsureByteOrderForSegmentedTransmission(byteValue.ToList());
                }
                canOpenTransmission = new ServiceDataObjectDownloadTransmission(
                       canOpenInterface != null ? (byte)address.Value : ServiceInterfaceNodeId,
                       deviceParameter.CanOpenAddress.Index,
                       deviceParameter.CanOpenAddress.SubIndex,
                       byteValue,
                       ServiceDataObjectTransferType.Segmented,
                       true,
                       cobIdConfiguration.TransmitServiceDataCobId,
                       cobIdConfiguration.ReceiveServiceDataCobId,
                       serviceDataObjectMaximumTransmitDataSize,
                       x => internalCompleteAction.Invoke(x))
                {
                    Description = deviceParameter.InternalName,
                    UniqueId = uniqueId,
                    TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000 * Math.Max(0, TransferTimeoutFactor ?? 1)))
                };

                if (etherCatOverCanOpenInterface != null)
                {
                    etherCatTransmission =
                        new ServiceDataObjectDownloadOverEtherCatMailboxTransmission(
                        (int)address.Value,
                        canOpenTransmission as ServiceDataObjectDownloadTransmission,
                        currentFieldBusDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1)
                        {
                            UniqueId = uniqueId
                        };
                }
            }

            // The transmission is queued on at most one interface, with a plain CAN interface
            // tried first.
            if (canOpenInterface != null &&
                canOpenTransmission != null)
            {
                canOpenInterface.Add(canOpenTransmission);
            }
            else
            {
                if (etherCatOverCanOpenInterface != null &&
                    etherCatTransmission != null)
                {
                    etherCatOverCanOpenInterface.Add(etherCatTransmission);
                }
            }

            // Unlike a read entry, a write entry also records the bytes actually sent.
            var communicationLogEntity = new CommunicationLogEntity(CommunicationType.Write, deviceParameter, result, byteValue);

            if (communicationLogEntityAction != null)
            {
                communicationLogEntityAction.Invoke(communicationLogEntity);
            }

            if (addCommunicationLogEntry &&
                this.DeviceModel != null &&
                this.DeviceModel.CommunicationLog != null)
            {
                this.DeviceModel.CommunicationLog.Add(communicationLogEntity);
            }

            return result;
        }

        public IList<string> WriteWaiting(DeviceParameter deviceParameter, IList<byte> byteValue, bool writeShadowParameter = true, bool handlePreConditions = true, bool readInfluencedDeviceParameter = true, bool addCommunicationLogEntry = true, bool readAfterFailedWrite = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
        {
            // Same pattern as ReadWaiting with a ManualResetEvent and a 10 s limit.
            // forceUpdateCommunicationLog and useParentBlockParameter keep their defaults here.
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            AutoResetEventMonitor.Current.Add(resetEvent);

            var tmpResult = this.Write(deviceParameter, byteValue, writeShadowParameter, handlePreConditions, readInfluencedDeviceParameter, addCommunicationLogEntry, readAfterFailedWrite, x =>
            {
                if (completeAction != null)
                {
                    completeAction(x);
                }

                resetEvent.Set();
            }, successCompleteAction, failCompleteAction, communicationLogEntityAction);

            // After a timeout the ids are returned while the write may still be pending.
            resetEvent.WaitOne(10000);
            AutoResetEventMonitor.Current.Remove(resetEvent);

            return tmpResult;
        }

        public IList<string> SendNetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier commandSpecifier, bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
        {
            // NMT node control works only on a plain CanOpenInterface. An EtherCAT interface or a
            // missing address takes the disconnected path and returns no ids.
            var logEntry = new LogEntry(GetType(), string.Format(" -> Send NMT node control {0} ({1})",
                commandSpecifier, Address), null);

            if (addCommunicationLogEntry)
            {
                Logger.Add(logEntry);
            }
            else
            {
                Logger.AddDetail(logEntry);
            }

            List<string> result = new List<string>();

            // Uses this shell's interface and address, unlike Read and Write, which use the
            // parameter's shell.
            var canOpenInterface = FieldBusInterface as CanOpenInterface;
            var address = Address;

            if (canOpenInterface == null ||
                address == null)
            {
                if (completeAction != null)
                {
                    completeAction();
                }

                if (failCompleteAction != null)
                {
                    failCompleteAction();
                }

                logEntry = new LogEntry(GetType(), string.Format(" <- No Send NMT with {0} - disconnected",
                    commandSpecifier), null);

                if (addCommunicationLogEntry)
                {
                    Logger.Add(logEntry);
                }
                else
                {
                    Logger.AddDetail(logEntry);
                }

                return result;
            }

            if (canOpenInterface != null)
            {
                var uniqueId = Guid.NewGuid().ToString();
                result.Add(uniqueId);

                // Sent on the NMT broadcast COB-ID, with this shell's address as the node id.
                // Success or fail follows IsComplete only.
                canOpenInterface.Add(new NetworkManagementNodeControlTransmission(commandSpecifier, (byte)address, canOpenInterface.CobIdConfiguration.NetworkManagementBroadcastCobId, x =>
                    {
                        try
                        {
                            if (addCommunicationLogEntry &&
                                this.DeviceModel != null &&
                                this.DeviceModel.CommunicationLog != null)
                            {
                                this.DeviceModel.CommunicationLog.UpdateCommunicationLog(x);
                            }

                            if (completeAction != null)
                            {
                                completeAction();
                            }

                            if (successCompleteAction != null &&
                                x.IsComplete)
                            {
                                successCompleteAction();
                            }

                            if (failCompleteAction != null &&
                                !x.IsComplete)
                            {
                                failCompleteAction();
                            }

                            logEntry = new LogEntry(GetType(), string.Format(" <- Send NMT with {0} successful",
                                commandSpecifier), null);

                            if (!x.IsComplete)
                            {
                                logEntry = new LogEntry(GetType(), string.Format(" <- Send NMT with {0} - incomplete",
                                    commandSpecifier), null);
                            }

                            if (addCommunicationLogEntry)
                            {
                                Logger.Add(logEntry);
                            }
                            else
                            {
                                Logger.AddDetail(logEntry);
                            }
                        }
                        catch (Exception e)
                        {
                            logEntry = new LogEntry(GetType(), string.Format(" <- Send NMT with {0} - failed",
                                commandSpecifier), e);
                        }
                    }) { UniqueId = uniqueId });

                // The log entity carries the command specifier's name in place of a device
                // parameter.
                var communicationLogEntity = new CommunicationLogEntity(
                    CommunicationType.NetworkManagementCommand,
                    result,
                    commandSpecifier.ToString());

                if (communicationLogEntityAction != null)
                {
                    communicationLogEntityAction.Invoke(communicationLogEntity);
                }

                if (addCommunicationLogEntry &&
                    this.DeviceModel != null &&
                    this.DeviceModel.CommunicationLog != null)
                {
                    this.DeviceModel.CommunicationLog.Add(communicationLogEntity);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if node exists
        /// </summary>
        public void SendRemoteTransmissionRequestTransmission(bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
        {
            // Works only on a plain CanOpenInterface with an address set. The request goes to the
            // NMT COB-ID with the node's address, and success or fail follows IsComplete.
            var logEntry = new LogEntry(GetType(), string.Format(" -> Send RTR ({0})", Address), null);

            if (addCommunicationLogEntry)
            {
                Logger.Add(logEntry);
            }
            else
            {
                Logger.AddDetail(logEntry);
            }

            // The disconnected path runs completeAction and failCompleteAction inline and returns.
            var canOpenInterface = FieldBusInterface as CanOpenInterface;
            var address = Address;

            if (canOpenInterface == null ||
                address == null)
            {
                if (completeAction != null)
                {
                    completeAction();
                }

                if (failCompleteAction != null)
                {
                    failCompleteAction();
                }

                logEntry = new LogEntry(GetType(), string.Format(" <- No Send RTR - disconnected"), null);

                if (addCommunicationLogEntry)
                {
                    Logger.Add(logEntry);
                }
                else
                {
                    Logger.AddDetail(logEntry);
                }

                return;
            }

            if (canOpenInterface != null)
            {
                // Nothing is returned, so the caller learns the outcome only through the
                // callbacks.
                canOpenInterface.Add(new RemoteTransmissionRequestTransmission((byte)address, canOpenInterface.CobIdConfiguration.NetworkManagementCobId, x =>
                {
                    try
                    {
                        if (completeAction != null)
                        {
                            completeAction();
                        }

                        if (successCompleteAction != null &&
                            x.IsComplete)
                        {
                            successCompleteAction();
                        }

                        if (failCompleteAction != null &&
                            !x.IsComplete)
                        {
                            failCompleteAction();
                        }

                        logEntry = new LogEntry(GetType(), string.Format(" <- Send RTR successful"), null);

                        if (!x.IsComplete)
                        {
                            logEntry = new LogEntry(GetType(), string.Format(" <- Send NMT - incomplete"), null);
                        }

                        if (addCommunicationLogEntry)
                        {
                            Logger.Add(logEntry);
                        }
                        else
                        {
                            Logger.AddDetail(logEntry);
                        }
                    }
                    catch (Exception e)
                    {
                        logEntry = new LogEntry(GetType(), string.Format(" <- Send NMT - failed"), e);
                    }
                }));
            }
        }

        public void SendNetworkManagementNodeControlTransmissionWaiting(NetworkManagementCommandSpecifier commandSpecifier, bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
        {
            // Unlike ReadWaiting and WriteWaiting, this wait has no timeout, so the caller is
            // blocked until the complete action runs. On the disconnected path that happens
            // inline, before the wait.
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            AutoResetEventMonitor.Current.Add(resetEvent);

            this.SendNetworkManagementNodeControlTransmission(commandSpecifier, addCommunicationLogEntry, () =>
            {
                if (completeAction != null)
                {
                    completeAction();
                }

                resetEvent.Set();
            }, successCompleteAction, failCompleteAction, communicationLogEntityAction);

            // WaitOne without a timeout blocks until completeAction has set the event.
            resetEvent.WaitOne();
            AutoResetEventMonitor.Current.Remove(resetEvent);
        }

        /// <summary>
        /// Registers the read complete action.
        /// </summary>
        /// <param name="deviceParameter">Device parameter.</param>
        /// <param name="action">Action.</param>
        public void RegisterReadCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
        {
            // Null arguments are ignored. The same action may be added twice and then runs twice
            // per completion.
            if (deviceParameter == null ||
                action == null)
            {
                return;
            }

            if (!this._readCompleteActions.ContainsKey(deviceParameter))
            {
                this._readCompleteActions.Add(deviceParameter, new List<Action<DeviceParameter>>());
            }

            // Lists are created on first use and never removed, so a parameter keeps its key even
            // after its last action is unregistered.
            this._readCompleteActions[deviceParameter].Add(action);
        }

        /// <summary>
        /// Unregisters the read complete action.
        /// </summary>
        /// <param name="deviceParameter">Device parameter.</param>
        /// <param name="action">Action.</param>
        public void UnregisterReadCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
        {
            // Removes one occurrence of the action. Unknown parameters or actions are ignored.
            if (deviceParameter == null ||
                action == null)
            {
                return;
            }

            if (this._readCompleteActions.ContainsKey(deviceParameter) &&
                this._readCompleteActions[deviceParameter].Contains(action))
            {
                this._readCompleteActions[deviceParameter].Remove(action);
            }
        }

        /// <summary>
        /// Registers the write complete action.
        /// </summary>
        /// <param name="deviceParameter">Device parameter.</param>
        /// <param name="action">Action.</param>
        public void RegisterWriteCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
        {
            if (deviceParameter == null ||
                action == null)
            {
                return;
            }

            // Same rules as the read registry: nulls are ignored, duplicates are allowed and lists
            // persist.
            if (!this._writeCompleteActions.ContainsKey(deviceParameter))
            {
                this._writeCompleteActions.Add(deviceParameter, new List<Action<DeviceParameter>>());
            }

            this._writeCompleteActions[deviceParameter].Add(action);
        }

        /// <summary>
        /// Unregisters the write complete action.
        /// </summary>
        /// <param name="deviceParameter">Device parameter.</param>
        /// <param name="action">Action.</param>
        public void UnregisterWriteCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
        {
            // Removes one occurrence. Unknown entries are ignored.
            if (deviceParameter == null ||
                action == null)
            {
                return;
            }

            if (this._writeCompleteActions.ContainsKey(deviceParameter) &&
                this._writeCompleteActions[deviceParameter].Contains(action))
            {
                this._writeCompleteActions[deviceParameter].Remove(action);
            }
        }
        #endregion Public Methods

        #region Implementation of IFieldBusDevice

        /// <summary>
        /// Adds a field bus device to the shell.
        /// </summary>
        /// <param name="fieldBusDevice">Field bus device.</param>
        internal void Add(IFieldBusDevice fieldBusDevice)
        {
            // A null device is ignored. A device already in the collection is not added again.
            if (fieldBusDevice == null)
            {
                return;
            }

            // Add and Remove lock the same SyncRoot, so attaching and detaching never interleave.
            lock (((ICollection)FieldBusDevices).SyncRoot)
            {
                if (!FieldBusDevices.Contains(fieldBusDevice))
                {
                    // A boot-up message that came with the device is logged only when a model with
                    // a communication log already exists.
                    if (DeviceModel?.CommunicationLog != null)
                    {
                        if (fieldBusDevice.InitialTransmission is NetworkManagementBootUpTransmission bootUpTransmission)
                        {
                            DeviceModel?.CommunicationLog?.Add(
                                new CommunicationLogEntity(CommunicationType.NetworkManagementBootupMessage, bootUpTransmission.MessageLog.Select (x1 => x1.Message).ToList(), bootUpTransmission.InvolvedNodeId.ToString()));
                        }
                    }

                    // Captured before adding, because adding changes the connection type. A change
                    // from Virtual marks a reconnected virtual shell.
                    DeviceConnectionType oldDeviceConnectionType = DeviceConnectionType;

                    FieldBusDevices.Add(fieldBusDevice);
                    // Every added device registers the shell's handler on its own interface, not
                    // only the current one.
                    fieldBusDevice.FieldBusInterface.RegisterTransmissionReceivedAction(TransmissionReceivedAction);

                    // Only the first device added to an empty collection becomes current. Later
                    // ones are just stored and take over only after Remove takes the current one.
                    if (FieldBusDevices.Count == 1)
                    {
                        OnPropertyChanged<DeviceShell>(x => x.CurrentFieldBusDevice);
                        OnPropertyChanged<DeviceShell>(x => x.IsConfigurable);

                        // Address and interface follow the current device. Their setters also
                        // update the connection type.
                        Address = CurrentFieldBusDevice.Address;
                        FieldBusInterface = CurrentFieldBusDevice.FieldBusInterface;

                        UpdateDeviceConnectionType();

                        CanOpenOverEtherCatDevice newCanOpenOverEtherCatDevice = CurrentFieldBusDevice as CanOpenOverEtherCatDevice;

                        // An unknown EtherCAT device is never read. Its identity comes from the
                        // EtherCAT device data, and the shell is marked initialized with an
                        // UnsupportedDeviceModel.
                        if (newCanOpenOverEtherCatDevice?.IsUnknown == true)
                        {
                            Status.AddMessage("Info", "Unknown Field Bus Device {0} detected", CurrentFieldBusDevice.Address);

                            if (this._deviceDescriptionDeviceParameter != null)
                            {
                                this._deviceDescriptionDeviceParameter.Value = newCanOpenOverEtherCatDevice.Name;
                            }
                            if (this._vendorIdDeviceParameter != null)
                            {
                                this._vendorIdDeviceParameter.Value = newCanOpenOverEtherCatDevice.VendorId;
                            }
                            if (this._productCodeDeviceParameter != null)
                            {
                                this._productCodeDeviceParameter.Value = newCanOpenOverEtherCatDevice.ProductCode;
                            }
                            if (this._revisionNumberDeviceParameter != null)
                            {
                                this._revisionNumberDeviceParameter.Value = newCanOpenOverEtherCatDevice.RevisionNumber;
                            }
                            if (this._serialNumberDeviceParameter != null)
                            {
                                this._serialNumberDeviceParameter.Value = newCanOpenOverEtherCatDevice.SerialNumber;
                            }

                            // Order matters: the unique id is built from the identity values just
                            // set, before the model and the sync.
                            IsInitialized = true;
                            UniqueId = CreateUniqueId();
                            DeviceModel = new UnsupportedDeviceModel(this);
                            DeviceShellDetector.Current.RaiseSync();
                        }
                        else
                        {
                            // A model that finished initializing is reinitialized with the access
                            // level from before the disconnect. Otherwise the shell is initialized
                            // from scratch.
                            if (DeviceModel != null &&
                                DeviceModel.State == DeviceModelState.Initialized)
                            {
                                Status.AddMessage("Info", "Field Bus Device {0} re-connected", CurrentFieldBusDevice.Address);

                                // For a previously virtual shell, configuration-changing
                                // parameters without a local change have their value state reset
                                // before reinitializing.
                                if (oldDeviceConnectionType == DeviceConnectionType.Virtual)
                                {
                                    DeviceParameterList.GetAll().Where(x => x.IsConfigurationChanging).ToList().ForEach(x =>
                                    {
                                        if (x.ValueState != DeviceParameterValueState.ChangedValue)
                                        {
                                            x.ResetValueState();
                                        }
                                    });
                                }
                                // Two callbacks are passed: one saves local values, the other
                                // marks locally changed configuration parameters as revisions and
                                // refreshes the synchronization list.
                                DeviceModel.ReInitialize(DeviceModel.AccessLevelMonitor.LastAccessLevelBeforeDisconnect, true, () =>
                                    {
                                        DeviceModel.ConfigurationChangeMonitor.SaveLocalValues();
                                    }, () =>
                                    {
                                        DeviceParameterList.GetAll().Where(x => x.IsConfigurationChanging).ToList().ForEach(x =>
                                            {
                                                if (x.ValueState == DeviceParameterValueState.ChangedValue)
                                                {
                                                    x.MarkAsRevision();
                                                }
                                            });

                                        DeviceModel?.ConfigurationChangeMonitor?.UpdateSynchronizationList();
                                    });
                            }
                            else
                            {
                                // First connection, or a model that never finished initializing:
                                // the full read sequence starts.
                                Status.AddMessage("Info", "Field Bus Device {0} connected", CurrentFieldBusDevice.Address);
                                this.Initialize();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a field bus device from the shell.
        /// </summary>
        /// <param name="fieldBusDevice">Field bus device.</param>
        internal bool Remove(IFieldBusDevice fieldBusDevice)
        {
            // A null device reports true. Otherwise the result is true only when the device was
            // present, no device remains, and the shell is uninitialized or has no model; in every
            // other case it is false.
            if (fieldBusDevice == null)
            {
                return true;
            }

            lock (((ICollection)FieldBusDevices).SyncRoot)
            {
                if (FieldBusDevices.Contains(fieldBusDevice))
                {
                    // Checked before removal, since removal changes which device is first.
                    bool currentFieldBusDeviceWasRemoved = this.CurrentFieldBusDevice == fieldBusDevice;

                    fieldBusDevice.FieldBusInterface.UnregisterTransmissionReceivedAction(TransmissionReceivedAction);
                    FieldBusDevices.Remove(fieldBusDevice);

                    if (currentFieldBusDeviceWasRemoved)
                    {
                        OnPropertyChanged<DeviceShell>(x => x.CurrentFieldBusDevice);
                        OnPropertyChanged<DeviceShell>(x => x.IsConfigurable);

                        // Falls back to the old address and interface when no device remains, so
                        // the shell becomes Offline rather than Virtual.
                        Address = CurrentFieldBusDevice?.Address ?? Address;
                        FieldBusInterface = CurrentFieldBusDevice?.FieldBusInterface ?? FieldBusInterface;

                        UpdateDeviceConnectionType();
                    }

                    // For example, removing the only device of an initialized shell with a model
                    // returns false; removing it before initialization finished returns true.
                    if (CurrentFieldBusDevice == null)
                    {
                        if ((!IsInitialized) || (DeviceModel == null))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion Implementation of IFieldBusDevice

        #region Private Methods

        /// <summary>
        /// When the gateway drops the shell's interface, interface and address are cleared and the
        /// shell becomes Virtual. Shells without an interface ignore every change.
        /// </summary>
        private void OnFieldBusInterfacesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (FieldBusInterface == null)
            {
                return;
            }

            // Only removal matters here; additions never change a shell.
            if (FieldBusGateway.Current.FieldBusInterfaces.Contains(FieldBusInterface) == false)
            {
                FieldBusInterface = null;
                Address = null;
            }
        }

        /// <summary>
        /// Reads the identification parameters and decides whether the device is supported. The
        /// retry pass, with readOnlyUnreadDeviceParameter true, bypasses the IsInitializing guard.
        /// </summary>
        private void Initialize(bool readOnlyUnreadDeviceParameter = false)
        {
            // Additional or removed shells never initialize, and a first pass never starts while
            // one is running.
            if (IsAdditional ||
                (IsInitializing && readOnlyUnreadDeviceParameter == false) ||
                IsRemoved)
            {
                return;
            }

            // Stays true until InitializeDeviceModel's completion clears it.
            IsInitializing = true;

            // Abort codes treated as final answers; on a retry pass, parameters that ended with
            // one of them are not read again.
            ServiceDataObjectAbortCode[] badAbortCodes = new ServiceDataObjectAbortCode[]
            {
                ServiceDataObjectAbortCode.ObjectDoesNotExistError,
                ServiceDataObjectAbortCode.SubIndexDoesNotExistError,
                ServiceDataObjectAbortCode.UnsupportedAccessError,
            };

            // The first pass reads every parameter. A retry rereads only those with no
            // transmission, or with an abort other than the three final codes. Successful reads
            // are skipped.
            var unreadDeviceParameterList = GetInitializingDeviceParameter().Where(x =>
                readOnlyUnreadDeviceParameter == false ||
                x.LastUploadTransmission == null ||
                x.LastUploadTransmission.AbortCode != null &&
                !badAbortCodes.Contains(x.LastUploadTransmission.AbortCode)).ToList();

            // Each answer removes its parameter. Only the answer that empties the list evaluates
            // the results, under the list's lock.
            Action<DeviceParameter> completeAction = y =>
            {
                lock (((ICollection)unreadDeviceParameterList).SyncRoot)
                {
                    unreadDeviceParameterList.Remove(y);
                    if (unreadDeviceParameterList.Count == 0)
                    {
                        var initializingDeviceParameterr = GetInitializingDeviceParameter();
                        // Retries happen only for an Online shell. Offline and virtual shells go
                        // straight to evaluation.
                        if (DeviceConnectionType == DeviceConnectionType.Online)
                        {
                            if (initializingDeviceParameterr.Any(z =>
                                z.LastUploadTransmission == null ||
                                z.LastUploadTransmission.AbortCode?.Equals(ServiceDataObjectAbortCode.SdoProtocolTimedOut) == true))
                            {
                                // Post-increment gives three retries: counter values 0, 1 and 2
                                // retry, and the fourth failing round, at 3, marks the device
                                // unsupported.
                                if (InitializationCounter++ >= 3)
                                {
                                    IsInitialized = true;
                                    UniqueId = CreateUniqueId();
                                    DeviceModel = new UnsupportedDeviceModel(this);
                                    DeviceShellDetector.Current.RaiseSync();
                                    return;
                                }

                                // Waits 500 ms on the completing thread, then starts the retry
                                // pass.
                                Thread.Sleep(500);
                                Initialize(true);
                                return;
                            }
                        }

                        // Any identification parameter ending with one of these codes disqualifies
                        // the device, unless all such parameters are vlvopt elements.
                        ServiceDataObjectAbortCode[] notExistingAbortCodes = new ServiceDataObjectAbortCode[]
                        {
                            ServiceDataObjectAbortCode.ObjectDoesNotExistError,
                            ServiceDataObjectAbortCode.UnsupportedAccessError,
                            ServiceDataObjectAbortCode.SubIndexDoesNotExistError
                        };

                        // A missing transmission yields a null code, which matches none of the
                        // entries.
                        var deviceParameterWithBadLastTransmission = initializingDeviceParameterr.Where(x =>
                            notExistingAbortCodes.Contains(x.LastUploadTransmission?.AbortCode)).ToList();

                        bool isVlvopt = false;
                        // If only vlvopt elements are missing, initialization continues but no
                        // DeviceConfiguration is created.
                        if (deviceParameterWithBadLastTransmission.Any())
                        {
                            if (deviceParameterWithBadLastTransmission.All(x => x.InternalName.StartsWith("vlvopt")) == true)
                            {
                                isVlvopt = true;
                            }
                            else
                            {
                                IsInitialized = true;
                                UniqueId = CreateUniqueId();
                                DeviceModel = new UnsupportedDeviceModel(this);
                                DeviceShellDetector.Current.RaiseSync();
                                return;
                            }
                        }

                        // A DeviceConfiguration is built only when vlvopt[0] exists, belongs to an
                        // array, and no vlvopt read aborted.
                        var vlvopt = DeviceParameterList.Find("vlvopt[0]");
                        if (vlvopt != null &&
                            vlvopt.ParentArrayDeviceParameter != null &&
                            !isVlvopt)
                        {
                            DeviceConfigurationShell = new DeviceConfiguration(this);

                            // Once the configuration exists, Read sees an expedited-only device
                            // and re-reads the string parameters one character per subindex.
                            if (DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported && !DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported && !DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported)
                            {
                                var stringDeviceParameters = GetInitializingDeviceParameter().OfType<StringDeviceParameter>();
                                foreach (var dp in stringDeviceParameters)
                                {
                                    this.Read(dp);
                                }
                            }
                        }

                        // Runs after the configuration is known, so the byte order comes from it
                        // when present. Otherwise it needs a non-blank firmware version.
                        InitBlockByteOrder();

                        // Order matters: the unique id is built after all identification values
                        // are in, then the model-defining reads start.
                        IsInitialized = true;
                        UniqueId = CreateUniqueId();

                        InitializeDeviceModel();
                        DeviceShellDetector.Current.RaiseSync();
                    }
                }
            };

            // Iterates a copy because completions remove from the list, synchronously for
            // non-Online shells. Reads here write only detail log entries.
            unreadDeviceParameterList.ToList().ForEach(x =>
            {
                if (DeviceConnectionType == DeviceConnectionType.Online)
                {
                    this.Read(x, addCommunicationLogEntry: false, completeAction: completeAction);
                }
                else
                {
                    completeAction(x);
                }
            });
        }

        /// <summary>
        /// Reads the model-defining and fieldbus-detection parameters, retrying while any is
        /// missing, then picks the model. Removed shells skip this.
        /// </summary>
        private void InitializeDeviceModel(bool readOnlyUnreadDeviceParameter = false)
        {
            if (IsRemoved)
            {
                return;
            }

            // Abort codes accepted as final answers; a parameter that ended with one of them is
            // not read again on a retry.
            ServiceDataObjectAbortCode[] allowedAbortCodes = new ServiceDataObjectAbortCode[]
            {
                ServiceDataObjectAbortCode.ObjectDoesNotExistError,
                ServiceDataObjectAbortCode.SubIndexDoesNotExistError,
                ServiceDataObjectAbortCode.UnsupportedAccessError,
            };

            List<DeviceParameter> unreadDeviceParameterList = GetDeviceModelDefiningDeviceParameter().ToList();
            unreadDeviceParameterList.AddRange(GetAdditionalDeviceParameter());

            // The retry filter is the same as in Initialize: reread parameters with no
            // transmission or with an unexpected abort.
            unreadDeviceParameterList = unreadDeviceParameterList.Where(x =>
                readOnlyUnreadDeviceParameter == false ||
                x.LastUploadTransmission == null ||
                x.LastUploadTransmission.AbortCode != null &&
                !allowedAbortCodes.Contains(x.LastUploadTransmission.AbortCode)).ToList();

            Action<DeviceParameter> completeAction = y =>
            {
                lock (((ICollection)unreadDeviceParameterList).SyncRoot)
                {
                    unreadDeviceParameterList.Remove(y);
                    if (unreadDeviceParameterList.Count == 0)
                    {
                        List<DeviceParameter> deviceParameterWitLastUploadTransmission = GetDeviceModelDefiningDeviceParameter().ToList();
                        deviceParameterWitLastUploadTransmission.AddRange(GetAdditionalDeviceParameter());

                        List<DeviceParameter> deviceParameterWithBadLastTransmission = deviceParameterWitLastUploadTransmission;

                        // Unlike Initialize, there is no retry limit here, so an Online device
                        // that never answers is retried every second.
                        if (DeviceConnectionType == DeviceConnectionType.Online)
                        {
                            if (deviceParameterWithBadLastTransmission.Any(z =>
                                z.LastUploadTransmission == null ||
                                z.LastUploadTransmission.AbortCode != null &&
                                !allowedAbortCodes.Contains(z.LastUploadTransmission.AbortCode)))
                            {
                                // The 1000 ms wait runs on the thread that delivered the last
                                // answer.
                                Thread.Sleep(1000);
                                InitializeDeviceModel(true);
                                return;
                            }
                        }

                        // Runs only after every model-defining value is in, or immediately for
                        // non-Online shells.
                        EnsureDeviceModel();
                    }

                    IsInitializing = false;
                }
            };

            // Iterates a copy, since synchronous completions remove entries from the list.
            unreadDeviceParameterList.ToList().ForEach(x =>
            {
                if (DeviceConnectionType == DeviceConnectionType.Online)
                {
                    this.Read(x, addCommunicationLogEntry: false, completeAction: completeAction);
                }
                else
                {
                    completeAction(x);
                }
            });
        }

        /// <summary>
        /// Unknown until InitBlockByteOrder runs.
        /// </summary>
        public ByteOrder BlockByteOrder { get; internal set; } = ByteOrder.Unknown;

        /// <summary>
        /// Uses the configuration's byte order when a configuration shell exists. Otherwise the
        /// firmware version prefix decides, and a blank version is logged and thrown.
        /// </summary>
        private void InitBlockByteOrder()
        {
            // The configuration comes from the model when it has one, else from the local
            // fallback.
            if (DeviceConfigurationShell != null)
            {
                this.BlockByteOrder = DeviceConfigurationShell.GetByteOrder;
            }
            else
            {
                string firmwareVersion = _firmwareVersionDeviceParameter.Value;
                // A null, empty or whitespace-only version leaves BlockByteOrder unchanged and
                // throws.
                if (string.IsNullOrWhiteSpace(firmwareVersion))
                {
                    Exception e = new Exception("InitBlockByteOrder() firmwareVersion not found");
                    Logger.AddError(
                        new LogEntry(GetType(), string.Format("InitBlockByteOrder() firmwareVersion not found. BlockByteOrder = {0}", this.BlockByteOrder.ToString()), e));
                    throw e;
                }

                // The match is on the start of the version string and is case-sensitive.
                if (BigEndianList.Any((x) => { return firmwareVersion.StartsWith(x); }))
                {
                    this.BlockByteOrder = ByteOrder.BigEndian;
                }
                else
                {
                    this.BlockByteOrder = ByteOrder.LittleEndian;
                }
            }

            Logger.AddDetail(
                new LogEntry(GetType(), string.Format("InitBlockByteOrder() BlockByteOrder = {0}", this.BlockByteOrder.ToString()), null));
        }

        /// <summary>
        /// Gets the device parameter needed for the Initialisation.
        /// </summary>
        /// <returns>list of device parameter.</returns>
        private IList<DeviceParameter> GetInitializingDeviceParameter()
        {
            // The vlvopt elements come first, then identity, type, capability and the three
            // strings. Nulls from failed lookups are dropped.
            List<DeviceParameter> result = new List<DeviceParameter>();

            result.AddRange(_vlvopts);
            result.Add(this._vendorIdDeviceParameter);
            result.Add(this._productCodeDeviceParameter);
            result.Add(this._revisionNumberDeviceParameter);
            result.Add(this._serialNumberDeviceParameter);
            result.Add(this._deviceTypeDeviceParameter);
            result.Add(this._deviceCapabilityDeviceParameter);
            result.Add(this._firmwareVersionDeviceParameter);
            result.Add(this._manufacturerDeviceNameDeviceParameter);
            result.Add(this._deviceDescriptionDeviceParameter);

            return result.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Gets the device model defining device parameter.
        /// </summary>
        /// <returns>list of device parameter.</returns>
        private IList<DeviceParameter> GetDeviceModelDefiningDeviceParameter()
        {
            // Vendor id, device type and capability select the model class; the firmware version
            // is also awaited before choosing.
            return new List<DeviceParameter>()
            {
                _vendorIdDeviceParameter,
                _deviceTypeDeviceParameter,
                _deviceCapabilityDeviceParameter,
                _firmwareVersionDeviceParameter
            }
            .Where(x => x != null).ToList();
        }

        /// <summary>
        /// Gets the additional device parameter.
        /// </summary>
        /// <returns>list of device parameter.</returns>
        private IList<DeviceParameter> GetAdditionalDeviceParameter()
        {
            // These parameters feed FieldBusType and DeviceConnectionInterface. They are read with
            // the model-defining ones.
            return new List<DeviceParameter>()
            {
                this._canFieldbusDeviceParameter,
                this._profibusFieldbus1DeviceParameter,
                this._profibusFieldbus2DeviceParameter,
                this._etherCatFieldbusDeviceParameter,
                this._actualCommunicationInterfaceDeviceParameter,

                this._canOpenNodeIdDeviceParameter
            }
            .Where(x => x != null).ToList();
        }

        /// <summary>
        /// Built from the current identity values, so calling it before they are read gives a
        /// string of defaults.
        /// </summary>
        private string CreateUniqueId()
        {
            // For example, vendor 1, product 2, revision 3, serial 4, type 5 and firmware X give
            // "1-2-3-4 | 5 | X". On a CANopen-over-EtherCAT interface " | " and the address are
            // appended, for example " | 1001".
            return string.Format("{0}-{1}-{2}-{3} | {4} | {5}{6}", _vendorIdDeviceParameter.Value, _productCodeDeviceParameter.Value, _revisionNumberDeviceParameter.Value,
                    _serialNumberDeviceParameter.Value, _deviceTypeDeviceParameter.Value, _firmwareVersionDeviceParameter.Value, ((FieldBusInterface as CanOpenOverEtherCatInterface) != null) ? " | " + Address.ToString() : "");
        }

        /// <summary>
        /// Chooses the model class from vendor id, device type and capability, checked in this
        /// order: radial piston pump, digital control valve, axis control valve, otherwise
        /// unsupported.
        /// </summary>
        private void EnsureDeviceModel()
        {
            IDeviceModel currentDeviceModel = DeviceModel;
            IDeviceModel newDeviceModel = DeviceModel;

            // A model already of the right kind is kept, so repeated calls do not rebuild it.
            if (RadialPistonPumpDeviceModel.IsRadialPistonPump(_vendorIdDeviceParameter.Value, _deviceTypeDeviceParameter.Value, _deviceCapabilityDeviceParameter.Value))
            {
                if (DeviceModel is IRadialPistonPumpDeviceModel == false)
                {
                    newDeviceModel = new RadialPistonPumpDeviceModel(this);
                }
            }
            else if (DigitalControlValveDeviceModel.IsDigitalControlValve(_vendorIdDeviceParameter.Value, _deviceTypeDeviceParameter.Value, _deviceCapabilityDeviceParameter.Value))
            {
                if (DeviceModel is IDigitalControlValveDeviceModel == false)
                {
                    newDeviceModel = new DigitalControlValveDeviceModel(this);
                }
            }
            else if (AxisControlValveDeviceModel.IsAxisControlValve(_vendorIdDeviceParameter.Value, _deviceTypeDeviceParameter.Value, _deviceCapabilityDeviceParameter.Value))
            {
                if (DeviceModel is IAxisControlValveDeviceModel == false)
                {
                    newDeviceModel = new AxisControlValveDeviceModel(this);
                }
            }
            else
            {
                if (this.DeviceModel is UnsupportedDeviceModel == false)
                {
                    newDeviceModel = new UnsupportedDeviceModel(this);
                }
            }

            // Only a real change replaces the model; the setter disposes the old one.
            if (currentDeviceModel != newDeviceModel)
            {
                DeviceModel = newDeviceModel;

                // The new model is initialized only if the old one had started, using its access
                // level or the default level.
                if (currentDeviceModel != null &&
                    currentDeviceModel.State != DeviceModelState.Uninitialized)
                {
                    DeviceModel.Initialize(currentDeviceModel.AccessLevelMonitor?.CurrentAccessLevel ?? UserLevelMonitor.Current.DefaultAccessLevel);
                }
            }
        }

        /// <summary>
        /// Receives transmissions from every interface this shell registered on, and keeps
        /// parameter values in step with traffic for this shell's addresses.
        /// </summary>
        private void HandleTransmissionReceived(IFieldBusTransmission transmission)
        {
            // Transmissions without an involved address, or for addresses of no device in this
            // shell, are ignored.
            if (transmission.InvolvedAddress.HasValue == false ||
                FieldBusDevices.Select(x => x.Address).Contains(transmission.InvolvedAddress.Value) == false)
            {
                return;
            }

            // Only these two concrete SDO types are handled; other transmissions fall through and
            // do nothing.
            var uploadTransmission = transmission as ServiceDataObjectUploadTransmission;
            if (uploadTransmission != null)
            {
                var deviceParameter = DeviceParameterList.Find(uploadTransmission.Index, uploadTransmission.SubIndex);
                if (deviceParameter != null)
                {
                    // Skipped when any parameter with a precondition is named after this one plus
                    // "_". For example, a precondition on p_1 stops updates of p here.
                    if (DeviceParameterList.GetAll().Any(x => x.PreConditionDeviceParameter != null && x.InternalName.StartsWith(deviceParameter.InternalName + "_")))
                    {
                        return;
                    }

                    if (uploadTransmission.AbortCode == null &&
                        deviceParameter.IsWriteLockEnabled == false)
                    {
                        // For expedited-only devices no upload value is applied here, for any
                        // parameter type; the transmission is still stored.
                        bool segmentedNotSupported = false;
                        {
                            if (DeviceConfigurationShell != null)
                            {
                                segmentedNotSupported = (DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported && !DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported && !DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported);
                            }
                        }
                        if (!segmentedNotSupported)
                        {
                            deviceParameter.FromByteArray(uploadTransmission, true);
                        }
                    }

                    deviceParameter.LastUploadTransmission = uploadTransmission;
                }

                return;
            }

            // A download updates the parameter with the bytes written when there is no abort code.
            // The write lock is not checked on this path.
            var downloadTransmission = transmission as ServiceDataObjectDownloadTransmission;
            if (downloadTransmission != null)
            {
                var deviceParameter = DeviceParameterList.Find(downloadTransmission.Index, downloadTransmission.SubIndex);

                if (deviceParameter != null)
                {
                    if (DeviceParameterList.GetAll().Any(x => x.PreConditionDeviceParameter != null && x.InternalName.StartsWith(deviceParameter.InternalName + "_")))
                    {
                        return;
                    }

                    // On a failed download the value stays, but the transmission is still stored.
                    if (downloadTransmission.AbortCode == null)
                    {
                        deviceParameter.FromByteArray(downloadTransmission, true);
                    }

                    deviceParameter.LastDownloadTransmission = downloadTransmission;
                }

                return;
            }
        }

        #endregion Private Methods

        #region Overrides of Object

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // The sort string also serves as the display text.
            return SortString;
        }

        #endregion Overrides of Object

        /// <summary>
        /// The model's configuration takes precedence whenever the model is an
        /// IHydraulicDeviceModel; the private field is only a fallback.
        /// </summary>
        public IDeviceConfiguration DeviceConfigurationShell
        {
            get
            {
                // The getter may return null before initialization.
                return (DeviceModel as IHydraulicDeviceModel)?.DeviceConfiguration ?? _deviceConfigurationShell;
            }
            private set
            {
                _deviceConfigurationShell = value;
            }
        }

        /// <summary>
        /// Creates the fallback configuration only if the private field is null, even when the
        /// model already supplies one.
        /// </summary>
        internal void EnsureDeviceConfigurationShellInitialized()
        {
            // Unlike Initialize, this creates the configuration without checking vlvopt.
            if (_deviceConfigurationShell == null)
            {
                _deviceConfigurationShell = new DeviceConfiguration(this);
            }
        }

        /// <summary>
        /// Read-only. The value comes from the configuration shell's hardware generation.
        /// </summary>
        public HydraulicDeviceHardwareGeneration DeviceGeneration
        {
            get
            {
                // Cached once known. While None, the value is looked up again on every read.
                if (_deviceGeneration == HydraulicDeviceHardwareGeneration.None && DeviceConfigurationShell != null)
                {
                    _deviceGeneration = DeviceConfigurationShell.HydraulicDeviceHardwareGeneration;
                    return _deviceGeneration;
                }
                else
                {
                    return _deviceGeneration;
                }
            }
        }

        public bool ValrolorDevice
        {
            get { return IsValrolorDevice(); }
        }

        /// <summary>
        /// Setter notifies only on real changes.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }


        /// <summary>
        /// True when the current model is a HydraulicDeviceModel; false with no model.
        /// </summary>
        public bool IsValrolorDevice()
        {
            return this.DeviceModel is HydraulicDeviceModel;
        }

        /// <summary>
        /// Created in the private constructor with its three buffers.
        /// </summary>
        public StatusReporterStatus Status
        {
            get; private set;
        }


        /// <summary>
        /// Shows "NULL" for a missing unique id or interface; a missing address prints as empty.
        /// </summary>
        string IStatusReporter.Name
        {
            get
            {
                return string.Format("Device shell {0} (with address {1} from interface {2})",
                    UniqueId ?? "NULL", CurrentFieldBusDevice?.Address, FieldBusInterface?.UniqueId ?? "NULL");
            }
        }
        /// <summary>
        /// Returns the status buffers' report string.
        /// </summary>
        string IStatusReporter.Report()
        {
            return Status.GetReportString();
        }

        /// <summary>
        /// Compares SortString ordinally. A null other gives a positive result, so null sorts
        /// first.
        /// </summary>
        public int CompareTo(DeviceShell other)
        {
            string thisSortingString = CreateSortString();
            string otherSortingString = other?.CreateSortString();
            // Ordinal comparison is case-sensitive, but SortString already upper-cases the
            // description.
            return string.CompareOrdinal(thisSortingString, otherSortingString);
        }

        private string CreateSortString()
        {
            return SortString;            
        }

        /// <summary>
        /// Format is interface id, four-digit address, then upper-cased description.
        /// </summary>
        public string SortString
        {
            get
            {
                // For example, interface IF1, address 5 and description valve give "IF1: 0005 /
                // VALVE ". No interface gives "ZZZZZZZZZZ", a missing address prints 0000, and a
                // missing description prints "-".
                return string.Format("{0}: {1:D4} / {2} ",
                    FieldBusInterface?.UniqueId ?? "ZZZZZZZZZZ",
                    Address ?? 0,
                    _deviceDescriptionDeviceParameter?.Value?.ToUpperInvariant() ?? "-"
                );
            }
        }


        protected bool IsDisposed { get; set; } = false;
        /// <summary>
        /// Runs once; later calls return immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            // Unsubscribes from the gateway and sets DeviceModel to null, which disposes the
            // current model through the setter.
            if (disposing)
            {
                ((INotifyCollectionChanged)FieldBusGateway.Current.FieldBusInterfaces).CollectionChanged -= OnFieldBusInterfacesCollectionChanged;
                // This assignment disposes the model through the property setter.
                DeviceModel = null;
            }

            IsDisposed = true;
        }

        /// <summary>
        /// Only the disposing path is ever taken from here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

    }
}
