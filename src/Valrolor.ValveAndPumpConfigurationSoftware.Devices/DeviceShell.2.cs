/*
 * Wraps one field-bus device, whether online, offline or virtual, in a shell that owns its
 * parameter list, queues SDO, NMT and RTR transmissions for it and picks its device model from
 * identity values. The constructor builds the identity parameters from embedded XML, wires
 * value-change handlers and then calls Add, which starts Initialize for a newly connected device.
 * Initialize reads the identity parameters. When they are complete, it sets up the configuration
 * and byte order and starts InitializeDeviceModel, whose completion calls EnsureDeviceModel. Read
 * and Write build one transmission per transfer type and interface, and their callbacks update
 * parameters, logs and registered actions. HandleTransmissionReceived applies SDO traffic seen on
 * the bus.
 */
using Valrolor.Common;
using Valrolor.Common.Extensions;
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
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using Logging = Valrolor.Common.Logging;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
   /// <summary>
   /// Represents one connected, offline or virtual device. It owns the parameter list, sends SDO,
   /// NMT and RTR transmissions for it, and picks the device model from the identity parameters it
   /// reads.
   /// </summary>
   public class DeviceShell : NotifyPropertyChangedItem, IDeviceShell, IStatusReporter, IDisposable, IComparable<DeviceShell>
   {
      /// <summary>
      /// Static, so one lock serves every shell. The private constructor holds it while it copies
      /// NextIndex into Index and increments it, so two shells built on different threads never get
      /// the same Index.
      /// </summary>
      private static object _indexLock = "INDEX_LOCK";

      /// <summary>
      /// Static lock taken only by the vendor-id, profile-number and capability value handlers set
      /// up in the constructor, before they decide how to re-run EnsureDeviceModel.
      /// </summary>
      private static object _updateDeviceModelLock = "UPDATE_DEVICE_MODEL_LOCK";

      /// <summary>
      /// Backing field of IsAdditional. A change re-runs Initialize, which returns at once while
      /// the flag is true, so an additional shell reads nothing from its device.
      /// </summary>
      private bool _isAdditional;

      /// <summary>
      /// Backing field of IsInErrorState, written only by the status-word value handler in the
      /// constructor.
      /// </summary>
      private bool _isInErrorState;

      /// <summary>
      /// Set true when Initialize starts reading and cleared by the completion action of
      /// InitializeDeviceModel. While it is true, a plain Initialize call returns without doing
      /// anything.
      /// </summary>
      private bool _isInitializing;

      /// <summary>
      /// Set true once Initialize finishes, or when the shell falls back to the unsupported model.
      /// Remove reads it to decide whether the shell can be dropped after its last device leaves.
      /// </summary>
      private bool _isInitialized;

      /// <summary>
      /// Node address on the bus. A null address, like a null interface, makes DeviceConnectionType
      /// report Virtual.
      /// </summary>
      private int? _address;

      /// <summary>
      /// Identity string from CreateUniqueId. It is rebuilt whenever initialization ends, gives up,
      /// or the unknown-device path runs.
      /// </summary>
      private string _uniqueId;

      /// <summary>
      /// Interface of the current device. OnFieldBusInterfacesCollectionChanged clears it when the
      /// gateway no longer lists it.
      /// </summary>
      private IFieldBusInterface _fieldBusInterface;

      /// <summary>
      /// Current model. Only the DeviceModel setter writes it, and that setter disposes the
      /// previous instance first.
      /// </summary>
      private IDeviceModel _deviceModel;

      /// <summary>
      /// The identity fields below are looked up by name in the constructor, from the list built
      /// out of the embedded XML. The as-casts leave a field null when the name is missing or has
      /// another type, which is why the Get...DeviceParameter helpers drop null entries.
      /// </summary>
      private readonly IntegerDeviceParameter _vendorIdDeviceParameter;

      private readonly IntegerDeviceParameter _productCodeDeviceParameter;

      private readonly IntegerDeviceParameter _revisionNumberDeviceParameter;

      private readonly IntegerDeviceParameter _serialNumberDeviceParameter;

      /// <summary>
      /// Device type object 0x1000. It is one of the three values EnsureDeviceModel passes to the
      /// pump, digital control valve and axis control valve checks.
      /// </summary>
      private readonly IntegerDeviceParameter _deviceProfileNumberDeviceParameter;

      /// <summary>
      /// Capability object 0x605F, whose bits ControlCapabilitiesMask names. It is read by
      /// InitializeDeviceModel but not by Initialize.
      /// </summary>
      private readonly IntegerDeviceParameter _deviceCapabilityDeviceParameter;

      /// <summary>
      /// Status word 0x6041. Each value change is mapped through the state machine to set
      /// IsInErrorState.
      /// </summary>
      private readonly IntegerDeviceParameter _statusWordDeviceParameter;

      /// <summary>
      /// Node id 0x100B. A completed upload of it that ended with any abort can make FieldBusType
      /// fall back to CanOpen.
      /// </summary>
      private readonly IntegerDeviceParameter _canOpenNodeIdDeviceParameter;

      /// <summary>
      /// Profibus node id 0x4449. It is probed so that a missing-subindex abort can reveal a
      /// Profibus device in FieldBusType.
      /// </summary>
      private readonly IntegerDeviceParameter _profibusNodeIdDeviceParameter;

      /// <summary>
      /// Profibus module id 0x4446, probed in the same way as the Profibus node id.
      /// </summary>
      private readonly IntegerDeviceParameter _profibusModeIdDeviceParameter;

      /// <summary>
      /// Actual communication interface, subindex 1 of 0x2020 in the XML. Its value is cast
      /// straight to DeviceConnectionInterfaces.
      /// </summary>
      private readonly IntegerDeviceParameter _actualCommunicationInterfaceDeviceParameter;

      // vlvopt parameters for extension of StatusWord
      private readonly List<IntegerDeviceParameter> _vlvopts;

      /// <summary>
      /// Firmware version string 0x100A. FieldBusType, CreateUniqueId and, when there is no device
      /// configuration, InitBlockByteOrder all read it.
      /// </summary>
      private readonly StringDeviceParameter _firmwareVersionDeviceParameter;

      /// <summary>
      /// Manufacturer device name 0x1008. Initialize reads it, and the virtual constructor sets it
      /// directly.
      /// </summary>
      private readonly StringDeviceParameter _manufacturerDeviceNameDeviceParameter;

      /// <summary>
      /// Description 0x6053. Its upper-cased value is part of the sort string, and the
      /// unknown-device path fills it from the EtherCAT scan name.
      /// </summary>
      private readonly StringDeviceParameter _deviceDescriptionDeviceParameter;

      /// <summary>
      /// Per-parameter callbacks run after every read of that parameter. They run synchronously on
      /// the disconnected path and on a new thread after a real upload or a byte-by-byte string
      /// read.
      /// </summary>
      private readonly Dictionary<DeviceParameter, IList<Action<DeviceParameter>>> _readCompleteActions =
         new Dictionary<DeviceParameter, IList<Action<DeviceParameter>>>();

      /// <summary>
      /// Per-parameter callbacks run after every write of that parameter. They run synchronously
      /// when disconnected and on a new thread after a real download.
      /// </summary>
      private readonly Dictionary<DeviceParameter, IList<Action<DeviceParameter>>> _writeCompleteActions =
         new Dictionary<DeviceParameter, IList<Action<DeviceParameter>>>();

      /// <summary>
      /// Created on first access by the FieldBusDevices getter. Its first entry is what
      /// CurrentFieldBusDevice returns.
      /// </summary>
      private NotifyChangeCollection<IFieldBusDevice> _fieldBusDevices;

      /// <summary>
      /// Cached hardware generation. It stays Undefined until a device configuration reports
      /// another value.
      /// </summary>
      private HydraulicDeviceHardwareGeneration _deviceGeneration;

      /// <summary>
      /// Configuration that Initialize builds when vlvopt[0] belongs to an array. The
      /// DeviceConfigurationShell getter still returns a hydraulic model's configuration first.
      /// </summary>
      private IDeviceConfiguration _deviceConfigurationShell;

      /// <summary>
      /// Every shell gets a unique, ascending index under a static lock. It subscribes to gateway
      /// interface changes, which Dispose removes, and registers with the status reporter.
      /// </summary>
      private DeviceShell()
      {
         lock (_indexLock)
         {
            // NextIndex starts at 0, so the first shell gets Index 0, the second 1, and so on.
            Index = NextIndex;
            NextIndex++;
         }

         ((INotifyCollectionChanged)FieldBusGateway.Current.FieldBusInterfaces).CollectionChanged += OnFieldBusInterfacesCollectionChanged;

         // Each shell keeps its own status object with three named buffers of 500 messages. The
         // AddMessage calls in this class use the Info and Errors buffers by these names.
         Status = new StatusReporterStatus();
         Status.AddMessageBuffer("Info", 500, true);
         Status.AddMessageBuffer("Errors", 500, true);
         Status.AddMessageBuffer("Import Command Errors", 500, true);
         // Registers the shell with the global status reporter. This class answers it through the
         // explicit IStatusReporter Name and Report members.
         StatusReporter.Current.Register(this);
      }

      /// <summary>
      /// Builds a shell for a device found on the bus. The steps run in this order: parameter list,
      /// lookups, handlers, transmission callback and only then Add. Add can start Initialize,
      /// which needs every field and TransmissionReceivedAction already set. A null fieldBusDevice,
      /// as passed by the virtual constructor, makes Add return without doing anything.
      /// </summary>
      public DeviceShell(IFieldBusDevice fieldBusDevice, bool isAdditional = false)
         : this()
      {
         // The list holds a reference to this shell. Any change to its collection is raised again
         // as a DeviceParameterList property change.
         DeviceParameterList = new DeviceParameterList(this);
         DeviceParameterList.CollectionChanged += (s, a) => OnPropertyChanged(x => x.DeviceParameterList);

         // Each Object element declares one parameter. Basic gives its name in val, its type, its
         // element count in num and its access; CANopen gives the object index in idx; some
         // objects also carry PROFIBUS entries. The val names are the ones the Find calls below
         // look up, so renaming one here leaves the matching field null.
         var eclParameterXml =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Div>\r\n" +
            "  <Objects>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"vlvopt\" typ=\"u16\" uni=\"dimensionless\" num=\"71\" sty=\"ram\" grp=\"man\" accrea=\"2\" accwri=\"a\" def=\"0x0000\" dsc=\"ValveOptionWord\" blk=\"DCV_NonVolatile_Parameter_Data\"/>\r\n" +
            "      <CANopen ref=\"vlvopt\" idx=\"0x200C\" fst=\"1\" lst=\"71\" pcl=\"SDO\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"mansfwver\" typ=\"chr\" uni=\"dimensionless\" num=\"64\" sty=\"rom\" grp=\"com\" accrea=\"2\" dsc=\"ManufacturerSoftwareVersion\" blk=\"DS301_Device\"/>\r\n" +
            "      <CANopen ref=\"mansfwver\" idx=\"0x100A\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"devdsc\" typ=\"chr\" uni=\"dimensionless\" num=\"64\" sty=\"cus\" grp=\"app\" accrea=\"2\" accwri=\"2\" dsc=\"Description\" blk=\"DS408_Device\"/>\r\n" +
            "      <CANopen ref=\"devdsc\" idx=\"0x6053\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "      <PROFIBUS ref=\"devdsc\" slt=\"0\" fst=\"33\" lst=\"33\" pcl=\"ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"mandevnam\" typ=\"chr\" uni=\"dimensionless\" num=\"64\" sty=\"fac\" grp=\"com\" accrea=\"2\" accwri=\"a\" dsc=\"ManufacturerDeviceName\" blk=\"DS301_Device\"/>\r\n" +
            "      <CANopen ref=\"mandevnam\" idx=\"0x1008\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"stopar\" typ=\"u32\" uni=\"dimensionless\" num=\"4\" sty=\"ram\" grp=\"com\" accrea=\"2\" accwri=\"2\" def=\"1,1,1,1\" flg=\"1\" dsc=\"StoreParameters SaveAllParameters SaveCommunicationParameters SaveApplicationParameters SaveManufacturerDefinedParameters\" blk=\"DS301_Device\"/>\r\n" +
            "      <CANopen ref=\"stopar\" idx=\"0x1010\" fst=\"1\" lst=\"4\" pcl=\"SDO\"/>\r\n" +
            "      <PROFIBUS ref=\"stopar\" elm=\"0\" slt=\"0\" fst=\"51\" lst=\"51\" pcl=\"PAR|ACY\"/>\r\n" +
            "      <PROFIBUS ref=\"stopar\" elm=\"1\" slt=\"0\" fst=\"212\" lst=\"212\" pcl=\"PAR|ACY\"/>\r\n" +
            "      <PROFIBUS ref=\"stopar\" elm=\"2\" slt=\"0\" fst=\"213\" lst=\"213\" pcl=\"PAR|ACY\"/>\r\n" +
            "      <PROFIBUS ref=\"stopar\" elm=\"3\" slt=\"0\" fst=\"214\" lst=\"214\" pcl=\"PAR|ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"devtyp\" typ=\"u32\" uni=\"dimensionless\" num=\"1\" sty=\"rom\" grp=\"com\" accrea=\"2\" dsc=\"DeviceType\" blk=\"DS301_Device\"/>\r\n" +
            "      <CANopen ref=\"devtyp\" idx=\"0x1000\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"devcap\" typ=\"u32\" uni=\"dimensionless\" num=\"1\" sty=\"fac\" grp=\"app\" accrea=\"2\" accwri=\"a\" min=\"16777216\" max=\"1061134336\" dsc=\"Capability\" blk=\"DS408_Device\"/>\r\n" +
            "      <CANopen ref=\"devcap\" idx=\"0x605F\" fst=\"0\" lst=\"0\" pcl=\"SDO|PDO\"/>\r\n" +
            "      <PROFIBUS ref=\"devcap\" slt=\"0\" fst=\"50\" lst=\"50\" pcl=\"CYC|PAR|ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"stswrd\" typ=\"u16\" uni=\"dimensionless\" num=\"1\" sty=\"ram\" grp=\"app\" accrea=\"2\" dsc=\"StatusWord\" blk=\"DS408_Device\"/>\r\n" +
            "      <CANopen ref=\"stswrd\" idx=\"0x6041\" fst=\"0\" lst=\"0\" pcl=\"SDO|PDO\"/>\r\n" +
            "      <PROFIBUS ref=\"stswrd\" slt=\"0\" fst=\"38\" lst=\"38\" pcl=\"CYC|PAR|ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"locmodide\" typ=\"u08\" uni=\"dimensionless\" num=\"1\" sty=\"cus\" grp=\"man\" accrea=\"2\" accwri=\"2\" def=\"0x7f\" min=\"1\" max=\"127\" dsc=\"LocalCANModuleIdentifier\" blk=\"DCV_LocalCAN\"/>\r\n" +
            "      <CANopen ref=\"locmodide\" idx=\"0x5B00\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "      <PROFIBUS ref=\"locmodide\" slt=\"73\" fst=\"1\" lst=\"1\" pcl=\"PAR|ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"locmodideNEW\" typ=\"u08\" uni=\"tbd\" num=\"1\" sty=\"cus\" grp=\"man\" accrea=\"2\" accwri=\"2\" def=\"127\" min=\"1\" max=\"255\" flg=\"1\" dsc=\"LocalCAN_ModuleIdentifier\" blk=\"DCV_Can\"/>\r\n" +
            "      <CANopen ref=\"locmodideNEW\" idx=\"0x5102\" obc=\"VAR\" fst=\"0\" lst=\"0\" pcl=\"SDO|LSS\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"modide\" typ=\"u08\" uni=\"dimensionless\" num=\"1\" sty=\"ext\" grp=\"com\" accrea=\"2\" accwri=\"2\" def=\"0x7f\" min=\"1\" max=\"127\" flg=\"1\" dsc=\"ModuleIdentifier\" blk=\"DCV_CAN\"/>\r\n" +
            "      <CANopen ref=\"modide\" idx=\"0x3002\" fst=\"0\" lst=\"0\" pcl=\"SDO|LSS\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"locbdr\" typ=\"u32\" uni=\"dimensionless\" num=\"1\" sty=\"cus\" grp=\"man\" accrea=\"2\" accwri=\"2\" def=\"500000\" max=\"1000000\" dsc=\"LocalCAN_Bitrate\" blk=\"DCV_LocalCAN\"/>\r\n" +
            "      <CANopen ref=\"locbdr\" idx=\"0x5B01\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "      <PROFIBUS ref=\"locbdr\" slt=\"73\" fst=\"2\" lst=\"2\" pcl=\"PAR|ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"loccanbdr\" typ=\"u32\" uni=\"tbd\" num=\"1\" sty=\"ext\" grp=\"man\" accrea=\"2\" accwri=\"2\" def=\"500000\" min=\"10000\" max=\"1000000\" flg=\"1\" dsc=\"LocalCAN_Bitrate\" blk=\"DCV_Can\"/>\r\n" +
            "      <CANopen ref=\"loccanbdr\" idx=\"0x5103\" fst=\"0\" lst=\"0\" pcl=\"SDO|LSS\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"canbdr\" typ=\"u32\" uni=\"dimensionless\" num=\"1\" sty=\"ext\" grp=\"com\" accrea=\"2\" accwri=\"2\" def=\"500000\" min=\"10000\" max=\"1000000\" flg=\"1\" dsc=\"Bitrate\" blk=\"DCV_CAN\"/>\r\n" +
            "      <CANopen ref=\"canbdr\" idx=\"0x3003\" fst=\"0\" lst=\"0\" pcl=\"SDO|LSS\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"locnodide\" typ=\"u32\" uni=\"dimensionless\" num=\"1\" sty=\"ram\" grp=\"man\" accrea=\"2\" def=\"127\" dsc=\"LocalCAN_NodeId\" blk=\"CiA301\"/>\r\n" +
            "      <CANopen ref=\"locnodide\" idx=\"0x500B\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"nodide\" typ=\"u32\" uni=\"dimensionless\" num=\"1\" sty=\"ram\" grp=\"com\" accrea=\"2\" dsc=\"NodeId\" blk=\"DS301_CAN\"/>\r\n" +
            "      <CANopen ref=\"nodide\" idx=\"0x100B\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"promodide\" typ=\"u08\" uni=\"dimensionless\" num=\"1\" sty=\"cus\" grp=\"man\" accrea=\"2\" accwri=\"2\" min=\"1\" max=\"126\" dsc=\"ModuleIdentifier\" blk=\"DCV_Profibus\"/>\r\n" +
            "      <CANopen ref=\"promodide\" idx=\"0x4446\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "      <PROFIBUS ref=\"promodide\" slt=\"64\" fst=\"0\" lst=\"0\" pcl=\"PAR|ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"ideobj\" typ=\"u32\" uni=\"dimensionless\" num=\"4\" sty=\"fac\" grp=\"com\" accrea=\"2\" accwri=\"a\" min=\"0x00000028,0,0,0\" max=\"0x00000028,0xffffffff,0xffffffff,0xffffffff\" dsc=\"IdentityObject VendorId ProductCode RevisionNumber SerialNumber\" blk=\"DS301_Device\"/>\r\n" +
            "      <CANopen ref=\"ideobj\" idx=\"0x1018\" fst=\"1\" lst=\"4\" pcl=\"SDO\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"pronodide\" typ=\"u08\" uni=\"dimensionless\" num=\"1\" sty=\"ram\" grp=\"man\" accrea=\"2\" min=\"1\" max=\"126\" dsc=\"ActualNodeIdentifier\" blk=\"DCV_Profibus\"/>\r\n" +
            "      <CANopen ref=\"pronodide\" idx=\"0x4449\" fst=\"0\" lst=\"0\" pcl=\"SDO\"/>\r\n" +
            "      <PROFIBUS ref=\"pronodide\" slt=\"64\" fst=\"33\" lst=\"33\" pcl=\"PAR|ACY\"/>\r\n" +
            "    </Object>\r\n" +
            "    <Object>\r\n" +
            "      <Basic val=\"actcomitf\" typ=\"u08\" uni=\"dimensionless\" num=\"1\" sty=\"ram\" grp=\"man\" accrea=\"2\" dsc=\"ActualCommunicationInterface\" blk=\"DCV_Hardware\"/>\r\n" +
            "      <CANopen ref=\"actcomitf\" idx=\"0x2020\" obc=\"REC\" fst=\"1\" lst=\"1\" pcl=\"SDO\"/>\r\n" +
            "    </Object>  </Objects>\r\n" +
            "</Div>\r\n";

         // The stream is disposed as soon as the factory returns. The factory's sorted dictionary
         // output is discarded and its callback does nothing, so only the parameters it adds to
         // DeviceParameterList matter here.
         using (var eclParameterXmlStream = new MemoryStream(Encoding.UTF8.GetBytes(eclParameterXml)))
         {
            // The embedded XML defines the identity and communication parameters that every shell
            // needs before any device model is chosen.
            DeviceParameterFactory.EnsureDeviceParameterList(this, "", out SortedDictionary<int, string> _, x => { }, eclParameterXmlStream);
         }

         // Array elements are looked up by name with an index suffix. ideobj[0] to ideobj[3]
         // supply vendor id, product code, revision and serial number, and CreateUniqueId joins
         // them in that order.
         _vendorIdDeviceParameter = DeviceParameterList.Find("ideobj[0]") as IntegerDeviceParameter;
         _productCodeDeviceParameter = DeviceParameterList.Find("ideobj[1]") as IntegerDeviceParameter;
         _revisionNumberDeviceParameter = DeviceParameterList.Find("ideobj[2]") as IntegerDeviceParameter;
         _serialNumberDeviceParameter = DeviceParameterList.Find("ideobj[3]") as IntegerDeviceParameter;
         _deviceProfileNumberDeviceParameter = DeviceParameterList.Find("devtyp") as IntegerDeviceParameter;
         _deviceCapabilityDeviceParameter = DeviceParameterList.Find("devcap") as IntegerDeviceParameter;
         _statusWordDeviceParameter = DeviceParameterList.Find("stswrd") as IntegerDeviceParameter;
         _canOpenNodeIdDeviceParameter = DeviceParameterList.Find("nodide") as IntegerDeviceParameter;
         _profibusNodeIdDeviceParameter = DeviceParameterList.Find("pronodide") as IntegerDeviceParameter;
         _profibusModeIdDeviceParameter = DeviceParameterList.Find("promodide") as IntegerDeviceParameter;
         _actualCommunicationInterfaceDeviceParameter = DeviceParameterList.Find("actcomitf") as IntegerDeviceParameter;

         // vlvopt parameters for extension of StatusWord
         var count = 15;
         // Only vlvopt[0] to vlvopt[14] are kept, although the XML declares 71 elements. These 15
         // are read during Initialize, and they are the only parameters whose missing-object
         // aborts do not mark the device unsupported.
         _vlvopts = new List<IntegerDeviceParameter>();
         for (int i = 0; i < count; ++i)
         {
            var name = string.Format("vlvopt[{0}]", i);
            // A missing element is stored as null and later filtered out by
            // GetInitializingDeviceParameter.
            _vlvopts.Add(DeviceParameterList.Find(name) as IntegerDeviceParameter);
         }
         _firmwareVersionDeviceParameter = DeviceParameterList.Find("mansfwver") as StringDeviceParameter;
         _manufacturerDeviceNameDeviceParameter = DeviceParameterList.Find("mandevnam") as StringDeviceParameter;
         _deviceDescriptionDeviceParameter = DeviceParameterList.Find("devdsc") as StringDeviceParameter;

         // FieldBusType depends on the firmware string and on the upload results of the CANopen
         // and Profibus id parameters. A value change of any of these four therefore raises
         // FieldBusType again.
         new List<DeviceParameter>
         {
            _firmwareVersionDeviceParameter,
            _canOpenNodeIdDeviceParameter,
            _profibusNodeIdDeviceParameter,
            _profibusModeIdDeviceParameter
         }.ForEach(x => x.PropertyChanged += (s, a) =>
         {
            if (a.PropertyName == "Value")
            {
               OnPropertyChanged(y => y.FieldBusType);
            }
         });

         // These three values decide which model EnsureDeviceModel builds. While DeviceModel is
         // still null, as in the virtual constructor before initialization, changes here do
         // nothing, and the first model comes from InitializeDeviceModel instead.
         new List<DeviceParameter>
         {
            _vendorIdDeviceParameter,
            _deviceProfileNumberDeviceParameter,
            _deviceCapabilityDeviceParameter
         }
         .ForEach(x => x.PropertyChanged += (s, a) =>
         {
            if (a.PropertyName == "Value" && DeviceModel != null)
            {
               // While a device model is still initializing, a background thread polls every 100
               // ms until it leaves that state and only then re-evaluates the model type. This
               // keeps the lock from being held for the whole initialization. The return skips the
               // delayed synchronous path below.
               lock (_updateDeviceModelLock)
               {
                  if (DeviceModel.State == DeviceModelState.Initializing)
                  {
                     new Thread(
                        () =>
                        {
                           // The loop reads DeviceModel on each pass, so if the model is replaced
                           // during the wait it watches the new instance. This thread runs outside
                           // _updateDeviceModelLock.
                           while (DeviceModel.State == DeviceModelState.Initializing)
                           {
                              Thread.Sleep(100);
                           }

                           EnsureDeviceModel();
                        }).Start();

                     return;
                  }

                  // When no initialization is running, the handler sleeps 2.5 s while holding
                  // _updateDeviceModelLock and then re-evaluates the model. Vendor id, profile
                  // number and capability often change one after another, so the delay lets them
                  // settle. Every handler that reaches this point is serialized behind the same
                  // static lock, including handlers from other device shells.
                  Thread.Sleep(2500);
                  EnsureDeviceModel();
               }
            }
         });

         // Find can return null for the status word, so the handler is attached only when the
         // parameter exists.
         if (_statusWordDeviceParameter != null)
         {
            _statusWordDeviceParameter.PropertyChanged += (s, a) =>
            {
               if (a.PropertyName == "Value")
               {
                  // Any of these state-machine states puts the shell in the error state.
                  IsInErrorState = new[]
                  {
                     StateMachineState.NotReady,
                     StateMachineState.Fault,
                     StateMachineState.FaultHold,
                     StateMachineState.FaultReaction
                  }.Contains(Features.StateMachine.StateMachine.GetCurrentState(_statusWordDeviceParameter));
               }
            };
         }

         // A new interface value changes DeviceConnectionInterface, which casts this parameter's
         // value.
         if (_actualCommunicationInterfaceDeviceParameter != null)
         {
            _actualCommunicationInterfaceDeviceParameter.PropertyChanged += (s, a) =>
            {
               if (a.PropertyName == "Value")
               {
                  OnPropertyChanged(y => y.DeviceConnectionInterface);
               }
            };
         }

         // Kept in a property so that Add and Remove pass the same delegate instance to
         // RegisterTransmissionReceivedAction and UnregisterTransmissionReceivedAction.
         TransmissionReceivedAction = HandleTransmissionReceived;

         // The setter acts only on a change. Passing true stores the flag before Add runs, so the
         // Initialize that Add would start returns at once.
         IsAdditional = isAdditional;
         // Attaches the device. For the first device this sets Address and FieldBusInterface and
         // starts initialization.
         Add(fieldBusDevice);
      }

      /// <summary>
      /// Builds a shell from known identity values without talking to the bus. With an interface
      /// and an address the shell is offline, otherwise virtual. In both cases DeviceConnectionType
      /// is not Online, so Initialize and InitializeDeviceModel complete each parameter at once
      /// instead of reading it.
      /// </summary>
      public DeviceShell(
         FieldBusInterface fieldBusInterface,
         int? address,
         long vendorId,
         long productCode,
         long revisionNumber,
         long serialNumber,
         long deviceProfilNumber,
         long deviceCapability,
         string firmwareVersion,
         string manufacturerDeviceName,
         string deviceDescription)
         : this(null)
      {
         // Both are set before the identity values, so CreateUniqueId can append the address when
         // the interface is CANopen over EtherCAT.
         FieldBusInterface = fieldBusInterface;
         Address = address;
         // The virtual constructor sets the identity values directly and then runs the same
         // initialization as a connected device, without reads because the shell is virtual.
         _vendorIdDeviceParameter.Value = vendorId;
         _productCodeDeviceParameter.Value = productCode;
         _revisionNumberDeviceParameter.Value = revisionNumber;
         _serialNumberDeviceParameter.Value = serialNumber;
         _deviceProfileNumberDeviceParameter.Value = deviceProfilNumber;
         _deviceCapabilityDeviceParameter.Value = deviceCapability;
         _firmwareVersionDeviceParameter.Value = firmwareVersion;
         _manufacturerDeviceNameDeviceParameter.Value = manufacturerDeviceName;
         _deviceDescriptionDeviceParameter.Value = deviceDescription;
         // UniqueId is built here from the values above and built again when Initialize completes.
         UniqueId = CreateUniqueId();

         // Because every parameter completes at once, Initialize reaches its completion branch
         // synchronously, which already calls InitBlockByteOrder and InitializeDeviceModel. The
         // next call runs the model completion again, and EnsureDeviceModel keeps a model whose
         // type already matches.
         Initialize();
         InitializeDeviceModel();

         // Runs again after the model exists, so DeviceConfigurationShell may now come from a
         // hydraulic model's configuration.
         InitBlockByteOrder();
      }

      public bool IsAdditional
      {
         get
         {
            return _isAdditional;
         }

         // Internal setter. Turning the flag off re-runs Initialize, which is how an additional
         // shell starts reading its device.
         internal set
         {
            if (value != _isAdditional)
            {
               _isAdditional = value;
               OnPropertyChanged(x => x.IsAdditional);
               Initialize();
            }
         }
      }

      /// <summary>
      /// True while the status word maps to one of the error states listed in the constructor's
      /// status-word handler.
      /// </summary>
      public bool IsInErrorState
      {
         get
         {
            return _isInErrorState;
         }

         internal set
         {
            if (value != _isInErrorState)
            {
               _isInErrorState = value;
               OnPropertyChanged(x => x.IsInErrorState);
            }
         }
      }

      public bool IsInitializing
      {
         get
         {
            return _isInitializing;
         }

         internal set
         {
            if (value != _isInitializing)
            {
               _isInitializing = value;
               OnPropertyChanged(x => x.IsInitializing);
            }
         }
      }

      /// <summary>
      /// Set outside this class's shown members. Once it is true, Initialize and
      /// InitializeDeviceModel return without reading.
      /// </summary>
      internal bool IsRemoved { get; set; }

      public bool IsInitialized
      {
         get
         {
            return _isInitialized;
         }

         internal set
         {
            if (value != _isInitialized)
            {
               _isInitialized = value;
               OnPropertyChanged(x => x.IsInitialized);
            }
         }
      }

      /// <summary>
      /// True unless the current device is a CANopen-over-EtherCAT device flagged unknown. With no
      /// current device the null-conditional gives null, which is not true, so the result is true.
      /// </summary>
      public bool IsConfigurable
      {
         get
         {
            return ((CurrentFieldBusDevice as CanOpenOverEtherCatDevice)?.IsUnknown != true);
         }
      }

      public int? Address
      {
         get
         {
            return _address;
         }

         private set
         {
            if (value != _address)
            {
               _address = value;
               OnPropertyChanged(x => x.Address);
               // DeviceConnectionType is computed from Address, so its listeners are notified as
               // well.
               OnPropertyChanged(x => x.DeviceConnectionType);
            }
         }
      }

      public string UniqueId
      {
         get
         {
            return _uniqueId;
         }

         private set
         {
            if (value != _uniqueId)
            {
               // The new value is stored at once. Only the change notification can be delayed by
               // the branch below.
               _uniqueId = value;
               // When other shells already exist, the change notification is delayed by 500 ms on
               // another thread, so the setter returns before listeners react.
               if (DeviceShellDetector.Current.DeviceShells.Any())
               {
                  new Thread(
                     () =>
                     {
                        Thread.Sleep(500);
                        OnPropertyChanged(x => x.UniqueId);
                     }).Start();

                  return;
               }

               OnPropertyChanged(x => x.UniqueId);
            }
         }
      }

      public DeviceConnectionType DeviceConnectionType
      {
         get
         {
            // A shell is virtual without an interface or address, offline with both but no
            // connected device, and online otherwise.
            if (FieldBusInterface == null || !Address.HasValue)
            {
               return DeviceConnectionType.Virtual;
            }

            if (CurrentFieldBusDevice == null)
            {
               return DeviceConnectionType.Offline;
            }

            return DeviceConnectionType.Online;
         }
      }

      public DeviceConnectionInterfaces DeviceConnectionInterface
      {
         get
         {
            // A virtual shell reports Virtual whatever value the interface parameter holds.
            if (DeviceConnectionType == DeviceConnectionType.Virtual)
            {
               return DeviceConnectionInterfaces.Virtual;
            }

            // Reading FieldBusType here has no effect on the result.
            var firmwareVersion = FieldBusType;
            // Null when the XML lookup failed. There is then no value to cast, so Uninitialized is
            // returned.
            if (_actualCommunicationInterfaceDeviceParameter == null)
            {
               return DeviceConnectionInterfaces.Uninitialized;
            }

            return (DeviceConnectionInterfaces)_actualCommunicationInterfaceDeviceParameter.Value;
         }
      }

      /// <summary>
      /// Decides the bus type in a fixed order: unsupported model or unread firmware, the device
      /// configuration, the firmware string, the abort probes, and finally EtherCat. For example,
      /// take a device without a configuration whose firmware string the converter does not
      /// recognize. If its pronodide read completed with a missing-subindex abort, it is reported
      /// as Profibus, even when its node-id read also aborted.
      /// </summary>
      public FieldBusType FieldBusType
      {
         get
         {
            var fieldBusType = FieldBusType.Unknown;
            // Without a received firmware version upload, an online or offline device reports
            // Unknown. The type is decided only after the firmware has actually been read.
            if (DeviceModel is UnsupportedDeviceModel ||
                (_firmwareVersionDeviceParameter.LastUploadTransmission == null &&
                 DeviceConnectionType != DeviceConnectionType.Virtual))
            {
               return FieldBusType.Unknown;
            }

            // The configuration's Fieldbus value wins when the converter recognizes it. After
            // that, the CAN service interface flag forces CanOpen before the firmware string is
            // consulted.
            if (DeviceConfigurationShell != null)
            {
               fieldBusType = FirmwareVersionFieldBusTypeConverter.Convert(DeviceConfigurationShell.Fieldbus);
               if (fieldBusType != FieldBusType.Unknown)
               {
                  return fieldBusType;
               }

               if (DeviceConfigurationShell.IsCanServiceInterface)
               {
                  return FieldBusType.CanOpen;
               }
            }

            // Reached only without a decisive configuration. Here the firmware string itself may
            // name the bus.
            fieldBusType = FirmwareVersionFieldBusTypeConverter.Convert(_firmwareVersionDeviceParameter.Value);
            if (fieldBusType != FieldBusType.Unknown)
            {
               return fieldBusType;
            }

            // Profibus is assumed when a Profibus node or mode id read was answered with "subindex
            // does not exist". Any abort on the CANopen node id read implies CANopen. A device
            // that answered neither way is treated as EtherCAT.
            if ((_profibusNodeIdDeviceParameter.LastUploadTransmission != null &&
                 _profibusNodeIdDeviceParameter.LastUploadTransmission.IsComplete &&
                 _profibusNodeIdDeviceParameter.LastUploadTransmission.AbortCode != null &&
                 _profibusNodeIdDeviceParameter.LastUploadTransmission.AbortCode.Equals(
                    ServiceDataObjectAbortCode.SubIndexDoesNotExistError)) ||
                (_profibusModeIdDeviceParameter.LastUploadTransmission != null &&
                 _profibusModeIdDeviceParameter.LastUploadTransmission.IsComplete &&
                 _profibusModeIdDeviceParameter.LastUploadTransmission.AbortCode != null &&
                 _profibusModeIdDeviceParameter.LastUploadTransmission.AbortCode.Equals(
                    ServiceDataObjectAbortCode.SubIndexDoesNotExistError)))
            {
               return FieldBusType.Profibus;
            }

            // Checked after the Profibus probes, so an aborted node-id read means CanOpen only
            // when neither Profibus read ended with a missing subindex.
            if (_canOpenNodeIdDeviceParameter.LastUploadTransmission != null &&
                _canOpenNodeIdDeviceParameter.LastUploadTransmission.IsComplete &&
                _canOpenNodeIdDeviceParameter.LastUploadTransmission.AbortCode != null)
            {
               return FieldBusType.CanOpen;
            }

            // Reached when every probe is unanswered, still pending, or completed without the
            // aborts checked above.
            return FieldBusType.EtherCat;
         }
      }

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
               OnPropertyChanged(x => x.FieldBusInterface);
               // DeviceConnectionType is computed from FieldBusInterface, so its listeners are
               // notified as well.
               OnPropertyChanged(x => x.DeviceConnectionType);
            }
         }
      }

      public IDeviceModel DeviceModel
      {
         get
         {
            return _deviceModel;
         }

         private set
         {
            if (value != _deviceModel)
            {
               // The previous model is disposed before it is replaced. Setting null, as Dispose
               // does, disposes without creating a replacement.
               _deviceModel?.Dispose();
               _deviceModel = value;
               // FieldBusType reads DeviceModel and its configuration, so it is raised along with
               // the model and with DeviceConnectionInterface.
               OnPropertyChanged(x => x.DeviceModel);
               OnPropertyChanged(x => x.FieldBusType);
               OnPropertyChanged(x => x.DeviceConnectionInterface);
            }
         }
      }

      /// <summary>
      /// Scales the 2000 ms timeout of every download built in Write. Null gives 2000 ms, 1.5 gives
      /// 3000 ms, and a negative factor is clamped to 0 ms. Uploads do not use it.
      /// </summary>
      public double? TransferTimeoutFactor { get; set; }

      /// <summary>
      /// Set in the public device constructor. The virtual constructor gets it through its call to
      /// this(null).
      /// </summary>
      public IDeviceParameterList DeviceParameterList { get; private set; }

      /// <summary>
      /// The first attached device. Add uses the device that brings the count to 1 to set Address
      /// and FieldBusInterface.
      /// </summary>
      public IFieldBusDevice CurrentFieldBusDevice
      {
         get
         {
            return FieldBusDevices.FirstOrDefault();
         }
      }

      public NotifyChangeCollection<IFieldBusDevice> FieldBusDevices
      {
         get
         {
            // The collection is created lazily, and each change raises a FieldBusDevices property
            // change.
            return _fieldBusDevices ?? (_fieldBusDevices = new NotifyChangeCollection<IFieldBusDevice>(() => OnPropertyChanged(x => x.FieldBusDevices)));
         }
      }

      /// <summary>
      /// Assigned once from NextIndex in the private constructor.
      /// </summary>
      internal int Index { get; }

      /// <summary>
      /// Counts Initialize retries. The check reads the value before incrementing it: 0, 1 and 2
      /// allow a retry, and the fourth check, at 3, gives up. A device therefore gets the first
      /// attempt plus three retries.
      /// </summary>
      private int InitializationCounter { get; set; }

      private Action<IFieldBusTransmission> TransmissionReceivedAction { get; set; }

      /// <summary>
      /// Static counter shared by all shells and guarded by _indexLock.
      /// </summary>
      private static int NextIndex { get; set; }

      /// <summary>
      /// Queues an upload of one parameter and returns the transmission ids, with any precondition
      /// write ids first. The result arrives later through internalCompleteAction. It applies the
      /// value, stores LastUploadTransmission and calls completeAction, then successCompleteAction
      /// or failCompleteAction depending on the error state. A parameter without a CANopen address,
      /// or a shell without interface or address, gets no transmission. Its complete and fail
      /// callbacks both run at once, and an empty list is returned.
      /// </summary>
      public IList<string> Read(DeviceParameter deviceParameter, bool readShadowParameter = true, bool handlePreConditions = true, bool addCommunicationLogEntry = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
      {
         // The log text falls back from the internal name to the CANopen address and then to NULL.
         Logging.LogEntry logEntry = new Valrolor.Common.Logging.LogEntry(GetType(), string.Format(" -> Read {0}", deviceParameter?.InternalName ?? deviceParameter?.CanOpenAddress?.ToString() ?? "NULL"));
         if (addCommunicationLogEntry)
         {
            Logger.Add(logEntry);
         }
         else
         {
            Logger.AddDetail(logEntry);
         }

         var tmpTransmissionIdList = new List<string>();

         // Interface, address and CANopen-over-EtherCAT device are read through null-conditionals
         // from the parameter's own shell. A null parameter therefore reaches the disconnected
         // branch instead of throwing.
         var fieldBusInterface = deviceParameter?.DeviceShell?.FieldBusInterface;
         var address = deviceParameter?.DeviceShell?.Address;
         var eeDevice = deviceParameter?.DeviceShell?.CurrentFieldBusDevice as CanOpenOverEtherCatDevice;
         if (deviceParameter == null || deviceParameter.CanOpenAddress == null || fieldBusInterface == null || !address.HasValue)
         {
            if (deviceParameter != null)
            {
               // Here the registered read actions run synchronously on the caller's thread, unlike
               // the new thread used after a real upload.
               if (_readCompleteActions.ContainsKey((DeviceParameter)deviceParameter))
               {
                  _readCompleteActions[(DeviceParameter)deviceParameter].ToList().ForEach(x => x.Invoke((DeviceParameter)deviceParameter));
               }
            }

            // Both the complete and the fail callbacks run, so callers that count completions,
            // such as ReadWaiting and the Initialize lists, still make progress.
            completeAction?.Invoke(deviceParameter);
            failCompleteAction?.Invoke(deviceParameter);
            logEntry = new Logging.LogEntry(GetType(), string.Format(" <- No Read for {0} - disconnected", deviceParameter?.InternalName ?? deviceParameter?.CanOpenAddress?.ToString() ?? "NULL"));
            if (addCommunicationLogEntry)
            {
               Logger.Add(logEntry);
            }
            else
            {
               Logger.AddDetail(logEntry);
            }

            return tmpTransmissionIdList;
         }

         // check pre-condition
         if (handlePreConditions)
         {
            //"Pre-Condition" parameters, where the value becomes the index for the actual parameter to read
            if (deviceParameter.PreConditionDeviceParameter != null)
            {
               // The precondition value selects which entry the following read accesses. The
               // precondition is written first and its download result is stored, so the read's
               // error state can include a failed precondition write.
               deviceParameter.PreConditionDeviceParameter.SetWriteLock(deviceParameter.PreConditionDeviceParameterValue);
               // The positional arguments mean: no shadow write, no nested preconditions,
               // influenced parameters re-read, no log entry, and read back on failure. The
               // completion stores the download result on the reading parameter. There are no
               // success, fail or log-entity callbacks, the communication-log update is forced,
               // and the parent block parameter is allowed.
               var preConditionTransmissionIdList = Write(
                   deviceParameter.PreConditionDeviceParameter,
                   deviceParameter.PreConditionDeviceParameter.ToByteArray(deviceParameter.PreConditionDeviceParameterValue),
                   false,
                   false,
                   true,
                   false,
                   true,
                   x => deviceParameter.LastPreConditionDownloadTransmission = deviceParameter.PreConditionDeviceParameter.LastDownloadTransmission,
                   null,
                   null,
                   null,
                   true,
                   true);

               // The precondition ids come before the read's own id in the returned list.
               tmpTransmissionIdList.AddRange(preConditionTransmissionIdList);
            }
         }

         // special case: string command transfer for CAN,
         // because the CanOpen devices up to now only support expedited SDO

         bool useStringCommandSpecialCase = false;
         // When a device supports only expedited SDO, strings cannot be read in one transfer. They
         // are read byte by byte over subindices 1 to 64 instead.
         if (DeviceConfigurationShell != null)
         {
            // Only a configuration that reports expedited SDO without segmented or block transfer
            // turns on the byte-by-byte path. Without a configuration the path stays off.
            useStringCommandSpecialCase = DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported &&
                                          !DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported &&
                                          !DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported;
         }

         if (useStringCommandSpecialCase && deviceParameter is StringDeviceParameter)
         {
            // The string reader queues its own 64 reads and handles every callback, so this method
            // returns those ids without building a transmission of its own.
            var stringDeviceParameterTransmissionIdList = ReadStingDeviceParameterByteByByte(deviceParameter as StringDeviceParameter, addCommunicationLogEntry, completeAction, successCompleteAction, failCompleteAction, communicationLogEntityAction);
            tmpTransmissionIdList.AddRange(stringDeviceParameterTransmissionIdList);

            return tmpTransmissionIdList;
         }

         // if not, try to do it real

         var internalCompleteAction = new Action<IFieldBusTransmission>(
                x =>
                {
                   // Runs on whatever thread delivers the transmission result. The culture is set
                   // first, so value conversion and messages use the application's localization
                   // culture.
                   try
                   {
                      Thread.CurrentThread.CurrentCulture = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture;
                      Thread.CurrentThread.CurrentUICulture = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture;
                      if (x.IsComplete)
                      {
                         // The value is applied only for a completed transfer without an abort and
                         // without a pending write lock, so a pending local write is not
                         // overwritten by a stale read.
                         if ((x as IServiceDataObjectUploadTransmission)?.AbortCode == null)
                         {
                            if (!deviceParameter.IsWriteLockEnabled)
                            {
                               deviceParameter.FromByteArray(x as IServiceDataObjectTransmission, true);
                            }
                         }
                      }

                      // Stored even for incomplete or aborted uploads, because FieldBusType,
                      // Initialize and InitializeDeviceModel decide from the abort code and from
                      // whether any upload exists.
                      deviceParameter.LastUploadTransmission = x as IServiceDataObjectUploadTransmission;

                      // The communication log updates the entry that was added when the read was
                      // queued, and only when the caller asked for log entries.
                      if (addCommunicationLogEntry && DeviceModel != null && DeviceModel.CommunicationLog != null)
                      {
                         DeviceModel.CommunicationLog.UpdateCommunicationLog(x);
                      }

                      if (_readCompleteActions.ContainsKey((DeviceParameter)deviceParameter))
                      {
                         // Registered read-complete actions run on a new thread and each one's
                         // exceptions are swallowed, so a slow or failing handler cannot block the
                         // transmission queue's callback.
                         new Thread(() => _readCompleteActions[(DeviceParameter)deviceParameter].ToList().ForEach(y => { try { y.Invoke((DeviceParameter)deviceParameter); } catch { } })).Start();
                      }
                   }
                    catch (Exception e)
                   {
                      // Exceptions from applying the value are recorded in the Errors buffer. The
                      // finally block still runs the caller's callbacks.
                      Status.AddMessage("Errors", e, "Internal Complete Action failed for {0}", deviceParameter.InternalName);
                      logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Read for {0} - failed", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL")), e);
                   }
                   finally
                   {
                      try
                      {

                         // A read counts as failed when it did not complete or ended with an abort
                         // error. A failed precondition write, checked below, also fails it.
                         bool onError = !x.IsComplete || (x as IServiceDataObjectUploadTransmission)?.IsAbortError == true;

                         // An SDO "no data available" abort is kept as HasNoData on the parameter
                         // rather than only as an error.
                         if ((x as IServiceDataObjectUploadTransmission).AbortCode?.Equals(ServiceDataObjectAbortCode.NoDataAvailable) == true)
                            deviceParameter.HasNoData = true;
                         else
                            deviceParameter.HasNoData = false;

                         // LastPreConditionDownloadTransmission is set by the precondition write's
                         // completion. If that has not run yet, only the read's own result
                         // decides.
                         if (deviceParameter.PreConditionDeviceParameter != null && deviceParameter.LastPreConditionDownloadTransmission != null)
                         {
                            onError = onError || (!deviceParameter.LastPreConditionDownloadTransmission.IsComplete || deviceParameter.LastPreConditionDownloadTransmission.AbortCode != null);
                         }

                         // completeAction runs before the success or fail callback, so a waiter
                         // released by it can resume before those callbacks finish.
                         completeAction?.Invoke(deviceParameter);

                         if (successCompleteAction != null && !onError)
                         {
                            successCompleteAction.Invoke(deviceParameter, (x as IServiceDataObjectUploadTransmission)?.Data);
                         }

                         if (failCompleteAction != null && onError)
                         {
                            failCompleteAction.Invoke(deviceParameter);
                         }

                         // Any abort is also added to the developer messages with this shell's
                         // address, or with 0 when the address is null.
                         if (deviceParameter.LastUploadTransmission?.AbortCode != null)
                         {
                            deviceParameter.LastUploadTransmission?.AddToDeveloperMessages(Address.GetValueOrDefault());
                         }
                      }
                      catch
                      {
                      }
                   }

                   // The final log entry is chosen by precedence: successful, then replaced by
                   // incomplete, then replaced by failed with the abort code.
                   try
                   {
                      logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Read for {0} successful", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL")));
                      if (!x.IsComplete)
                      {
                         logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Read for {0} - incomplete", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL")));
                      }
                      if ((x as IServiceDataObjectUploadTransmission).AbortCode != null)
                      {
                         logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Read for {0} - failed ({1})", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), (x as IServiceDataObjectUploadTransmission).AbortCode.ToString()));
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
                   catch
                   {
                   }
                });

         // The interface type decides delivery. A CanOpenInterface queues the SDO transmission
         // directly, and a CanOpenOverEtherCatInterface queues a mailbox transmission that wraps
         // it.
         var canOpenInterface = fieldBusInterface as CanOpenInterface;
         var canOpenOverEcatInterface = fieldBusInterface as CanOpenOverEtherCatInterface;
         ICanOpenTransmission transmission = null;
         IEtherCatTransmission mailboxTransmission = null;

         var cobIdConfiguration = canOpenInterface?.CobIdConfiguration ?? canOpenOverEcatInterface?.CobIdConfiguration;

         // A new GUID identifies this read. The returned list, the log entity and any mailbox
         // wrapper all carry the same id.
         var tmpTransmissionId = Guid.NewGuid().ToString();
         tmpTransmissionIdList.Add(tmpTransmissionId);

         // The read transfer type and the parameter kind choose the SDO class. Expedited block
         // parameters and block transfers use a block upload, and everything else uses a plain
         // upload. The two block-upload constructions differ only in one constant, 0x1C here and
         // 0x00 in the block-transfer branch.
         if (deviceParameter.ReadTransferTypeToUse == ServiceDataObjectTransferType.Expedited)
         {
            if (deviceParameter is IntegerDataBlockDeviceParameter)
            {
               // For CANopen over EtherCAT the node id is always 127, because the EtherCAT mailbox
               // transmission addresses the slave by its own address. Plain CAN uses the shell's
               // address as node id.
               transmission = new ServiceDataObjectBlockUploadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, null, 0x7F, 0x1C, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, x => internalCompleteAction(x))
               {
                  Description = deviceParameter.InternalName,
                  UniqueId = tmpTransmissionId,
                  ErrorTolerant = deviceParameter.InternalName == "dlgmem"
               };

               if (canOpenOverEcatInterface != null)
               {
                  if (deviceParameter.CanOpenAddress != null)
                  {
                     // The mailbox transmission addresses the EtherCAT slave by the shell's
                     // address. It is sized from the master configuration's input mailbox, or 1
                     // when no configuration is known.
                     mailboxTransmission = new ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission(
                         (int)address.Value, (ServiceDataObjectBlockUploadTransmission)transmission,
                         eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1);
                     mailboxTransmission.UniqueId = tmpTransmissionId;
                  }
               }
            }
            else
            {
               transmission = new ServiceDataObjectUploadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, x => internalCompleteAction(x))
               {
                  Description = deviceParameter.InternalName,
                  UniqueId = tmpTransmissionId
               };

               if (canOpenOverEcatInterface != null)
               {
                  if (deviceParameter.CanOpenAddress != null)
                  {
                     mailboxTransmission = new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                         (int)address.Value, (ServiceDataObjectUploadTransmission)transmission,
                         eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1);
                     mailboxTransmission.UniqueId = tmpTransmissionId;
                  }
               }
            }
         }
         else if (deviceParameter.ReadTransferTypeToUse == ServiceDataObjectTransferType.BlockTransfer)
         {
            // Same block upload as in the expedited branch apart from that one constant. Again
            // only the parameter named dlgmem is marked error tolerant.
            transmission = new ServiceDataObjectBlockUploadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, null, 0x7F, 0x00, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, x => internalCompleteAction(x))
            {
               Description = deviceParameter.InternalName,
               UniqueId = tmpTransmissionId,
               ErrorTolerant = deviceParameter.InternalName == "dlgmem"
            };

            if (canOpenOverEcatInterface != null)
            {
               if (deviceParameter.CanOpenAddress != null)
               {
                  mailboxTransmission = new ServiceDataObjectBlockUploadOverEtherCatMailboxTransmission(
                      (int)address.Value, (ServiceDataObjectBlockUploadTransmission)transmission,
                      eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1);
                  mailboxTransmission.UniqueId = tmpTransmissionId;
               }
            }
         }
         else
         {
            // Segmented, normal and any other read type use a plain upload, the same as an
            // expedited read of a non-block parameter.
            transmission = new ServiceDataObjectUploadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, x => internalCompleteAction(x))
            {
               Description = deviceParameter.InternalName,
               UniqueId = tmpTransmissionId
            };

            if (canOpenOverEcatInterface != null)
            {
               if (deviceParameter.CanOpenAddress != null)
               {
                  mailboxTransmission = new ServiceDataObjectUploadOverEtherCatMailboxTransmission(
                      (int)address.Value, (ServiceDataObjectUploadTransmission)transmission,
                      eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxInSize ?? 1);
                  mailboxTransmission.UniqueId = tmpTransmissionId;
               }
            }
         }

         // Nothing is queued when the interface is of neither type or no transmission was built.
         // The log entity is still created and the id still returned.
         if (canOpenInterface != null && transmission != null)
         {
            canOpenInterface.Add(transmission);
         }
         else if (canOpenOverEcatInterface != null && mailboxTransmission != null)
         {
            canOpenOverEcatInterface.Add(mailboxTransmission);
         }

         // The log entity lists all ids, including precondition writes, and carries no data for a
         // read.
         var transmissionLogEntry = new CommunicationLogEntity(CommunicationType.Read, deviceParameter, tmpTransmissionIdList, null);
         communicationLogEntityAction?.Invoke(transmissionLogEntry);

         // The entry is added after queuing. The completion action later updates it through
         // UpdateCommunicationLog.
         if (addCommunicationLogEntry && DeviceModel != null && DeviceModel.CommunicationLog != null)
         {
            DeviceModel.CommunicationLog.Add(transmissionLogEntry);
         }

         return tmpTransmissionIdList;
      }

      /// <summary>
      /// Blocking form of Read. It wraps completeAction to set an event and waits up to 10 s for
      /// it, and the event is registered with AutoResetEventMonitor only for the duration of the
      /// wait.
      /// </summary>
      public IList<string> ReadWaiting(DeviceParameter deviceParameter, bool readShadowParameter = true, bool handlePreConditions = true, bool addCommunicationLogEntry = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
      {
         // An AutoResetEvent stays signalled until a waiter consumes it. A completion that fires
         // inside Read, as on the disconnected path, therefore still releases the WaitOne below.
         var hwe = new AutoResetEvent(false);
         AutoResetEventMonitor.Current.Add(hwe);
         var tmpTransmissionIdList = Read(deviceParameter, readShadowParameter, handlePreConditions, addCommunicationLogEntry, x =>
         {
            completeAction?.Invoke(x);
            hwe.Set();
         }, successCompleteAction, failCompleteAction, communicationLogEntityAction);
         // The wait is bounded at 10 s. If the read has not completed by then, the method returns
         // anyway with the transmission ids, and the callbacks may still run later.
         hwe.WaitOne(10000);
         AutoResetEventMonitor.Current.Remove(hwe);
         return tmpTransmissionIdList;
      }

      // multiples string parameter read by one byte over all 64 characters
      public IList<string> ReadStingDeviceParameterByteByByte(StringDeviceParameter deviceParameter, bool addCommunicationLogEntry = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter, IList<byte>> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
      {
         // Reads a string on devices limited to expedited SDO. It issues one 32-bit integer read
         // per subindex from 1 to 64 at the string's object index and assembles the first byte of
         // each result. The caller's callbacks are reported once, when the whole string is done.
         var tmpTransmissionIdList = new List<string>();
         var tmpByteParameterList = new List<DeviceParameter>();
         for (int index = 0x01; index <= 64; index++)
         {
            // Each temporary parameter addresses one subindex of the string's object index, from 1
            // to 64.
            tmpByteParameterList.Add(new IntegerDeviceParameter(this, new CanOpenAddress(deviceParameter.CanOpenAddress.Index, (byte)index), IntegerDataType.Integer32));
         }

         IServiceDataObjectUploadTransmission lastTransmission = null;
         // Parameters still awaited. Each callback removes its own entry under the list's
         // SyncRoot.
         var unreadList = new List<DeviceParameter>(tmpByteParameterList);
         // These flags and the byte list are captured by every callback and build up across all 64
         // results.
         var errorOccurred = false;
         var isComplete = false;
         var bytes = new List<byte>();
         var internalCompleteAction = new Action<DeviceParameter>(
                x =>
                {
                   var completedNow = false;
                   lock (((ICollection)unreadList).SyncRoot)
                   {
                      unreadList.Remove(x);
                      var wasComplete = isComplete;
                      // Reading stops after all 64 bytes arrive, or earlier once a subindex
                      // reports "object does not exist", which marks the end of the string.
                      isComplete = isComplete ||
                               !unreadList.Any() ||
                               ServiceDataObjectAbortCode.ObjectDoesNotExistError.Equals(x.LastUploadTransmission?.AbortCode);
                      // completedNow is true for at most one callback: the first one that turns
                      // isComplete true. The final handling and the caller's callbacks therefore
                      // run once.
                      completedNow = !wasComplete && isComplete;
                   }

                   try
                   {
                      // A missing-subindex abort is not counted as an error, so strings shorter
                      // than 64 characters still succeed. Any other abort or an incomplete
                      // transfer marks the whole string as failed.
                      errorOccurred = errorOccurred ||
                                  (x.LastUploadTransmission == null || !x.LastUploadTransmission.IsComplete ||
                                   ((x.LastUploadTransmission.IsAbortError &&
                                     !x.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode.SubIndexDoesNotExistError))));

                      // Bytes are collected only while no error has occurred, and only from
                      // results without an abort. Example: for a two-character string whose
                      // subindices 3 to 64 abort with a missing subindex, two bytes are kept and
                      // no error is recorded. Completion then comes with the 64th result.
                      if (!errorOccurred && x.LastUploadTransmission != null && x.LastUploadTransmission.AbortCode == null)
                      {
                         // Each subindex holds one character, and only the first received byte is
                         // kept.
                         bytes.Add(x.LastUploadTransmission.Data.FirstOrDefault());
                         // The last good upload becomes the string parameter's
                         // LastUploadTransmission.
                         lastTransmission = x.LastUploadTransmission;
                      }

                      if (completedNow)
                      {
                         if (!errorOccurred)
                         {
                            if (!deviceParameter.IsWriteLockEnabled)
                            {
                               // Same write-lock check as in Read: a pending local write keeps its
                               // value.
                               deviceParameter.FromByteArray(bytes, true);
                            }
                         }

                         // Set even after an error, so it stays null when no byte arrived.
                         deviceParameter.LastUploadTransmission = lastTransmission;

                         if (_readCompleteActions.ContainsKey(deviceParameter))
                         {
                            new Thread(() => _readCompleteActions[deviceParameter].ToList().ForEach(y => { try { y.Invoke(deviceParameter); } catch { } })).Start();
                         }
                      }
                   }
                   catch
                   {
                   }
                   finally
                   {
                      // The caller's callbacks run in finally, so they fire even when applying the
                      // bytes throws, but only for the completing result.
                      if (completedNow)
                      {
                         try
                         {
                            completeAction?.Invoke(deviceParameter);

                            if (successCompleteAction != null && !errorOccurred)
                            {
                               successCompleteAction.Invoke(deviceParameter, bytes);
                            }

                            if (failCompleteAction != null && errorOccurred)
                            {
                               failCompleteAction.Invoke(deviceParameter);
                            }
                         }
                         catch
                         {
                         }
                      }
                   }
                });
         tmpByteParameterList.ForEach(x =>
         {
            // All 64 reads are queued immediately, without handling preconditions or shadow
            // parameters. Completion order decides the order in which bytes are appended to the
            // list.
            IList<string> tmp = Read(x, false, false, addCommunicationLogEntry, internalCompleteAction, null, null, communicationLogEntityAction);
            // Each Read returns one id when connected and none when disconnected. When
            // disconnected, every callback runs inside Read, so the string completes as failed
            // before this loop ends.
            tmpTransmissionIdList.AddRange(tmp);
         });
         return tmpTransmissionIdList;
      }

      /// <summary>
      /// Queues a download of byteValue to one parameter and returns the transmission ids, with
      /// precondition ids first. The completion releases the write lock and stores
      /// LastDownloadTransmission. It then runs registered write actions, calls completeAction and
      /// then success or fail, reads the parameter back after a failure, and re-reads influenced
      /// parameters. An array element without its own CANopen address is written through its
      /// sibling block parameter. Otherwise a disconnected shell runs the callbacks at once and
      /// releases the lock.
      /// </summary>
      public IList<string> Write(DeviceParameter deviceParameter, IList<byte> byteValue, bool writeShadowParameter = true, bool handlePreConditions = true, bool readInfluencedDeviceParameter = true, bool addCommunicationLogEntry = true, bool readAfterFailedWrite = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null, bool forceUpdateCommunicationLog = false, bool useParentBlockParameter = true)
      {
         Logging.LogEntry logEntry = new Logging.LogEntry(GetType(), string.Format(" -> Write {0}", deviceParameter?.InternalName ?? deviceParameter?.CanOpenAddress?.ToString() ?? "NULL"));
         if (addCommunicationLogEntry)
         {
            Logger.Add(logEntry);
         }
         else
         {
            Logger.AddDetail(logEntry);
         }

         var tmpTransmissionIdList = new List<string>();

         var fieldBusInterface = deviceParameter?.DeviceShell?.FieldBusInterface;
         var address = deviceParameter?.DeviceShell?.Address;
         var eeDevice = deviceParameter?.DeviceShell?.CurrentFieldBusDevice as CanOpenOverEtherCatDevice;
         if (deviceParameter == null || deviceParameter.CanOpenAddress == null || fieldBusInterface == null || !address.HasValue)
         {
            if (deviceParameter != null)
            {
               // This path runs when the element has no own CANopen address but belongs to an
               // array. The whole sibling block parameter is written instead, including its
               // preconditions, and the disconnected handling below is skipped.
               if (deviceParameter.CanOpenAddress == null && deviceParameter.ParentArrayDeviceParameter != null && useParentBlockParameter)
               {
                  // The block parameter is the first IntegerDataBlockDeviceParameter among the
                  // parent array's children. The element's byteValue is not sent; the block's
                  // whole current value is.
                  var blockDP = deviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList
                                  .OfType<IntegerDataBlockDeviceParameter>()
                                  .FirstOrDefault();

                  if (blockDP != null)
                  {
                     // The write lock holds the block's current value so that incoming
                     // transmissions cannot overwrite it before the write completes. It is
                     // released in the write's completion action.
                     blockDP.SetWriteLock(blockDP.Value);
                     // The positional arguments turn on shadow write, preconditions, influenced
                     // re-reads, log entries and read-back after failure. Each callback is
                     // forwarded with the original element, not with the block parameter.
                     tmpTransmissionIdList = Write(
                     blockDP, blockDP.ToByteArray(), true,
                     true,
                     true,
                     true,
                     true,
                     y => completeAction?.Invoke(deviceParameter),
                     y => successCompleteAction?.Invoke(deviceParameter),
                     y => failCompleteAction?.Invoke(deviceParameter)).ToList();

                     // Returns the block write's ids. The disconnected handling below, the
                     // element's registered write actions and the lock release are not reached.
                     return tmpTransmissionIdList;
                  }
               }

               // Reached when disconnected, or when an array element has no block sibling.
               // Registered write actions then run synchronously.
               if (_writeCompleteActions.ContainsKey((DeviceParameter)deviceParameter))
               {
                  _writeCompleteActions[(DeviceParameter)deviceParameter].ToList().ForEach(x => x.Invoke((DeviceParameter)deviceParameter));
               }
            }

            // As in Read, both complete and fail run so waiters are released. The write lock is
            // released so that later incoming values are applied again.
            completeAction?.Invoke(deviceParameter);
            failCompleteAction?.Invoke(deviceParameter);
            deviceParameter?.ReleaseWriteLock();
            logEntry = new Logging.LogEntry(GetType(), string.Format(" <- No Write for {0} - disconnected", deviceParameter?.InternalName ?? deviceParameter?.CanOpenAddress?.ToString() ?? "NULL"));
            if (addCommunicationLogEntry)
            {
               Logger.Add(logEntry);
            }
            else
            {
               Logger.AddDetail(logEntry);
            }

            return tmpTransmissionIdList;
         }

         // Pre-Condition
         if (handlePreConditions)
         {
            //"Pre-Condition" parameters, where the value becomes the index for the actual parameter to read
            if (deviceParameter.PreConditionDeviceParameter != null)
            {
               // Same precondition handling as in Read: the selector is locked to its value and
               // written first.
               deviceParameter.PreConditionDeviceParameter.SetWriteLock(deviceParameter.PreConditionDeviceParameterValue);
               var preConditionTransmissionIdList = Write(
                   deviceParameter.PreConditionDeviceParameter,
                   deviceParameter.PreConditionDeviceParameter.ToByteArray(deviceParameter.PreConditionDeviceParameterValue),
                   false,
                   false,
                   true,
                   false,
                   true,
                   x => deviceParameter.LastPreConditionDownloadTransmission = deviceParameter.PreConditionDeviceParameter.LastDownloadTransmission,
                   null,
                   null,
                   null,
                   true,
                   true);

               tmpTransmissionIdList.AddRange(preConditionTransmissionIdList);
            }
         }

         var internalCompleteAction = new Action<IFieldBusTransmission>(
                x =>
                {
                   try
                   {
                      // The lock is released first, so the read-back and influenced re-reads
                      // below, and incoming transmissions, can update the value again.
                      deviceParameter.ReleaseWriteLock();

                      // Direct cast, because this callback is attached only to the download
                      // transmissions built below.
                      deviceParameter.LastDownloadTransmission = (IServiceDataObjectDownloadTransmission)x;

                      // Because | binds more tightly than &&, this reads as
                      // (addCommunicationLogEntry | forceUpdateCommunicationLog) && model and log
                      // present.
                      if (addCommunicationLogEntry | forceUpdateCommunicationLog && DeviceModel != null && DeviceModel.CommunicationLog != null)
                      {
                         DeviceModel.CommunicationLog.UpdateCommunicationLog(x);
                      }

                      if (_writeCompleteActions.ContainsKey((DeviceParameter)deviceParameter))
                      {
                         new Thread(() => _writeCompleteActions[(DeviceParameter)deviceParameter].ToList().ForEach(y => y.Invoke((DeviceParameter)deviceParameter))).Start();
                      }

                      // A write fails when it did not complete or carries any abort code. Unlike
                      // Read, there is no separate abort-error check.
                      var onError = !x.IsComplete ||
                                    ((IServiceDataObjectDownloadTransmission)x).AbortCode != null;

                      if (deviceParameter.PreConditionDeviceParameter != null && deviceParameter.LastPreConditionDownloadTransmission != null)
                      {
                         onError = onError || (!deviceParameter.LastPreConditionDownloadTransmission.IsComplete || deviceParameter.LastPreConditionDownloadTransmission.AbortCode != null);
                      }

                      completeAction?.Invoke(deviceParameter);

                      if (successCompleteAction != null && !onError)
                      {
                         successCompleteAction.Invoke(deviceParameter);
                      }

                      if (failCompleteAction != null && onError)
                      {
                         failCompleteAction.Invoke(deviceParameter);
                      }

                      // After a failed write the parameter is read back so that the shown value
                      // again matches the device.
                      if (readAfterFailedWrite && onError)
                      {
                         // The read-back uses the same precondition and logging choices as the
                         // write. It is queued, not awaited.
                         Read(deviceParameter, true, handlePreConditions, addCommunicationLogEntry);
                      }

                      // Parameters that depend on the written one are re-read, but only those
                      // marked readable.
                      if (readInfluencedDeviceParameter && deviceParameter.InfluencedDeviceParameterList.Any())
                      {
                         deviceParameter.InfluencedDeviceParameterList.Where(y => y.IsReadable).ToList().ForEach(
                            y => Read(y, true, handlePreConditions, addCommunicationLogEntry));
                      }

                      // Any abort is also added to the developer messages with this shell's
                      // address, or with 0 when it is null.
                      if (deviceParameter.LastDownloadTransmission?.AbortCode != null)
                      {
                         deviceParameter.LastDownloadTransmission?.AddToDeveloperMessages(Address.GetValueOrDefault());
                      }

                      // The log entry follows the same successful, incomplete, failed precedence
                      // as in Read.
                      logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Write for {0} successful", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL")));
                      if (!x.IsComplete)
                      {
                         logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Write for {0} - incomplete", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL")));
                      }
                      if ((x as IServiceDataObjectDownloadTransmission).AbortCode != null)
                      {
                         logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Write for {0} - failed ({1})", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL"), (x as IServiceDataObjectDownloadTransmission).AbortCode.ToString()));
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
                      logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Write for {0} - failed", deviceParameter.InternalName ?? (deviceParameter.CanOpenAddress != null ? deviceParameter.CanOpenAddress.ToString() : "NULL")), e);
                   }
                });

         var canOpenInterface = fieldBusInterface as CanOpenInterface;
         var canOpenOverEcatInterface = fieldBusInterface as CanOpenOverEtherCatInterface;
         ICanOpenTransmission transmission = null;
         IEtherCatTransmission mailboxTransmission = null;

         // the available data is 8 bytes smaller than the mailbox, because here we have
         // 8 bytes command + data, while in the reply we have 8 bytes command + answer
         var maxAvailableData = (eeDevice == null) ? 8 : (eeDevice.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 16) - 8;
         // The data limit computed just above is 8 for plain CAN, where eeDevice is null. For an
         // EtherCAT device with MailBoxOutSize 128 it is 120, and without a master configuration
         // it is 16 - 8 = 8.
         var cobIdConfiguration = canOpenInterface?.CobIdConfiguration ?? canOpenOverEcatInterface?.CobIdConfiguration;

         var tmpTransmissionId = Guid.NewGuid().ToString();
         tmpTransmissionIdList.Add(tmpTransmissionId);

         // The write transfer type and the parameter kind choose the SDO class. Expedited block
         // parameters and block transfers use a block download with byteValue as given, and other
         // expedited writes use an expedited download. Segmented and any other type reorder block
         // data first and then use a segmented or normal download.
         if (deviceParameter.WriteTransferTypeToUse == ServiceDataObjectTransferType.Expedited)
         {
            if (deviceParameter is IntegerDataBlockDeviceParameter)
            {
               // Timeout example: with TransferTimeoutFactor null the period is 2000 ms, and with
               // 0.25 it is 500 ms.
               transmission = new ServiceDataObjectBlockDownloadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, byteValue, 0x7F, null, true, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, x => internalCompleteAction(x))
               {
                  Description = deviceParameter.InternalName,
                  UniqueId = tmpTransmissionId,
                  TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000.0 * Math.Max(0.0, TransferTimeoutFactor ?? 1.0)))
               };

               if (canOpenOverEcatInterface != null)
               {
                  if (deviceParameter.CanOpenAddress != null)
                  {
                     // Downloads size the mailbox wrapper from the output mailbox, while uploads
                     // use the input mailbox. The size is 1 when there is no master configuration.
                     mailboxTransmission = new ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission(
                         (int)address.Value, (ServiceDataObjectBlockDownloadTransmission)transmission,
                         eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1);
                     mailboxTransmission.UniqueId = tmpTransmissionId;
                  }
               }
            }
            else
            {
               // maxAvailableData limits the data per transmission for the non-block downloads.
               // The block downloads do not receive it.
               transmission = new ServiceDataObjectDownloadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, byteValue, ServiceDataObjectTransferType.Expedited, true, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, maxAvailableData, x => internalCompleteAction(x))
               {
                  Description = deviceParameter.InternalName,
                  UniqueId = tmpTransmissionId,
                  TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000.0 * Math.Max(0.0, TransferTimeoutFactor ?? 1.0)))
               };

               if (canOpenOverEcatInterface != null)
               {
                  if (deviceParameter.CanOpenAddress != null)
                  {
                     mailboxTransmission = new ServiceDataObjectDownloadOverEtherCatMailboxTransmission(
                         (int)address.Value, (ServiceDataObjectDownloadTransmission)transmission,
                         eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1);
                     mailboxTransmission.UniqueId = tmpTransmissionId;
                  }
               }
            }
         }
         else if (deviceParameter.WriteTransferTypeToUse == ServiceDataObjectTransferType.BlockTransfer)
         {
            transmission = new ServiceDataObjectBlockDownloadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, byteValue, 0x7F, null, true, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, x => internalCompleteAction(x))
            {
               Description = deviceParameter.InternalName,
               UniqueId = tmpTransmissionId,
               TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000.0 * Math.Max(0.0, TransferTimeoutFactor ?? 1.0)))
            };

            if (canOpenOverEcatInterface != null)
            {
               if (deviceParameter.CanOpenAddress != null)
               {
                  mailboxTransmission = new ServiceDataObjectBlockDownloadOverEtherCatMailboxTransmission(
                      (int)address.Value, (ServiceDataObjectBlockDownloadTransmission)transmission,
                      eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1);
                  mailboxTransmission.UniqueId = tmpTransmissionId;
               }
            }
         }
         else if (deviceParameter.WriteTransferTypeToUse == ServiceDataObjectTransferType.Segemented)
         {
            if (deviceParameter is IntegerDataBlockDeviceParameter)
            {
               // Block data sent by segmented or normal transfer is first reordered to the
               // device's byte order. Block transfers pass byteValue unchanged.
               byteValue = (deviceParameter as IntegerDataBlockDeviceParameter).EnsureByteOrderForSegmentedTransmission(byteValue.ToList());
            }
            transmission = new ServiceDataObjectDownloadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, byteValue, ServiceDataObjectTransferType.Segemented, true, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, maxAvailableData, x => internalCompleteAction(x))
            {
               Description = deviceParameter.InternalName,
               UniqueId = tmpTransmissionId,
               TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000.0 * Math.Max(0.0, TransferTimeoutFactor ?? 1.0)))
            };

            if (canOpenOverEcatInterface != null)
            {
               if (deviceParameter.CanOpenAddress != null)
               {
                  mailboxTransmission = new ServiceDataObjectDownloadOverEtherCatMailboxTransmission(
                      (int)address.Value, (ServiceDataObjectDownloadTransmission)transmission,
                      eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1);
                  mailboxTransmission.UniqueId = tmpTransmissionId;
               }
            }
         }
         else
         {
            if (deviceParameter is IntegerDataBlockDeviceParameter)
            {
               // Same reordering as in the segmented branch. Every write type other than
               // expedited, block and segmented ends here as a normal download.
               byteValue = (deviceParameter as IntegerDataBlockDeviceParameter).EnsureByteOrderForSegmentedTransmission(byteValue.ToList());
            }
            transmission = new ServiceDataObjectDownloadTransmission(canOpenInterface != null ? (byte)address.Value : (byte)127, deviceParameter.CanOpenAddress.Index, deviceParameter.CanOpenAddress.SubIndex, byteValue, ServiceDataObjectTransferType.Normal, true, cobIdConfiguration.TransmitServiceDataCobId, cobIdConfiguration.ReceiveServiceDataCobId, maxAvailableData, x => internalCompleteAction(x))
            {
               Description = deviceParameter.InternalName,
               UniqueId = tmpTransmissionId,
               TimeOutPeriod = new TimeSpan(0, 0, 0, 0, (int)Math.Round(2000.0 * Math.Max(0.0, TransferTimeoutFactor ?? 1.0)))
            };

            if (canOpenOverEcatInterface != null)
            {
               if (deviceParameter.CanOpenAddress != null)
               {
                  mailboxTransmission = new ServiceDataObjectDownloadOverEtherCatMailboxTransmission(
                      (int)address.Value, (ServiceDataObjectDownloadTransmission)transmission,
                      eeDevice?.EtherCatMasterDeviceConfiguration?.MailBoxOutSize ?? 1);
                  mailboxTransmission.UniqueId = tmpTransmissionId;
               }
            }
         }

         if (canOpenInterface != null && transmission != null)
         {
            canOpenInterface.Add(transmission);
         }
         else if (canOpenOverEcatInterface != null && mailboxTransmission != null)
         {
            canOpenOverEcatInterface.Add(mailboxTransmission);
         }

         // The log entity records byteValue after any reordering, so segmented and normal block
         // writes are logged in the device's byte order.
         var transmissionLogEntry = new CommunicationLogEntity(CommunicationType.Write, deviceParameter, tmpTransmissionIdList, byteValue);
         communicationLogEntityAction?.Invoke(transmissionLogEntry);

         if (addCommunicationLogEntry && DeviceModel != null && DeviceModel.CommunicationLog != null)
         {
            DeviceModel.CommunicationLog.Add(transmissionLogEntry);
         }

         return tmpTransmissionIdList;
      }

      /// <summary>
      /// Blocking form of Write with a 10 s limit. Only the listed arguments are forwarded, so
      /// forceUpdateCommunicationLog and useParentBlockParameter keep their defaults.
      /// </summary>
      public IList<string> WriteWaiting(DeviceParameter deviceParameter, IList<byte> byteValue, bool writeShadowParameter = true, bool handlePreConditions = true, bool readInfluencedDeviceParameter = true, bool addCommunicationLogEntry = true, bool readAfterFailedWrite = true, Action<DeviceParameter> completeAction = null, Action<DeviceParameter> successCompleteAction = null, Action<DeviceParameter> failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
      {
         var hwe = new ManualResetEvent(false);
         AutoResetEventMonitor.Current.Add(hwe);
         var tmpTransmissionIdList = Write(deviceParameter, byteValue, writeShadowParameter, handlePreConditions, readInfluencedDeviceParameter, addCommunicationLogEntry, readAfterFailedWrite, x =>
         {
            completeAction?.Invoke(x);
            hwe.Set();
         }, successCompleteAction, failCompleteAction, communicationLogEntityAction);
         // This uses a ManualResetEvent, unlike the other waiting helpers. It stays set after the
         // first completion, which matters if the completion fires before WaitOne is reached.
         hwe.WaitOne(10000);
         AutoResetEventMonitor.Current.Remove(hwe);
         return tmpTransmissionIdList;
      }

      /// <summary>
      /// Sends an NMT node control command to this shell's address. Only a plain CanOpenInterface
      /// is accepted. Any other interface, including CANopen over EtherCAT, or a missing address
      /// takes the disconnected branch.
      /// </summary>
      public IList<string> SendNetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier commandSpecifier, bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
      {
         Logging.LogEntry logEntry = new Logging.LogEntry(GetType(), string.Format(" -> Send NMT node control {0} ({1})", commandSpecifier, Address));
         if (addCommunicationLogEntry)
         {
            Logger.Add(logEntry);
         }
         else
         {
            Logger.AddDetail(logEntry);
         }

         var tmpTransmissionIdList = new List<string>();

         var canOpenInterface = FieldBusInterface as CanOpenInterface;
         var address = Address;
         if (canOpenInterface == null || !address.HasValue)
         {
            completeAction?.Invoke();
            failCompleteAction?.Invoke();
            logEntry = new Logging.LogEntry(GetType(), string.Format(" <- No Send NMT with {0} - disconnected", commandSpecifier));
            if (addCommunicationLogEntry)
            {
               Logger.Add(logEntry);
            }
            else
            {
               Logger.AddDetail(logEntry);
            }

            return tmpTransmissionIdList;
         }

         if (canOpenInterface != null)
         {
            var tmpTransmissionId = Guid.NewGuid().ToString();
            tmpTransmissionIdList.Add(tmpTransmissionId);
            // The command uses the interface's NMT broadcast COB id together with this shell's
            // node address.
            var transmission = new NetworkManagementNodeControlTransmission(commandSpecifier, (byte)address.Value, canOpenInterface.CobIdConfiguration.NetworkManagementBroadcastCobId, x =>
            {
               try
               {
                  if (addCommunicationLogEntry && DeviceModel != null && DeviceModel.CommunicationLog != null)
                  {
                     DeviceModel.CommunicationLog.UpdateCommunicationLog(x);
                  }

                  completeAction?.Invoke();

                  // An NMT transmission has no abort code, so completion alone decides between
                  // success and failure.
                  if (successCompleteAction != null && x.IsComplete)
                  {
                     successCompleteAction.Invoke();
                  }

                  if (failCompleteAction != null && !x.IsComplete)
                  {
                     failCompleteAction.Invoke();
                  }

                  logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Send NMT with {0} successful", commandSpecifier));
                  if (!x.IsComplete)
                  {
                     logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Send NMT with {0} - incomplete", commandSpecifier));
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
                  logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Send NMT with {0} - failed", commandSpecifier), e);
               }
            })
            {
               UniqueId = tmpTransmissionId
            };

            // Only queued here. The id is already in the returned list, but the result arrives
            // later through the callback above.
            canOpenInterface.Add(transmission);

            // The log entity stores the command name as text instead of a parameter.
            var transmissionLogEntry = new CommunicationLogEntity(CommunicationType.NetworkManagementCommand, tmpTransmissionIdList, commandSpecifier.ToString());
            communicationLogEntityAction?.Invoke(transmissionLogEntry);

            if (addCommunicationLogEntry && DeviceModel != null && DeviceModel.CommunicationLog != null)
            {
               DeviceModel.CommunicationLog.Add(transmissionLogEntry);
            }
         }

         return tmpTransmissionIdList;
      }

      /// <summary>
      /// Sends a remote transmission request for this node on the interface's NMT COB id. Unlike
      /// the NMT method, it returns no ids and adds no communication log entry.
      /// </summary>
      public void SendRemoteTransmissionRequestTransmission(bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
      {
         Logging.LogEntry logEntry = new Logging.LogEntry(GetType(), string.Format(" -> Send RTR ({0})", Address));
         if (addCommunicationLogEntry)
         {
            Logger.Add(logEntry);
         }
         else
         {
            Logger.AddDetail(logEntry);
         }

         var canOpenInterface = FieldBusInterface as CanOpenInterface;
         var address = Address;
         if (canOpenInterface == null || !address.HasValue)
         {
            completeAction?.Invoke();
            failCompleteAction?.Invoke();
            logEntry = new Logging.LogEntry(GetType(), string.Format(" <- No Send RTR - disconnected"));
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
            canOpenInterface.Add(new RemoteTransmissionRequestTransmission((byte)address.Value, canOpenInterface.CobIdConfiguration.NetworkManagementCobId, x =>
            {
               try
               {
                  completeAction?.Invoke();

                  // As with NMT, completion alone decides between success and failure.
                  if (successCompleteAction != null && x.IsComplete)
                  {
                     successCompleteAction.Invoke();
                  }

                  if (failCompleteAction != null && !x.IsComplete)
                  {
                     failCompleteAction.Invoke();
                  }

                  logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Send RTR successful"));
                  if (!x.IsComplete)
                  {
                     logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Send NMT - incomplete"));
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
                  logEntry = new Logging.LogEntry(GetType(), string.Format(" <- Send NMT - failed"), e);
               }
            }));
         }
      }

      public void SendNetworkManagementNodeControlTransmissionWaiting(NetworkManagementCommandSpecifier commandSpecifier, bool addCommunicationLogEntry = true, Action completeAction = null, Action successCompleteAction = null, Action failCompleteAction = null, Action<CommunicationLogEntity> communicationLogEntityAction = null)
      {
         var hwe = new AutoResetEvent(false);
         AutoResetEventMonitor.Current.Add(hwe);
         SendNetworkManagementNodeControlTransmission(commandSpecifier, addCommunicationLogEntry, () =>
         {
            completeAction?.Invoke();
            hwe.Set();
         }, successCompleteAction, failCompleteAction, communicationLogEntityAction);
         // There is no timeout here, so the caller blocks until the NMT transmission's callback
         // runs. Without a CAN interface or address, the callback runs at once.
         hwe.WaitOne();
         AutoResetEventMonitor.Current.Remove(hwe);
      }

      /// <summary>
      /// Adds a per-parameter read callback, creating its list on first use. The same action
      /// registered twice runs twice, and null arguments are ignored.
      /// </summary>
      public void RegisterReadCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
      {
         if (deviceParameter == null || action == null)
         {
            return;
         }

         if (!_readCompleteActions.ContainsKey(deviceParameter))
         {
            _readCompleteActions.Add(deviceParameter, new List<Action<DeviceParameter>>());
         }

         _readCompleteActions[deviceParameter].Add(action);
      }

      /// <summary>
      /// Removes one occurrence of the action, because List.Remove drops only the first match. An
      /// emptied list stays in the dictionary.
      /// </summary>
      public void UnregisterReadCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
      {
         if (deviceParameter == null || action == null)
         {
            return;
         }

         if (_readCompleteActions.ContainsKey(deviceParameter) && _readCompleteActions[deviceParameter].Contains(action))
         {
            _readCompleteActions[deviceParameter].Remove(action);
         }
      }

      /// <summary>
      /// Same registration rules as the read callbacks, for completed writes.
      /// </summary>
      public void RegisterWriteCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
      {
         if (deviceParameter == null || action == null)
         {
            return;
         }

         if (!_writeCompleteActions.ContainsKey(deviceParameter))
         {
            _writeCompleteActions.Add(deviceParameter, new List<Action<DeviceParameter>>());
         }

         _writeCompleteActions[deviceParameter].Add(action);
      }

      /// <summary>
      /// Same removal rule as UnregisterReadCompleteAction.
      /// </summary>
      public void UnregisterWriteCompleteAction(DeviceParameter deviceParameter, Action<DeviceParameter> action)
      {
         if (deviceParameter == null || action == null)
         {
            return;
         }

         if (_writeCompleteActions.ContainsKey(deviceParameter) && _writeCompleteActions[deviceParameter].Contains(action))
         {
            _writeCompleteActions[deviceParameter].Remove(action);
         }
      }

      /// <summary>
      /// Attaches a bus device to the shell under the collection's SyncRoot, ignoring a device
      /// already present. The first device sets Address and FieldBusInterface. It then takes the
      /// unknown-device path, re-initializes an already initialized model, or starts Initialize.
      /// Later devices are only added to the list.
      /// </summary>
      internal void Add(IFieldBusDevice fieldBusDevice)
      {
         if (fieldBusDevice == null)
         {
            return;
         }

         lock (FieldBusDevices.SyncRoot)
         {
            if (!FieldBusDevices.Contains(fieldBusDevice))
            {
               // Simulate the boot up log
               if (DeviceModel?.CommunicationLog != null)
               {
                  // Only a shell that already has a model with a communication log records the
                  // device's boot-up message.
                  var nmtBTSm =
                      fieldBusDevice.InitialTransmission as NetworkManagementBootUpTransmission;
                  if (nmtBTSm != null)
                  {
                     DeviceModel?.CommunicationLog?.Add(
                         new CommunicationLogEntity(
                             CommunicationType.NetworkManagementBootupMessage,
                             nmtBTSm.MessageLog.Select(x => x.Message).ToList(),
                             nmtBTSm.InvolvedNodeId.ToString()));
                  }
               }

               // Captured before the device is added, because adding it makes DeviceConnectionType
               // Online.
               var previousDeviceConnectionType = DeviceConnectionType;

               FieldBusDevices.Add(fieldBusDevice);

               // Accept all received transmission from the beginning
               fieldBusDevice.FieldBusInterface.RegisterTransmissionReceivedAction(TransmissionReceivedAction);

               // Handle a connected device
               if (FieldBusDevices.Count == 1)
               {
                  // Only the device that brings the count to 1 becomes current and drives the
                  // connection logic below.
                  OnPropertyChanged(x => x.CurrentFieldBusDevice);
                  OnPropertyChanged(x => x.IsConfigurable);
                  // Address and interface are copied from the device. Each setter raises its own
                  // change, and DeviceConnectionType is raised once more afterwards.
                  Address = CurrentFieldBusDevice.Address;
                  FieldBusInterface = CurrentFieldBusDevice.FieldBusInterface;
                  OnPropertyChanged(x => x.DeviceConnectionType);

                  // Check whether the device is supported at all or is it an unknown canOpen-over-ecat device. If it is an unknown device, we will not be doing any more querires
                  // to the API...
                  var transmission = (CurrentFieldBusDevice as CanOpenOverEtherCatDevice);
                  // An unknown CANopen-over-EtherCAT device is not queried. Its identity is taken
                  // from the EtherCAT scan and it gets the unsupported device model.
                  if (transmission?.IsUnknown == true)
                  {
                     Status.AddMessage("Info", "Unknown Field Bus Device {0} detected", CurrentFieldBusDevice.Address);
                     // Each identity value is taken from the scan only when its parameter exists.
                     if (_deviceDescriptionDeviceParameter != null) _deviceDescriptionDeviceParameter.Value = transmission.Name;
                     if (_vendorIdDeviceParameter != null) _vendorIdDeviceParameter.Value = transmission.VendorId;
                     if (_productCodeDeviceParameter != null) _productCodeDeviceParameter.Value = transmission.ProductCode;
                     if (_revisionNumberDeviceParameter != null) _revisionNumberDeviceParameter.Value = transmission.RevisionNumber;
                     if (_serialNumberDeviceParameter != null) _serialNumberDeviceParameter.Value = transmission.SerialNumber;
                     IsInitialized = true;
                     UniqueId = CreateUniqueId();
                     DeviceModel = new UnsupportedDeviceModel(this);
                     // RaiseSync runs last, after the shell already has its unique id and its
                     // unsupported model.
                     DeviceShellDetector.Current.RaiseSync();

                     return;
                  }

                  // An already initialized model is re-initialized here instead of running
                  // Initialize again.
                  if (DeviceModel != null && DeviceModel.State == DeviceModelState.Initialized)
                  {
                     Status.AddMessage("Info", "Field Bus Device {0} re-connected", CurrentFieldBusDevice.Address);

                     // Changes made while the device was virtual are kept as pending changes
                     // against the reconnected device. Other configuration parameters have their
                     // value state reset.
                     if (previousDeviceConnectionType == DeviceConnectionType.Virtual)
                     {
                        // mark edited configuration in the offline mode as value-state changed
                        DeviceParameterList.GetAll()
                            .Where(x => x.IsConfigurationChanging)
                            .ToList()
                            .ForEach(x =>
                            {
                               if (x.ValueState != DeviceParameterValueState.ChangedValue)
                               {
                                  x.ResetValueState();
                               }
                            });

                     }

                     // After reconnecting, the access level from before the disconnect is
                     // restored. Local values are saved before re-reading, and values still
                     // changed afterwards are marked as revisions.
                     DeviceModel.ReInitialize(DeviceModel.AccessLevelMonitor
                         .LastAccessLevelBeforeDisconnect, true, () =>
                         {
                            DeviceModel.ConfigurationChangeMonitor.SaveLocalValues();
                         }, () =>
                         {
                            DeviceParameterList.GetAll()
                            .Where(x => x.IsConfigurationChanging)
                            .ToList()
                            .ForEach(x =>
                            {
                               if (x.ValueState == DeviceParameterValueState.ChangedValue)
                               {
                                  x.MarkAsRevision();
                               }
                            });

                            DeviceModel?.ConfigurationChangeMonitor?.UpdateSynchronizationList();
                         });

                     return;
                  }

                  // A first connection, or a model that is not yet initialized, goes through the
                  // full Initialize.
                  Status.AddMessage("Info", "Field Bus Device {0} connected", CurrentFieldBusDevice.Address);
                  Initialize();
               }
            }
         }
      }

      /// <summary>
      /// Detaches a bus device and reports whether the caller may drop the shell. A null device
      /// returns true, and a device not in the list returns false. If the removed device was
      /// current, the next device in the list takes over address and interface.
      /// </summary>
      internal bool Remove(IFieldBusDevice fieldBusDevice)
      {
         if (fieldBusDevice == null)
         {
            return true;
         }

         lock (FieldBusDevices.SyncRoot)
         {
            if (FieldBusDevices.Contains(fieldBusDevice))
            {
               var wasCurrentFieldBusDevice = CurrentFieldBusDevice == fieldBusDevice;
               // Unregisters the same delegate instance that Add registered with this interface.
               fieldBusDevice.FieldBusInterface.UnregisterTransmissionReceivedAction(TransmissionReceivedAction);
               FieldBusDevices.Remove(fieldBusDevice);
               if (wasCurrentFieldBusDevice)
               {
                  OnPropertyChanged(x => x.CurrentFieldBusDevice);
                  OnPropertyChanged(x => x.IsConfigurable);
                  // When another device remains, the address and interface switch to it. Otherwise
                  // the old values are kept and the shell becomes offline rather than virtual.
                  Address = CurrentFieldBusDevice?.Address ?? Address;
                  FieldBusInterface = CurrentFieldBusDevice?.FieldBusInterface ?? FieldBusInterface;
                  OnPropertyChanged(x => x.DeviceConnectionType);
               }

               // Returns true when the last device is gone and the shell was never fully
               // initialized, meaning it can be dropped. An initialized shell stays in place,
               // offline.
               if (CurrentFieldBusDevice == null)
               {
                  // A shell with no device left can be dropped if it never finished initialization
                  // or has no model. Otherwise false keeps it as an offline shell.
                  if (!IsInitialized || DeviceModel == null)
                  {
                     return true;
                  }
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Runs on every change to the gateway's interface list. Shells with a null interface are
      /// left alone.
      /// </summary>
      private void OnFieldBusInterfacesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
      {
         if (FieldBusInterface != null)
         {
            // When the interface disappears from the gateway, the address is cleared as well,
            // which turns the shell virtual.
            if (!FieldBusGateway.Current.FieldBusInterfaces.Contains(FieldBusInterface))
            {
               // Clearing the interface raises FieldBusInterface and DeviceConnectionType, and
               // clearing the address then raises Address.
               FieldBusInterface = null;
               Address = null;
            }
         }
      }

      /// <summary>
      /// Reads the identity parameters. Once every one has completed, it checks for retries,
      /// unsupported devices and the optional vlvopt block. It then creates the device
      /// configuration, sets the byte order, builds the unique id and starts InitializeDeviceModel.
      /// The completion runs on the thread that delivered the last result, or synchronously for
      /// offline and virtual shells.
      /// </summary>
      private void Initialize(bool readOnlyUnreadDeviceParameter = false)
      {
         // Additional or removed shells never initialize. A running initialization blocks a new
         // one unless it is a retry for unread parameters.
         if (IsAdditional || (IsInitializing && !readOnlyUnreadDeviceParameter) || IsRemoved)
         {
            return;
         }

         // Set here and cleared only in InitializeDeviceModel's completion.
         IsInitializing = true;
         // On a retry, only parameters never read or failed with an abort other than
         // object-missing or unsupported-access are read again.
         var unreadDeviceParameterList = GetInitializingDeviceParameter().Where(x => !readOnlyUnreadDeviceParameter || x.LastUploadTransmission == null || (x.LastUploadTransmission.AbortCode != null && !x.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode.ObjectDoesNotExistError) && !x.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode.UnsupportedAccessError))).ToList();
         // Each finished parameter is removed from the shared list under its SyncRoot. Only the
         // callback that empties the list runs the final evaluation.
         var completeAction = new Action<DeviceParameter>(
                y =>
                {
                   lock (((ICollection)unreadDeviceParameterList).SyncRoot)
                   {
                      unreadDeviceParameterList.Remove(y);
                      if (unreadDeviceParameterList.Count == 0)
                      {
                         // The evaluation looks at all initializing parameters, not only the ones
                         // read in this round.
                         var list = GetInitializingDeviceParameter();
                         // Initialization is retried while the device is online and any
                         // identifying read is still missing or ended in an SDO timeout. The
                         // counter is incremented on each retry. Once it has already reached 3,
                         // the shell gives up: it marks itself initialized and falls back to the
                         // unsupported device model.
                         if (DeviceConnectionType == DeviceConnectionType.Online && list.Any(z => z.LastUploadTransmission == null || z.LastUploadTransmission.AbortCode?.Equals(ServiceDataObjectAbortCode.SdoProtocolTimedOut) == true))
                         {
                            // The initial read requests sometimes failed because the device had not finished the boot-up phase yet...
                            //    As a workaround: attempt again
                            if (InitializationCounter++ >= 3)
                            {
                               // After the retry limit the shell is marked initialized with the
                               // unsupported model, and its unique id is built from whatever
                               // values arrived.
                               IsInitialized = true;
                               UniqueId = CreateUniqueId();
                               DeviceModel = new UnsupportedDeviceModel(this);
                               DeviceShellDetector.Current.RaiseSync();
                               return;
                            }

                            // provide some time for the device to finish any boot-up
                            Thread.Sleep(500);

                            // attempt to re-initializa
                            Initialize(true);
                            // The retry returns here. When that retry's reads complete, this
                            // evaluation runs again.
                            return;
                         }

                        var notExistingAbortCodes = new ServiceDataObjectAbortCode[]
                        { 
                           ServiceDataObjectAbortCode.ObjectDoesNotExistError, 
                           ServiceDataObjectAbortCode.UnsupportedAccessError, 
                           ServiceDataObjectAbortCode.SubIndexDoesNotExistError
                        };

                        // Object-missing, unsupported-access and missing-subindex aborts mean the
                        // object is absent on the device, not that the read failed briefly. Any
                        // such abort on a non-vlvopt parameter marks the device as unsupported.
                        var failedReads = list.Where(x => notExistingAbortCodes.Contains(x.LastUploadTransmission?.AbortCode)).ToList();

                        // Becomes true when the only missing objects are vlvopt entries.
                        bool checkReadFailures = false;
                        if (failedReads.Any())
                        {
                           // The vlvopt entries are optional, so missing ones are tolerated. In
                           // that case, though, no DeviceConfiguration is created, and
                           // FieldBusType and the byte order fall back to the firmware version
                           // string.
                           if (failedReads.All(x => x.InternalName.StartsWith("vlvopt") ))
                           {
                              checkReadFailures = true;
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

                        // A device configuration is created only when vlvopt[0] is an array
                        // element and no vlvopt read failed with a missing object.
                        var vlvoptparam = DeviceParameterList.Find("vlvopt[0]");
                        if (vlvoptparam != null && vlvoptparam.ParentArrayDeviceParameter != null && !checkReadFailures)
                        {
                           // The new configuration goes into the backing field. The getter still
                           // prefers a hydraulic model's configuration once one exists.
                           DeviceConfigurationShell = new Features.DeviceConfigurations.DeviceConfiguration(this);

                           if (DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported &&
                              !DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported &&
                              !DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported)
                           {

                              // special case: string command transfer for CAN,
                              // because the CanOpen devices up to now only support expedited SDO
                              var stringParameters = GetInitializingDeviceParameter().OfType<StringDeviceParameter>();
                              // These string reads are issued again because the configuration now
                              // turns on the byte-by-byte path in Read. They are not awaited.
                              foreach (var stringPara in stringParameters)
                              {
                                 Read(stringPara, true);
                              }
                           }
                        }
                        // InitBlockByteOrder must run after the device configuration has been
                        // created, because it prefers that configuration's byte order over the
                        // firmware prefix list.
                        InitBlockByteOrder();
                        // The shell is marked initialized and gets its id before the model is
                        // chosen and before the detector is told to synchronize.
                        IsInitialized = true;
                        UniqueId = CreateUniqueId();
                        InitializeDeviceModel();
                        DeviceShellDetector.Current.RaiseSync();

                     }
                  }
                });

         // A copy is iterated because completeAction removes entries from
         // unreadDeviceParameterList. In the offline case that removal happens inside this loop.
         unreadDeviceParameterList.ToList().ForEach(x =>
         {
            // Offline or virtual shells complete each parameter immediately, so initialization
            // runs through with the values already present.
            if (DeviceConnectionType == DeviceConnectionType.Online)
            {
               // Read with preconditions handled and only detail logging, with the Initialize
               // completion attached to each parameter.
               Read(x, true, true, false, completeAction);
            }
            else
            {
               completeAction(x);
            }
         });
      }

      /// <summary>
      /// Reads the model-defining and additional parameters. Once all have completed, it either
      /// retries while transient failures remain or calls EnsureDeviceModel. It uses the same
      /// completion-counting pattern as Initialize.
      /// </summary>
      private void InitializeDeviceModel(bool readOnlyUnreadDeviceParameter = false)
      {
         if (IsRemoved)
         {
            return;
         }

         // At most eight candidates: vendor id, profile number, capability and firmware, then the
         // CANopen node id, the Profibus node and module ids and the communication interface. Null
         // entries are already removed.
         var unreadDeviceParameterList = GetDeviceModelDefiningDeviceParameter().ToList();
         unreadDeviceParameterList.AddRange(GetAdditionalDeviceParameter());
         // On a retry, parameters that ended with a missing subindex are read again too, since
         // only object-missing and unsupported-access aborts are excluded.
         unreadDeviceParameterList = unreadDeviceParameterList.Where(x => !readOnlyUnreadDeviceParameter || x.LastUploadTransmission == null ||
                                                                         (x.LastUploadTransmission.AbortCode != null &&
                                                                             !x.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode
                                                                                 .ObjectDoesNotExistError) &&
                                                                             !x.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode.UnsupportedAccessError))).ToList();
         var completeAction = new Action<DeviceParameter>((y) =>
         {
            lock (((ICollection)unreadDeviceParameterList).SyncRoot)
            {
               unreadDeviceParameterList.Remove(y);

               if (unreadDeviceParameterList.Count == 0)
               {
                  var list = GetDeviceModelDefiningDeviceParameter().ToList();
                  list.AddRange(GetAdditionalDeviceParameter());
                  // This is the same retry idea as in Initialize, but with no retry limit. While
                  // the device stays online and any model-defining read is still missing or failed
                  // with a transient abort, the method retries every second indefinitely.
                  if (DeviceConnectionType == DeviceConnectionType.Online &&
                      list.Any(z =>
                          z.LastUploadTransmission == null ||
                          (z.LastUploadTransmission.AbortCode != null &&
                           !z.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode
                               .ObjectDoesNotExistError) &&
                           !z.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode.UnsupportedAccessError) &&
                           !z.LastUploadTransmission.AbortCode.Equals(ServiceDataObjectAbortCode.SubIndexDoesNotExistError))))
                  {
                     // The one-second wait runs on the thread that delivered the last result,
                     // before the new reads are queued.
                     Thread.Sleep(1000);
                     InitializeDeviceModel(true);
                     return;
                  }

                  // Runs only once every listed read has either settled or failed for good, or at
                  // once for offline and virtual shells.
                  EnsureDeviceModel();
               }

               // IsInitializing is cleared on every completion, not only after the last one. Once
               // the first model-defining read completes, Initialize can therefore start again
               // while other reads are still pending.
               IsInitializing = false;
            }
         });

         // Same copying and online check as in Initialize.
         unreadDeviceParameterList.ToList().ForEach(x =>
         {
            if (DeviceConnectionType == DeviceConnectionType.Online)
            {
               Read(x, true, true, false, completeAction);
            }
            else
            {
               completeAction(x);
            }
         });
      }

      /// <summary>
      /// Firmware version prefixes that select big-endian block data when no device configuration
      /// is available. InitBlockByteOrder matches them with StartsWith.
      /// </summary>
      private static List<string> BigEndianList = new List<string>
        {
            @"B99125", @"B99224", @"B99225",@"B99226",@"B99282",@"B99344","CA56962","CA56963","CB68758","CB89143"
        };

      private void InitBlockByteOrder()
      {
         if (DeviceConfigurationShell != null)
         {
            // A configuration's byte order takes precedence, including one supplied by a hydraulic
            // model.
            BlockByteOrder = DeviceConfigurationShell.GetByteOrder;
         }
         else
         {
            // Without a device configuration, the byte order comes from the firmware version
            // prefix. An empty firmware string throws, which also propagates out of the
            // virtual-device constructor.
            string firmwareVersion = _firmwareVersionDeviceParameter.Value;
            if (string.IsNullOrWhiteSpace(firmwareVersion))
            {
               var exception = new Exception("InitBlockByteOrder() firmwareVersion not found");
               Logger.AddError(new LogEntry(GetType(), 
                  string.Format("InitBlockByteOrder() firmwareVersion not found. BlockByteOrder = {0}", 
                  BlockByteOrder.ToString()), 
                  exception));

               throw exception;  
            }

            // A firmware string that begins with any listed prefix gives BigEndian. Any other
            // non-empty string gives LittleEndian.
            if (BigEndianList.Any(x => firmwareVersion.StartsWith(x))) 
            {
               BlockByteOrder = ByteOrder.BigEndian;
            }
            else
            {
               BlockByteOrder = ByteOrder.LittleEndian;
            }

         }
         // The chosen byte order is logged as a detail entry in both branches.
         Common.Logging.Logger.AddDetail(
            new LogEntry(GetType(), 
                 string.Format("InitBlockByteOrder() BlockByteOrder = {0}", 
                    BlockByteOrder.ToString()
                 )));
      }

      /// <summary>
      /// Up to 23 parameters: the 15 vlvopt entries, the four identity object values, profile
      /// number, firmware version, device name and description. Capability and node ids are not
      /// here; InitializeDeviceModel reads them.
      /// </summary>
      private IList<DeviceParameter> GetInitializingDeviceParameter()
      {
         var list = new List<DeviceParameter>();
         list.AddRange(_vlvopts);
         list.Add(_vendorIdDeviceParameter);
         list.Add(_productCodeDeviceParameter);
         list.Add(_revisionNumberDeviceParameter);
         list.Add(_serialNumberDeviceParameter);
         list.Add(_deviceProfileNumberDeviceParameter);
         list.Add(_firmwareVersionDeviceParameter);
         list.Add(_manufacturerDeviceNameDeviceParameter);
         list.Add(_deviceDescriptionDeviceParameter);

         return list.Where(x => x != null).ToList();
      }

      /// <summary>
      /// Only these four values feed model selection. Vendor id, profile number and capability go
      /// to the Is... checks, and firmware is awaited with them.
      /// </summary>
      private IList<DeviceParameter> GetDeviceModelDefiningDeviceParameter()
      {
         return new List<DeviceParameter>
         {
            _vendorIdDeviceParameter,
            _deviceProfileNumberDeviceParameter,
            _deviceCapabilityDeviceParameter,
            _firmwareVersionDeviceParameter
         }.Where(x => x != null).ToList();
      }

      /// <summary>
      /// Read together with the model-defining parameters. Their abort codes and values feed
      /// FieldBusType and DeviceConnectionInterface rather than model selection.
      /// </summary>
      private IList<DeviceParameter> GetAdditionalDeviceParameter()
      {
         return new List<DeviceParameter>
         {
            _canOpenNodeIdDeviceParameter,
            _profibusNodeIdDeviceParameter,
            _profibusModeIdDeviceParameter,
            _actualCommunicationInterfaceDeviceParameter
         }.Where(x => x != null).ToList();
      }

      /// <summary>
      /// The unique id combines identity object, profile, and firmware. For CANopen over EtherCAT
      /// the address is appended, because those devices can share identical identity data.
      /// </summary>
      private string CreateUniqueId() => $"{_vendorIdDeviceParameter.Value}-{_productCodeDeviceParameter.Value}-{_revisionNumberDeviceParameter.Value}-{_serialNumberDeviceParameter.Value} | {_deviceProfileNumberDeviceParameter.Value} | {_firmwareVersionDeviceParameter.Value}{(FieldBusInterface is CanOpenOverEtherCatInterface ? " | " + Address : "")}";

      /// <summary>
      /// Chooses the model class from vendor id, profile number and capability. The checks run in
      /// the order pump, digital control valve, axis control valve, so the first match wins. A
      /// model that already has the matching interface is kept, and anything else becomes
      /// unsupported unless it already is.
      /// </summary>
      private void EnsureDeviceModel()
      {
         var oldDeviceModel = DeviceModel;
         var deviceModel = DeviceModel;
         if (RadialPistonPumpDeviceModel.IsRadialPistonPump(_vendorIdDeviceParameter.Value,
            _deviceProfileNumberDeviceParameter.Value, _deviceCapabilityDeviceParameter.Value))
         {
            if (!(DeviceModel is IRadialPistonPumpDeviceModel))
            {
               deviceModel = new RadialPistonPumpDeviceModel(this);
            }
         }
         else if (DigitalControlValveDeviceModel.IsDigitalControlValve(_vendorIdDeviceParameter.Value,
            _deviceProfileNumberDeviceParameter.Value, _deviceCapabilityDeviceParameter.Value))
         {
            if (!(DeviceModel is IDigitalControlValveDeviceModel))
            {
               deviceModel = new DigitalControlValveDeviceModel(this);
            }
         }
         else if (AxisControlValveDeviceModel.IsAxisControlValve(_vendorIdDeviceParameter.Value, _deviceProfileNumberDeviceParameter.Value,
             _deviceCapabilityDeviceParameter.Value))
         {
            if (!(DeviceModel is IAxisControlValveDeviceModel))
            {
               deviceModel = new AxisControlValveDeviceModel(this);
            }
         }
         else if (!(DeviceModel is UnsupportedDeviceModel))
         {
            deviceModel = new UnsupportedDeviceModel(this);
         }

         // new device model wrapper created, i.e. need to reinitialize
         if (oldDeviceModel != deviceModel)
         {
            // Assigning DeviceModel disposes the previous model inside the property setter. That
            // is why oldDeviceModel is only read for its access level and state, never used
            // further.
            DeviceModel = deviceModel;

            // The replacement model is initialized only if the previous one had itself been
            // initialized. It carries over the previous access level, or the default level when
            // the previous model had no access-level monitor.
            if (oldDeviceModel != null && oldDeviceModel.State != DeviceModelState.Unititalized)
            {
               DeviceModel.Initialize(oldDeviceModel.AccessLevelMonitor
                   ?.CurrentAccessLevel ?? UserLevelMonitor
                       .Current
                       .DefaultAccessLevel);
            }

         }
      }


      /// <summary>
      /// Receives the transmissions the interface reports once Add has registered this handler.
      /// Only transmissions addressed to one of this shell's attached devices are used, and only
      /// the two SDO classes below are handled; anything else is ignored.
      /// </summary>
      private void HandleTransmissionReceived(IFieldBusTransmission transmission)
      {
         // Update information from a received transmission concerning this device
         if (!transmission.InvolvedAddress.HasValue || !FieldBusDevices.Select(x => x.Address).Contains(transmission.InvolvedAddress.Value))
         {
            return;
         }

         var uploadTransmission = transmission as ServiceDataObjectUploadTransmission;
         if (uploadTransmission != null)
         {
            // Matched by object index and subindex, so any upload seen for a known parameter
            // updates this shell, not only uploads started by Read.
            DeviceParameter deviceParameter = DeviceParameterList.Find(uploadTransmission.Index, uploadTransmission.SubIndex);
            if (deviceParameter != null)
            {
               // A parameter is skipped when another parameter with a precondition is named after
               // it plus "_". Values received at that shared index and subindex depend on the
               // precondition and must not overwrite it.
               if (DeviceParameterList.GetAll().Any(x => x.PreConditionDeviceParameter != null && x.InternalName.StartsWith(deviceParameter.InternalName + "_")))
               {
                  // pre-condition parameters should not interfere
                  return;
               }

               // As in Read, an aborted upload or a pending write lock leaves the value untouched,
               // but LastUploadTransmission is still replaced below.
               if (uploadTransmission.AbortCode == null && !deviceParameter.IsWriteLockEnabled)
               {
                  // special case: string command transfer for CAN,
                  // because the CanOpen devices up to now only support expedited SDO
                  bool useStringCommandSpecialCase = false;
                  if (DeviceConfigurationShell != null)
                  {
                     useStringCommandSpecialCase = DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported &&
                                                   !DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported &&
                                                   !DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported;
                  }

                  // Devices limited to expedited SDO deliver strings one byte per subindex. A
                  // single received upload would corrupt the string value here, so the
                  // byte-by-byte reader assembles the value instead.
                  if (!useStringCommandSpecialCase)
                  {
                     deviceParameter.FromByteArray(uploadTransmission, true);
                  }
               }

               deviceParameter.LastUploadTransmission = uploadTransmission;
            }
            // Upload handling ends here, so a transmission is never also treated as a download.
            return;
         }

         var downloadTransmission = transmission as ServiceDataObjectDownloadTransmission;
         if (downloadTransmission != null)
         {
            DeviceParameter deviceParameter = DeviceParameterList.Find(downloadTransmission.Index, downloadTransmission.SubIndex);
            if (deviceParameter != null)
            {
               if (DeviceParameterList.GetAll().Any(x => x.PreConditionDeviceParameter != null && x.InternalName.StartsWith(deviceParameter.InternalName + "_")))
               {
                  // pre-condition parameters should not interfere
                  return;
               }

               // A download without abort applies its data as the new value. Unlike the upload
               // case, the write lock is not checked.
               if (downloadTransmission.AbortCode == null)
               {
                  deviceParameter.FromByteArray(downloadTransmission, true);
               }

               deviceParameter.LastDownloadTransmission = downloadTransmission;
            }
         }
      }

      /// <summary>
      /// Returns the sort string, the same one CompareTo compares.
      /// </summary>
      public override string ToString()
      {
         return SortString;
      }

      /// <summary>
      /// Set by InitBlockByteOrder through the internal setter.
      /// </summary>
      public ByteOrder BlockByteOrder { get; internal set; }

      public Features.DeviceConfigurations.IDeviceConfiguration DeviceConfigurationShell
      {
         get
         {
            // Once a hydraulic device model exists, its configuration takes precedence over the
            // one created during initialization.
            return (DeviceModel as IHydraulicDeviceModel)?.DeviceConfiguration ?? _deviceConfigurationShell;
         }

         private set
         {
            _deviceConfigurationShell = value;
         }
      }

      public HydraulicDeviceHardwareGeneration DeviceGeneration
      {
         get
         {
            // The generation is cached only once it is no longer Undefined. An Undefined result is
            // looked up again on each access.
            if (_deviceGeneration == HydraulicDeviceHardwareGeneration.Undefined && DeviceConfigurationShell != null)
            {
               _deviceGeneration = DeviceConfigurationShell.HydraulicDeviceHardwareGeneration;

               return _deviceGeneration;
            }

            return _deviceGeneration;
         }
      }

      /// <summary>
      /// True only when the model is a HydraulicDeviceModel, and false while no model exists.
      /// </summary>
      public bool IsValrolorDevice()
      {
         return DeviceModel is HydraulicDeviceModel;
      }

      public StatusReporterStatus Status { get; private set; }

      /// <summary>
      /// Describes the shell to the status reporter with its unique id, current device address and
      /// interface id. A missing id or interface prints as NULL, and a missing address prints as
      /// nothing.
      /// </summary>
      string IStatusReporter.Name
      {
         get
         {
            return $"Device shell {UniqueId ?? "NULL"} (with address {CurrentFieldBusDevice?.Address} from interface {FieldBusInterface?.UniqueId ?? "NULL"})";
         }
      }

      string IStatusReporter.Report()
      {
         return Status.GetReportString();
      }

      /// <summary>
      /// Orders shells by interface id, padded address and upper-cased description, compared
      /// ordinally.
      /// </summary>
      public int CompareTo(DeviceShell other)
      {
         // For default compare, we use the Interface address and Module address of the device
         var compareString = CreateSortString();
         var otherString = other?.CreateSortString();

         // Comparing with null gives a positive result, because ordinal comparison treats a null
         // string as smaller.
         return string.CompareOrdinal(compareString, otherString);
      }

      /// <summary>
      /// The description is upper-cased with the invariant culture, so case does not affect the
      /// order. A missing description sorts as a dash.
      /// </summary>
      private string CreateSortString()
      {
         // Shells without an interface sort last because of the "ZZZZZZZZZZ" placeholder. The
         // address is padded to four digits, so 7 sorts as 0007, before 0012.
         var compareString = $"{FieldBusInterface?.UniqueId ?? "ZZZZZZZZZZ"}: {Address.GetValueOrDefault():D4} / {_deviceDescriptionDeviceParameter?.Value?.ToUpperInvariant() ?? "-"} ";
         return compareString;
      }

      public string SortString
      {
         get { return CreateSortString(); }
      }

      protected bool IsDisposed { get; set; }

      /// <summary>
      /// Unsubscribes from the gateway's interface list and disposes the model through the
      /// DeviceModel setter. Only the first call has any effect.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (!IsDisposed)
         {
            if (disposing)
            {
               ((INotifyCollectionChanged)FieldBusGateway.Current.FieldBusInterfaces).CollectionChanged -= OnFieldBusInterfacesCollectionChanged;
               // Setting null runs the setter, which disposes the old model and raises the
               // dependent property changes.
               DeviceModel = null;
            }

            IsDisposed = true;
         }
      }

      /// <summary>
      /// Public disposal entry, which passes true to Dispose(bool).
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
      }
   }
}
