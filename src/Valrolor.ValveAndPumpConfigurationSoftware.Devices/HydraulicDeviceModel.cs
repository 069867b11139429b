/*
 * Builds the software model of a hydraulic valve or pump on top of its device parameter list. The
 * model works out the hardware generation and profile version from hardware ID registers, firmware
 * strings or the configured revision. Initialize hands the work to worker threads. They may read a
 * gzip-compressed firmware XML from the device and store it, then ensure the parameter list from
 * that XML and start the access-level, configuration-change and communication monitors. Next they
 * either read every addressed parameter from the device or, when not online, write default values.
 * Only then are the device configuration, model-file options and feature objects created, each
 * announced by a property-changed notification, while progress, state messages and State are
 * updated for observers along the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Valrolor.Common;
using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CustomDeviceParameterList;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceEventHandler;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceStatus;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Hardware;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Import;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ReadAllDeviceParameter;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StartupConfiguration;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Abstract base for the concrete hydraulic models. Derived classes supply StageType and
    /// ActivateSelectedControlMode. Through their protected setters they may also assign Sensors,
    /// Controller and the position, actuator, second actuator and flow set-point conditionings;
    /// this class assigns Sensors, Controller, PositionSetPointConditionings and
    /// FlowSetPointConditionings nowhere.
    /// </summary>
    public abstract class HydraulicDeviceModel : DeviceModel, IHydraulicDeviceModel
    {
        #region constructor

        /// <summary>
        /// Only resolves two parameters and registers status entries. Nothing is read from the
        /// device here; that starts in Initialize.
        /// </summary>
        protected HydraulicDeviceModel(IDeviceShell deviceShell)
            : base(deviceShell)
        {
            // The firmware version string found here feeds HardwareGeneration,
            // FirmwareVersionNumber and every FirmwareVersionProvider lookup in this class. If the
            // list lacks the entry or it has another parameter type, the field stays null.
            _firmwareVersionDeviceParameter = DeviceShell.DeviceParameterList.Find(0x100A, 0) as StringDeviceParameter;
            // The block parameter that receives the compressed firmware XML in Initialize. If it
            // is absent or of another type, a new one with unsigned 8-bit elements is created and
            // added to the list, so the read in Initialize always has a target; saveFirmwareXml
            // later converts each element to one byte.
            _firmwareXmlDeviceParameter = deviceShell.DeviceParameterList.Find(0x4000, 0) as IntegerDataBlockDeviceParameter;
            if (_firmwareXmlDeviceParameter == null)
            {
                deviceShell.DeviceParameterList.Add(_firmwareXmlDeviceParameter = new IntegerDataBlockDeviceParameter(deviceShell, new CanOpenAddress(0x4000, 0), IntegerDataType.Unsigned08));
            }

            // add a status
            DeviceShell.Status.Add(
                "Hydraulic Device Model HardwareGeneration",
                () => HardwareGeneration);

            // Every AddMessage call in this class writes to this named buffer, which is created
            // with a size of 100. The HardwareGeneration status entry registered just above
            // evaluates the property each time it is queried, so it can raise the same exception
            // as the property when no generation can be derived.
            DeviceShell.Status.AddMessageBuffer(
                "Hydraulic Device Model InitializationMessages",
                100,
                true);
        }

        #endregion

        #region properties

        public abstract StageType StageType { get; }

        /// <summary>
        /// Invoked as the last step of offlineDeviceInitialization, after the def-attribute
        /// defaults and the fixed default list. Values it writes therefore take precedence over
        /// both.
        /// </summary>
        public Action OfflineInitializationAction { get; set; }

        /// <summary>
        /// When not online, the answer comes from the hardware generation alone. Otherwise, or for
        /// a generation not listed in the switch, it comes from the configured VDMA revision text.
        /// Reading it offline evaluates HardwareGeneration and can therefore throw.
        /// </summary>
        public override VdmaProfileVersion VdmaProfileVersion
        {
            get
            {
                if (DeviceShell.DeviceConnectionType == DeviceConnectionType.Offline)
                {
                    switch (this.HardwareGeneration)
                    {
                        case HydraulicDeviceHardwareGeneration.None:
                        case HydraulicDeviceHardwareGeneration.Div:
                            return VdmaProfileVersion.V1_5;

                        case HydraulicDeviceHardwareGeneration.Nvce:
                        case HydraulicDeviceHardwareGeneration.X15:
                            return VdmaProfileVersion.V1_6;

                        case HydraulicDeviceHardwareGeneration.Dcv4:
                            return VdmaProfileVersion.V1_7;
                    }
                }

                // Without a device configuration or revision text, the value falls back to "1.5".
                var vdmaRevisionString = this.DeviceConfiguration?.VdmaRevision ?? "1.5";

                // Keeps only digits and dots, so "V1.6" becomes "1.6". A string with no digits or
                // dots becomes empty and is reset to "1.5".
                vdmaRevisionString = Regex.Replace(vdmaRevisionString, @"[^0-9.]", "");
                if (String.IsNullOrEmpty(vdmaRevisionString))
                    vdmaRevisionString = "1.5";

                // Compares exactly with 1.6 after invariant-culture parsing. "1.60" parses to 1.6
                // and gives V1_6, "1.65" is neither 1.6 nor at least 1.7 and gives V1_5, and "2.0"
                // gives V1_7.
                if (double.Parse(vdmaRevisionString, NumberStyles.Float, CultureInfo.InvariantCulture) == 1.6)
                {
                    return VdmaProfileVersion.V1_6;
                }
                else
                {
                    if (double.Parse(vdmaRevisionString, NumberStyles.Float, CultureInfo.InvariantCulture) >= 1.7)
                    {
                        return VdmaProfileVersion.V1_7;
                    }
                    else
                    {
                        return VdmaProfileVersion.V1_5;
                    }
                }
            }
        }

        /// <summary>
        /// Firmware name prefixes used by GetHardwareVersionByFirmwareVersion. They are matched
        /// with StartsWith, so any firmware string that begins with an entry maps to that
        /// generation.
        /// </summary>
        private static List<string> NVCE_List = new List<string>() { "B99133", "B99316", "B99475", "B99476", "B99477" };
        private static List<string> X15_List = new List<string>() { "CC54146" };
        private static List<string> DCV4_List = new List<string>() { "CD36664" };
        /// <summary>
        /// Cache of the derived generation. None means "not yet determined". Once any other value
        /// is stored, the getter returns it without consulting the parameters again.
        /// </summary>
        private HydraulicDeviceHardwareGeneration _hardwareGeneration = HydraulicDeviceHardwareGeneration.None;
        /// <summary>
        /// Resolution order: hardware ID registers first, then firmware name prefixes. A resolved
        /// value is logged at detail level and cached for the lifetime of the model.
        /// </summary>
        public HydraulicDeviceHardwareGeneration HardwareGeneration
        {
            get
            {
                if (_hardwareGeneration != HydraulicDeviceHardwareGeneration.None)
                {
                    return _hardwareGeneration;
                }

                // Captured before the hardware ID probing so that the prefix fallback further down
                // can use it.
                var FirmwareVersionNumberString = _firmwareVersionDeviceParameter?.Value;
                var hwid_pcb_super = DeviceShell.DeviceParameterList.Find(0x200C, 2) as IntegerDeviceParameter;
                // A hardware ID value is used only if it has never been uploaded (its value as
                // loaded) or if its last upload carried no abort code. A failed read skips
                // straight to the firmware-name fallback.
                if (hwid_pcb_super != null && (hwid_pcb_super.LastUploadTransmission == null || hwid_pcb_super.LastUploadTransmission.AbortCode == null))
                {
                    var value = (UInt16)hwid_pcb_super.Value;
                    // The upper ten bits must match 0x8000. For example, 0x8000 and 0x8001 pass,
                    // while 0x8040 does not, because 0x8040 & 0xFFC0 is 0x8040.
                    if ((value & 0xFfC0) == 0x8000)
                    {
                        // With bit 0 clear, the result is Div right away, without the lower
                        // register: 0x8000 gives Div, and 0x8001 goes on to the lower register.
                        if ((value & 0x0001) == 0)
                        {
                            _hardwareGeneration = HydraulicDeviceHardwareGeneration.Div;
                            Logger.AddDetail(new LogEntry(GetType(),
                                $"HardwareGeneration = {_hardwareGeneration.ToString()}", null));
                            return _hardwareGeneration;
                        }

                        // The lower register at the same index, subindex 3, is trusted under the
                        // same upload rule as the upper one.
                        var hwid_pcb_lower = DeviceShell.DeviceParameterList.Find(0x200C, 3) as IntegerDeviceParameter;
                        if (hwid_pcb_lower != null &&
                            (hwid_pcb_lower.LastUploadTransmission == null ||
                             hwid_pcb_lower.LastUploadTransmission.AbortCode == null))
                        {
                            var value1 = (UInt16)hwid_pcb_lower.Value;
                            // Here the upper ten bits must equal 0x8040, and the low six bits
                            // select the generation. 0x8041 gives Nvce, 0x8042 gives X15 and
                            // 0x8043 gives Dcv4. A value such as 0x8044 leaves None, so the
                            // firmware-name fallback decides.
                            if ((value1 & 0xFfC0) == 0x8040)
                            {
                                switch (value1 & 0x003F)
                                {
                                    case 0x01:
                                        _hardwareGeneration = HydraulicDeviceHardwareGeneration.Nvce;
                                        break;
                                    case 0x02:
                                        _hardwareGeneration = HydraulicDeviceHardwareGeneration.X15;
                                        break;
                                    case 0x03:
                                        _hardwareGeneration = HydraulicDeviceHardwareGeneration.Dcv4;
                                        break;
                                }
                            }
                        }
                    }
                }

                // Reached when no register resolved a generation, including a register pair that
                // passed the masks but carried an unlisted code.
                if (_hardwareGeneration == HydraulicDeviceHardwareGeneration.None)
                {
                    // Throws when the firmware string is null, empty or blank. The cache stays
                    // None, so the next access tries again.
                    if (string.IsNullOrWhiteSpace(FirmwareVersionNumberString))
                    {
                        var Exception = new Exception("HardwareGeneration firmwareVersion not found");
                        Logger.AddError(new LogEntry(GetType(), $"HardwareGeneration firmwareVersion not found. _hardwareGeneration = {_hardwareGeneration.ToString()}", Exception));
                        throw Exception;
                    }

                    // GetHardwareVersionByFirmwareVersion never returns None, so the cache is
                    // always filled once this line completes.
                    _hardwareGeneration = GetHardwareVersionByFirmwareVersion(FirmwareVersionNumberString);
                }
                Logger.AddDetail(new LogEntry(GetType(), $"HardwareGeneration = {_hardwareGeneration.ToString()}", null));
                return _hardwareGeneration;
            }
        }

        /// <summary>
        /// Checks the lists in the order NVCE, X15, DCV4 with case-sensitive StartsWith, and the
        /// first hit wins. Any other string, including an empty one, yields Div. A null argument
        /// throws inside the Any lambda, which HardwareGeneration avoids by checking for blank
        /// input first.
        /// </summary>
        public static HydraulicDeviceHardwareGeneration GetHardwareVersionByFirmwareVersion(string firmwareVersion)
        {
            if (NVCE_List.Any(x => firmwareVersion.StartsWith(x)))
            {
                return HydraulicDeviceHardwareGeneration.Nvce;
            }
            else if (X15_List.Any(x => firmwareVersion.StartsWith(x)))
            {
                return HydraulicDeviceHardwareGeneration.X15;
            }
            else if (DCV4_List.Any(x => firmwareVersion.StartsWith(x)))
            {
                return HydraulicDeviceHardwareGeneration.Dcv4;
            }
            else
            {
                // Div is the default for every firmware name that matches none of the listed
                // prefixes.
                return HydraulicDeviceHardwareGeneration.Div;
            }
        }

        /// <summary>
        /// Resolved once in the constructor and read by several members. It is dereferenced without
        /// a null check in Initialize, saveFirmwareXml and
        /// initializeDeviceParameterListFromFirmwareXml.
        /// </summary>
        private readonly StringDeviceParameter _firmwareVersionDeviceParameter;
        /// <summary>
        /// Takes three characters starting at index 9 of the firmware version string as the version
        /// number. If index 9 to 11 hold "011", the result is 11.
        /// </summary>
        public int FirmwareVersionNumber
        {
            get
            {
                var result = -1;
                // Null or fewer than 12 characters leaves the initial -1 untouched.
                if (_firmwareVersionDeviceParameter?.Value?.Length >= 12)
                {
                    // On failure int.TryParse sets result to 0, so non-digit characters there give
                    // 0, not -1. As a result, -1 only ever means "string too short or missing".
                    int.TryParse(_firmwareVersionDeviceParameter.Value.Substring(9, 3), out result);
                }

                return result;
            }
        }

        /// <summary>
        /// Assigned in initializeDeviceParameterListFromFirmwareXml and null before that.
        /// IsFirmwareVersionTooOld reads its Name.
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; private set; }

        /// <summary>
        /// Null until a verdict has been computed from a non-empty firmware name; after that the
        /// first verdict is returned unchanged.
        /// </summary>
        private bool? _isFirmwareVersionTooOld;
        public bool IsFirmwareVersionTooOld
        {
            get
            {
                if (_isFirmwareVersionTooOld.HasValue == false)
                {
                    // This early false is not cached. The check runs again on the next access,
                    // once FirmwareVersion has a name.
                    if (String.IsNullOrEmpty(this.FirmwareVersion?.Name))
                        return false;

                    // Prefixes are tested in sequence with a case-insensitive current-culture
                    // comparison, and the first match decides. Thresholds are compared against
                    // FirmwareVersionNumber, which comes from the version parameter, not from
                    // Name. For a B99224 name, a version number of 10 gives 10 < 11 and so true,
                    // while 11 gives false.
                    if (this.FirmwareVersion.Name.StartsWith("B99125", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = true; // not supported
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99133", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 2;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99134", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 1;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99135", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 1;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99224", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 11;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99225", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 11;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99226", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 11;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99282", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = true; // not supported
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99316", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 1;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99344", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = true; // not supported
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99475", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 3;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99476", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 3;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("B99477", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // "< 0" holds only when FirmwareVersionNumber is -1, meaning the version
                        // string is null or shorter than 12 characters.
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 0;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("CC54146", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 1;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("CD36664", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Same rule as above: true only when the version string is too short to
                        // yield a number.
                        _isFirmwareVersionTooOld = FirmwareVersionNumber < 0;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("CA56962", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = true; // not supported
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("CA56963", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = true; // not supported
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("CB68758", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = false;
                    }
                    else if (this.FirmwareVersion.Name.StartsWith("CB89143", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _isFirmwareVersionTooOld = false;
                    }
                    else
                    {
                        // A name that matches no listed prefix is never reported as too old.
                        _isFirmwareVersionTooOld = false;
                    }
                }

                return _isFirmwareVersionTooOld.Value;
            }
        }

        /// <summary>
        /// Created by InitializeDeviceConfiguration. VdmaProfileVersion, InitializeFromModelFile
        /// and InitializeDeviceModelFeatures all read it, and the latter two dereference it without
        /// a null check, so it must exist first.
        /// </summary>
        public IDeviceConfiguration DeviceConfiguration { get; private set; }

        /// <summary>
        /// This and the feature properties below stay null until InitializeDeviceModelFeatures runs
        /// near the end of initialization. Several of them stay null for good when their option,
        /// parameter or fieldbus type is absent.
        /// </summary>
        public CustomDeviceParameterList CustomDeviceParameterList { get; private set; }

        public DeviceStatus DeviceStatus { get; private set; }

        public StartupConfiguration StartupConfiguration { get; private set; }

        public StateMachine StateMachine { get; private set; }

        public DataLogger DataLogger { get; private set; }

        public ExternalInputs ExternalInputs { get; private set; }

        public InternalInputs InternalInputs { get; private set; }

        public CanOpenPdoInputs CanOpenPDOInputs { get; private set; }

        public CanOpenPdoInputs LocalCanOpenPDOInputs { get; private set; }

        public ReferencedInputs ReferencedInputs { get; private set; }

        public AdditionalInputs AdditionalInputs { get; private set; }

        public FieldBusInputs FieldBusInputs { get; private set; }

        public Inputs Inputs { get; private set; }

        public ExternalOutputs ExternalOutputs { get; private set; }

        public CanOpenPdoOutputs CanOpenPDOOutputs { get; private set; }

        public AdditionalOutputs AdditionalOutputs { get; private set; }

        public FieldBusOutputs FieldBusOutputs { get; private set; }

        public Outputs Outputs { get; private set; }

        public CanOpenReceiveProcessDataObjects CanOpenReceiveProcessDataObjects { get; private set; }

        public CanOpenTransmitProcessDataObjects CanOpenTransmitProcessDataObjects { get; private set; }

        public EtherCatReceiveProcessDataObjects EtherCatReceiveProcessDataObjects { get; private set; }

        public EtherCatTransmitProcessDataObjects EtherCatTransmitProcessDataObjects { get; private set; }

        public PowerlinkReceiveProcessDataObjects PowerlinkReceiveProcessDataObjects { get; private set; }

        public PowerlinkTransmitProcessDataObjects PowerlinkTransmitProcessDataObjects { get; private set; }

        public LocalCanOpenReceiveProcessDataObjects LocalCanOpenReceiveProcessDataObjects { get; private set; }

        public LocalCanOpenTransmitProcessDataObjects LocalCanOpenTransmitProcessDataObjects { get; private set; }

        public LocalSetPoints LocalSetPoints { get; private set; }

        public FieldBusSetPoints FieldBusSetPoints { get; private set; }

        public HoldSetPoints HoldSetPoints { get; private set; }

        /// <summary>
        /// Left null when the device configuration does not report an available transducer
        /// interface; PressureSensors then receives null.
        /// </summary>
        public TransducerInterfacesList TransducerInterfaces { get; private set; }

        public DriveTransducerStructure DriveTransducerStructure { get; private set; }

        public ValveTransducerStructure ValveTransducerStructure { get; private set; }

        public PressureSensors PressureSensors { get; private set; }

        /// <summary>
        /// Not assigned anywhere in this class; derived models set it through the protected setter.
        /// </summary>
        public Sensors Sensors { get; protected set; }

        public PressureSetPointConditionings PressureSetPointConditionings { get; private set; }

        public PositionSetPointConditionings PositionSetPointConditionings { get; protected set; }

        public ActuatorSetPointConditionings ActuatorSetPointConditionings { get; protected set; }

        public SecondActuatorSetPointConditionings SecondActuatorSetPointConditionings { get; protected set; }

        public FlowSetPointConditionings FlowSetPointConditionings { get; protected set; }

        /// <summary>
        /// Assigned only by derived models through the protected setter.
        /// </summary>
        public HydraulicDeviceController Controller { get; protected set; }

        public FaultReactions FaultReactions { get; private set; }

        public DeviceEventHandler DeviceEventHandler { get; private set; }

        public HardwareCounters HardwareCounters { get; private set; }

        public Motor Motor { get; private set; }

        #endregion

        #region public methods

        public abstract void ActivateSelectedControlMode();

        /// <summary>
        /// Formats the profile number as eight hex digits, takes digits 4 to 7 and parses them as
        /// hex. For example, 0x00010198 gives "00010198", then "0198", which is 0x198 or 408, so
        /// the check passes when the vendor is 40.
        /// </summary>
        protected static bool IsHydraulicDevice(long vendorId, long deviceProfileNumber)
        {
            return vendorId == 40 && int.Parse(deviceProfileNumber.ToString("X8", CultureInfo.InvariantCulture).Substring(4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture) == 408;
        }

        #endregion

        #region private fields

        /// <summary>
        /// Produced as an out value by EnsureDeviceParameterList and handed to DeviceStatus and
        /// FaultReactions. It is null until the parameter list has been ensured.
        /// </summary>
        private SortedDictionary<int, string> _faultReactionDescriptions;
        /// <summary>
        /// Target of the firmware XML read in Initialize. The constructor guarantees it is not
        /// null.
        /// </summary>
        private readonly IntegerDataBlockDeviceParameter _firmwareXmlDeviceParameter;

        /// <summary>
        /// Written by the worker threads when initialization throws, together with State =
        /// FailedInitialize. A missing firmware XML sets FailedInitialize without setting this.
        /// </summary>
        public Exception InitializationException { get; private set; }

        #endregion

        #region private properties

        /// <summary>
        /// Each initialization phase disposes the previous measurement and starts a new, named one,
        /// so every phase is timed separately.
        /// </summary>
        private TimeMeasurement InitializationMeasurement { get; set; }

        #endregion
        #region public implementations

        /// <summary>
        /// Returns before the work finishes: the rest runs on a worker thread, either straight away
        /// or from the firmware XML read callbacks. Callers watch State, InitializationProgress and
        /// InitializationException for the outcome.
        /// </summary>
        public override void Initialize(AccessLevel accessLevel)
        {
            // A second call is ignored while initialization is running or complete. A retry is
            // accepted only after a failure.
            if (State != DeviceModelState.Uninitialized && State != DeviceModelState.FailedInitialize)
                return;

            DeviceShell.Status.AddMessage(
                "Hydraulic Device Model InitializationMessages",
                "Start Initialize");

            // The base initialization runs synchronously before any firmware XML handling.
            base.Initialize(accessLevel);

            // The XML is fetched from the device only when the provider reports it must be read
            // and the device is online. In every other case the provider's stored XML is used.
            if (FirmwareVersionProvider.GetFirmwareVersion(_firmwareVersionDeviceParameter.Value).MustBeReadFromDevice() && DeviceShell.DeviceConnectionType == DeviceConnectionType.Online)
            {
                InitializationMeasurement = new TimeMeasurement("HyradulicDeviceModel.Initialize - read firmware xml");

                DeviceShell.Status.AddMessage(
                    "Hydraulic Device Model InitializationMessages",
                    "Start read firmware xml");

                // Progress 5 marks the start of the XML read; the success callback moves it to 10
                // and initializeDeviceParameterListFromFirmwareXml continues from 15.
                InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_ReadFirmwareXmlMessage);
                InitializationProgress = 5;

                // Asynchronous read of the block parameter. The first callback handles success,
                // the second handles failure. Both carry on with the parameter list, so a failed
                // read still initializes if the provider already holds an XML, and otherwise ends
                // in FailedInitialize.
                DeviceShell.Read(
                    _firmwareXmlDeviceParameter,
                    true, true, true, null,
                    (x, b) =>
                    {
                        InitializationProgress = 10;
                        try
                        {
                            // Decompression or storage errors are logged and written to the status
                            // buffer but do not stop initialization.
                            saveFirmwareXml(_firmwareXmlDeviceParameter.Value);

                            Logger.Add(new LogEntry(GetType(), "Firmware xml saved", null));
                            DeviceShell.Status.AddMessage(
                                "Hydraulic Device Model InitializationMessages",
                                "Read firmware xml complete");
                        }
                        catch (Exception exception)
                        {
                            Logger.AddError(new LogEntry(GetType(), "Unable to save firmware xml", exception));
                            DeviceShell.Status.AddMessage(
                                "Hydraulic Device Model InitializationMessages",
                                "Read firmware xml aborted with error ({0})\r\n--->>>\r\n{1}\r\n<<<---",
                                exception.Message,
                                exception.StackTrace);
                        }

                        // Continues on a fresh thread so the read callback returns promptly.
                        // Exceptions thrown there are recorded, as in the branch below.
                        new Thread(() =>
                        {
                            try
                            {
                                initializeDeviceParameterListFromFirmwareXml(accessLevel);
                            }
                            catch (Exception exception)
                            {
                                InitializationException = exception;
                                State = DeviceModelState.FailedInitialize;
                            }
                        }).Start();
                    },
                    x =>
                    {
                        DeviceShell.Status.AddMessage(
                            "Hydraulic Device Model InitializationMessages",
                            "Read firmware xml failed");

                        new Thread(() =>
                        {
                            try
                            {
                                initializeDeviceParameterListFromFirmwareXml(accessLevel);
                            }
                            catch (Exception exception)
                            {
                                InitializationException = exception;
                                State = DeviceModelState.FailedInitialize;
                            }
                        }).Start();
                    });
                // The worker thread started from one of the callbacks takes over from here.
                return;
            }
            else
            {
                // Path for devices that are not online, or whose firmware XML need not be read
                // from the device.
                new Thread(() =>
                {
                    try
                    {
                        Thread.CurrentThread.Name = "HydraulicDeviceModel.Initialize";
                        initializeDeviceParameterListFromFirmwareXml(accessLevel);
                    }
                    catch (Exception exception)
                    {
                        InitializationException = exception;
                        State = DeviceModelState.FailedInitialize;
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Allowed only from the Initialized state. It re-reads parameters on a worker thread and
        /// sets State back to Initialized when the reads finish. startInitializationAction runs
        /// first on that thread and endInitializationAction runs last, just before progress reaches
        /// 100.
        /// </summary>
        public override void ReInitialize(AccessLevel accessLevel, bool readAllDeviceParameter, Action startInitializationAction = null, Action endInitializationAction = null)
        {
            if (State != DeviceModelState.Initialized)
                return;

            // The optional actions are not passed to the base call; this method invokes them
            // itself on its own thread.
            base.ReInitialize(accessLevel, readAllDeviceParameter);

            new Thread(() =>
            {
                Thread.CurrentThread.Name = "HydraulicDeviceModel.ReInitialize " + DeviceConfiguration?.Device?.UniqueId;
                startInitializationAction?.Invoke();

                InitializationProgress = 50;

                // The worker thread blocks until the access level monitor calls back. The event is
                // registered with AutoResetEventMonitor only while it is being waited on.
                var changedAccessLevelResetEvent = new AutoResetEvent(false);
                AutoResetEventMonitor.Current.Add(changedAccessLevelResetEvent);
                AccessLevelMonitor.ChangeAccessLevel(accessLevel, () => changedAccessLevelResetEvent.Set());
                changedAccessLevelResetEvent.WaitOne();
                AutoResetEventMonitor.Current.Remove(changedAccessLevelResetEvent);

                // readAllDeviceParameter also serves as readHighAccessLevel, so a full re-read may
                // first raise access to Level3.
                readDeviceParameterWithoutCommand(
                    accessLevel,
                    readAllDeviceParameter,
                    () =>
                    {
                        // Restores the requested access level if reading raised it to Level3,
                        // waiting on the same event.
                        if (AccessLevelMonitor.CurrentAccessLevel != accessLevel)
                        {
                            AccessLevelMonitor.ChangeAccessLevel(accessLevel,
                                () => changedAccessLevelResetEvent.Set());
                            changedAccessLevelResetEvent.WaitOne();
                        }
                        endInitializationAction?.Invoke();
                        InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_InitializeUserInterfaceMessage);
                        InitializationProgress = 100;
                        // Set only after the reads have finished or polling has stopped, so
                        // observers see Initialized last.
                        State = DeviceModelState.Initialized;
                    },
                    new ReadAllDeviceParameterList(DeviceShell.DeviceParameterList, readAllDeviceParameter == false, readAllDeviceParameter, false));

            }).Start();
        }

        /// <summary>
        /// Imports the model options file named after the "mandevnam" parameter. It then re-imports
        /// whenever that parameter's Value changes, so a renamed model picks up its own file.
        /// </summary>
        protected void InitializeFromModelFile()
        {
            var mandevnam = DeviceShell.DeviceParameterList.Find("mandevnam") as StringDeviceParameter;
            InitializeFromModelFile(mandevnam);

            if (mandevnam != null)
            {
                // Each call to this overload adds one more handler, and the handler runs the
                // import for the new value.
                mandevnam.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        InitializeFromModelFile(s as StringDeviceParameter);
                    }
                };
            }
        }

        protected void InitializeFromModelFile(StringDeviceParameter mandevnam)
        {
            // A missing parameter or value gives an empty name, which leads to a file named only
            // ".mdlopt".
            var modelname = mandevnam?.Value ?? "";
            // Written before the file check, so the revision parameter, if present, receives
            // 0xFD00 even when no model file exists.
            DeviceConfiguration.ModelOptionsParameterManager.RevisionDeviceParameter?.Value = 0xFD00;
            // Underscores become hyphens. A model name "AB_12" looks for "AB-12.mdlopt" in the
            // ModelFiles folder under the common application data directory.
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valrolor", "Valve and Pump Configuration Software", "ModelFiles", modelname.Replace('_', '-') + ".mdlopt");

            if (File.Exists(filePath))
            {
                // Every exception from the import is caught and dropped, so a failing model file
                // never stops initialization.
                try
                {
                    var im = new ImportCommand(this, false, false);
                    im.DirectImport(filePath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Must run before InitializeFromModelFile and InitializeDeviceModelFeatures, which both
        /// dereference DeviceConfiguration.
        /// </summary>
        protected void InitializeDeviceConfiguration()
        {
            DeviceConfiguration = new DeviceConfiguration(DeviceShell);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.DeviceConfiguration);
        }

        /// <summary>
        /// Creates the feature objects in dependency order, raising a property change after each
        /// assignment so bound views pick up the new object. Objects passed as constructor
        /// arguments must already exist, which fixes the sequence below. Optional features are
        /// created only when their option or parameter is present.
        /// </summary>
        protected virtual void InitializeDeviceModelFeatures()
        {
            // The callback re-raises the property change whenever the custom list reports a
            // change.
            CustomDeviceParameterList = new CustomDeviceParameterList(() =>
            {
                OnPropertyChanged<HydraulicDeviceModel>(x => x.CustomDeviceParameterList);
            });
            OnPropertyChanged<HydraulicDeviceModel>(x => x.CustomDeviceParameterList);

            // Relies on _faultReactionDescriptions having been filled by EnsureDeviceParameterList
            // earlier in initialization.
            DeviceStatus = new DeviceStatus(this, _faultReactionDescriptions);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.DeviceStatus);

            StartupConfiguration = new StartupConfiguration(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.StartupConfiguration);

            // Created early because inputs, set points, sensors and conditionings all receive this
            // instance.
            StateMachine = new StateMachine(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.StateMachine);

            DataLogger = new DataLogger(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.DataLogger);

            ExternalInputs = new ExternalInputs(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.ExternalInputs);

            // InternalInputs is the only input set here that receives the state machine.
            InternalInputs = new InternalInputs(this, StateMachine);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.InternalInputs);

            CanOpenPDOInputs = new CanOpenPdoInputs(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.CanOpenPDOInputs);

            // A second CanOpenPdoInputs instance, built with the extra arguments 0x5600 and
            // 0x57FF, held separately from the default one above.
            LocalCanOpenPDOInputs = new CanOpenPdoInputs(this, 0x5600, 0x57FF);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.LocalCanOpenPDOInputs);

            // ReferencedInputs takes the four input sets created above, and AdditionalInputs and
            // FieldBusInputs then take it in turn, so this call must stay in this position.
            createReferenceInputs();
            // Besides the input sets, it gets a callback that re-raises the AdditionalInputs
            // property change.
            AdditionalInputs = new AdditionalInputs(
                ExternalInputs,
                InternalInputs,
                CanOpenPDOInputs,
                LocalCanOpenPDOInputs,
                ReferencedInputs,
                () => OnPropertyChanged<HydraulicDeviceModel>(x => x.AdditionalInputs));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.AdditionalInputs);

            // Combines every input set built so far. Inputs below and createFielBusSetPoints both
            // depend on it.
            FieldBusInputs = new FieldBusInputs(
                this,
                ExternalInputs,
                InternalInputs,
                CanOpenPDOInputs,
                LocalCanOpenPDOInputs,
                ReferencedInputs,
                AdditionalInputs);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.FieldBusInputs);

            // Inputs must exist before createLocalSetPoints, which passes it to LocalSetPoints.
            Inputs = new Inputs(
                ExternalInputs,
                InternalInputs,
                FieldBusInputs);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.Inputs);

            // Local, fieldbus and hold set points are built after all input collections they read.
            createLocalSetPoints();

            createFielBusSetPoints();

            createHoldSetPoints();

            // Transducer objects are created only when the software option reports the interface
            // as available; otherwise TransducerInterfaces and both structures stay null.
            if (DeviceConfiguration.TransducerInterface == SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceAvailable)
            {
                TransducerInterfaces = new TransducerInterfacesList(this, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.TransducerInterfaces));
                OnPropertyChanged<HydraulicDeviceModel>(x => x.TransducerInterfaces);

                // When both structure parameters exist, only the valve structure is built, because
                // the drive check is an else branch.
                if (DeviceShell.DeviceParameterList.Find("vlvtrdstc[0]") != null) // not existing in firmware up to 12
                {
                    ValveTransducerStructure = new ValveTransducerStructure(this);
                    OnPropertyChanged<HydraulicDeviceModel>(x => x.ValveTransducerStructure);
                }
                else if (DeviceShell.DeviceParameterList.Find("drvtrdstc[0]") != null) // not existing in firmware up to 12
                {
                    DriveTransducerStructure = new DriveTransducerStructure(this);
                    OnPropertyChanged<HydraulicDeviceModel>(x => x.DriveTransducerStructure);
                }
            }

            // Outputs follow the same pattern as inputs: individual sets first, then the
            // additional, fieldbus and combined collections that take them.
            ExternalOutputs = new ExternalOutputs(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.ExternalOutputs);

            CanOpenPDOOutputs = new CanOpenPdoOutputs(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.CanOpenPDOOutputs);

            // Needs both ExternalOutputs and CanOpenPDOOutputs, assigned just above.
            AdditionalOutputs = new AdditionalOutputs(ExternalOutputs, CanOpenPDOOutputs);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.AdditionalOutputs);

            FieldBusOutputs = new FieldBusOutputs(
                this,
                CanOpenPDOOutputs,
                AdditionalOutputs);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.FieldBusOutputs);

            Outputs = new Outputs(
                ExternalOutputs,
                FieldBusOutputs);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.Outputs);

            // Process data object pairs depend on the fieldbus type, with counts of 8 for CANopen,
            // 32 for EtherCAT and 64 for Powerlink. Any other type leaves all six null.
            if (DeviceShell.FieldBusType == FieldBusType.CanOpen)
            {
                CanOpenReceiveProcessDataObjects = new CanOpenReceiveProcessDataObjects(this, 8);
                OnPropertyChanged<HydraulicDeviceModel>(x => x.CanOpenReceiveProcessDataObjects);

                CanOpenTransmitProcessDataObjects = new CanOpenTransmitProcessDataObjects(this, 8);
                OnPropertyChanged<HydraulicDeviceModel>(x => x.CanOpenTransmitProcessDataObjects);
            }
            else if (DeviceShell.FieldBusType == FieldBusType.EtherCat)
            {
                EtherCatReceiveProcessDataObjects = new EtherCatReceiveProcessDataObjects(this, 32);
                OnPropertyChanged<HydraulicDeviceModel>(x => x.EtherCatReceiveProcessDataObjects);

                EtherCatTransmitProcessDataObjects = new EtherCatTransmitProcessDataObjects(this, 32);
                OnPropertyChanged<HydraulicDeviceModel>(x => x.EtherCatTransmitProcessDataObjects);
            }
            else if (DeviceShell.FieldBusType == FieldBusType.Powerlink)
            {
                PowerlinkReceiveProcessDataObjects = new PowerlinkReceiveProcessDataObjects(this, 64);
                OnPropertyChanged<HydraulicDeviceModel>(x => x.PowerlinkReceiveProcessDataObjects);

                PowerlinkTransmitProcessDataObjects = new PowerlinkTransmitProcessDataObjects(this, 64);
                OnPropertyChanged<HydraulicDeviceModel>(x => x.PowerlinkTransmitProcessDataObjects);
            }

            // The local CANopen process data objects depend only on these parameters being in the
            // list, not on the fieldbus type.
            if (DeviceShell.DeviceParameterList.Find("0x5600#00") != null)
            {
                LocalCanOpenReceiveProcessDataObjects = new LocalCanOpenReceiveProcessDataObjects(this, 8);
                OnPropertyChanged<ValveDeviceModel>(x => x.LocalCanOpenReceiveProcessDataObjects);
            }

            if (DeviceShell.DeviceParameterList.Find("0x5A00#00") != null)
            {
                LocalCanOpenTransmitProcessDataObjects = new LocalCanOpenTransmitProcessDataObjects(this, 8);
                OnPropertyChanged<ValveDeviceModel>(x => x.LocalCanOpenTransmitProcessDataObjects);
            }

            // TransducerInterfaces may still be null here when the option is not available.
            PressureSensors = new PressureSensors(this, StateMachine, TransducerInterfaces, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.PressureSensors));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.PressureSensors);

            PressureSetPointConditionings = new PressureSetPointConditionings(this, StateMachine, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.PressureSetPointConditionings));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.PressureSetPointConditionings);

            ActuatorSetPointConditionings = new ActuatorSetPointConditionings(this, StateMachine, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.ActuatorSetPointConditionings));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.ActuatorSetPointConditionings);

            SecondActuatorSetPointConditionings = new SecondActuatorSetPointConditionings(this, StateMachine, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.SecondActuatorSetPointConditionings));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.SecondActuatorSetPointConditionings);


            // Shares the same fault reaction descriptions as DeviceStatus.
            FaultReactions = new FaultReactions(this, _faultReactionDescriptions, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.FaultReactions));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.FaultReactions);

            // The event handler exists only when the software option reports it available;
            // otherwise DeviceEventHandler stays null.
            if (DeviceConfiguration.EventHandlerAvailable == SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerAvailable)
            {
                DeviceEventHandler = new DeviceEventHandler(this, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.DeviceEventHandler));
                OnPropertyChanged<HydraulicDeviceModel>(x => x.DeviceEventHandler);
            }

            // Hardware counters and motor are built unconditionally at the end.
            HardwareCounters = new HardwareCounters(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.HardwareCounters);

            Motor = new Motor(this);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.Motor);
        }

        /// <summary>
        /// The first constructor argument is a delegate back to this method. Invoking it builds a
        /// fresh ReferencedInputs from the current input sets, replaces the property and raises the
        /// change.
        /// </summary>
        private void createReferenceInputs()
        {
            // The input sets are passed as they are now; a rebuild through the delegate reads the
            // properties again at that time.
            ReferencedInputs = new ReferencedInputs(() => createReferenceInputs(), this, ExternalInputs, InternalInputs, CanOpenPDOInputs, LocalCanOpenPDOInputs);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.ReferencedInputs);
        }

        /// <summary>
        /// Same self-rebuilding pattern. The rebuilt instance picks up whatever Inputs holds when
        /// the delegate runs.
        /// </summary>
        private void createLocalSetPoints()
        {
            LocalSetPoints = new LocalSetPoints(() => createLocalSetPoints(), this, StateMachine, Inputs, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.LocalSetPoints));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.LocalSetPoints);
        }

        /// <summary>
        /// Same self-rebuilding pattern, built on FieldBusInputs.
        /// </summary>
        private void createFielBusSetPoints()
        {
            FieldBusSetPoints = new FieldBusSetPoints(() => createFielBusSetPoints(), this, StateMachine, FieldBusInputs, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.FieldBusSetPoints));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.FieldBusSetPoints);
        }

        /// <summary>
        /// Same self-rebuilding pattern. Hold set points need only the model and the state machine.
        /// </summary>
        private void createHoldSetPoints()
        {
            HoldSetPoints = new HoldSetPoints(() => createHoldSetPoints(), this, StateMachine, () => OnPropertyChanged<HydraulicDeviceModel>(x => x.HoldSetPoints));
            OnPropertyChanged<HydraulicDeviceModel>(x => x.HoldSetPoints);
        }

        #region helper

        /// <summary>
        /// Looks in this class's resources first, then in the base lookup.
        /// </summary>
        public override string GetResourceString(string key, CultureInfo cultureInfo = null)
        {
            try
            {
                // A null culture means the current UI culture. A key missing here goes to the base
                // lookup with the caller's original culture.
                return HydraulicDeviceModelResources.ResourceManager.GetString(key, cultureInfo ?? Thread.CurrentThread.CurrentUICulture) ?? base.GetResourceString(key, cultureInfo);
            }
            catch
            {
                // After any exception the base lookup is used with a null culture.
                return base.GetResourceString(key, null);
            }
        }

        #endregion

        #endregion

        #region private implementations

        /// <summary>
        /// Runs on a worker thread for the rest of initialization: firmware version, parameter
        /// list, groups, monitors, then either the offline defaults or a full device read, and
        /// finally model creation. Exceptions propagate to the thread's catch in Initialize.
        /// </summary>
        private void initializeDeviceParameterListFromFirmwareXml(AccessLevel accessLevel)
        {
            // Ends the timing of the XML read phase, if one was started.
            InitializationMeasurement?.Dispose();
            InitializationMeasurement = new TimeMeasurement("HyradulicDeviceModel.Initialize - initialize device parameter list");

            // Looked up again here because saveFirmwareXml may just have stored a new XML for this
            // version.
            FirmwareVersion = FirmwareVersionProvider.GetFirmwareVersion(_firmwareVersionDeviceParameter.Value);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.FirmwareVersion);
            // Raised together because IsFirmwareVersionTooOld derives from FirmwareVersion.
            OnPropertyChanged<HydraulicDeviceModel>(x => x.IsFirmwareVersionTooOld);

            // A null or empty XML ends initialization as failed, with progress at 100 and no
            // exception recorded.
            var firmwareXml = FirmwareVersion.GetFirmwareXml();
            if (string.IsNullOrEmpty(firmwareXml))
            {
                InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_ReadFirmwareXmlFailedMessage);
                InitializationProgress = 100;
                State = DeviceModelState.FailedInitialize;

                DeviceShell.Status.AddMessage(
                    "Hydraulic Device Model InitializationMessages",
                    "Initialization aborted because of missing xml");
                return;
            }

            InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_InitializeDeviceParameterListMessage);
            InitializationProgress = 15;

            // The progress callback maps the factory's value x onto the range from 15; for
            // example, x = 40 gives 15 + 40 * 25 / 100 = 25.
            DeviceParameterFactory.EnsureDeviceParameterList(
                DeviceShell,
                firmwareXml,
                out _faultReactionDescriptions,
                (x) =>
                {
                    InitializationProgress = 15 + (x * 25 / 100);
                });

            DeviceShell.Status.AddMessage(
               "Hydraulic Device Model InitializationMessages",
               "Device parameter list ensured");

            // Progress jumps from the factory range to 43 once the list is ensured.
            InitializationProgress = 43;

            // Parameter groups need the ensured list, so they are created only now.
            DeviceParameterGroupFactory.Create(this);

            DeviceShell.Status.AddMessage(
                "Hydraulic Device Model InitializationMessages",
                "Device parameter group list created");

            InitializationMeasurement?.Dispose();
            InitializationMeasurement = new TimeMeasurement("HyradulicDeviceModel.Initialize - initialize basic functions");
            InitializationProgress = 46;

            // Only online devices have "pwd" read, and the read is waited for before the access
            // level monitor below is created.
            if (DeviceShell.DeviceConnectionType == DeviceConnectionType.Online)
            {
                var pwd = DeviceShell.DeviceParameterList.Find("pwd");
                DeviceShell.ReadWaiting(pwd, true, true, true, null);
            }

            // Every access level change later in this method goes through this monitor, so it must
            // exist before them.
            AccessLevelMonitor = new AccessLevelMonitor(DeviceShell);
            OnPropertyChanged<HydraulicDeviceModel>(x => x.AccessLevelMonitor);
            DeviceShell.Status.AddMessage(
                "Hydraulic Device Model InitializationMessages",
                "Access level monitoring started");

            InitializationProgress = 47;
            // Created here; MarkAsRevisionedState is called on it once all values are in place.
            ConfigurationChangeMonitor = new ConfigurationChangeMonitor(DeviceShell);
            OnPropertyChanged<DeviceModel>(x => x.ConfigurationChangeMonitor);
            DeviceShell.Status.AddMessage(
                "Hydraulic Device Model InitializationMessages",
                "Configuration change monitoring started");

            InitializationProgress = 49;
            // Disposed by Dispose.
            CommunicationLog = new CommunicationLog();
            OnPropertyChanged<DeviceModel>(x => x.CommunicationLog);
            DeviceShell.Status.AddMessage(
                "Hydraulic Device Model InitializationMessages",
                "Communication log started");

            InitializationMeasurement?.Dispose();
            InitializationMeasurement = new TimeMeasurement("HyradulicDeviceModel.Initialize - read all device parameter");

            // One event serves every access level wait in this method, whichever branch runs.
            var changedAccessLevelResetEvent = new AutoResetEvent(false);

            // Without an online connection, nothing is read. Parameter values come from the list
            // itself, the model file and the offline defaults.
            if (DeviceShell.DeviceConnectionType != DeviceConnectionType.Online)
            {
                InitializationProgress = 50;
                // Changes level and waits only when the current level differs from the requested
                // one.
                if (AccessLevelMonitor.CurrentAccessLevel != accessLevel)
                {
                    AccessLevelMonitor.ChangeAccessLevel(accessLevel, () => changedAccessLevelResetEvent.Set());
                    changedAccessLevelResetEvent.WaitOne();
                }

                // Runs after the access level is settled and before the device configuration is
                // created.
                DeviceParameterFactory.UpdateDeviceParameterList(DeviceShell);

                InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_CreatingDeviceModelMessage);
                InitializationProgress = 95;
                InitializationMeasurement?.Dispose();
                InitializationMeasurement = new TimeMeasurement("HyradulicDeviceModel.Initialize - create device model");

                // Order matters: the configuration first, then the model file import that uses it,
                // then features, and last the offline defaults. For any parameter touched by both
                // the model file and the offline defaults, the offline defaults written last win.
                InitializeDeviceConfiguration();
                InitializeFromModelFile();
                InitializeDeviceModelFeatures();
                // not existing offline parameter yet:
                offlineDeviceInitialization();

                // Called only after every offline value has been written.
                ConfigurationChangeMonitor.MarkAsRevisionedState();
                InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_InitializeUserInterfaceMessage);
                InitializationProgress = 100;
                // Set only after the configuration, features and offline defaults are in place.
                State = DeviceModelState.Initialized;

                DeviceShell.Status.AddMessage(
                    "Hydraulic Device Model InitializationMessages",
                    "Initialization without read completed");
                InitializationMeasurement?.Dispose();
                return;
            }

            // Online path: values come from the device before the model is built.
            InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_ReadDeviceParameterValuesMessage);
            InitializationProgress = 50;
            if (AccessLevelMonitor.CurrentAccessLevel != accessLevel)
            {
                AccessLevelMonitor.ChangeAccessLevel(accessLevel, () => changedAccessLevelResetEvent.Set());
                changedAccessLevelResetEvent.WaitOne();
            }

            // Reads every parameter with high access enabled, so the level may be raised to Level3
            // first. The callback then restores the requested level and builds the model.
            readDeviceParameterWithoutCommand(
                accessLevel,
                true,
                () =>
                {
                    DeviceShell.Status.AddMessage(
                        "Hydraulic Device Model InitializationMessages",
                        "Device parameter valued read");

                    // The read may have raised access to Level3. This restores the caller's level
                    // before the model is created.
                    if (AccessLevelMonitor.CurrentAccessLevel != accessLevel)
                    {
                        AccessLevelMonitor.ChangeAccessLevel(accessLevel, () => changedAccessLevelResetEvent.Set());
                        changedAccessLevelResetEvent.WaitOne();
                    }

                    // Updated after the device values have arrived, matching the offline path.
                    DeviceParameterFactory.UpdateDeviceParameterList(DeviceShell);

                    InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_CreatingDeviceModelMessage);
                    InitializationProgress = 95;
                    InitializationMeasurement?.Dispose();

                    InitializationMeasurement = new TimeMeasurement("HyradulicDeviceModel.Initialize - create device model");

                    // Same creation order as offline, without the offline defaults.
                    InitializeDeviceConfiguration();
                    InitializeFromModelFile();
                    InitializeDeviceModelFeatures();

                    // Marks the just-read device values as the revisioned state.
                    ConfigurationChangeMonitor.MarkAsRevisionedState();
                    InitializationStateMessage = new LocalizedString(() => HydraulicDeviceModelResources.HydraulicDeviceModel_InitializeUserInterfaceMessage);
                    InitializationProgress = 100;
                    State = DeviceModelState.Initialized;

                    DeviceShell.Status.AddMessage(
                        "Hydraulic Device Model InitializationMessages",
                        "Initialization with read completed");
                    InitializationMeasurement?.Dispose();
                },
                new ReadAllDeviceParameterList(DeviceShell.DeviceParameterList, false, true, false));
        }

        /// <summary>
        /// Queues a read of every addressed parameter in the list. Online, it polls until all have
        /// an upload result or the device goes away; offline, it only advances progress. In both
        /// cases it then sets progress to 95 and calls completeAction on the calling thread.
        /// </summary>
        private void readDeviceParameterWithoutCommand(AccessLevel accessLevel, bool readHighAccessLevel, Action completeAction, ReadAllDeviceParameterList deviceParameterList)
        {
            // Reading the high-access-level parameters needs at least Level3 access. The
            // requested level is used if it is higher; otherwise Level3 is used. The call blocks
            // until the change callback sets the event.
            if (readHighAccessLevel && AccessLevelMonitor.CurrentAccessLevel < AccessLevel.Level3)
            {
                var resetEvent = new AutoResetEvent(false);
                AutoResetEventMonitor.Current.Add(resetEvent);
                AccessLevelMonitor.ChangeAccessLevel(accessLevel > AccessLevel.Level3 ? accessLevel : AccessLevel.Level3, () => resetEvent.Set());
                resetEvent.WaitOne();
                AutoResetEventMonitor.Current.Remove(resetEvent);
            }


            // Parameters without a CANopen address are only logged. They are never read and never
            // counted toward progress.
            deviceParameterList.Where(x => x.CanOpenAddress == null).ToList().ForEach(x => Logger.Add(new LogEntry(GetType(), $"Parameter {x.InternalName} does not have a can open address", null)));

            // If no parameter has an address, progress goes straight to 95 and completeAction
            // runs.
            if (deviceParameterList.Any(x => x.CanOpenAddress != null))
            {
                // Denominator for the progress formula below; it cannot be 0 inside this branch.
                var allParameterCount = deviceParameterList.Count(x => x.CanOpenAddress != null);
                InitializationProgress = 55;

                deviceParameterList.Where(x => x.CanOpenAddress != null).ToList().ForEach(x =>
                {
                    // Clearing the last upload marks the parameter as unread. The polling loop
                    // treats non-null as done, so previously read parameters would otherwise count
                    // as finished at once.
                    x.LastUploadTransmission = null;
                    // Each read is queued without waiting. Completion is detected by polling
                    // LastUploadTransmission.
                    DeviceShell.Read(x, true, true, true);
                });

                InitializationProgress = 60;

                // Without an online connection the reads are not awaited; progress steps through
                // fixed values with 100 ms pauses.
                if (DeviceShell.DeviceConnectionType == DeviceConnectionType.Offline)
                {
                    InitializationProgress = 71.23m;
                    Thread.Sleep(100);
                    InitializationProgress = 78.87m;
                    Thread.Sleep(100);
                    InitializationProgress = 83.67m;
                    Thread.Sleep(100);
                    InitializationProgress = 88.42m;
                    Thread.Sleep(100);
                    InitializationProgress = 90;
                }
                else
                {
                    // The event only bounds each wait to 10 ms, turning the loop into a poll.
                    var resetEvent = new AutoResetEvent(false);
                    AutoResetEventMonitor.Current.Add(resetEvent);
                    do
                    {
                        // Returns after at most 10 ms whether or not the event was set.
                        resetEvent.WaitOne(10);

                        var readParameterCount = deviceParameterList.Where(x => x.CanOpenAddress != null).Count(x => x.LastUploadTransmission != null);

                        // Maps the read share onto 60 to 95. With 50 of 200 read: 100 * 50 / 200 =
                        // 25, times 35 / 100 = 8.75, giving 68.75.
                        InitializationProgress = 60 + ((decimal)(100 * readParameterCount) / allParameterCount) * 35 / 100;

                        // Polling stops if the fieldbus device disappears, and completeAction
                        // still runs with whatever has been read.
                        if (DeviceShell.CurrentFieldBusDevice == null)
                        {
                            break;
                        }

                        // Likewise stops when the device address is no longer set.
                        if (!DeviceShell.Address.HasValue)
                        {
                            break;
                        }
                    }
                    while (deviceParameterList.Where(x => x.CanOpenAddress != null).Any(x => x.LastUploadTransmission == null));
                    AutoResetEventMonitor.Current.Remove(resetEvent);
                }
            }

            InitializationProgress = 95;

            // Runs on the caller's thread after the loop, so the waits and model creation in the
            // callers happen on that same worker thread.
            completeAction.Invoke();
        }

        /// <summary>
        /// Converts the read block to bytes, gunzips it into a string and stores it through the
        /// provider entry for the current firmware version.
        /// </summary>
        private void saveFirmwareXml(IList<long> firmwareXmlBytes)
        {
            // One byte per element of the block parameter value.
            var firmwareXmlData = new byte[firmwareXmlBytes.Count];

            var i = 0;
            foreach (var b in firmwareXmlBytes)
            {
                // Convert.ToByte throws OverflowException for values outside 0 to 255. The catch
                // in Initialize's success callback handles it.
                firmwareXmlData[i++] = Convert.ToByte(b);
            }

            string firmwareXml;
            // The block holds gzip data; the XML text is produced by decompressing it.
            using (var ms = new MemoryStream(firmwareXmlData))
            using (var decompressionStream = new GZipStream(ms, CompressionMode.Decompress))
            {
                var _bytes = new List<int>();

                var read = 0;
                // Reads one byte at a time until ReadByte returns -1 at the end of the stream.
                while (read != -1)
                {
                    read = decompressionStream.ReadByte();
                    if (read != -1)
                    {
                        _bytes.Add(read);
                    }
                }

                // Each decompressed byte becomes the char with the same code (0 to 255); no text
                // encoding is applied.
                var sb = new StringBuilder(_bytes.Count);
                foreach (var c in _bytes)
                {
                    sb.Append((char)c);
                }

                firmwareXml = sb.ToString();
            }

            // The second argument is passed as true to SaveFirmwareXml. A later GetFirmwareXml
            // call on the same version is expected to return this text.
            FirmwareVersionProvider.GetFirmwareVersion(_firmwareVersionDeviceParameter.Value).SaveFirmwareXml(firmwareXml, true);
        }

        /// <summary>
        /// Fills an offline model with usable values. First each mappable integer parameter
        /// receives its XML "def" default, then a fixed list of names is set, then
        /// OfflineInitializationAction runs. Later steps overwrite earlier ones.
        /// </summary>
        private void offlineDeviceInitialization()
        {
            // Online devices keep the values read from the device.
            if (DeviceShell.DeviceConnectionType != DeviceConnectionType.Online)
            {
                // Stays 0 for models that implement none of the three interfaces checked below.
                var control_mode = 0;

                // Each supported model type picks 5 when PqClosedLoop is among its control modes
                // and 1 otherwise. If a model implements more than one interface, the last
                // matching check decides.
                if (this is IRadialPistonPumpDeviceModel)
                {
                    control_mode = ((IRadialPistonPumpDeviceModel)this).SupportedControlModes.Contains(RadialPistonPumpControlMode.PqClosedLoop) ? 5 : 1;
                }

                if (this is IAxisControlValveDeviceModel)
                {
                    control_mode = ((IAxisControlValveDeviceModel)this).SupportedControlModes.Contains(AxisControlValveControlMode.PqClosedLoop) ? 5 : 1;
                }

                if (this is IDigitalControlValveDeviceModel)
                {
                    control_mode = ((IDigitalControlValveDeviceModel)this).SupportedControlModes.Contains(DigitalControlValveControlMode.PqClosedLoop) ? 5 : 1;
                }

                // Small helper that keeps the fixed default list below compact.
                Func<string, long, KeyValuePair<string, long>> addKey = new Func<string, long, KeyValuePair<string, long>>((key, value) => new KeyValuePair<string, long>(key, value));

                // Only mappable integer parameters with a "def" attribute are defaulted. A null
                // attribute value is treated as empty.
                foreach (var integerDeviceParameter in DeviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => x.IsMappable && x.Attributes.ContainsKey("def")))
                {
                    var def = integerDeviceParameter.Attributes["def"] ?? "";
                    try
                    {
                        // A "&" prefix means a reference, which the reference notation parses
                        // after "&amp;" is turned back into "&". Without a matching notation the
                        // parameter keeps its value.
                        if (def.StartsWith("&"))
                        {
                            var valueNotation = integerDeviceParameter.ValueNotations.FirstOrDefault(x => x is ReferenceValueNotation);
                            if (valueNotation != null)
                            {
                                // Parsed from the attribute itself, which matches def unless the
                                // attribute is null.
                                integerDeviceParameter.Value = (long)(decimal)valueNotation.ParseString(integerDeviceParameter.Attributes["def"].Replace("&amp;", "&"));
                            }
                        }
                        else if (def.StartsWith("0x"))
                        {
                            // A "0x" prefix is parsed by the hex notation if the parameter has
                            // one.
                            var valueNotation = integerDeviceParameter.ValueNotations.FirstOrDefault(x => x is HexValueNotation);

                            if (valueNotation != null)
                            {
                                integerDeviceParameter.Value = (long)(decimal)valueNotation.ParseString(def);
                            }
                        }
                        else
                        {
                            // Anything else goes to the raw notation, and an empty default is
                            // parsed as "0".
                            var valueNotation = integerDeviceParameter.ValueNotations.FirstOrDefault(x => x is RawValueNotation);

                            if (valueNotation != null)
                            {
                                integerDeviceParameter.Value = (long)(decimal)valueNotation.ParseString(string.IsNullOrEmpty(def) ? "0" : def);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any parse or assignment error is rethrown with the parameter name and
                        // default text. This aborts initialization with FailedInitialize.
                        throw new Exception("Error on parameter " + integerDeviceParameter.InternalName + " probably attribute def=" + def + " in XML file", ex);
                    }
                }


                // Applied in list order after the def defaults, so these override them. Names
                // missing from the list or not integer parameters are skipped. A name listed
                // twice, like an0typ, takes its last value. C43295opt gets 248 for axis-control
                // valve models and 120 otherwise.
                foreach (var keyValuePair in new List<KeyValuePair<string, long>>
            {
                addKey("actcomitf", 0xFF),
                addKey("an0typ", 0x01),
                addKey("an0typ", 1),
                addKey("flwpar", 0x32040010),
                addKey("splpar", 0x32040010),
                addKey("qpar", 0x32040010),
                addKey("prspar", 0x320C0010),
                addKey("stswrd", 0xF),
                addKey("devmod", 2),
                addKey("ctlmod", control_mode),
                addKey("locmod", 1),
                addKey("manstsreg", 1),
                addKey("C43293opt", 9688),
                addKey("C43295opt",(this is IAxisControlValveDeviceModel) ? 248 : 120),
                addKey("cmpprsitf[0]", 0x1),
                addKey("cmpprsitfb[0]", 0x2),
                addKey("velitfref", 0x3),
                addKey("positfref[0]", 0x4),
                addKey("cmpprsupp[0]", 0x4000),
                addKey("cmpprslow[0]", -0x4000),
                addKey("prsoutupp[0]", 0x4000),
                addKey("prsoutlow[0]", -0x4000),
                addKey("cmpprsupp[1]", 0x4000),
                addKey("cmpprslow[1]", -0x4000),
                addKey("prsoutupp[1]", 0x4000),
                addKey("prsoutlow[1]", -0x4000),
                addKey("cmpprsupp[2]", 0x4000),
                addKey("cmpprslow[2]", -0x4000),
                addKey("prsoutupp[2]", 0x4000),
                addKey("prsoutlow[2]", -0x4000),
                addKey("cmpprsupp[3]", 0x4000),
                addKey("cmpprslow[3]", -0x4000),
                addKey("prsoutupp[3]", 0x4000),
                addKey("prsoutlow[3]", -0x4000),
                addKey("cmpprsupp[4]", 0x4000),
                addKey("cmpprslow[4]", -0x4000),
                addKey("prsoutupp[4]", 0x4000),
                addKey("prsoutlow[4]", -0x4000),
                addKey("cmpprsupp[5]", 0x4000),
                addKey("cmpprslow[5]", -0x4000),
                addKey("prsoutupp[5]", 0x4000),
                addKey("prsoutlow[5]", -0x4000),
                addKey("cmpprsupp[6]", 0x4000),
                addKey("cmpprslow[6]", -0x4000),
                addKey("prsoutupp[6]", 0x4000),
                addKey("prsoutlow[6]", -0x4000),
                addKey("cmpprsupp[7]", 0x4000),
                addKey("cmpprslow[7]", -0x4000),
                addKey("prsoutupp[7]", 0x4000),
                addKey("prsoutlow[7]", -0x4000),
                addKey("cmpprsupp[8]", 0x4000),
                addKey("cmpprslow[8]", -0x4000),
                addKey("prsoutupp[8]", 0x4000),
                addKey("prsoutlow[8]", -0x4000),
                addKey("cmpprsupp[9]", 0x4000),
                addKey("cmpprslow[9]", -0x4000),
                addKey("prsoutupp[9]", 0x4000),
                addKey("prsoutlow[9]", -0x4000),
                addKey("cmpprsupp[10]", 0x4000),
                addKey("cmpprslow[10]", -0x4000),
                addKey("prsoutupp[10]", 0x4000),
                addKey("prsoutlow[10]", -0x4000),
                addKey("cmpprsupp[11]", 0x4000),
                addKey("cmpprslow[11]", -0x4000),
                addKey("prsoutupp[11]", 0x4000),
                addKey("prsoutlow[11]", -0x4000),
                addKey("cmpprsupp[12]", 0x4000),
                addKey("cmpprslow[12]", -0x4000),
                addKey("prsoutupp[12]", 0x4000),
                addKey("prsoutlow[12]", -0x4000),
                addKey("cmpprsupp[13]", 0x4000),
                addKey("cmpprslow[13]", -0x4000),
                addKey("prsoutupp[13]", 0x4000),
                addKey("prsoutlow[13]", -0x4000),
                addKey("cmpprsupp[14]", 0x4000),
                addKey("cmpprslow[14]", -0x4000),
                addKey("prsoutupp[14]", 0x4000),
                addKey("prsoutlow[14]", -0x4000),
                addKey("cmpprsupp[15]", 0x4000),
                addKey("cmpprslow[15]", -0x4000),
                addKey("prsoutupp[15]", 0x4000),
                addKey("prsoutlow[15]", -0x4000),
                addKey("vlvtrdstc[0]", 53),
                addKey("vlvtrdstc[1]", 95),
                addKey("vlvtrdstc[4]", 2),
                addKey("vlvtrdstc[5]", 1),
                addKey("vlvtrdstc[8]", 52),
                addKey("vlvtrdstc[9]", 4),
                addKey("vlvtrdstc[10]", 0),
                addKey("vlvtrdstc[11]", 16),
                addKey("vlvtrdstc[14]", 64),
                addKey("vlvtrdstc[22]", 64),
                addKey("vlvtrdstc[24]", 1),
                addKey("vlvtrdstc[25]", 144),
                addKey("vlvtrdstc[29]", 1),
                addKey("vlvtrdstc[32]", 52),
                addKey("vlvtrdstc[33]", 4),
                addKey("vlvtrdstc[34]", 0),
                addKey("vlvtrdstc[35]", 16),
                addKey("vlvtrdstc[42]", 64),
                addKey("vlvtrdstc[46]", 64),
                addKey("vlvtrdstc[53]", 1),
                addKey("vlvtrdstc[56]", 52),
                addKey("vlvtrdstc[57]", 4),
                addKey("vlvtrdstc[58]", 0),
                addKey("vlvtrdstc[59]", 16),
                addKey("vlvtrdstc[66]", 64),
                addKey("vlvtrdstc[70]", 64),
                addKey("vlvtrdstc[77]", 1),
                addKey("vlvtrdstc[80]", 52),
                addKey("vlvtrdstc[81]", 4),
                addKey("vlvtrdstc[82]", 0),
                addKey("vlvtrdstc[83]", 16),
                addKey("vlvtrdstc[90]", 64),
                addKey("vlvtrdstc[94]", 64),
            })
                {
                    // A name that is not found, or that does not resolve to an integer parameter,
                    // gives null and is ignored.
                    var parameter = DeviceShell.DeviceParameterList.Find(keyValuePair.Key) as IntegerDeviceParameter;
                    if (parameter != null)
                    {
                        parameter.Value = keyValuePair.Value;
                    }
                }

                // Derived or external setup runs last, after all built-in defaults.
                OfflineInitializationAction?.Invoke();
            }
        }

        #endregion

        /// <summary>
        /// The IsDisposed guard means repeated calls do nothing, including the base call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // The custom parameter list and communication log are disposed only on the
                // explicit dispose path, and are set to null afterwards.
                if (disposing)
                {
                    if (CustomDeviceParameterList != null)
                    {
                        CustomDeviceParameterList.Dispose();
                        CustomDeviceParameterList = null;
                    }
                    if (CommunicationLog != null)
                    {
                        CommunicationLog.Dispose();
                        CommunicationLog = null;
                    }
                }

                // Runs for both the disposing and finalizer paths while not yet disposed.
                base.Dispose(disposing);
            }
        }
    }

}
