/*
 * Defines the configuration of one device. It covers hardware options (analog and digital I/O,
 * LVDT, pressure sensors, CAN service interface, fieldbus hardware, memory), software features,
 * and two numbered sets of fieldbus stack and EtherCAT flags. It also exposes six option parameter
 * managers and grouped option views. Because the interface extends INotifyPropertyChanged,
 * observers can track changes to its members, and RaisePropertyChangedEvents announces several
 * changed names in one call. Find looks up an options group by category and group number. The file
 * also declares enums for option categories, pressure sensor layouts, and the transducer and event
 * handler features.
 */
using Valrolor.Common;
using Valrolor.FirmwareXmlParser;
using System;
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    /// <summary>
    /// Most enum types used by these members are nested in DeviceConfiguration. Members with only a
    /// getter cannot be set through this interface. An implementation that changes any value
    /// without raising PropertyChanged leaves observers stale.
    /// </summary>
    public interface IDeviceConfiguration : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Returns <c>true</c> when the digital input exists in the device.
        /// </summary>
        public bool DigitalInputExists { get; }

        /// <summary>
        /// A separate member from IsInternalLVDTExisting further down, so code needing one should
        /// not substitute the other without checking the implementation.
        /// </summary>
        public bool InternalLvdtConfigured { get; }

        public bool ExternalLvdtConfigured { get; }

        public bool IsVlvoptSetFromTeststand { get; set; }

        /// <summary>
        /// One manager per OptionsType category, in the enum's order: valve, model, main board,
        /// daughter board, extension board, mechanic.
        /// </summary>
        public OptionsParameterManager ValveOptionsParameterManager { get; }
        public OptionsParameterManager ModelOptionsParameterManager { get; }
        public OptionsParameterManager MainBoardOptionsParameterManager { get; }
        public OptionsParameterManager DaughterBoardOptionsParameterManager { get; }
        public OptionsParameterManager ExtensionBoardOptionsParameterManager { get; }
        public OptionsParameterManager MechanicOptionsParameterManager { get; }
        /// <summary>
        /// The electronic, mechanical and software views yield MergedOptionsGroup items, while the
        /// per-board and mechanic views yield SingleOptionsGroup items.
        /// </summary>
        public IEnumerable<MergedOptionsGroup> ElectronicHardwareOptions { get; }
        public IEnumerable<MergedOptionsGroup> MechanicalHardwareOptions { get; }
        public IEnumerable<MergedOptionsGroup> SoftwareOptions { get; }
        public IEnumerable<SingleOptionsGroup> MainBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> DaughterBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> ExtensionBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> MechanicOptions { get; }

        /// <summary>
        /// Associates the option words with a specific released version of the firmware.
        /// </summary>
        public int RevisionOfValveOptionWord { get; set; }

        /// <summary>
        /// SymbolSourceNumber is a plain int kept beside SymbolSource, with no range enforced by
        /// this interface.
        /// </summary>
        public DeviceConfiguration.HardwareOptionShutdownType ShutdownType { get; set; }
        public DeviceConfiguration.HydraulicSymbolSource SymbolSource { get; set; }
        public int SymbolSourceNumber { get; set; }
        public IDeviceShell Device { get; }

        /// <summary>
        /// Informs subscribers about property notifications.
        /// </summary>
        /// <param name="propertyNames">The names of one or many properties that have changed.</param>
        public void RaisePropertyChangedEvents(IEnumerable<string> propertyNames);

        /// <summary>
        /// The nullable return means no group may match the given category and number, so callers
        /// must check for null before use.
        /// </summary>
        public OptionsGroupBase? Find(OptionsType optionsType, int groupNumber);

        /// <summary>
        /// Each returns an array of long values for one channel, so a channel can report several
        /// supported types at once.
        /// </summary>
        public long[] GetAnalogInputSupportedTypes(int channel);
        public long[] GetAnalogOutputSupportedTypes(int channel);
        public IntegerDeviceParameter ActualCommunicationInterfaceDeviceParameter { get; }

        /// <summary>
        /// Firmware version and both fieldbus values are read-only, so they cannot be changed
        /// through this interface.
        /// </summary>
        public string FirmwareVersion { get; }
        public FieldBusType DeviceFieldbus { get; }
        public FieldbusOdiProtocolType DeviceFieldbusOdiProtocol { get; }

        /// <summary>
        /// Existence flags for analog input 0, analog output 0 and analog input 1 are settable.
        /// Inputs 2 to 4 expose read-only Exists flags, so only their types can be set here.
        /// </summary>
        public DeviceConfiguration.HardwareOptionAnalogInput0Type AnalogInput0Type { get; set; }
        public bool AnalogInput0Exists { get; set; }
        public bool AnalogOutput0Exists { get; set; }
        public bool IsAnalogIO_1_PreparedForAVConversionViaResistor { get; set; }
        /// <summary>
        /// The internal LVDT settings that follow use Group0x04 enums, and those after
        /// IsExternalLVDTExisting use Group0x05 enums.
        /// </summary>
        public bool IsInternalLVDTExisting { get; }
        public DeviceConfiguration.Group0x04LVDT1FreqType Group0x04LVDT1Freq { get; set; }
        public DeviceConfiguration.Group0x04Type1 Group0x04Option1 { get; set; }
        public DeviceConfiguration.Group0x04Type2 Group0x04Option2 { get; set; }
        public bool IsExternalLVDTExisting { get; }
        public DeviceConfiguration.Group0x05LVDT2FreqType Group0x05LVDT2Freq { get; set; }
        public DeviceConfiguration.Group0x05_1_Option1Type Group0x05_1_Option1 { get; set; }
        public DeviceConfiguration.Group0x06Type1 Group0x06Option1 { get; set; }
        public bool Monitorfunktion { get; set; }
        public DeviceConfiguration.Group0x08Type1 Group0x08Option1 { get; set; }
        public DeviceConfiguration.Group0x09Sub1Type1 Group0x09Sub1Option1 { get; set; }
        public DeviceConfiguration.Group0x0BType1 Group0x0BOption1 { get; set; }
        public DeviceConfiguration.Group0x0BType2 Group0x0BOption2 { get; set; }
        public DeviceConfiguration.Group0x0BType3 Group0x0BOption3 { get; set; }
        public bool EnableSignalConfigured { get; set; }
        public bool IsDigitalInputSignal1Existing { get; }
        public DeviceConfiguration.Group0x0CType1 Group0x0COption1 { get; set; }
        public DeviceConfiguration.Group0x0CType2 Group0x0COption2 { get; set; }
        public DeviceConfiguration.Group0x0CType3 Group0x0COption3 { get; set; }
        public bool IsDigitalInputSignal2Existing { get; }
        public DeviceConfiguration.HardwareOptionAnalogInput1Type AnalogInput1Type { get; set; }
        public bool AnalogInput1Exists { get; set; }
        public bool IsAnalogInput1LimitCurrentToLessThan10mA { get; set; }
        public DeviceConfiguration.HardwareOptionAnalogInput2Type AnalogInput2Type { get; set; }
        public bool AnalogInput2Exists { get; }
        public DeviceConfiguration.HardwareOptionAnalogInput3Type AnalogInput3Type { get; set; }
        public bool AnalogInput3Exists { get; }
        public DeviceConfiguration.HardwareOptionAnalogInput4Type AnalogInput4Type { get; set; }
        public bool AnalogInput4Exists { get; }
        public DeviceConfiguration.HardwareOptionAnalogOutput1Type AnalogOutput1Type { get; set; }
        public bool AnalogOutput1Exists { get; set; }
        /// <summary>
        /// Digital outputs 0 to 2 each have a settable Exists flag. Output 2 also has Prepared and
        /// MonitoringExists flags, with the Group0x14 options between them.
        /// </summary>
        public bool DigitalOutput0Exists { get; set; }
        public bool DigitalOutput1Exists { get; set; }
        public bool DigitalOutput2Prepared { get; set; }
        public DeviceConfiguration.Group0x14Type1 Group0x14Option1 { get; set; }
        public DeviceConfiguration.Group0x14Type2 Group0x14Option2 { get; set; }
        public bool DigitalOutput2Exists { get; set; }
        public bool DigitalOutput2MonitoringExists { get; set; }
        /// <summary>
        /// The per-sensor A, B and P flags below are read-only, so a caller cannot set them
        /// directly, only this flag and PressureSensorsConfiguration.
        /// </summary>
        public bool InternalPressureSensorConfigured { get; set; }
        public PressureSensorsConfigurationType PressureSensorsConfiguration { get; set; }
        public bool IsPressureSensorAConfigured { get; }
        public bool IsPressureSensorBConfigured { get; }
        public bool IsPressureSensorPConfigured { get; }
        /// <summary>
        /// Nullable, so readers must handle a null terminating resistor option.
        /// </summary>
        public DeviceConfiguration.HardwareOptionCanServiceInterface? CanServiceInterfaceTerminatingResistor { get; set; }
        public bool IsCanServiceInterface { get; }
        public bool IsCanServiceInterface24VSupplyOutput { get; }
        public DeviceConfiguration.FieldBusHardwareType FieldBusHardware { get; set; }
        public DeviceConfiguration.FieldBusHardwareType FieldBusHardware2 { get; set; }
        public DeviceConfiguration.MemoryType Memory { get; set; }
        public bool IsMemory_EthernetExtSdramAvailable { get; }
        public bool IsMemory_EthernetExtFlashAvailable { get; }
        public bool IsSecurityChipAvailable { get; }
        /// <summary>
        /// ProductType is settable. HydraulicDeviceHardwareGeneration and its five flags for None,
        /// Div, Nvce, X15 and Dcv4 are read-only.
        /// </summary>
        public DeviceConfiguration.DiverseSoftwareOptionsDeviceGeneration ProductType { get; set; }
        public HydraulicDeviceHardwareGeneration HydraulicDeviceHardwareGeneration { get; }
        public bool IsHydraulicDeviceHardwareGenerationNone { get; }
        public bool IsHydraulicDeviceHardwareGenerationDiv { get; }
        public bool IsHydraulicDeviceHardwareGenerationNvce { get; }
        public bool IsHydraulicDeviceHardwareGenerationX15 { get; }
        public bool IsHydraulicDeviceHardwareGenerationDcv4 { get; }
        /// <summary>
        /// Despite the Get prefix, this is a settable property, not a method.
        /// </summary>
        public ByteOrder GetByteOrder { get; set; }
        public string VdmaRevision { get; }
        /// <summary>
        /// Seven read-only CANopen capability flags, unlike the settable EtherCAT flags further
        /// down.
        /// </summary>
        public bool IsCanOpenEmergencySupported { get; }
        public bool IsCanOpenLssSupported { get; }
        public bool IsCanOpenNmtSupported { get; }
        public bool IsCanOpenSdoBlockTransferSupported { get; }
        public bool IsCanOpenSdoExpeditedSupported { get; }
        public bool IsCanOpenSdoPdoSupported { get; }
        public bool IsCanOpenSdoSegmentedSupported { get; }
        public SoftwareOptionsSoftwareFeaturesTransducerInterface TransducerInterface { get; set; }
        public SoftwareOptionsSoftwareFeaturesEventHandler EventHandlerAvailable { get; set; }
        public bool IsSpoolPositionSetpointConditioning_ScalingActiveSupported { get; set; }
        public bool IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported { get; set; }
        public bool IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported { get; set; }
        public bool IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported { get; set; }
        public bool IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported { get; set; }
        public bool IsInputLimiterAvailable { get; set; }
        /// <summary>
        /// Members with suffixes 0 and 1 form two parallel sets, each with a stack, an object
        /// dictionary and eight settable EtherCAT flags.
        /// </summary>
        public DeviceConfiguration.FieldbusStack SoftwareFieldbusStack0 { get; set; }
        public DeviceConfiguration.FieldbusObjectDictionary SoftwareFieldbusObjectDictionary0 { get; set; }
        public DeviceConfiguration.FieldbusStack SoftwareFieldbusStack1 { get; set; }
        public DeviceConfiguration.FieldbusObjectDictionary SoftwareFieldbusObjectDictionary1 { get; set; }
        public bool IsEtherCatCoESupported0 { get; set; }
        public bool IsEtherCatFoESupported0 { get; set; }
        public bool IsEtherCatSoESupported0 { get; set; }
        public bool IsEtherCatEmergencySupported0 { get; set; }
        public bool IsEtherCatDistributedClockSupported0 { get; set; }
        public bool IsEtherCatSdoInfoSupported0 { get; set; }
        public bool IsEtherCatFirmwareDownloadSupported0 { get; set; }
        public bool IsEtherCatWebInterfaceSupported0 { get; set; }
        public bool IsEtherCatCoESupported1 { get; set; }
        public bool IsEtherCatFoESupported1 { get; set; }
        public bool IsEtherCatSoESupported1 { get; set; }
        public bool IsEtherCatEmergencySupported1 { get; set; }
        public bool IsEtherCatDistributedClockSupported1 { get; set; }
        public bool IsEtherCatSdoInfoSupported1 { get; set; }
        public bool IsEtherCatFirmwareDownloadSupported1 { get; set; }
        public bool IsEtherCatWebInterfaceSupported1 { get; set; }
    }

    /// <summary>
    /// Exposes only the runtime Type of an entry's value.
    /// </summary>
    internal interface IEnumOptionsConfigurationEntry
    {
        public Type ValueType { get; }
    }

    /// <summary>
    /// Find takes a value from this enum.
    /// </summary>
    public enum OptionsType
    {
        /// <summary> The valve option object properties </summary>
        ValveOptions,
        /// <summary> The valve model options object properties </summary>
        ModelOptions,
        /// <summary> The valve mainboard options object properties </summary>
        MainBoardOptions,
        /// <summary> The valve daughterboard options object properties </summary>
        DaughterBoardOptions,
        /// <summary> The valve expansionboard options object properties </summary>
        ExtensionBoardOptions,
        /// <summary> The valve mechanical options object properties </summary>
        MechanicOptions
    }

    /// <summary>
    /// None and All cover no sensors and every sensor, while NoP, NoB and NoA each name one sensor
    /// as left out. Unknown5 to Unknown7 give every value from 0 to 7 a named member.
    /// </summary>
    public enum PressureSensorsConfigurationType
    {
        None,
        All,
        NoP,
        NoB,
        NoA,
        Unknown5,
        Unknown6,
        Unknown7
    }

    /// <summary>
    /// The explicit 0x00 and 0x01 codes let raw 0 or 1 convert directly to a member. Other raw
    /// values have no named member.
    /// </summary>
    public enum SoftwareOptionsSoftwareFeaturesTransducerInterface
    {
        /// <summary>The transducer interface in the device software is not available.</summary>
        TransducerInterfaceNotAvailable = 0x00,
        /// <summary>The transducer interface in the device software is available.</summary>
        TransducerInterfaceAvailable = 0x01
    }

    public enum SoftwareOptionsSoftwareFeaturesEventHandler
    {
        /// <summary>The events in the device software are not available.</summary>
        EventHandlerNotAvailable = 0x00,
        /// <summary>The events in the device software are available.</summary>
        EventHandlerAvailable = 0x01
    }
}
