/*
 * Decodes a device's option words into typed configuration properties, and writes changes back
 * through the same option entries. Each private entry field names an options type, a group number,
 * an inclusive bit range and the properties that derive from it. The constructor links every entry
 * to this instance, builds one parameter manager per options type and builds the group lists that
 * Find searches. Getters read their entry first and otherwise fall back to C43293opt or C43295opt,
 * the model's generation, the firmware string or a default, while several Exists setters also
 * rewrite C43293opt on the device. Constructor handlers re-raise derived properties when those
 * parameters change, so a getter that starts reading a parameter must be added to that parameter's
 * handler.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    using Valrolor.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Common;

    /// <summary>
    /// Device configuration decoded from option bit fields. Nearly every property reads its option
    /// entry first, when that entry has a value. If it has none, the property falls back to device
    /// parameters (C43293opt, C43295opt, mansfwver and others), to the hardware generation, or to a
    /// fixed default. The absent-option default is not the same for every flag: most boolean flags
    /// read false when absent, but the CANopen and EtherCAT protocol flags and
    /// IsAnalogInput1LimitCurrentToLessThan10mA read true.
    /// </summary>
    public class DeviceConfiguration : NotifyPropertyChangedItem, IDeviceConfiguration
    {
        #region Fields

        /// <summary>
        /// These fallbacks are constants because the matching properties either have no setter or
        /// their setter always writes the option entry. The fallbacks below are mutable: an Exists
        /// setter updates them when neither the option entry nor the device parameter is available.
        /// </summary>
        private const bool analogInput2ExistsFallback = true;
        private const bool analogInput3ExistsFallback = true;
        private const bool analogInput4ExistsFallback = true;
        private const bool digitalOutput2ExistsFallback = false;
        private const bool digitalOutput2MonitoringExistsFallback = false;
        private const bool digitalInputExistsFallback = true;

        /// <summary>
        /// Entry arguments are the options type, the group number, the first and last bit of the
        /// field (both inclusive; a boolean uses one bit, as in 13, 0, 0), and the properties of
        /// this class that derive from the field. Bits 0..2 give three bits, so codes 0..7, which
        /// covers HardwareOptionAnalogInput0Type up to Diff_All = 7.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput0Type> _analogInput0TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput0Type>(OptionsType.ValveOptions, 1, 0, 2, new string[] { "AnalogInput0Type", "AnalogInput0Exists" });
        /// <summary>
        /// Starts true, so a device that has neither group 1 nor C43293opt reports analog input 0
        /// as present. It stays that way until the AnalogInput0Exists setter stores false here,
        /// which happens only on that no-entry, no-parameter path.
        /// </summary>
        private bool analogInput0ExistsFallback = true;
        /// <summary>
        /// Group 3 bit 2. Only AnalogOutput1SupportedTypes reads it, where it widens the list for
        /// Current_4_20mA. An absent bit reads false, the same as a clear one.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isAnalogIO_1_PreparedForAVConversionViaResistor = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 3, 2, 2, new string[] { "IsAnalogIO_1_PreparedForAVConversionViaResistor" });
        /// <summary>
        /// Group 4 bits 0..1 hold codes 0..3. IsInternalLVDTExisting is listed because its getter
        /// compares this code. Group0x04Type1 names only 0..2, so a stored 3 reads back as an
        /// unnamed enum value.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x04Type1> _group0x04Option1 = new EnumOptionsConfigurationEntry<Group0x04Type1>(OptionsType.ValveOptions, 4, 0, 1, new string[] { "Group0x04Option1", "IsInternalLVDTExisting" });
        /// <summary>
        /// Group 4 bits 2..3. No entry in this class claims bits 4..6 of group 4.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x04Type2> _group0x04Option2 = new EnumOptionsConfigurationEntry<Group0x04Type2>(OptionsType.ValveOptions, 4, 2, 3, new string[] { "Group0x04Option2" });
        /// <summary>
        /// Group 4 bits 7..8, a two-bit field. Group0x04LVDT1FreqType names codes 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x04LVDT1FreqType> _group0x04LVDT1Freq = new EnumOptionsConfigurationEntry<Group0x04LVDT1FreqType>(OptionsType.ValveOptions, 4, 7, 8, new string[] { "Group0x04LVDT1Freq" });
        /// <summary>
        /// Group 5 bit 0. The radial piston pump and dual-stage fallbacks in IsExternalLVDTExisting
        /// apply only while this bit is absent; a stored false wins over them.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isExternalLVDTExistingOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 5, 0, 0, new string[] { "IsExternalLVDTExisting" });
        /// <summary>
        /// Group 5 bits 4..5 hold the second LVDT frequency, using the same three codes as the
        /// first frequency in group 4.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x05LVDT2FreqType> _group0x05LVDT2Freq = new EnumOptionsConfigurationEntry<Group0x05LVDT2FreqType>(OptionsType.ValveOptions, 5, 4, 5, new string[] { "Group0x05LVDT2Freq" });
        /// <summary>
        /// Group 5 bits 6..7. Codes 2 and 3 have no name in Group0x05_1_Option1Type.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x05_1_Option1Type> _group0x05_1_Option1 = new EnumOptionsConfigurationEntry<Group0x05_1_Option1Type>(OptionsType.ValveOptions, 5, 6, 7, new string[] { "Group0x05_1_Option1" });
        /// <summary>
        /// Group 6 bits 0..2 allow codes 0..7. Group0x06Type1 names 0..6, so only code 7 is
        /// unnamed.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x06Type1> _group0x06Option1 = new EnumOptionsConfigurationEntry<Group0x06Type1>(OptionsType.ValveOptions, 6, 0, 2, new string[] { "Group0x06Option1" });
        /// <summary>
        /// Group 6 bits 3..4 hold the power stage enable code that LogicActPwmPath exposes.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x06PowerStageEnableType> _logicActPwmPath = new EnumOptionsConfigurationEntry<Group0x06PowerStageEnableType>(OptionsType.ValveOptions, 6, 3, 4, new string[] { "LogicActPwmPath" });
        /// <summary>
        /// Group 7 bit 0. Monitorfunktion reads this bit first and uses the mutable fallback below
        /// only while the bit is absent.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _monitorfunktionOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 7, 0, 0, new string[] { "Monitorfunktion" });
        /// <summary>
        /// Starts false. Only the Monitorfunktion setter changes it, and only when the entry still
        /// has no value after SetValue.
        /// </summary>
        private bool monitorfunktionFallback = false;
        /// <summary>
        /// Group 8 bits 0..1. Code 3 is unnamed in Group0x08Type1.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x08Type1> _group0x08Option1 = new EnumOptionsConfigurationEntry<Group0x08Type1>(OptionsType.ValveOptions, 8, 0, 1, new string[] { "Group0x08Option1" });
        /// <summary>
        /// Group 9 bits 6..7. No entry in this class claims bits 0..5 of group 9.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x09Sub1Type1> _group0x09Sub1Option1 = new EnumOptionsConfigurationEntry<Group0x09Sub1Type1>(OptionsType.ValveOptions, 9, 6, 7, new string[] { "Group0x09Sub1Option1" });
        /// <summary>
        /// Group 11 bits 0..2 hold the enable 1 source. EnableSignalConfigured is listed because
        /// its getter compares this code on Nvce, X15 and Dcv4.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0BType1> _group0x0BOption1 = new EnumOptionsConfigurationEntry<Group0x0BType1>(OptionsType.ValveOptions, 11, 0, 2, new string[] { "Group0x0BOption1", "EnableSignalConfigured" });
        /// <summary>
        /// Group 11 bits 3..4. No entry claims bit 5 of group 11.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0BType2> _group0x0BOption2 = new EnumOptionsConfigurationEntry<Group0x0BType2>(OptionsType.ValveOptions, 11, 3, 4, new string[] { "Group0x0BOption2" });
        /// <summary>
        /// Group 11 bits 6..7. Group0x0BType3 names only codes 0 and 1.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0BType3> _group0x0BOption3 = new EnumOptionsConfigurationEntry<Group0x0BType3>(OptionsType.ValveOptions, 11, 6, 7, new string[] { "Group0x0BOption3" });
        /// <summary>
        /// Group 12 mirrors group 11 for enable 2, with the source in bits 0..2. Three bits are
        /// needed here because Ena2GekoppeltAnEnable1 is code 4.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0CType1> _group0x0COption1 = new EnumOptionsConfigurationEntry<Group0x0CType1>(OptionsType.ValveOptions, 12, 0, 2, new string[] { "Group0x0COption1" });
        /// <summary>
        /// Group 12 bits 3..4. Group0x0CType2 names all four codes 0..3 of this field.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0CType2> _group0x0COption2 = new EnumOptionsConfigurationEntry<Group0x0CType2>(OptionsType.ValveOptions, 12, 3, 4, new string[] { "Group0x0COption2" });
        /// <summary>
        /// Group 12 bits 6..7. Group0x0CType3 adds NotAvailable = 2, which has no counterpart in
        /// the group 11 enum.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0CType3> _group0x0COption3 = new EnumOptionsConfigurationEntry<Group0x0CType3>(OptionsType.ValveOptions, 12, 6, 7, new string[] { "Group0x0COption3" });
        /// <summary>
        /// Group 14 bits 0..2. HardwareOptionAnalogInput1Type leaves codes 4, 5 and 7 unnamed, and
        /// AnalogInput1SupportedTypes sends such codes to its thirteen-entry default list.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput1Type> _analogInput1TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput1Type>(OptionsType.ValveOptions, 14, 0, 2, new string[] { "AnalogInput1Type", "AnalogInput1Exists" });
        /// <summary>
        /// Mutable like the input 0 fallback and starts true. Only the AnalogInput1Exists setter
        /// changes it, and only when neither the entry nor C43293opt is present.
        /// </summary>
        private bool analogInput1ExistsFallback = true;
        /// <summary>
        /// Group 14 bit 3 lies next to the input 1 type field in bits 0..2 of the same group.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isAnalogInput1LimitCurrentToLessThan10mA = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 14, 3, 3, new string[] { "IsAnalogInput1LimitCurrentToLessThan10mA" });
        /// <summary>
        /// Groups 16, 17 and 18 hold the types of inputs 2, 3 and 4, each in bits 0..2. Their
        /// Exists properties have no setter, so their fallbacks are the constants declared above
        /// rather than mutable fields.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput2Type> _analogInput2TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput2Type>(OptionsType.ValveOptions, 16, 0, 2, new string[] { "AnalogInput2Type", "AnalogInput2Exists" });
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput3Type> _analogInput3TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput3Type>(OptionsType.ValveOptions, 17, 0, 2, new string[] { "AnalogInput3Type", "AnalogInput3Exists" });
        /// <summary>
        /// Input 4 uses the same three-bit width but its own numbering: PreFilter is 3 and
        /// SpecialAssembly is 4.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput4Type> _analogInput4TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput4Type>(OptionsType.ValveOptions, 18, 0, 2, new string[] { "AnalogInput4Type", "AnalogInput4Exists" });
        /// <summary>
        /// Group 2 bits 0..2 hold the analog output 0 type; output 1 follows in group 15.
        /// AnalogOutput0Exists derives from this code and is listed with it.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput0Type> _analogOutput0TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput0Type>(OptionsType.ValveOptions, 2, 0, 2, new string[] { "AnalogOutput0Type", "AnalogOutput0Exists" });
        /// <summary>
        /// Mutable fallback for AnalogOutput0Exists. It starts true and changes only on the
        /// no-entry, no-parameter path of its setter.
        /// </summary>
        private bool analogOutput0ExistsFallback = true;
        /// <summary>
        /// Group 15 bits 0..2 hold the analog output 1 type, with the same codes as output 0 except
        /// Voltage_2_10V.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput1Type> _analogOutput1TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput1Type>(OptionsType.ValveOptions, 15, 0, 2, new string[] { "AnalogOutput1Type", "AnalogOutput1Exists" });
        private bool analogOutput1ExistsFallback = true;
        /// <summary>
        /// Group 13 bits 0, 1 and 2 hold the three digital output flags. When a bit is absent, its
        /// getter falls back to bit 9, 10 or 11 of C43293opt.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _digitalOutput0ExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 13, 0, 0, new string[] { "DigitalOutput0Exists" });
        /// <summary>
        /// Starts true, like the output 1 fallback below.
        /// </summary>
        private bool digitalOutput0ExistsFallback = true;
        private readonly BooleanOptionsConfigurationEntry _digitalOutput1ExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 13, 1, 1, new string[] { "DigitalOutput1Exists" });
        private bool digitalOutput1ExistsFallback = true;
        private readonly BooleanOptionsConfigurationEntry _digitalOutput2PreparedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 13, 2, 2, new string[] { "DigitalOutput2Prepared" });
        /// <summary>
        /// Starts false, unlike the two output fallbacks above. DigitalOutput2Prepared therefore
        /// reads false on a device that has neither group 13 bit 2 nor C43293opt.
        /// </summary>
        private bool digitalOutput2PreparedFallback = false;

        /// <summary>
        /// Group 20 bits 0..1 and bits 4..5. Both enums name codes 0..2, and absent fields read
        /// NotAvailable, which is code 0.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x14Type1> _group0x14Option1 = new EnumOptionsConfigurationEntry<Group0x14Type1>(OptionsType.ValveOptions, 20, 0, 1, new string[] { "Group0x14Option1" });
        private readonly EnumOptionsConfigurationEntry<Group0x14Type2> _group0x14Option2 = new EnumOptionsConfigurationEntry<Group0x14Type2>(OptionsType.ValveOptions, 20, 4, 5, new string[] { "Group0x14Option2" });
        /// <summary>
        /// Group 21 bits 0 and 1. These properties have no parameter path and fall back to the
        /// constant false values above.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _digitalOutput2ExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 21, 0, 0, new string[] { "DigitalOutput2Exists" });
        private readonly BooleanOptionsConfigurationEntry _digitalOutput2MonitoringExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 21, 1, 1, new string[] { "DigitalOutput2MonitoringExists" });
        /// <summary>
        /// Group 22 bit 0. Its getter falls back to bit 6 of C43293opt and then to the fallback
        /// below, which starts true.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _internalPressureSensorConfiguredOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 22, 0, 0, new string[] { "InternalPressureSensorConfigured" });
        private bool internalPressureSensorConfiguredFallback = true;
        /// <summary>
        /// Group 23 bits 0..2. The three IsPressureSensor flags are listed because each of their
        /// getters derives from this one code.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<PressureSensorsConfigurationType> _pressureSensorsConfigurationOptions = new EnumOptionsConfigurationEntry<PressureSensorsConfigurationType>(OptionsType.ValveOptions, 23, 0, 2, new string[] { "PressureSensorsConfiguration", "IsPressureSensorAConfigured", "IsPressureSensorBConfigured", "IsPressureSensorPConfigured" });
        /// <summary>
        /// Group 24 bits 0..1 cover exactly the four HardwareOptionCanServiceInterface codes.
        /// IsCanServiceInterface is listed because it compares this code.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionCanServiceInterface> _canServiceInterfaceTerminatingResistorOptions = new EnumOptionsConfigurationEntry<HardwareOptionCanServiceInterface>(OptionsType.ValveOptions, 24, 0, 1, new string[] { "CanServiceInterfaceTerminatingResistor", "IsCanServiceInterface" });
        /// <summary>
        /// Group 24 bit 2. The property that reads it has no setter.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isCanServiceInterface24VSupplyOutputOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 24, 2, 2, new string[] { "IsCanServiceInterface24VSupplyOutput" });
        /// <summary>
        /// Group 26 bits 0..3 allow codes 0..15, of which FieldBusHardwareType names 0..7.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<FieldBusHardwareType> _fieldbusOptions = new EnumOptionsConfigurationEntry<FieldBusHardwareType>(OptionsType.ValveOptions, 26, 0, 3, new string[] { "FieldBusHardware" });
        /// <summary>
        /// The second fieldbus hardware field uses bits 6..9 of the same group 26 word as
        /// FieldBusHardware (bits 0..3). Both decode to FieldBusHardwareType.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<FieldBusHardwareType> _fieldbus2Options = new EnumOptionsConfigurationEntry<FieldBusHardwareType>(OptionsType.ValveOptions, 26, 6, 9, new string[] { "FieldBusHardware2" });
        /// <summary>
        /// Group 27 bits 0..2. The two Ethernet memory flags use bits 3 and 4 of the same group.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<MemoryType> _memory = new EnumOptionsConfigurationEntry<MemoryType>(OptionsType.ValveOptions, 27, 0, 2, new string[] { "Memory" });
        private readonly BooleanOptionsConfigurationEntry _isMemory_EthernetExtSdramAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 27, 3, 3, new string[] { "IsMemory_EthernetExtSdramAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isMemory_EthernetExtFlashAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 27, 4, 4, new string[] { "IsMemory_EthernetExtFlashAvailable" });
        /// <summary>
        /// Group 28 bit 0. The property reads false when the bit is absent.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isSecurityChipAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 28, 0, 0, new string[] { "IsSecurityChipAvailable" });
        /// <summary>
        /// Group 29 holds twelve one-bit availability flags in bits 0..11, declared here in bit
        /// order. Each matching property reads false when its bit is absent.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isJtagConnectorAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 0, 0, new string[] { "IsJtagConnectorAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isLedDebug0DsAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 1, 1, new string[] { "IsLedDebug0DsAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isLedDebug1DsAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 2, 2, new string[] { "IsLedDebug1DsAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isLedDebug2DsAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 3, 3, new string[] { "IsLedDebug2DsAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isQuartzAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 4, 4, new string[] { "IsQuartzAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isModuleStatusLedAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 5, 5, new string[] { "IsModuleStatusLedAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isFieldbusStatusLedCOM0RunCanAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 6, 6, new string[] { "IsFieldbusStatusLedCOM0RunCanAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isFieldbusStatusLedCOM1ErrorAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 7, 7, new string[] { "IsFieldbusStatusLedCOM1ErrorAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isFieldbusStatusLedCh0LinkActivityAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 8, 8, new string[] { "IsFieldbusStatusLedCh0LinkActivityAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isFieldbusStatusLedCh1LinkActivityAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 9, 9, new string[] { "IsFieldbusStatusLedCh1LinkActivityAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isFieldbusControllerDebugUartAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 10, 10, new string[] { "IsFieldbusControllerDebugUartAvailable" });
        private readonly BooleanOptionsConfigurationEntry _isI2CConnectorAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 29, 11, 11, new string[] { "IsI2CConnectorAvailable" });
        /// <summary>
        /// Group 30 bits 0..2. HardwareOptionShutdownType names codes 0..2, and an absent field
        /// reads NotAvailable, which is code 0.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionShutdownType> _shutdownTypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionShutdownType>(OptionsType.ValveOptions, 30, 0, 2, new string[] { "HardwareOptionShutdownType" });

        /// <summary>
        /// Bit 0 of group 128 shares its group with the six-bit product type field and with the
        /// byte-order bit 1. Both entries list the same dependent properties, including
        /// EnableSignalConfigured, because that property derives from the generation.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _productTypeOptionsSubIndex0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 128, 0, 0, new string[] { "ProductType", "HydraulicDeviceHardwareGeneration", "EnableSignalConfigured" });
        /// <summary>
        /// Bits 6..11 of group 128 form a six-bit field with codes 0..63. Code 63 is the all-ones
        /// value, and it matches DiverseSoftwareOptionsDeviceGeneration.NotFound.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<DiverseSoftwareOptionsDeviceGeneration> _productTypeOptions = new EnumOptionsConfigurationEntry<DiverseSoftwareOptionsDeviceGeneration>(OptionsType.ValveOptions, 128, 6, 11, new string[] { "ProductType", "HydraulicDeviceHardwareGeneration", "EnableSignalConfigured" });
        /// <summary>
        /// Group 128 bit 1, a one-bit field that GetByteOrder reads as a ByteOrder value.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<ByteOrder> _getByteOrderOptions = new EnumOptionsConfigurationEntry<ByteOrder>(OptionsType.ValveOptions, 128, 1, 1, new[] { "GetByteOrder" });
        /// <summary>
        /// The four six-bit parts fill bits 0..23 of group 129. VdmaRevision concatenates them in
        /// order Char1..Char4.
        /// </summary>
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar1Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 0, 5, new string[] { "VdmaRevisionChar1", "VdmaRevision" });
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar2Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 6, 11, new string[] { "VdmaRevisionChar2", "VdmaRevision" });
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar3Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 12, 17, new string[] { "VdmaRevisionChar3", "VdmaRevision" });
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar4Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 18, 23, new string[] { "VdmaRevisionChar4", "VdmaRevision" });
        /// <summary>
        /// Group 130 bits 0..6 hold seven CANopen feature flags for interface 0. All but block
        /// transfer read true while absent.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoSegmentedSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 0, 0, new [] { "IsCanOpenSdoSegmentedSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoExpeditedSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 1, 1, new [] { "IsCanOpenSdoExpeditedSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoBlockTransferSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 2, 2, new string[] { "IsCanOpenSdoBlockTransferSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoPdoSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 3, 3, new[] { "IsCanOpenSdoPdoSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenNmtSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 4, 4, new string[] { "IsCanOpenNmtSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenEmergencySupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 5, 5, new string[] { "IsCanOpenEmergencySupported0" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenLssSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 6, 6, new string[] { "IsCanOpenLssSupported0" });

        /// <summary>
        /// Group 131 bits 0..2 hold the transducer interface code. When it is absent,
        /// TransducerInterface decides from the generation and the parameter list.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesTransducerInterface> _transducerInterfaceOptions = new EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesTransducerInterface>(OptionsType.ValveOptions, 131, 0, 2, new string[] { "TransducerInterface" });
        /// <summary>
        /// Group 131 bits 3..5 hold the event handler code. It uses the same absent-value scheme as
        /// the transducer interface, checking for evtena[0] instead.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesEventHandler> _eventHandlerAvailableOptions = new EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesEventHandler>(OptionsType.ValveOptions, 131, 3, 5, new string[] { "EventHandlerAvailable" });
        /// <summary>
        /// Group 131 bits 6..10 hold five conditioning flags. While absent they fall back by
        /// generation: true on Div, Nvce and X15.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionSetpointConditioning_ScalingActiveSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 6, 6, new string[] { "IsSpoolPositionSetpointConditioning_ScalingActiveSupported" });
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionSetpointConditioning_LimitTouchCheckSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 7, 7, new string[] { "IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported" });
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 8, 8, new string[] { "IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported" });
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 9, 9, new string[] { "IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported" });
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionActuatorConditioning_ZeroCorrectionSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 10, 10, new string[] { "IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported" });
        /// <summary>
        /// Group 131 bit 18; no entry claims bits 11..17. Unlike the conditioning flags, it reads
        /// false when absent on any generation.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isInputLimiterAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 18, 18, new string[] { "IsInputLimiterAvailable" });
        /// <summary>
        /// Group 134 bits 0..5 allow codes 0..63, of which FieldbusStack names 0..6. Stack 0 drives
        /// DeviceFieldbus and, together with stack 1, CurrentCanInterface.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<FieldbusStack> _fieldBusStack0 = new EnumOptionsConfigurationEntry<FieldbusStack>(OptionsType.ValveOptions, 134, 0, 5, new string[] { "FieldbusStack", "SoftwareFieldbusStack0" });
        /// <summary>
        /// Group 134 bits 6..11 hold dictionary 0, which DeviceFieldbusOdiProtocol reads first.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<FieldbusObjectDictionary> _fieldBusObjectDictionary0 = new EnumOptionsConfigurationEntry<FieldbusObjectDictionary>(OptionsType.ValveOptions, 134, 6, 11, new string[] { "FieldbusObjectDictionary", "SoftwareFieldbusObjectDictionary0" });
        /// <summary>
        /// Group 135 bits 0..7 hold eight EtherCAT feature flags for interface 0. Each reads true
        /// while its bit is absent.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isEtherCatCoESupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 0, 0, new string[] { "IsEtherCatCoESupported0" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatFoESupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 1, 1, new string[] { "IsEtherCatFoESupported0" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatSoESupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 2, 2, new string[] { "IsEtherCatSoESupported0" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatEmergencySupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 3, 3, new string[] { "IsEtherCatEmergencySupported0" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatDistributedClockSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 4, 4, new string[] { "IsEtherCatDistributedClockSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatSdoInfoSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 5, 5, new string[] { "IsEtherCatSdoInfoSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatFirmwareDownloadSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 6, 6, new string[] { "IsEtherCatFirmwareDownloadSupported0" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatWebInterfaceSupportedOptions0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 135, 7, 7, new string[] { "IsEtherCatWebInterfaceSupported0" });
        /// <summary>
        /// The interface 1 stack and object dictionary share group 138, using the same bit layout
        /// as group 134 for interface 0: stack in bits 0..5, dictionary in bits 6..11.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<FieldbusStack> _fieldBusStack1 = new EnumOptionsConfigurationEntry<FieldbusStack>(OptionsType.ValveOptions, 138, 0, 5, new string[] { "FieldbusStack", "SoftwareFieldbusStack1" });
        private readonly EnumOptionsConfigurationEntry<FieldbusObjectDictionary> _fieldBusObjectDictionary1 = new EnumOptionsConfigurationEntry<FieldbusObjectDictionary>(OptionsType.ValveOptions, 138, 6, 11, new string[] { "FieldbusObjectDictionary", "SoftwareFieldbusObjectDictionary1" });
        /// <summary>
        /// Group 140 bits 0..7 repeat the group 135 EtherCAT layout for interface 1, with the same
        /// absent-means-true getters.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isEtherCatCoESupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 0, 0, new string[] { "IsEtherCatCoESupported1" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatFoESupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 1, 1, new string[] { "IsEtherCatFoESupported1" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatSoESupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 2, 2, new string[] { "IsEtherCatSoESupported1" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatEmergencySupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 3, 3, new string[] { "IsEtherCatEmergencySupported1" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatDistributedClockSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 4, 4, new string[] { "IsEtherCatDistributedClockSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatSdoInfoSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 5, 5, new string[] { "IsEtherCatSdoInfoSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatFirmwareDownloadSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 6, 6, new string[] { "IsEtherCatFirmwareDownloadSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isEtherCatWebInterfaceSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 140, 7, 7, new string[] { "IsEtherCatWebInterfaceSupported1" });
        /// <summary>
        /// These entries sit in group 139 even though they are declared after the group 140
        /// entries. For interface 1, CANopen flags are in 139 and EtherCAT flags in 140. For
        /// interface 0 the order differs: CANopen is in 130 and EtherCAT in 135.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoSegmentedSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 139, 0, 0, new [] { "IsCanOpenSdoSegmentedSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoExpeditedSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 139, 1, 1, new [] { "IsCanOpenSdoExpeditedSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoBlockTransferSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 139, 2, 2, new string[] { "IsCanOpenSdoBlockTransferSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoPdoSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 139, 3, 3, new[] { "IsCanOpenSdoPdoSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenNmtSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 139, 4, 4, new string[] { "IsCanOpenNmtSupported1" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenEmergencySupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 139, 5, 5, new string[] { "IsCanOpenEmergencySupported1" });
        private readonly BooleanOptionsConfigurationEntry _isCanOpenLssSupportedOptions1 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 139, 6, 6, new string[] { "IsCanOpenLssSupported1" });

        /// <summary>
        /// Group 176 bits 18..19 allow codes 0..3, exactly the four HydraulicSymbolSource values.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HydraulicSymbolSource> _symbolSourceOptions = new EnumOptionsConfigurationEntry<HydraulicSymbolSource>(OptionsType.ValveOptions, 176, 18, 19, new string[] { "SymbolSource" });
        /// <summary>
        /// Group 176 holds the symbol number in bits 0..17, giving 18 bits and a range of
        /// 0..262143. The SymbolSource code sits in bits 18..19, with codes 0..3.
        /// </summary>
        private readonly IntegerOptionsConfigurationEntry _symbolSourceNumberOptions = new IntegerOptionsConfigurationEntry(OptionsType.ValveOptions, 176, 0, 17, new string[] { "SymbolSourceNumber" });
        /// <summary>
        /// Group 177 bit 0, a one-bit enum: code 0 is UnipolarActuator and 1 is BipolarActuator.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<MechanicalOptionsActuatorProperties> _actuatorProperties = new EnumOptionsConfigurationEntry<MechanicalOptionsActuatorProperties>(OptionsType.ValveOptions, 177, 0, 0, new string[] { "ActuatorProperties" });
        /// <summary>
        /// The five-bit revision field allows 0..31. Bit 5 of the same group 253 is
        /// IsVlvoptSetFromTeststand.
        /// </summary>
        private readonly IntegerOptionsConfigurationEntry _revisionOfValveOptionWord = new IntegerOptionsConfigurationEntry(OptionsType.ValveOptions, 253, 0, 4, new string[] { "RevisionOfValveOptionWord" });
        /// <summary>
        /// Group 253 bit 5. It reads false when absent.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isVlvoptSetFromTeststand = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 253, 5, 5, new string[] { "IsVlvoptSetFromTeststand" });
        #endregion Fields
        #region - Construction/Destruction 

        /// <summary>
        /// The device shell must already have its DeviceParameterList, because the four parameter
        /// lookups below run only here. A parameter that appears in the list later is never found,
        /// and its handler is never attached.
        /// </summary>
        public DeviceConfiguration(IDeviceShell device)
        {
            // Field initializers have already created every entry before this body runs, so the
            // reflection step reads non-null values. Device must be set first because the lookups
            // at the end go through it.
            Device = device;

            // Links every entry field to this instance via reflection. Only fields whose type has
            // OptionsConfigurationEntry as its direct base type match. A new entry type that
            // derives one level deeper would be skipped, and its DeviceConfiguration would stay
            // unset.
            this.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where(x =>
            x.FieldType.BaseType == typeof(OptionsConfigurationEntry))
            .ToList().ForEach(x => (x.GetValue(this) as OptionsConfigurationEntry).DeviceConfiguration = this);

            // The valve manager must exist before the merged group lists are built. Their Select
            // runs at once through ToList and reads this property for every group.
            ValveOptionsParameterManager = new OptionsParameterManager(OptionsType.ValveOptions, this);

            // The other five managers are built here, before the board and mechanic lists that
            // take them.
            ModelOptionsParameterManager = new OptionsParameterManager(OptionsType.ModelOptions, this);
            MainBoardOptionsParameterManager = new OptionsParameterManager(OptionsType.MainBoardOptions, this);
            DaughterBoardOptionsParameterManager = new OptionsParameterManager(OptionsType.DaughterBoardOptions, this);
            ExtensionBoardOptionsParameterManager = new OptionsParameterManager(OptionsType.ExtensionBoardOptions, this);
            MechanicOptionsParameterManager = new OptionsParameterManager(OptionsType.MechanicOptions, this);



            // Merged valve option groups are split by group number: 1..127 electronic, 176..239
            // mechanical, and 128..175 plus 253 software. The ranges do not overlap, so Find
            // returns the same group whichever list it searches first.
            ElectronicHardwareOptions = Enumerable.Range(1, 127).Select(x => new MergedOptionsGroup(x, this, this.ValveOptionsParameterManager)).ToList();
            // Range(1, 127) yields groups 1..127, and Range(176, 64) yields 176..239.
            MechanicalHardwareOptions = Enumerable.Range(176, 64).Select(x => new MergedOptionsGroup(x, this, this.ValveOptionsParameterManager)).ToList();
            // Range(128, 48) yields 128..175, and adding 253 makes 49 software groups. Groups
            // 240..252, 254 and 255 are in no merged list.
            var softwareIndizes = Enumerable.Range(128, 48).ToList();
            softwareIndizes.Add(253);
            SoftwareOptions = softwareIndizes.Select(x => new MergedOptionsGroup(x, this, this.ValveOptionsParameterManager)).ToList();

            // Board option lists cover groups 1..239. MechanicOptions covers 176..255, because
            // Range(176, 80) ends at 255.
            MainBoardOptions = Enumerable.Range(1, 239).Select(x => new SingleOptionsGroup(x, this, this.MainBoardOptionsParameterManager)).ToList();
            // Each board type gets its own 239 groups bound to its own manager. Group 5 of the
            // main board and group 5 of the daughter board are therefore separate objects.
            DaughterBoardOptions = Enumerable.Range(1, 239).Select(x => new SingleOptionsGroup(x, this, this.DaughterBoardOptionsParameterManager)).ToList();
            ExtensionBoardOptions = Enumerable.Range(1, 239).Select(x => new SingleOptionsGroup(x, this, this.ExtensionBoardOptionsParameterManager)).ToList();
            MechanicOptions = Enumerable.Range(176, 80).Select(x => new SingleOptionsGroup(x, this, this.MechanicOptionsParameterManager)).ToList();

            // C43293opt is optional. When it exists, the Exists getters below read bits from it,
            // so this handler re-raises exactly those properties whenever its value changes. A
            // property that starts reading another bit of this parameter must be added to this
            // list.
            C43293optParameter = Device.DeviceParameterList.Find("C43293opt") as IntegerDeviceParameter;
            // The as cast gives null when the list has no C43293opt and also when the entry found
            // is not an IntegerDeviceParameter. In both cases the Exists getters and setters skip
            // the parameter step.
            if (C43293optParameter != null)
            {
                // This handler is also how the Exists setters that write this parameter get their
                // change notification. Those setters raise nothing themselves on the parameter
                // path.
                C43293optParameter.PropertyChanged += new PropertyChangedEventHandler((s, a) =>
                {
                    // Other notifications from the parameter are ignored, since only a change of
                    // Value can alter the bits that the getters read.
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        // A raise only prompts listeners to read the getter again, and the getter
                        // still answers from the option entry first. A C43293opt change therefore
                        // shows only for flags whose entry is absent.
                        OnPropertyChanged(nameof(AnalogInput0Exists));
                        OnPropertyChanged(nameof(AnalogInput1Exists));
                        OnPropertyChanged(nameof(AnalogOutput0Exists));
                        OnPropertyChanged(nameof(AnalogOutput1Exists));
                        OnPropertyChanged(nameof(DigitalOutput0Exists));
                        OnPropertyChanged(nameof(DigitalOutput1Exists));
                        OnPropertyChanged(nameof(DigitalOutput2Prepared));
                        OnPropertyChanged(nameof(InternalPressureSensorConfigured));
                    }
                });
            }

            // C43295opt supplies bits 3..5 for analog inputs 2..4 and bits 7 and 8 for
            // DigitalInputExists. It is re-raised here for the same reason as C43293opt.
            C43295optParameter = Device.DeviceParameterList.Find("C43295opt") as IntegerDeviceParameter;
            // No setter in this class writes C43295opt. AnalogInput2Exists through
            // AnalogInput4Exists and DigitalInputExists are read-only and change only through this
            // parameter.
            if (C43295optParameter != null)
            {
                C43295optParameter.PropertyChanged += new PropertyChangedEventHandler((s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged(nameof(AnalogInput2Exists));
                        OnPropertyChanged(nameof(AnalogInput3Exists));
                        OnPropertyChanged(nameof(AnalogInput4Exists));
                        OnPropertyChanged(nameof(DigitalInputExists));
                    }
                });
            }

            // actcomitf is exposed through a public property and may be null. Its handler
            // re-raises the seven aggregate CANopen flags, whose getters choose the interface from
            // the two software stacks.
            ActualCommunicationInterfaceDeviceParameter = Device.DeviceParameterList.Find("actcomitf") as IntegerDeviceParameter;
            if (ActualCommunicationInterfaceDeviceParameter != null)
            {
                ActualCommunicationInterfaceDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        OnPropertyChanged(nameof(IsCanOpenSdoSegmentedSupported));
                        OnPropertyChanged(nameof(IsCanOpenSdoExpeditedSupported));
                        OnPropertyChanged(nameof(IsCanOpenSdoBlockTransferSupported));
                        OnPropertyChanged(nameof(IsCanOpenSdoPdoSupported));
                        OnPropertyChanged(nameof(IsCanOpenNmtSupported));
                        OnPropertyChanged(nameof(IsCanOpenEmergencySupported));
                        OnPropertyChanged(nameof(IsCanOpenLssSupported));
                    }
                };
            }

            // DeviceFieldbus falls back to the firmware string when the option words give no
            // fieldbus, so it is re-raised along with FirmwareVersion.
            FirmwareVersionDeviceParameter = Device.DeviceParameterList.Find("mansfwver") as StringDeviceParameter;
            // mansfwver is held as a StringDeviceParameter. FirmwareVersion, and through it the
            // last step of DeviceFieldbus, read its Value.
            if (FirmwareVersionDeviceParameter != null)
            {
                FirmwareVersionDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(StringDeviceParameter.Value))
                    {
                        OnPropertyChanged(nameof(FirmwareVersion));
                        OnPropertyChanged(nameof(DeviceFieldbus));
                    }
                };
            }
        }

        #endregion - Construction/Destruction


        #region - Properties

        /// <summary>
        /// One manager per options type. Each is created in the constructor, and the get-only
        /// properties never replace them.
        /// </summary>
        public OptionsParameterManager ValveOptionsParameterManager { get; }
        public OptionsParameterManager ModelOptionsParameterManager { get; }
        public OptionsParameterManager MainBoardOptionsParameterManager { get; }
        public OptionsParameterManager DaughterBoardOptionsParameterManager { get; }
        public OptionsParameterManager ExtensionBoardOptionsParameterManager { get; }
        public OptionsParameterManager MechanicOptionsParameterManager { get; }
        /// <summary>
        /// Built once in the constructor as lists. The group objects inside stay the same for the
        /// lifetime of this instance.
        /// </summary>
        public IEnumerable<MergedOptionsGroup> ElectronicHardwareOptions { get; }
        public IEnumerable<MergedOptionsGroup> MechanicalHardwareOptions { get; }
        public IEnumerable<MergedOptionsGroup> SoftwareOptions { get; }
        public IEnumerable<SingleOptionsGroup> MainBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> DaughterBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> ExtensionBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> MechanicOptions { get; }

        public IDeviceShell Device { get; }

        /// <summary>
        /// Null when the device has no C43293opt. The Exists getters and setters check for null
        /// before each use.
        /// </summary>
        private IntegerDeviceParameter C43293optParameter { get; set; }
        /// <summary>
        /// Null when the device has no C43295opt. The input 2..4 and digital input getters then use
        /// their constant fallbacks.
        /// </summary>
        private IntegerDeviceParameter C43295optParameter { get; set; }        
        /// <summary>
        /// Null when the device has no actcomitf. The aggregate CANopen flags still work, but no
        /// handler re-raises them.
        /// </summary>
        public IntegerDeviceParameter ActualCommunicationInterfaceDeviceParameter { get; }
        private StringDeviceParameter FirmwareVersionDeviceParameter { get; }
        /// <summary>
        /// Null when the device has no mansfwver parameter.
        /// </summary>
        public string FirmwareVersion => this.FirmwareVersionDeviceParameter?.Value;

        /// <summary>
        /// Interface 0 wins when both stacks are CANopen. None means neither stack is CANopen, and
        /// the aggregate CANopen flags then report interface 0.
        /// </summary>
        private InterfaceNumbers CurrentCanInterface
        {
            // Computed on each read from the two stack entries and never cached, so the next call
            // sees a change to either stack.
            get
            {
                if (this.SoftwareFieldbusStack0 == FieldbusStack.CANopen)
                {
                    return InterfaceNumbers.Itf0;
                }

                if (this.SoftwareFieldbusStack1 == FieldbusStack.CANopen)
                {
                    return InterfaceNumbers.Itf1;
                }

                return InterfaceNumbers.None;
            }
        }

        /// <summary>
        /// Resolution order: software stack 0, then the hardware words, then the firmware string.
        /// Example: stack 0 = None, FieldBusHardware = Can, FieldBusHardware2 = EtherCat gives
        /// EtherCat. With FieldBusHardware2 = None it gives CanOpen instead.
        /// </summary>
        public FieldBusType DeviceFieldbus
        {
            get
            {
                // Example: stack 0 = Profibus returns Profibus at once, without reading the
                // hardware words or stack 1.
                switch (SoftwareFieldbusStack0)
                {
                    case FieldbusStack.None:
                        // Reached only with stack 0 = None, which is also what an absent group 134
                        // gives.
                        switch (FieldBusHardware)
                        {
                            case FieldBusHardwareType.None:
                                break;
                            // With CAN in the first hardware word, the second word decides. A
                            // CAN-only device (second word None or Can) stays CanOpen, and so does
                            // an unlisted code such as MultiEthernet.
                            case FieldBusHardwareType.Can:
                                switch (this.FieldBusHardware2)
                                {
                                    case FieldBusHardwareType.Can:
                                        return FieldBusType.CanOpen;
                                    case FieldBusHardwareType.Profibus:
                                        return FieldBusType.Profibus;
                                    case FieldBusHardwareType.EtherCat:
                                        return FieldBusType.EtherCat;
                                    case FieldBusHardwareType.Varan:
                                        return FieldBusType.Varan;
                                    case FieldBusHardwareType.Powerlink:
                                        return FieldBusType.Powerlink;
                                    case FieldBusHardwareType.Profinet:
                                        return FieldBusType.Profinet;
                                    case FieldBusHardwareType.None:
                                    default:
                                        return FieldBusType.CanOpen;
                                }

                                break;
                            // Without CAN in the first hardware word, the second word is never
                            // read. FieldBusHardware = EtherCat gives EtherCat whatever
                            // FieldBusHardware2 holds.
                            case FieldBusHardwareType.Profibus:
                                return FieldBusType.Profibus;
                            case FieldBusHardwareType.EtherCat:
                                return FieldBusType.EtherCat;
                            case FieldBusHardwareType.Varan:
                                return FieldBusType.Varan;
                            case FieldBusHardwareType.Powerlink:
                                return FieldBusType.Powerlink;
                            case FieldBusHardwareType.Profinet:
                                return FieldBusType.Profinet;
                        }
                        break;
                    // With CANopen as stack 0, a non-CANopen stack 1 is reported as the device
                    // fieldbus. Stack 1 = None keeps CanOpen.
                    case FieldbusStack.CANopen:
                        switch (this.SoftwareFieldbusStack1)
                        {
                            case FieldbusStack.None:
                            case FieldbusStack.CANopen:
                                return FieldBusType.CanOpen;
                            case FieldbusStack.EtherCAT:
                                return FieldBusType.EtherCat;
                            case FieldbusStack.Powerlink:
                                return FieldBusType.Powerlink;
                            case FieldbusStack.Profibus:
                                return FieldBusType.Profibus;
                            case FieldbusStack.Profinet:
                                return FieldBusType.Profinet;
                            case FieldbusStack.Varan:
                                return FieldBusType.Varan;
                                // Unnamed stack 1 codes 7..63 also keep CanOpen.
                                default:
                                    return FieldBusType.CanOpen;
                        }
                        break;
                    // With stack 0 set to any non-CANopen stack, stack 1 is never read. An unnamed
                    // stack 0 code matches no case and goes on to the firmware string.
                    case FieldbusStack.EtherCAT:
                        return FieldBusType.EtherCat;
                    case FieldbusStack.Powerlink:
                        return FieldBusType.Powerlink;
                    case FieldbusStack.Profibus:
                        return FieldBusType.Profibus;
                    case FieldbusStack.Profinet:
                        return FieldBusType.Profinet;
                    case FieldbusStack.Varan:
                        return FieldBusType.Varan;
                }

                // Reached when stack 0 is None and the first hardware word is None, MultiEthernet
                // or an unlisted code. FirmwareVersion may be null here.
                return FirmwareVersionProvider.GetFieldBusType(this.FirmwareVersion);
            }
        }

        /// <summary>
        /// Dictionary 0 = CANopenOdi defers to dictionary 1. Dictionary 0 = None derives the
        /// dictionary from DeviceFieldbus: Varan maps to SercosOdi, Profibus and Profinet to their
        /// own dictionaries, and CanOpen, EtherCat, Powerlink and Unknown to CanOpenOdi.
        /// </summary>
        public FieldbusOdiProtocolType DeviceFieldbusOdiProtocol
        {
            get
            {
                // Example: dictionary 0 = CANopenOdi and dictionary 1 = ProfinetOdi give
                // ProfinetOdi. With dictionary 1 = None or CANopenOdi the result is CanOpenOdi.
                switch (SoftwareFieldbusObjectDictionary0)
                {
                    case FieldbusObjectDictionary.CANopenOdi:
                        switch (SoftwareFieldbusObjectDictionary1)
                        {
                            case FieldbusObjectDictionary.ProfibusOdi:
                                return FieldbusOdiProtocolType.ProfibusOdi;
                            case FieldbusObjectDictionary.ProfinetOdi:
                                return FieldbusOdiProtocolType.ProfinetOdi;
                            case FieldbusObjectDictionary.SercosOdi:
                                return FieldbusOdiProtocolType.SercosOdi;
                            case FieldbusObjectDictionary.None:
                            default:
                                return FieldbusOdiProtocolType.CanOpenOdi;
                        }
                        break;
                    // A non-CANopen dictionary 0 decides alone, and dictionary 1 is not read.
                    case FieldbusObjectDictionary.ProfibusOdi:
                        return FieldbusOdiProtocolType.ProfibusOdi;
                    case FieldbusObjectDictionary.ProfinetOdi:
                        return FieldbusOdiProtocolType.ProfinetOdi;
                    case FieldbusObjectDictionary.SercosOdi:
                        return FieldbusOdiProtocolType.SercosOdi;
                    case FieldbusObjectDictionary.None:
                    default:
                        // Example: both dictionaries absent, stack 0 absent and FieldBusHardware =
                        // Varan. DeviceFieldbus gives Varan, which maps to SercosOdi here. Unnamed
                        // dictionary 0 codes 5..63 also take this path.
                        switch (DeviceFieldbus)
                        {
                            case FieldBusType.Profibus:
                                return FieldbusOdiProtocolType.ProfibusOdi;
                            case FieldBusType.Varan:
                                return FieldbusOdiProtocolType.SercosOdi;
                            case FieldBusType.Profinet:
                                return FieldbusOdiProtocolType.ProfinetOdi;
                            case FieldBusType.Unknown:
                            default:
                                return FieldbusOdiProtocolType.CanOpenOdi;
                        }
                        break;
                }

            }
        }

        public HardwareOptionAnalogInput0Type AnalogInput0Type
        {
            // Without the option entry this reports NotExisting, even when AnalogInput0Exists is
            // true through C43293opt. The supported-type list then contains only NotUsed.
            get
            {
                if (this._analogInput0TypeOptions.HasValue)
                {
                    return this._analogInput0TypeOptions.Value;
                }

                return HardwareOptionAnalogInput0Type.NotExisting;
            }

            // Writes the three-bit code directly. Unlike the AnalogInput0Exists setter, it does
            // not touch C43293opt.
            set
            {
                this._analogInput0TypeOptions.SetValue(value);
            }
        }

        public bool AnalogInput0Exists
        {
            // Precedence: option entry, then bit 3 of C43293opt, then the mutable fallback.
            get
            {
                // Example: an entry holding SingleEnded reads true even when C43293opt bit 3 is
                // clear, because the parameter is not consulted once the entry has a value.
                if (this._analogInput0TypeOptions.HasValue)
                {
                    return this._analogInput0TypeOptions.Value != HardwareOptionAnalogInput0Type.NotExisting;
                }
                else if (this.C43293optParameter != null)
                {
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 3);
                }
                else
                {
                    return this.analogInput0ExistsFallback;
                }
            }

            set
            {
                // Setting true always stores Diff_pm10V_inkl10kOhm, replacing any other type
                // already in the option word. Setting false stores NotExisting.
                this._analogInput0TypeOptions.SetValue(value ? HardwareOptionAnalogInput0Type.Diff_pm10V_inkl10kOhm : HardwareOptionAnalogInput0Type.NotExisting);

                // The parameter path follows the entry write, so both are updated when both exist.
                // The fallback field is touched only when the parameter is missing.
                if (this.C43293optParameter != null)
                {
                    // Works on a copy of the parameter value. Only bit 3 is changed, so the other
                    // flags in C43293opt are written back as read. The copy is placed under a
                    // write lock and then written to the device.
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 3, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                }
                else if (!this._analogInput0TypeOptions.HasValue && this.analogInput0ExistsFallback != value)
                {
                    this.analogInput0ExistsFallback = value;
                    this.OnPropertyChanged(nameof(this.AnalogInput0Exists));
                }
            }
        }

        private long[] AnalogInput0SupportedTypes
        {
            get
            {
                // Each call returns a new array of AnalogInputType codes cast to long.
                // SpecialAssembly and any unlisted code fall to the full list.
                switch (this.AnalogInput0Type)
                {                  
                    case HardwareOptionAnalogInput0Type.NotExisting:
                        return new[] { (long)AnalogInputType.NotUsed };
                    // The two ±10 V differential codes, 1 and 4, share this two-entry list.
                    case HardwareOptionAnalogInput0Type.Diff_pm10V_inkl10kOhm:
                    case HardwareOptionAnalogInput0Type.Diff_pm10V:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed, 
                            (long)AnalogInputType.SpoolPositionSetpoint
                        };
                    // A single-ended input offers the single-ended signal set, which has no
                    // SpoolPositionSetpoint.
                    case HardwareOptionAnalogInput0Type.SingleEnded:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp
                        };
                    case HardwareOptionAnalogInput0Type.Diff_pm10mA:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.PowerLimitation,
                        };
                    case HardwareOptionAnalogInput0Type.Diff_4_20mA:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        };
                    // Diff_All offers the seven differential signals. The default list adds the
                    // six single-ended signals, thirteen entries in all.
                    case HardwareOptionAnalogInput0Type.Diff_All:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        }; 
                    default:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp,
                        };
                }
            }
        }

        public bool IsAnalogIO_1_PreparedForAVConversionViaResistor
        {
            get
            {
                // False when group 3 bit 2 is absent and also when it is clear.
                return this._isAnalogIO_1_PreparedForAVConversionViaResistor.HasValue && this._isAnalogIO_1_PreparedForAVConversionViaResistor.Value;
            }

            set
            {
                this._isAnalogIO_1_PreparedForAVConversionViaResistor.SetValue(value);
            }
        }

        public bool IsInternalLVDTExisting
        {
            get
            {
                // With the option present, only the two "existing" codes count. NotExisting, and
                // codes 3 and up that the two-bit field can hold, report false.
                if (this._group0x04Option1.HasValue)
                {
                    return this.Group0x04Option1 == Group0x04Type1.InternalUseNoProtection || this.Group0x04Option1 == Group0x04Type1.InternalOrExternalUseWithProtection;
                }

                // Fallback uses the generation of the device model, not
                // HydraulicDeviceHardwareGeneration from the option words. Any model of these
                // three kinds with a known generation reports an internal LVDT.
                switch (this.Device.DeviceModel as IRadialPistonPumpDeviceModel)
                {
                    // A null model, or a model of another kind, makes the as cast yield null. No
                    // type pattern matches null, so control moves on to the next switch.
                    case IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel:
                        switch (radialPistonPumpDeviceModel.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return true;
                        }
                        break;
                }

                switch (this.Device.DeviceModel as IDigitalControlValveDeviceModel)
                {
                    case IDigitalControlValveDeviceModel digitalControlValveDeviceModel:
                        switch (digitalControlValveDeviceModel.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return true;
                        }
                        break;
                }

                switch (this.Device.DeviceModel as IAxisControlValveDeviceModel)
                {
                    case IAxisControlValveDeviceModel axisControlValveDeviceModel:
                        switch (axisControlValveDeviceModel.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return true;
                        }
                        break;
                }

                // Reached for any other model, or for a model of these three kinds whose
                // generation is None.
                return false;
            }
        }

        /// <summary>
        /// Shares its entry with IsInternalLVDTExisting. When the entry is absent, this getter
        /// reports NotExisting while IsInternalLVDTExisting falls back to the device model, so the
        /// two can disagree.
        /// </summary>
        public Group0x04Type1 Group0x04Option1
        {
            get
            {
                if (this._group0x04Option1.HasValue)
                {
                    return this._group0x04Option1.Value;
                }

                return Group0x04Type1.NotExisting;
            }

            set
            {
                this._group0x04Option1.SetValue(value);
            }
        }

        public Group0x04Type2 Group0x04Option2
        {
            get
            {
                if (this._group0x04Option2.HasValue)
                {
                    return this._group0x04Option2.Value;
                }

                // The default is code 0, so an absent field reads the same as a stored zero.
                return Group0x04Type2.PosSekundaerverstaerkungNiedrig;
            }

            set
            {
                this._group0x04Option2.SetValue(value);
            }
        }

        public Group0x04LVDT1FreqType Group0x04LVDT1Freq
        {
            get
            {
                if (this._group0x04LVDT1Freq.HasValue)
                {
                    return this._group0x04LVDT1Freq.Value;
                }

                // LVDT1Freq5kHz is code 0, so callers cannot tell an absent field from a stored
                // zero.
                return Group0x04LVDT1FreqType.LVDT1Freq5kHz;
            }

            set
            {
                this._group0x04LVDT1Freq.SetValue(value);
            }
        }

        public bool IsExternalLVDTExisting
        {
            get
            {
                if (this._isExternalLVDTExistingOptions.HasValue)
                {
                    return this._isExternalLVDTExistingOptions.Value;
                }

                // A radial piston pump with a known generation always reports an external LVDT.
                // The two valve models report one only for a dual-stage valve.
                switch (this.Device.DeviceModel as IRadialPistonPumpDeviceModel)
                {
                    case IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel:
                        switch (radialPistonPumpDeviceModel.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return true;
                        }
                        break;
                }

                switch (this.Device.DeviceModel as IDigitalControlValveDeviceModel)
                {
                    case IDigitalControlValveDeviceModel digitalControlValveDeviceModel:
                        switch (digitalControlValveDeviceModel.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                // Example: a Div digital control valve reports an external LVDT
                                // only when its StageType is DualStage.
                                return digitalControlValveDeviceModel.StageType == StageType.DualStage;
                        }
                        break;
                }

                switch (this.Device.DeviceModel as IAxisControlValveDeviceModel)
                {
                    case IAxisControlValveDeviceModel axisControlValveDeviceModel:
                        switch (axisControlValveDeviceModel.HardwareGeneration)
                        {
                            case HydraulicDeviceHardwareGeneration.Nvce:
                            case HydraulicDeviceHardwareGeneration.Div:
                            case HydraulicDeviceHardwareGeneration.X15:
                            case HydraulicDeviceHardwareGeneration.Dcv4:
                                return axisControlValveDeviceModel.StageType == StageType.DualStage;
                        }
                        break;
                }

                return false;

            }
        }

        public Group0x05LVDT2FreqType Group0x05LVDT2Freq
        {
            get
            {
                if (this._group0x05LVDT2Freq.HasValue)
                {
                    return this._group0x05LVDT2Freq.Value;
                }

                // LVDT2Freq5kHz is code 0, matching the first LVDT's default.
                return Group0x05LVDT2FreqType.LVDT2Freq5kHz;
            }

            set
            {
                this._group0x05LVDT2Freq.SetValue(value);
            }
        }

        public Group0x05_1_Option1Type Group0x05_1_Option1
        {
            get
            {
                if (this._group0x05_1_Option1.HasValue)
                {
                    return this._group0x05_1_Option1.Value;
                }

                // The default is code 0 of the two-bit field.
                return Group0x05_1_Option1Type.AbtastwerteViaFirmware;
            }

            set
            {
                this._group0x05_1_Option1.SetValue(value);
            }
        }

        public Group0x06Type1 Group0x06Option1
        {
            get
            {
                if (this._group0x06Option1.HasValue)
                {
                    return this._group0x06Option1.Value;
                }

                // Doppelendstufe_5A is code 0, so an absent group 6 reads as a stored zero.
                return Group0x06Type1.Doppelendstufe_5A;
            }

            set
            {
                this._group0x06Option1.SetValue(value);
            }
        }

        public Group0x06PowerStageEnableType LogicActPwmPath
        {
            get
            {
                if (this._logicActPwmPath.HasValue)
                {
                    return this._logicActPwmPath.Value;
                }

                // PowerStageEnableNotAvailable is code 0.
                return Group0x06PowerStageEnableType.PowerStageEnableNotAvailable;
            }

            set
            {
                this._logicActPwmPath.SetValue(value);
            }
        }

        public bool Monitorfunktion
        {
            get
            {
                if (this._monitorfunktionOptions.HasValue)
                {
                    return this._monitorfunktionOptions.Value;
                }

                // Starts false, and only the setter's no-entry path changes it.
                return this.monitorfunktionFallback;
            }

            set
            {
                this._monitorfunktionOptions.SetValue(value);

                // The fallback and its change event apply only when the option entry has no value
                // after SetValue.
                if (!this._monitorfunktionOptions.HasValue && this.monitorfunktionFallback != value)
                {
                    this.monitorfunktionFallback = value;
                    this.OnPropertyChanged(nameof(this.Monitorfunktion));
                }
            }
        }

        public Group0x08Type1 Group0x08Option1
        {
            get
            {
                if (this._group0x08Option1.HasValue)
                {
                    return this._group0x08Option1.Value;
                }

                // WithOTP is code 0.
                return Group0x08Type1.WithOTP;
            }

            set
            {
                this._group0x08Option1.SetValue(value);
            }
        }

        public Group0x09Sub1Type1 Group0x09Sub1Option1
        {
            get
            {
                if (this._group0x09Sub1Option1.HasValue)
                {
                    return this._group0x09Sub1Option1.Value;
                }

                // The default is code 0 of group 9 bits 6..7.
                return Group0x09Sub1Type1.SmpsVersorgtLdoUndCtrl_W701_W703_W705;
            }

            set
            {
                this._group0x09Sub1Option1.SetValue(value);
            }
        }

        public Group0x0BType1 Group0x0BOption1
        {
            get
            {
                if (this._group0x0BOption1.HasValue)
                {
                    return this._group0x0BOption1.Value;
                }

                // NoEnable1Signal is code 0. An absent group 11 therefore makes
                // EnableSignalConfigured false on Nvce, X15 and Dcv4.
                return Group0x0BType1.NoEnable1Signal;
            }

            set
            {
                this._group0x0BOption1.SetValue(value);
            }
        }

        public Group0x0BType2 Group0x0BOption2
        {
            get
            {
                if (this._group0x0BOption2.HasValue)
                {
                    return this._group0x0BOption2.Value;
                }

                // Code 0 is the default here as well.
                return Group0x0BType2.Leistungsendstufe1HW_Freigabe;
            }

            set
            {
                this._group0x0BOption2.SetValue(value);
            }
        }

        public Group0x0BType3 Group0x0BOption3
        {
            get
            {
                if (this._group0x0BOption3.HasValue)
                {
                    return this._group0x0BOption3.Value;
                }

                // Without2cndPath is code 0.
                return Group0x0BType3.Without2cndPath;
            }

            set
            {
                this._group0x0BOption3.SetValue(value);
            }
        }

        public bool EnableSignalConfigured
        {
            // Div decides from the firmware version alone. Nvce, X15 and Dcv4 decide from the
            // group 0x0B enable source. Generation None always gives false.
            get
            {
                // Div never reads group 11. A Div device with NoEnable1Signal can still report
                // true if its firmware passes DeviceSupportsEnableInput.
                if (this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                {
                    return DeviceSupportsEnableInput();
                }

                // Example: Nvce with Ena1VonLeiterplatte reads true here, while
                // IsDigitalInputSignal1Existing reads false for the same code.
                return ((this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce ||
                    this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.X15 ||
                    this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4) &&
                    Group0x0BOption1 != Group0x0BType1.NoEnable1Signal);
            }

            // The value is derived, so assignments are ignored. Changes arrive through
            // Group0x0BOption1 and the product type entries, which both list this property.
            set
            {
                // nothing to do.
            }
        }

        public bool IsDigitalInputSignal1Existing
        {
            get
            {
                // Only an enable signal from the main connector counts. The board and controller
                // sources report false.
                return Group0x0BOption1 == Group0x0BType1.Ena1VomHauptstecker;
            }
        }

        /// <summary>
        /// Treats a missing or unrecognised firmware string as supported. Only old DCV2 and DCV3
        /// firmware is excluded, by its DV number.
        /// </summary>
        private bool DeviceSupportsEnableInput()
        {
            // Starts true, so a version matching neither DCV2 nor DCV3, or a null one, keeps
            // support.
            bool supported = true;

            // Reads mansfwver afresh rather than through FirmwareVersion; both read the same
            // parameter.
            string version = (this.Device.DeviceParameterList.Find("mansfwver") as StringDeviceParameter)?.Value;
            // Example: a DCV2 string whose DV number is 12 gives false, and one with 13 gives
            // true. For DCV3 strings the threshold is 2.
            if (FirmwareVersionProvider.IsDcv2(version))
            {
                if (FirmwareVersionProvider.GetDvNumber(version) < 13) //< S12XX
                {
                    supported = false;
                }
            }
            else if (FirmwareVersionProvider.IsDcv3(version))
            {
                if (FirmwareVersionProvider.GetDvNumber(version) < 2) //< S11XX
                {
                    supported = false;
                }
            }

            return supported;
        }

        public Group0x0CType1 Group0x0COption1
        {
            get
            {
                if (this._group0x0COption1.HasValue)
                {
                    return this._group0x0COption1.Value;
                }

                // NoEnable2Signal is code 0, so an absent group 12 makes
                // IsDigitalInputSignal2Existing false.
                return Group0x0CType1.NoEnable2Signal;
            }

            set
            {
                this._group0x0COption1.SetValue(value);
            }
        }

        public Group0x0CType2 Group0x0COption2
        {
            get
            {
                if (this._group0x0COption2.HasValue)
                {
                    return this._group0x0COption2.Value;
                }

                // Code 0 default, as for group 11.
                return Group0x0CType2.Leistungsendstufe2HW_Freigabe;
            }

            set
            {
                this._group0x0COption2.SetValue(value);
            }
        }

        public Group0x0CType3 Group0x0COption3
        {
            get
            {
                if (this._group0x0COption3.HasValue)
                {
                    return this._group0x0COption3.Value;
                }

                // Code 0 default; NotAvailable is code 2.
                return Group0x0CType3.Without2cndPath;
            }

            set
            {
                this._group0x0COption3.SetValue(value);
            }
        }

        public bool IsDigitalInputSignal2Existing
        {
            get
            {
                // As with signal 1, only the main-connector source counts; Ena2GekoppeltAnEnable1
                // reports false.
                return Group0x0COption1 == Group0x0CType1.Ena2VomHauptstecker;
            }
        }

        public HardwareOptionAnalogInput1Type AnalogInput1Type
        {
            get
            {
                if (this._analogInput1TypeOptions.HasValue)
                {
                    return this._analogInput1TypeOptions.Value;
                }

                return HardwareOptionAnalogInput1Type.NotExisting;
            }

            // Writes the code directly; C43293opt stays unchanged.
            set
            {
                this._analogInput1TypeOptions.SetValue(value);
            }
        }

        public bool AnalogInput1Exists
        {
            get
            {
                // Same precedence as AnalogInput0Exists, with bit 4 of C43293opt in place of bit
                // 3.
                if (this._analogInput1TypeOptions.HasValue)
                {
                    return this._analogInput1TypeOptions.Value != HardwareOptionAnalogInput1Type.NotExisting;
                }
                else if (this.C43293optParameter != null)
                {
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 4);
                }
                else
                {
                    return this.analogInput1ExistsFallback;
                }
            }

            // Same scheme as AnalogInput0Exists, but on bit 4 of C43293opt. Setting true stores
            // Differentiell.
            set
            {
                this._analogInput1TypeOptions.SetValue(value ? HardwareOptionAnalogInput1Type.Differentiell : HardwareOptionAnalogInput1Type.NotExisting);

                if (this.C43293optParameter != null)
                {
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 4, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                }
                else if (!this._analogInput1TypeOptions.HasValue && this.analogInput1ExistsFallback != value)
                {
                    this.analogInput1ExistsFallback = value;
                    this.OnPropertyChanged(nameof(this.AnalogInput1Exists));
                }
            }
        }

        public bool IsAnalogInput1LimitCurrentToLessThan10mA
        {
            get
            {
                // Reads true when the option entry is absent, unlike most boolean flags in this
                // class.
                return (!this._isAnalogInput1LimitCurrentToLessThan10mA.HasValue || this._isAnalogInput1LimitCurrentToLessThan10mA.Value);
            }

            set
            {
                this._isAnalogInput1LimitCurrentToLessThan10mA.SetValue(value);
            }
        }

        private long[] AnalogInput1SupportedTypes
        {
            get
            {
                switch (this.AnalogInput1Type)
                {
                    case HardwareOptionAnalogInput1Type.NotExisting:
                        return new[] { (long)AnalogInputType.NotUsed };
                    // Differentiell offers the same seven entries as Diff_All does on input 0.
                    case HardwareOptionAnalogInput1Type.Differentiell:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        };
                    case HardwareOptionAnalogInput1Type.SingleEnded:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp
                        };
                    // DiffI4_20mA, code 6, matches the Diff_4_20mA list of input 0.
                    case HardwareOptionAnalogInput1Type.DiffI4_20mA:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        };
                    // SpecialAssembly, code 3, and the unnamed codes 4, 5 and 7 all get this
                    // thirteen-entry list.
                    default:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp,
                        };
                    }
            }
        }

        public HardwareOptionAnalogInput2Type AnalogInput2Type
        {
            get
            {
                if (this._analogInput2TypeOptions.HasValue)
                {
                    return this._analogInput2TypeOptions.Value;
                }

                // An absent group 16 reads NotExisting, so the supported list is NotUsed alone.
                // AnalogInput2Exists can still read true from C43295opt or from its constant
                // fallback.
                return HardwareOptionAnalogInput2Type.NotExisting;
            }

            set
            {
                // Writes group 16 only; C43295opt is never written by this class.
                this._analogInput2TypeOptions.SetValue(value);
            }
        }

        public bool AnalogInput2Exists
        {
            // Read-only. Uses bit 3 of C43295opt, not C43293opt; the same bit number means a
            // different input here.
            get
            {
                if (this._analogInput2TypeOptions.HasValue)
                {
                    return this._analogInput2TypeOptions.Value != HardwareOptionAnalogInput2Type.NotExisting;
                }
                else if (this.C43295optParameter != null)
                {
                    return BitOperations.IsBitSet(this.C43295optParameter.Value, 3);
                }
                else
                {
                    // The constant true applies when neither group 16 nor C43295opt is present.
                    return analogInput2ExistsFallback;
                }
            }
        }

        private long[] AnalogInput2SupportedTypes
        {
            get
            {
                switch (this.AnalogInput2Type)
                {
                    case HardwareOptionAnalogInput2Type.NotExisting:
                        return new[] { (long)AnalogInputType.NotUsed };
                    // DiffI4_20mA, code 6, offers the same three entries as on inputs 0 and 1.
                    case HardwareOptionAnalogInput2Type.DiffI4_20mA:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        };
                    case HardwareOptionAnalogInput2Type.Diff_All:
                        return new[]
                        {                            
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        };
                    // SpecialAssembly and AvailableWithSensorModuleInterface share the full list
                    // with the unlisted AvailableWithPressureSensor code.
                    case HardwareOptionAnalogInput2Type.AvailableWithSensorModuleInterface:
                    case HardwareOptionAnalogInput2Type.SpecialAssembly:
                    default:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp,
                        };
                    }
            }
        }

        public HardwareOptionAnalogInput3Type AnalogInput3Type
        {
            get
            {
                if (this._analogInput3TypeOptions.HasValue)
                {
                    return this._analogInput3TypeOptions.Value;
                }

                // As with input 2, an absent type reads NotExisting even where AnalogInput3Exists
                // reads true.
                return HardwareOptionAnalogInput3Type.NotExisting;
            }

            set
            {
                this._analogInput3TypeOptions.SetValue(value);
            }
        }

        public bool AnalogInput3Exists
        {
            get
            {
                if (this._analogInput3TypeOptions.HasValue)
                {
                    return this._analogInput3TypeOptions.Value != HardwareOptionAnalogInput3Type.NotExisting;
                }
                else if (this.C43295optParameter != null)
                {
                    // Input 3 uses bit 4 of C43295opt.
                    return BitOperations.IsBitSet(this.C43295optParameter.Value, 4);
                }
                else
                {
                    return analogInput3ExistsFallback;
                }
            }
        }

        private long[] AnalogInput3SupportedTypes
        {
            get
            {
                switch (this.AnalogInput3Type)
                {
                    case HardwareOptionAnalogInput3Type.NotExisting:
                        return new[] { (long)AnalogInputType.NotUsed };
                    case HardwareOptionAnalogInput3Type.Diff_All:
                        return new[]
                        {                            
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        };
                    // For input 3, AvailableWithPressureSensor is code 1, while input 2 uses code
                    // 2 for that name. Both reach the full list.
                    case HardwareOptionAnalogInput3Type.AvailableWithPressureSensor:
                    case HardwareOptionAnalogInput3Type.AvailableWithSensorModuleInterface:
                    case HardwareOptionAnalogInput3Type.SpecialAssembly:
                    default:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp,
                        };
                }
            }
        }

        public HardwareOptionAnalogInput4Type AnalogInput4Type
        {
            get
            {
                if (this._analogInput4TypeOptions.HasValue)
                {
                    return this._analogInput4TypeOptions.Value;
                }

                return HardwareOptionAnalogInput4Type.NotExisting;
            }

            set
            {
                this._analogInput4TypeOptions.SetValue(value);
            }
        }

        public bool AnalogInput4Exists
        {
            get
            {
                if (this._analogInput4TypeOptions.HasValue)
                {
                    return this._analogInput4TypeOptions.Value != HardwareOptionAnalogInput4Type.NotExisting;
                }
                else if (this.C43295optParameter != null)
                {
                    // Input 4 uses bit 5 of C43295opt.
                    return BitOperations.IsBitSet(this.C43295optParameter.Value, 5);
                }
                else
                {
                    return analogInput4ExistsFallback;
                }
            }
        }

        private long[] AnalogInput4SupportedTypes
        {
            get
            {
                switch (this.AnalogInput4Type)
                {
                    case HardwareOptionAnalogInput4Type.NotExisting:
                        return new[] { (long)AnalogInputType.NotUsed };
                    case HardwareOptionAnalogInput4Type.Diff_All:
                        return new[]
                        {                            
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom
                        };
                    case HardwareOptionAnalogInput4Type.AvailableWithPressureSensor:
                    case HardwareOptionAnalogInput4Type.AvailableWithSensorModuleInterface:
                    // AnalogInput4 numbers its codes differently: PreFilter is 3 and
                    // SpecialAssembly is 4. Both still map to the full list.
                    case HardwareOptionAnalogInput4Type.PreFilter:
                    case HardwareOptionAnalogInput4Type.SpecialAssembly:
                    default:
                        return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp,
                        };
                }
            }
        }

        public HardwareOptionAnalogOutput0Type AnalogOutput0Type
        {
            get
            {
                if (this._analogOutput0TypeOptions.HasValue)
                {
                    return this._analogOutput0TypeOptions.Value;
                }

                return HardwareOptionAnalogOutput0Type.NotExisting;
            }

            set
            {
                this._analogOutput0TypeOptions.SetValue(value);
            }
        }

        public bool AnalogOutput0Exists
        {
            get
            {
                // This class reads bits 3, 4 and 6..11 of C43293opt, and bit 7 belongs to analog
                // output 0.
                if (this._analogOutput0TypeOptions.HasValue)
                {
                    return this._analogOutput0TypeOptions.Value != HardwareOptionAnalogOutput0Type.NotExisting;
                }
                else if (this.C43293optParameter != null)
                {
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 7);
                }
                else
                {
                    return this.analogOutput0ExistsFallback;
                }
            }

            // Setting true stores StandardVoltage. On a generation other than Div or Nvce,
            // AnalogOutput0SupportedTypes then offers four entries without NotUsed.
            set
            {
                this._analogOutput0TypeOptions.SetValue(value ? HardwareOptionAnalogOutput0Type.StandardVoltage : HardwareOptionAnalogOutput0Type.NotExisting);

                if (this.C43293optParameter != null)
                {
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 7, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                }
                else if (!this._analogOutput0TypeOptions.HasValue && this.analogOutput0ExistsFallback != value)
                {
                    this.analogOutput0ExistsFallback = value;
                    this.OnPropertyChanged(nameof(this.AnalogOutput0Exists));
                }
            }
        }

        private long[] AnalogOutput0SupportedTypes
        {
            get
            {
                // On Div and Nvce generations the option word type is ignored, and only NotUsed
                // and SpoolPositionActual are offered.
                if (this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Div ||
                    this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce)
                {
                    return new[]
                    {
                        (long)AnalogOutputType.NotUsed,
                        (long)AnalogOutputType.SpoolPositionActual,
                    };
                }

                // Example: X15 with Current_4_20mA offers NotUsed and SpoolPositionActual.
                // SpecialAssembly, code 4, falls to the default six-entry list.
                switch (this.AnalogOutput0Type)
                {
                    case HardwareOptionAnalogOutput0Type.NotExisting:
                        return new[]
                        {
                            (long)AnalogOutputType.NotUsed,
                            (long)AnalogOutputType.SpoolPositionActual,
                        };
                    // The lists for StandardVoltage, VoltageWithResistance and Voltage_2_10V
                    // contain no NotUsed entry, so callers get no "unused" choice for those types.
                    case HardwareOptionAnalogOutput0Type.StandardVoltage:
                    case HardwareOptionAnalogOutput0Type.VoltageWithResistance:
                        return new[]
                        {
                             (long)AnalogOutputType.UserDefined,
                             (long)AnalogOutputType.SensorModuleGainBzwActualPressure,
                             (long)AnalogOutputType.PowerStageUdc,
                             (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                        };
                    case HardwareOptionAnalogOutput0Type.Current_4_20mA:
                        return new[]
                        {
                             (long)AnalogOutputType.NotUsed,
                             (long)AnalogOutputType.SpoolPositionActual,
                        };
                    case HardwareOptionAnalogOutput0Type.Voltage_2_10V:
                        return new[]
                        {
                             (long)AnalogOutputType.PowerStageUdc,
                             (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                        };
                    // Single_4_20mA_pm10V offers the same six entries as the default list.
                    case HardwareOptionAnalogOutput0Type.Single_4_20mA_pm10V:
                        return new[]
                        {
                            (long)AnalogOutputType.NotUsed,
                            (long)AnalogOutputType.SpoolPositionActual,
                            (long)AnalogOutputType.UserDefined,
                            (long)AnalogOutputType.SensorModuleGainBzwActualPressure,
                            (long)AnalogOutputType.PowerStageUdc,
                            (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                        };
                    default:
                        return new[]
                        {
                             (long)AnalogOutputType.NotUsed,
                             (long)AnalogOutputType.SpoolPositionActual,
                             (long)AnalogOutputType.UserDefined,
                             (long)AnalogOutputType.SensorModuleGainBzwActualPressure,
                             (long)AnalogOutputType.PowerStageUdc,
                             (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                        };
                }
            }
        }

        public HardwareOptionAnalogOutput1Type AnalogOutput1Type
        {
            get
            {
                if (this._analogOutput1TypeOptions.HasValue)
                {
                    return this._analogOutput1TypeOptions.Value;
                }

                return HardwareOptionAnalogOutput1Type.NotExisting;
            }

            set
            {
                this._analogOutput1TypeOptions.SetValue(value);
            }
        }

        public bool AnalogOutput1Exists
        {
            get
            {
                if (this._analogOutput1TypeOptions.HasValue)
                {
                    return this._analogOutput1TypeOptions.Value != HardwareOptionAnalogOutput1Type.NotExisting;
                }
                else if (this.C43293optParameter != null)
                {
                    // Bit 8 of C43293opt belongs to analog output 1.
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 8);
                }
                else
                {
                    return this.analogOutput1ExistsFallback;
                }
            }

            set
            {
                this._analogOutput1TypeOptions.SetValue(value ? HardwareOptionAnalogOutput1Type.StandardVoltage : HardwareOptionAnalogOutput1Type.NotExisting);

                if (this.C43293optParameter != null)
                {
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 8, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                }
                else if (!this._analogOutput1TypeOptions.HasValue && this.analogOutput1ExistsFallback != value)
                {
                    this.analogOutput1ExistsFallback = value;
                    this.OnPropertyChanged(nameof(this.AnalogOutput1Exists));
                }
            }
        }

        private long[] AnalogOutput1SupportedTypes
        {
            get
            {
                // The same Div and Nvce override as for output 0 comes first, so group 3 bit 2 is
                // not read on those generations.
                if (this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Div ||
                    this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce)
                {
                    return new[]
                    {
                        (long)AnalogOutputType.NotUsed,
                        (long)AnalogOutputType.SpoolPositionActual,
                    };
                }

                // HardwareOptionAnalogOutput1Type has no Voltage_2_10V. A stored code 5, like
                // SpecialAssembly (code 4), reaches the default list.
                switch (this.AnalogOutput1Type)
                {
                    case HardwareOptionAnalogOutput1Type.NotExisting:
                        return new[]
                        {
                            (long)AnalogOutputType.NotUsed,
                            (long)AnalogOutputType.SpoolPositionActual,
                        };
                    case HardwareOptionAnalogOutput1Type.StandardVoltage:
                    case HardwareOptionAnalogOutput1Type.VoltageWithResistance:
                        return new[]
                        {
                             (long)AnalogOutputType.UserDefined,
                             (long)AnalogOutputType.SensorModuleGainBzwActualPressure,
                             (long)AnalogOutputType.PowerStageUdc,
                             (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                        };
                    // A 4..20 mA output gains the voltage-derived signals only when group 3 bit 2
                    // marks the channel as prepared for conversion via resistor.
                    case HardwareOptionAnalogOutput1Type.Current_4_20mA:
                        // Example: group 3 bit 2 set gives four entries; clear or absent gives
                        // two.
                        if (this.IsAnalogIO_1_PreparedForAVConversionViaResistor)
                        {
                            return new[]
                            {
                                (long)AnalogOutputType.NotUsed,
                                (long)AnalogOutputType.SpoolPositionActual,
                                (long)AnalogOutputType.PowerStageUdc,
                                (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                            };
                        }
                        else
                        {
                            return new[]
                            {
                                (long)AnalogOutputType.NotUsed,
                                (long)AnalogOutputType.SpoolPositionActual,
                            };
                        }
                    case HardwareOptionAnalogOutput1Type.Single_4_20mA_pm10V:
                        return new[]
                        {
                            (long)AnalogOutputType.NotUsed,
                            (long)AnalogOutputType.SpoolPositionActual,
                            (long)AnalogOutputType.UserDefined,
                            (long)AnalogOutputType.SensorModuleGainBzwActualPressure,
                            (long)AnalogOutputType.PowerStageUdc,
                            (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                        };
                    default:
                        return new[]
                        {
                             (long)AnalogOutputType.NotUsed,
                             (long)AnalogOutputType.SpoolPositionActual,
                             (long)AnalogOutputType.UserDefined,
                             (long)AnalogOutputType.SensorModuleGainBzwActualPressure,
                             (long)AnalogOutputType.PowerStageUdc,
                             (long)AnalogOutputType.PowerStageFlowIgbtTemperature,
                        };
                }
            }
        }

         

        public bool DigitalOutput0Exists
        {
            get
            {
                // Unlike the analog outputs, this option is a plain boolean, so the setter stores
                // the value itself rather than a type code.
                if (this._digitalOutput0ExistsOptions.HasValue)
                {
                    return this._digitalOutput0ExistsOptions.Value;
                }
                else if (this.C43293optParameter != null)
                {
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 9);
                }
                else
                {
                    return this.digitalOutput0ExistsFallback;
                }
            }

            // Same scheme as the analog Exists setters, on bit 9 of C43293opt. Bits 10 and 11
            // serve DigitalOutput1Exists and DigitalOutput2Prepared.
            set
            {
                this._digitalOutput0ExistsOptions.SetValue(value);

                if (this.C43293optParameter != null)
                {
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 9, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                }
                else if (!this._digitalOutput0ExistsOptions.HasValue && this.digitalOutput0ExistsFallback != value)
                {
                    this.digitalOutput0ExistsFallback = value;
                    this.OnPropertyChanged(nameof(this.DigitalOutput0Exists));
                }
            }
        }

        public bool DigitalOutput1Exists
        {
            get
            {
                if (this._digitalOutput1ExistsOptions.HasValue)
                {
                    return this._digitalOutput1ExistsOptions.Value;
                }
                else if (this.C43293optParameter != null)
                {
                    // Bit 10 of C43293opt belongs to digital output 1.
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 10);
                }
                else
                {
                    return this.digitalOutput1ExistsFallback;
                }
            }

            set
            {
                this._digitalOutput1ExistsOptions.SetValue(value);

                if (this.C43293optParameter != null)
                {
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 10, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                }
                else if (!this._digitalOutput1ExistsOptions.HasValue && this.digitalOutput1ExistsFallback != value)
                {
                    this.digitalOutput1ExistsFallback = value;
                    this.OnPropertyChanged(nameof(this.DigitalOutput1Exists));
                }
            }
        }
        public bool DigitalOutput2Prepared
        {
            get
            {
                if (this._digitalOutput2PreparedOptions.HasValue)
                {
                    return this._digitalOutput2PreparedOptions.Value;
                }
                else if (this.C43293optParameter != null)
                {
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 11);
                }
                else
                {
                    // Starts false, unlike the other two digital output fallbacks.
                    return this.digitalOutput2PreparedFallback;
                }
            }

            set
            {
                this._digitalOutput2PreparedOptions.SetValue(value);

                if (this.C43293optParameter != null)
                {
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 11, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                }
                else if (!this._digitalOutput2PreparedOptions.HasValue && this.digitalOutput2PreparedFallback != value)
                {
                    this.digitalOutput2PreparedFallback = value;
                    this.OnPropertyChanged(nameof(this.DigitalOutput2Prepared));
                }
            }
        }

        public Group0x14Type1 Group0x14Option1
        {
            get
            {
                if (this._group0x14Option1.HasValue)
                {
                    return this._group0x14Option1.Value;
                }

                // NotAvailable is code 0 for both group 20 fields.
                return Group0x14Type1.NotAvailable;
            }

            set
            {
                this._group0x14Option1.SetValue(value);
            }
        }

        public Group0x14Type2 Group0x14Option2
        {
            get
            {
                if (this._group0x14Option2.HasValue)
                {
                    return this._group0x14Option2.Value;
                }

                return Group0x14Type2.NotAvailable;
            }

            set
            {
                this._group0x14Option2.SetValue(value);
            }
        }

        public bool DigitalOutput2Exists
        {
            get
            {
                if (this._digitalOutput2ExistsOptions.HasValue)
                {
                    return this._digitalOutput2ExistsOptions.Value;
                }

                // Constant false. The setter writes only the option entry, so this value applies
                // whenever the entry stays absent.
                return digitalOutput2ExistsFallback;
            }

            // No device parameter backs this flag, so the setter raises the change itself every
            // time, even when the value is unchanged.
            set
            {
                this._digitalOutput2ExistsOptions.SetValue(value);
                this.OnPropertyChanged(nameof(this.DigitalOutput2Exists));
            }
        }

        public bool DigitalOutput2MonitoringExists
        {
            get
            {
                if (this._digitalOutput2MonitoringExistsOptions.HasValue)
                {
                    return this._digitalOutput2MonitoringExistsOptions.Value;
                }

                return digitalOutput2MonitoringExistsFallback;
            }

            set
            {
                this._digitalOutput2MonitoringExistsOptions.SetValue(value);
                // Raised on every assignment, as DigitalOutput2Exists is.
                this.OnPropertyChanged(nameof(this.DigitalOutput2MonitoringExists));
            }
        }

        public bool InternalPressureSensorConfigured
        {
            get
            {
                if (this._internalPressureSensorConfiguredOptions.HasValue)
                {
                    return this._internalPressureSensorConfiguredOptions.Value;
                }
                else if (this.C43293optParameter != null)
                {
                    // Only the parameter path excludes radial piston pumps. An option entry or the
                    // fallback can still report true for a pump.
                    return BitOperations.IsBitSet(this.C43293optParameter.Value, 6) && !(this.Device.DeviceModel is IRadialPistonPumpDeviceModel);
                }
                else
                {
                    // Starts true, and only the setter's no-parameter path changes it.
                    return this.internalPressureSensorConfiguredFallback;
                }
            }

            set
            {
                this._internalPressureSensorConfiguredOptions.SetValue(value);

                if (this.C43293optParameter != null)
                {
                    var c43293opt = this.C43293optParameter.Value;
                    BitOperations.SetBit(ref c43293opt, 6, value);
                    this.C43293optParameter.SetWriteLock(c43293opt);
                    this.C43293optParameter.DeviceShell.Write(this.C43293optParameter, this.C43293optParameter.ToByteArray(), true, true, true, true, true);
                    // Raised here as well as by the C43293opt handler, so listeners may see this
                    // change twice.
                    this.OnPropertyChanged(nameof(this.InternalPressureSensorConfigured));
                }
                else if (!this._internalPressureSensorConfiguredOptions.HasValue && this.internalPressureSensorConfiguredFallback != value)
                {
                    this.internalPressureSensorConfiguredFallback = value;
                    this.OnPropertyChanged(nameof(this.InternalPressureSensorConfigured));
                }
            }
        }

        public PressureSensorsConfigurationType PressureSensorsConfiguration
        {
            get
            {
                if (this._pressureSensorsConfigurationOptions.HasValue)
                {
                    return this._pressureSensorsConfigurationOptions.Value;
                }

                // None makes all three IsPressureSensor flags false.
                return PressureSensorsConfigurationType.None;
            }

            set
            {
                this._pressureSensorsConfigurationOptions.SetValue(value);
            }
        }

        public bool IsPressureSensorAConfigured
        {
            get
            {
                // Example: NoB gives A and P configured but not B. All gives all three. None, or
                // any code not listed, gives none.
                return (this.PressureSensorsConfiguration == PressureSensorsConfigurationType.All ||
                        this.PressureSensorsConfiguration == PressureSensorsConfigurationType.NoB  ||
                        this.PressureSensorsConfiguration == PressureSensorsConfigurationType.NoP);
            }
        }

        /// <summary>
        /// B counts as configured for All, NoA and NoP. Example: NoB leaves B out.
        /// </summary>
        public bool IsPressureSensorBConfigured
        {
            get
            {
                return (this.PressureSensorsConfiguration == PressureSensorsConfigurationType.All ||
                        this.PressureSensorsConfiguration == PressureSensorsConfigurationType.NoA  ||
                        this.PressureSensorsConfiguration == PressureSensorsConfigurationType.NoP);
            }
        }

        /// <summary>
        /// P counts as configured for All, NoA and NoB. Example: NoP leaves P out.
        /// </summary>
        public bool IsPressureSensorPConfigured
        {
            get
            {
                return (this.PressureSensorsConfiguration == PressureSensorsConfigurationType.All ||
                        this.PressureSensorsConfiguration == PressureSensorsConfigurationType.NoA  ||
                        this.PressureSensorsConfiguration == PressureSensorsConfigurationType.NoB);
            }
        }

        /// <summary>
        /// Null when the option entry is absent. Assigning null stores default, which is code 0,
        /// CanServiceInterfaceNotExisting.
        /// </summary>
        public HardwareOptionCanServiceInterface? CanServiceInterfaceTerminatingResistor
        {
            get
            {
                if (this._canServiceInterfaceTerminatingResistorOptions.HasValue)
                {
                    return this._canServiceInterfaceTerminatingResistorOptions.Value;
                }

                return null;
            }

            set
            {
                this._canServiceInterfaceTerminatingResistorOptions.SetValue(value ?? default);
            }
        }

        public bool IsCanServiceInterface
        {
            get
            {
                // The comparison is lifted over the nullable, so an absent option (null) counts as
                // a CAN service interface.
                return (this.CanServiceInterfaceTerminatingResistor != HardwareOptionCanServiceInterface.CanServiceInterfaceNotExisting);
            }
        }

        /// <summary>
        /// No setter. Reads false when group 24 bit 2 is absent.
        /// </summary>
        public bool IsCanServiceInterface24VSupplyOutput
        {
            get
            {
                return this._isCanServiceInterface24VSupplyOutputOptions.HasValue && this._isCanServiceInterface24VSupplyOutputOptions.Value;
            }
        }

        public FieldBusHardwareType FieldBusHardware
        {
            get
            {
                if (this._fieldbusOptions.HasValue)
                {
                    return this._fieldbusOptions.Value;
                }

                // None is code 0. With stack 0 also None, DeviceFieldbus goes on to the firmware
                // string.
                return FieldBusHardwareType.None;
            }

            set
            {
                this._fieldbusOptions.SetValue(value);
            }
        }

        public FieldBusHardwareType FieldBusHardware2
        {
            get
            {
                if (this._fieldbus2Options.HasValue)
                {
                    return this._fieldbus2Options.Value;
                }

                // None here keeps a CAN-first device at CanOpen in DeviceFieldbus.
                return FieldBusHardwareType.None;
            }

            set
            {
                this._fieldbus2Options.SetValue(value);
            }
        }

        public MemoryType Memory
        {
            get
            {
                if (this._memory.HasValue)
                {
                    return this._memory.Value;
                }

                // An absent memory option reports EEPROM, not code 0.
                return MemoryType.EEPROM;
            }

            set
            {
                this._memory.SetValue(value);
            }
        }

        public bool IsMemory_EthernetExtSdramAvailable
        {
            get
            {
                // Group 27 bit 3. An absent bit reads false, the same as a clear one.
                return this._isMemory_EthernetExtSdramAvailable.HasValue && this._isMemory_EthernetExtSdramAvailable.Value;
            }

            set
            {
                this._isMemory_EthernetExtSdramAvailable.SetValue(value);
            }
        }

        public bool IsMemory_EthernetExtFlashAvailable
        {
            get
            {
                // Group 27 bit 4, with the same absent-means-false rule.
                return this._isMemory_EthernetExtFlashAvailable.HasValue && this._isMemory_EthernetExtFlashAvailable.Value;
            }

            set
            {
                this._isMemory_EthernetExtFlashAvailable.SetValue(value);
            }
        }

        public bool IsSecurityChipAvailable
        {
            get
            {
                // Group 28 bit 0, false when absent.
                return this._isSecurityChipAvailable.HasValue && this._isSecurityChipAvailable.Value;
            }

            set
            {
                this._isSecurityChipAvailable.SetValue(value);
            }
        }

        public bool IsJtagConnectorAvailable
        {
            get
            {
                // Group 29 bit 0. The eleven flags after it use bits 1..11 with the same
                // HasValue-and-Value rule.
                return this._isJtagConnectorAvailable.HasValue && this._isJtagConnectorAvailable.Value;
            }

            set
            {
                this._isJtagConnectorAvailable.SetValue(value);
            }
        }

        public bool IsLedDebug0DsAvailable
        {
            get
            {
                return this._isLedDebug0DsAvailable.HasValue && this._isLedDebug0DsAvailable.Value;
            }

            set
            {
                this._isLedDebug0DsAvailable.SetValue(value);
            }
        }

        public bool IsLedDebug1DsAvailable
        {
            get
            {
                return this._isLedDebug1DsAvailable.HasValue && this._isLedDebug1DsAvailable.Value;
            }

            set
            {
                this._isLedDebug1DsAvailable.SetValue(value);
            }
        }

        public bool IsLedDebug2DsAvailable
        {
            get
            {
                return this._isLedDebug2DsAvailable.HasValue && this._isLedDebug2DsAvailable.Value;
            }

            set
            {
                this._isLedDebug2DsAvailable.SetValue(value);
            }
        }

        public bool IsQuartzAvailable
        {
            get
            {
                // Group 29 bit 4.
                return this._isQuartzAvailable.HasValue && this._isQuartzAvailable.Value;
            }

            set
            {
                this._isQuartzAvailable.SetValue(value);
            }
        }

        public bool IsModuleStatusLedAvailable
        {
            get
            {
                return this._isModuleStatusLedAvailable.HasValue && this._isModuleStatusLedAvailable.Value;
            }

            set
            {
                this._isModuleStatusLedAvailable.SetValue(value);
            }
        }

        public bool IsFieldbusStatusLedCOM0RunCanAvailable
        {
            get
            {
                // Group 29 bit 6, the first of the four fieldbus status LED bits 6..9.
                return this._isFieldbusStatusLedCOM0RunCanAvailable.HasValue && this._isFieldbusStatusLedCOM0RunCanAvailable.Value;
            }

            set
            {
                this._isFieldbusStatusLedCOM0RunCanAvailable.SetValue(value);
            }
        }

        public bool IsFieldbusStatusLedCOM1ErrorAvailable
        {
            get
            {
                return this._isFieldbusStatusLedCOM1ErrorAvailable.HasValue && this._isFieldbusStatusLedCOM1ErrorAvailable.Value;
            }

            set
            {
                this._isFieldbusStatusLedCOM1ErrorAvailable.SetValue(value);
            }
        }

        public bool IsFieldbusStatusLedCh0LinkActivityAvailable
        {
            get
            {
                return this._isFieldbusStatusLedCh0LinkActivityAvailable.HasValue && this._isFieldbusStatusLedCh0LinkActivityAvailable.Value;
            }

            set
            {
                this._isFieldbusStatusLedCh0LinkActivityAvailable.SetValue(value);
            }
        }

        public bool IsFieldbusStatusLedCh1LinkActivityAvailable
        {
            get
            {
                return this._isFieldbusStatusLedCh1LinkActivityAvailable.HasValue && this._isFieldbusStatusLedCh1LinkActivityAvailable.Value;
            }

            set
            {
                this._isFieldbusStatusLedCh1LinkActivityAvailable.SetValue(value);
            }
        }

        public bool IsFieldbusControllerDebugUartAvailable
        {
            get
            {
                // Group 29 bit 10.
                return this._isFieldbusControllerDebugUartAvailable.HasValue && this._isFieldbusControllerDebugUartAvailable.Value;
            }

            set
            {
                this._isFieldbusControllerDebugUartAvailable.SetValue(value);
            }
        }

        public bool IsI2CConnectorAvailable
        {
            get
            {
                // Group 29 bit 11, the highest bit used in that group.
                return this._isI2CConnectorAvailable.HasValue && this._isI2CConnectorAvailable.Value;
            }

            set
            {
                this._isI2CConnectorAvailable.SetValue(value);
            }
        }

        public HardwareOptionShutdownType ShutdownType
        {
            get
            {
                if (this._shutdownTypeOptions.HasValue)
                {
                    return this._shutdownTypeOptions.Value;
                }

                // NotAvailable is code 0.
                return HardwareOptionShutdownType.NotAvailable;
            }

            set
            {
                this._shutdownTypeOptions.SetValue(value);
            }
        }

        // Geräteunterscheidung 
        public DiverseSoftwareOptionsDeviceGeneration ProductType
        {
            get
            {
                // Example: bit 0 present and false gives DCV2 whatever bits 6..11 hold. When bit 0
                // is true or absent, the six-bit field decides: code 1 gives DCV3, while 63 or an
                // absent field leaves NotFound and moves on to the device model.
                DiverseSoftwareOptionsDeviceGeneration productType = DiverseSoftwareOptionsDeviceGeneration.NotFound;
                if (this._productTypeOptionsSubIndex0.HasValue)
                {
                    // A true bit 0 leaves productType at NotFound, so the six-bit field is read
                    // next.
                    productType = (this._productTypeOptionsSubIndex0.Value == false) ? DiverseSoftwareOptionsDeviceGeneration.DCV2 : productType;
                }
                if (productType == DiverseSoftwareOptionsDeviceGeneration.NotFound && this._productTypeOptions.HasValue)
                {
                    productType = this._productTypeOptions.Value;
                }

                // Reached when neither entry decided. A model that is null, not an
                // IHydraulicDeviceModel, or of generation None leaves NotFound.
                if (productType == DiverseSoftwareOptionsDeviceGeneration.NotFound)
                {
                    // Model generations map back in the same pairing
                    // HydraulicDeviceHardwareGeneration uses: Div to DCV2, Nvce to DCV3.
                    switch (this.Device.DeviceModel as IHydraulicDeviceModel)
                    {
                        case IHydraulicDeviceModel hydDevModel:

                            switch (hydDevModel.HardwareGeneration)
                            {
                                case HydraulicDeviceHardwareGeneration.Div:
                                    return DiverseSoftwareOptionsDeviceGeneration.DCV2;
                                case HydraulicDeviceHardwareGeneration.Nvce:
                                    return DiverseSoftwareOptionsDeviceGeneration.DCV3;
                                case HydraulicDeviceHardwareGeneration.X15:
                                    return DiverseSoftwareOptionsDeviceGeneration.X15;
                                case HydraulicDeviceHardwareGeneration.Dcv4:
                                    return DiverseSoftwareOptionsDeviceGeneration.DCV4;
                            }
                            break;
                    }
                }

                return productType;
            }

            // The getter tests bit 0 first, so on a device with bit 0 stored false, writing DCV3
            // here still reads back as DCV2.
            set
            {
                // Writes only the six-bit field in bits 6..11. Bit 0 of group 128 is left as it
                // is.
                this._productTypeOptions.SetValue(value);
            }
        }

        public HydraulicDeviceHardwareGeneration HydraulicDeviceHardwareGeneration
        {
            get
            {
                // DCV2 maps to Div and DCV3 to Nvce. NotFound and any other code give None, and
                // many generation-based fallbacks then report false.
                switch (this.ProductType)
                {
                    case DiverseSoftwareOptionsDeviceGeneration.DCV3:
                        return HydraulicDeviceHardwareGeneration.Nvce;
                    case DiverseSoftwareOptionsDeviceGeneration.X15:
                        return HydraulicDeviceHardwareGeneration.X15;
                    case DiverseSoftwareOptionsDeviceGeneration.DCV4:
                        return HydraulicDeviceHardwareGeneration.Dcv4;
                    case DiverseSoftwareOptionsDeviceGeneration.DCV2:
                        return HydraulicDeviceHardwareGeneration.Div;
                    default:
                        return HydraulicDeviceHardwareGeneration.None;
                }
            }
        }

        public bool IsHydraulicDeviceHardwareGenerationNone
        {
            get
            {
                // Each IsHydraulicDeviceHardwareGeneration property compares the derived
                // generation, so all of them follow ProductType and the model fallback.
                return this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.None;
            }
        }

        public bool IsHydraulicDeviceHardwareGenerationDiv
        {
            get
            {
                return this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Div;
            }
        }

        public bool IsHydraulicDeviceHardwareGenerationNvce
        {
            get
            {
                return this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce;
            }
        }

        public bool IsHydraulicDeviceHardwareGenerationX15
        {
            get
            {
                return this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.X15;
            }
        }

        public bool IsHydraulicDeviceHardwareGenerationDcv4
        {
            get
            {
                return this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4;
            }
        }

        /// <summary>
        /// Reads a one-bit code from group 128 and converts it to ByteOrder.
        /// </summary>
        public ByteOrder GetByteOrder
        {
            get
            {
                if (this._getByteOrderOptions.HasValue)
                {
                    return this._getByteOrderOptions.Value;
                }

                // Big-endian is assumed when group 128 bit 1 is absent.
                return ByteOrder.BigEndian;
            }

            set
            {
                this._getByteOrderOptions.SetValue(value);
            }
        }

        /// <summary>
        /// Private; VdmaRevision is its only reader in this class. Each part is a six-bit field and
        /// reads an empty string when absent.
        /// </summary>
        private string VdmaRevisionChar1
        {
            get
            {
                if (this._vdmaRevisionChar1Options.HasValue)
                {
                    return this._vdmaRevisionChar1Options.Value;
                }

                return "";
            }

            set
            {
                this._vdmaRevisionChar1Options.SetValue(value);
            }
        }

        private string VdmaRevisionChar2
        {
            get
            {
                if (this._vdmaRevisionChar2Options.HasValue)
                {
                    return this._vdmaRevisionChar2Options.Value;
                }

                return "";
            }

            set
            {
                this._vdmaRevisionChar2Options.SetValue(value);
            }
        }

        private string VdmaRevisionChar3
        {
            get
            {
                if (this._vdmaRevisionChar3Options.HasValue)
                {
                    return this._vdmaRevisionChar3Options.Value;
                }

                return "";
            }

            set
            {
                this._vdmaRevisionChar3Options.SetValue(value);
            }
        }

        private string VdmaRevisionChar4
        {
            get
            {
                if (this._vdmaRevisionChar4Options.HasValue)
                {
                    return this._vdmaRevisionChar4Options.Value;
                }

                return "";
            }

            set
            {
                this._vdmaRevisionChar4Options.SetValue(value);
            }
        }

        public string VdmaRevision
        {
            get
            {
                // Absent parts contribute empty strings, so an absent group 129 yields an empty
                // revision, and a partial group yields a shorter one.
                return this.VdmaRevisionChar1 + this.VdmaRevisionChar2 + this.VdmaRevisionChar3 + this.VdmaRevisionChar4;
            }
        }

        public bool IsCanOpenSdoSegmentedSupported0
        {
            get
            {
                // CANopen feature flags read true when their bit is absent, so a device without
                // these option words is assumed to support them.
                return !this._isCanOpenSdoSegmentedSupportedOptions0.HasValue || this._isCanOpenSdoSegmentedSupportedOptions0.Value;
            }

            set
            {
                this._isCanOpenSdoSegmentedSupportedOptions0.SetValue(value);
            }
        }

        public bool IsCanOpenSdoExpeditedSupported0
        {
            get
            {
                // Reads true when absent, like segmented transfer.
                return !this._isCanOpenSdoExpeditedSupportedOptions0.HasValue || this._isCanOpenSdoExpeditedSupportedOptions0.Value;
            }

            set
            {
                this._isCanOpenSdoExpeditedSupportedOptions0.SetValue(value);
            }
        }

        public bool IsCanOpenSdoBlockTransferSupported0
        {
            get
            {
                if (this._isCanOpenSdoBlockTransferSupportedOptions0.HasValue)
                {
                    return this._isCanOpenSdoBlockTransferSupportedOptions0.Value;
                }

                // Unlike the other interface 0 CANopen flags, block transfer defaults to supported
                // only on Div and Nvce. Interface 1 defaults it to true regardless of generation.
                if (this.IsHydraulicDeviceHardwareGenerationDiv || this.IsHydraulicDeviceHardwareGenerationNvce)
                {
                    return true;
                }

                return false;
            }

            set
            {
                this._isCanOpenSdoBlockTransferSupportedOptions0.SetValue(value);
            }
        }

        public bool IsCanOpenSdoPdoSupported0
        {
            get
            {
                // The PDO, NMT, emergency and LSS flags of interface 0 below follow the same
                // absent-means-true rule.
                return !this._isCanOpenSdoPdoSupportedOptions0.HasValue || this._isCanOpenSdoPdoSupportedOptions0.Value;
            }

            set
            {
                this._isCanOpenSdoPdoSupportedOptions0.SetValue(value);
            }
        }

        public bool IsCanOpenNmtSupported0
        {
            get
            {
                return !this._isCanOpenNmtSupportedOptions0.HasValue || this._isCanOpenNmtSupportedOptions0.Value;
            }

            set
            {
                this._isCanOpenNmtSupportedOptions0.SetValue(value);
            }
        }

        public bool IsCanOpenEmergencySupported0
        {
            get
            {
                return !this._isCanOpenEmergencySupportedOptions0.HasValue || this._isCanOpenEmergencySupportedOptions0.Value;
            }

            set
            {
                this._isCanOpenEmergencySupportedOptions0.SetValue(value);
            }
        }

        public bool IsCanOpenLssSupported0
        {
            get
            {
                return !this._isCanOpenLssSupportedOptions0.HasValue || this._isCanOpenLssSupportedOptions0.Value;
            }

            set
            {
                this._isCanOpenLssSupportedOptions0.SetValue(value);
            }
        }

        public bool IsCanOpenSdoSegmentedSupported
        {
            get
            {
                // The default branch is reached only for values outside InterfaceNumbers. It
                // answers true here, but false for block transfer.
                switch (this.CurrentCanInterface)
                {
                    case InterfaceNumbers.None:
                    case InterfaceNumbers.Itf0:
                        return this.IsCanOpenSdoSegmentedSupported0;
                    case InterfaceNumbers.Itf1:
                        return this.IsCanOpenSdoSegmentedSupported1;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Uses the same interface selection. A device with no CANopen stack answers from interface
        /// 0.
        /// </summary>
        public bool IsCanOpenSdoExpeditedSupported
        {
            get
            {
                switch (this.CurrentCanInterface)
                {
                    case InterfaceNumbers.None:
                    case InterfaceNumbers.Itf0:
                        return this.IsCanOpenSdoExpeditedSupported0;
                    case InterfaceNumbers.Itf1:
                        return this.IsCanOpenSdoExpeditedSupported1;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Example: stack 0 = EtherCAT and stack 1 = CANopen select interface 1. Block transfer
        /// then reads group 139 bit 2, and an absent bit defaults to true.
        /// </summary>
        public bool IsCanOpenSdoBlockTransferSupported
        {
            get
            {
                switch (this.CurrentCanInterface)
                {
                    case InterfaceNumbers.None:
                    case InterfaceNumbers.Itf0:
                        return this.IsCanOpenSdoBlockTransferSupported0;
                    case InterfaceNumbers.Itf1:
                        return this.IsCanOpenSdoBlockTransferSupported1;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Same selection as the other aggregate flags; the default branch answers true.
        /// </summary>
        public bool IsCanOpenSdoPdoSupported
        {
            get
            {
                switch (this.CurrentCanInterface)
                {
                    case InterfaceNumbers.None:
                    case InterfaceNumbers.Itf0:
                        return this.IsCanOpenSdoPdoSupported0;
                    case InterfaceNumbers.Itf1:
                        return this.IsCanOpenSdoPdoSupported1;
                    default:
                        return true;
                }
            }
        }

        public bool IsCanOpenNmtSupported
        {
            get
            {
                switch (this.CurrentCanInterface)
                {
                    case InterfaceNumbers.None:
                    case InterfaceNumbers.Itf0:
                        return this.IsCanOpenNmtSupported0;
                    case InterfaceNumbers.Itf1:
                        return this.IsCanOpenNmtSupported1;
                    default:
                        return true;
                }
            }
        }

        public bool IsCanOpenEmergencySupported
        {
            get
            {
                switch (this.CurrentCanInterface)
                {
                    case InterfaceNumbers.None:
                    case InterfaceNumbers.Itf0:
                        return this.IsCanOpenEmergencySupported0;
                    case InterfaceNumbers.Itf1:
                        return this.IsCanOpenEmergencySupported1;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Same selection; interface 1 answers from group 139 bit 6.
        /// </summary>
        public bool IsCanOpenLssSupported
        {
            get
            {
                switch (this.CurrentCanInterface)
                {
                    case InterfaceNumbers.None:
                    case InterfaceNumbers.Itf0:
                        return this.IsCanOpenLssSupported0;
                    case InterfaceNumbers.Itf1:
                        return this.IsCanOpenLssSupported1;
                    default:
                        return true;
                }
            }
        }

        public SoftwareOptionsSoftwareFeaturesTransducerInterface TransducerInterface
        {
            get
            {
                if (this._transducerInterfaceOptions.HasValue)
                {
                    return this._transducerInterfaceOptions.Value;
                }

                // X15 reports no transducer interface without looking at parameters. Other
                // generations report one if the parameter list has both the maximum and the first
                // element of either the vlv or the drv transducer pair.
                if (this.HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.X15)
                {
                    return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceNotAvailable;
                }

                // A model that is null or not an IHydraulicDeviceModel skips both lookups and
                // reports NotAvailable.
                var hydDevModel = this.Device.DeviceModel as IHydraulicDeviceModel;
                if (hydDevModel != null)
                {
                    // Both names of a pair must be present. Example: vlvtrdmax without
                    // vlvtrdstc[0] falls through to the drv pair.
                    var vlvtrdmax = hydDevModel.DeviceShell.DeviceParameterList.Find("vlvtrdmax");
                    var vlvtrdstc = hydDevModel.DeviceShell.DeviceParameterList.Find("vlvtrdstc[0]");
                    if (vlvtrdmax != null && vlvtrdstc != null)
                    {
                        return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceAvailable;
                    }
                    else
                    {
                        var drvtrdmax = hydDevModel.DeviceShell.DeviceParameterList.Find("drvtrdmax");
                        var drvtrdstc = hydDevModel.DeviceShell.DeviceParameterList.Find("drvtrdstc[0]");
                        if (drvtrdmax != null && drvtrdstc != null)
                        {
                            return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceAvailable;
                        }
                    }
                }

                return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceNotAvailable;
            }

            set
            {
                this._transducerInterfaceOptions.SetValue(value);
            }
        }

        public SoftwareOptionsSoftwareFeaturesEventHandler EventHandlerAvailable
        {
            get
            {
                if (this._eventHandlerAvailableOptions.HasValue)
                {
                    return this._eventHandlerAvailableOptions.Value;
                }

                // X15 reports no event handler. Other generations report one only if evtena[0]
                // exists in the model's parameter list.
                if (this.HydraulicDeviceHardwareGeneration.Equals(HydraulicDeviceHardwareGeneration.X15))
                {
                    return SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerNotAvailable;
                }

                // The lookup goes through the model's own DeviceShell rather than Device.
                var hydDevModel = this.Device.DeviceModel as IHydraulicDeviceModel;
                if (hydDevModel != null)
                {
                    var evtena = hydDevModel.DeviceShell.DeviceParameterList.Find("evtena[0]");
                    if (evtena != null)
                    {
                        return SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerAvailable;
                    }
                }

                return SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerNotAvailable;
            }

            set
            {
                this._eventHandlerAvailableOptions.SetValue(value);
            }
        }

        public bool IsSpoolPositionSetpointConditioning_ScalingActiveSupported
        {
            get
            {
                if (this._isSpoolPositionSetpointConditioning_ScalingActiveSupported.HasValue)
                {
                    return this._isSpoolPositionSetpointConditioning_ScalingActiveSupported.Value;
                }

                // Absent option: Div, Nvce and X15 support the feature; Dcv4 and None do not. The
                // four sibling conditioning flags below use the same rule.
                switch (this.HydraulicDeviceHardwareGeneration)
                {
                    case HydraulicDeviceHardwareGeneration.Div:
                    case HydraulicDeviceHardwareGeneration.Nvce:
                    case HydraulicDeviceHardwareGeneration.X15:
                        return true;
                    case HydraulicDeviceHardwareGeneration.Dcv4:
                        break;
                }

                return false;
            }

            set
            {
                this._isSpoolPositionSetpointConditioning_ScalingActiveSupported.SetValue(value);
            }
        }

        public bool IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported
        {
            get
            {
                if (this._isSpoolPositionSetpointConditioning_LimitTouchCheckSupported.HasValue)
                {
                    return this._isSpoolPositionSetpointConditioning_LimitTouchCheckSupported.Value;
                }

                // Same generation fallback as ScalingActiveSupported: true on Div, Nvce and X15.
                switch (this.HydraulicDeviceHardwareGeneration)
                {
                    case HydraulicDeviceHardwareGeneration.Div:
                    case HydraulicDeviceHardwareGeneration.Nvce:
                    case HydraulicDeviceHardwareGeneration.X15:
                        return true;
                    case HydraulicDeviceHardwareGeneration.Dcv4:
                        break;
                }

                return false;
            }

            set
            {
                this._isSpoolPositionSetpointConditioning_LimitTouchCheckSupported.SetValue(value);
            }
        }

        public bool IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported
        {
            get
            {
                if (this._isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported.HasValue)
                {
                    return this._isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported.Value;
                }

                // Same generation fallback; Dcv4 and None read false.
                switch (this.HydraulicDeviceHardwareGeneration)
                {
                    case HydraulicDeviceHardwareGeneration.Div:
                    case HydraulicDeviceHardwareGeneration.Nvce:
                    case HydraulicDeviceHardwareGeneration.X15:
                        return true;
                    case HydraulicDeviceHardwareGeneration.Dcv4:
                        break;
                }

                return false;
            }

            set
            {
                this._isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported.SetValue(value);
            }
        }

        public bool IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported
        {
            get
            {
                if (this._isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported.HasValue)
                {
                    return this._isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported.Value;
                }

                // Same generation fallback as the other conditioning flags.
                switch (this.HydraulicDeviceHardwareGeneration)
                {
                    case HydraulicDeviceHardwareGeneration.Div:
                    case HydraulicDeviceHardwareGeneration.Nvce:
                    case HydraulicDeviceHardwareGeneration.X15:
                        return true;
                    case HydraulicDeviceHardwareGeneration.Dcv4:
                        break;
                }

                return false;
            }

            set
            {
                this._isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported.SetValue(value);
            }
        }

        public bool IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported
        {
            get
            {
                if (this._isSpoolPositionActuatorConditioning_ZeroCorrectionSupported.HasValue)
                {
                    return this._isSpoolPositionActuatorConditioning_ZeroCorrectionSupported.Value;
                }

                // Same generation fallback as the other conditioning flags.
                switch (this.HydraulicDeviceHardwareGeneration)
                {
                    case HydraulicDeviceHardwareGeneration.Div:
                    case HydraulicDeviceHardwareGeneration.Nvce:
                    case HydraulicDeviceHardwareGeneration.X15:
                        return true;
                    case HydraulicDeviceHardwareGeneration.Dcv4:
                        break;
                }

                return false;
            }

            set
            {
                this._isSpoolPositionActuatorConditioning_ZeroCorrectionSupported.SetValue(value);
            }
        }

        public bool IsInputLimiterAvailable
        {
            get
            {
                // Group 131 bit 18, false when absent regardless of generation.
                return this._isInputLimiterAvailable.HasValue && this._isInputLimiterAvailable.Value;
            }

            set
            {
                this._isInputLimiterAvailable.SetValue(value);
            }
        }

        public FieldbusStack SoftwareFieldbusStack0
        {
            get
            {
                // None when absent, which makes DeviceFieldbus fall back to the hardware words and
                // then to the firmware string.
                var value = FieldbusStack.None;
                if (this._fieldBusStack0.HasValue)
                {
                    value = this._fieldBusStack0.Value;
                }

                return value;
            }

            set
            {
                this._fieldBusStack0.SetValue(value);
            }
        }

        public FieldbusObjectDictionary SoftwareFieldbusObjectDictionary0
        {
            get
            {
                // None when absent, which makes DeviceFieldbusOdiProtocol derive the dictionary
                // from DeviceFieldbus.
                var value = FieldbusObjectDictionary.None;
                if (this._fieldBusObjectDictionary0.HasValue)
                {
                    value = this._fieldBusObjectDictionary0.Value;
                }

                return value;
            }

            set
            {
                this._fieldBusObjectDictionary0.SetValue(value);
            }
        }

        public bool IsEtherCatCoESupported0
        {
            get
            {
                // EtherCAT flags read true when their bit is absent, like most CANopen flags.
                return !this._isEtherCatCoESupportedOptions0.HasValue || this._isEtherCatCoESupportedOptions0.Value;
            }

            set
            {
                this._isEtherCatCoESupportedOptions0.SetValue(value);
            }
        }

        public bool IsEtherCatFoESupported0
        {
            get
            {
                return !this._isEtherCatFoESupportedOptions0.HasValue || this._isEtherCatFoESupportedOptions0.Value;
            }

            set
            {
                this._isEtherCatFoESupportedOptions0.SetValue(value);
            }
        }

        public bool IsEtherCatSoESupported0
        {
            get
            {
                return !this._isEtherCatSoESupportedOptions0.HasValue || this._isEtherCatSoESupportedOptions0.Value;
            }

            set
            {
                this._isEtherCatSoESupportedOptions0.SetValue(value);
            }
        }

        public bool IsEtherCatEmergencySupported0
        {
            get
            {
                return !this._isEtherCatEmergencySupportedOptions0.HasValue || this._isEtherCatEmergencySupportedOptions0.Value;
            }

            set
            {
                this._isEtherCatEmergencySupportedOptions0.SetValue(value);
            }
        }

        public bool IsEtherCatDistributedClockSupported0
        {
            get
            {
                // The extra parentheses do not change the result; it is the same absent-means-true
                // rule.
                return !(this._isEtherCatDistributedClockSupportedOptions0.HasValue) || (this._isEtherCatDistributedClockSupportedOptions0.Value);
            }

            set
            {
                this._isEtherCatDistributedClockSupportedOptions0.SetValue(value);
            }
        }

        public bool IsEtherCatSdoInfoSupported0
        {
            get
            {
                return !this._isEtherCatSdoInfoSupportedOptions0.HasValue || this._isEtherCatSdoInfoSupportedOptions0.Value;
            }

            set
            {
                this._isEtherCatSdoInfoSupportedOptions0.SetValue(value);
            }
        }

        public bool IsEtherCatFirmwareDownloadSupported0
        {
            get
            {
                return !this._isEtherCatFirmwareDownloadSupportedOptions0.HasValue || this._isEtherCatFirmwareDownloadSupportedOptions0.Value;
            }

            set
            {
                this._isEtherCatFirmwareDownloadSupportedOptions0.SetValue(value);
            }
        }

        public bool IsEtherCatWebInterfaceSupported0
        {
            get
            {
                return !this._isEtherCatWebInterfaceSupportedOptions0.HasValue || this._isEtherCatWebInterfaceSupportedOptions0.Value;
            }

            set
            {
                this._isEtherCatWebInterfaceSupportedOptions0.SetValue(value);
            }
        }

        public FieldbusStack SoftwareFieldbusStack1
        {
            get
            {
                // None when absent. CurrentCanInterface reads this value, and DeviceFieldbus reads
                // it when stack 0 is CANopen.
                var value = FieldbusStack.None;
                if (this._fieldBusStack1.HasValue)
                {
                    value = this._fieldBusStack1.Value;
                }

                return value;
            }

            set
            {
                this._fieldBusStack1.SetValue(value);
            }
        }

        public FieldbusObjectDictionary SoftwareFieldbusObjectDictionary1
        {
            get
            {
                // Read only when dictionary 0 is CANopenOdi.
                var value = FieldbusObjectDictionary.None;
                if (this._fieldBusObjectDictionary1.HasValue)
                {
                    value = this._fieldBusObjectDictionary1.Value;
                }

                return value;
            }

            set
            {
                this._fieldBusObjectDictionary1.SetValue(value);
            }
        }

        public bool IsEtherCatCoESupported1
        {
            get
            {
                // Group 140 bit 0 for interface 1, true when absent.
                return !this._isEtherCatCoESupportedOptions1.HasValue || this._isEtherCatCoESupportedOptions1.Value;
            }

            set
            {
                this._isEtherCatCoESupportedOptions1.SetValue(value);
            }
        }

        public bool IsEtherCatFoESupported1
        {
            get
            {
                return !this._isEtherCatFoESupportedOptions1.HasValue || this._isEtherCatFoESupportedOptions1.Value;
            }

            set
            {
                this._isEtherCatFoESupportedOptions1.SetValue(value);
            }
        }

        public bool IsEtherCatSoESupported1
        {
            get
            {
                return !(this._isEtherCatSoESupportedOptions1.HasValue) || (this._isEtherCatSoESupportedOptions1.Value) ;
            }

            set
            {
                this._isEtherCatSoESupportedOptions1.SetValue(value);
            }
        }

        public bool IsEtherCatEmergencySupported1
        {
            get
            {
                return !this._isEtherCatEmergencySupportedOptions1.HasValue || this._isEtherCatEmergencySupportedOptions1.Value;
            }

            set
            {
                this._isEtherCatEmergencySupportedOptions1.SetValue(value);
            }
        }

        public bool IsEtherCatDistributedClockSupported1
        {
            get
            {
                return !(this._isEtherCatDistributedClockSupportedOptions1.HasValue) || (this._isEtherCatDistributedClockSupportedOptions1.Value);
            }

            set
            {
                this._isEtherCatDistributedClockSupportedOptions1.SetValue(value);
            }
        }

        public bool IsEtherCatSdoInfoSupported1
        {
            get
            {
                return !this._isEtherCatSdoInfoSupportedOptions1.HasValue || this._isEtherCatSdoInfoSupportedOptions1.Value;
            }

            set
            {
                this._isEtherCatSdoInfoSupportedOptions1.SetValue(value);
            }
        }

        public bool IsEtherCatFirmwareDownloadSupported1
        {
            get
            {
                return !this._isEtherCatFirmwareDownloadSupportedOptions1.HasValue || this._isEtherCatFirmwareDownloadSupportedOptions1.Value;
            }

            set
            {
                this._isEtherCatFirmwareDownloadSupportedOptions1.SetValue(value);
            }
        }

        public bool IsEtherCatWebInterfaceSupported1
        {
            get
            {
                return !this._isEtherCatWebInterfaceSupportedOptions1.HasValue || this._isEtherCatWebInterfaceSupportedOptions1.Value;
            }

            set
            {
                this._isEtherCatWebInterfaceSupportedOptions1.SetValue(value);
            }
        }

        public bool IsCanOpenSdoSegmentedSupported1
        {
            get
            {
                // Group 139 bit 0 for interface 1, true when absent.
                return !this._isCanOpenSdoSegmentedSupportedOptions1.HasValue || this._isCanOpenSdoSegmentedSupportedOptions1.Value;
            }

            set
            {
                this._isCanOpenSdoSegmentedSupportedOptions1.SetValue(value);
            }
        }

        public bool IsCanOpenSdoExpeditedSupported1
        {
            get
            {
                return !this._isCanOpenSdoExpeditedSupportedOptions1.HasValue || this._isCanOpenSdoExpeditedSupportedOptions1.Value;
            }

            set
            {
                this._isCanOpenSdoExpeditedSupportedOptions1.SetValue(value);
            }
        }

        public bool IsCanOpenSdoBlockTransferSupported1
        {
            get
            {
                // Unlike interface 0, this flag has no generation check; an absent bit reads true.
                return !this._isCanOpenSdoBlockTransferSupportedOptions1.HasValue || this._isCanOpenSdoBlockTransferSupportedOptions1.Value;
            }

            set
            {
                this._isCanOpenSdoBlockTransferSupportedOptions1.SetValue(value);
            }
        }

        public bool IsCanOpenSdoPdoSupported1
        {
            get
            {
                return !this._isCanOpenSdoPdoSupportedOptions1.HasValue || this._isCanOpenSdoPdoSupportedOptions1.Value;
            }

            set
            {
                this._isCanOpenSdoPdoSupportedOptions1.SetValue(value);
            }
        }

        public bool IsCanOpenNmtSupported1
        {
            get
            {
                return !this._isCanOpenNmtSupportedOptions1.HasValue || this._isCanOpenNmtSupportedOptions1.Value;
            }

            set
            {
                this._isCanOpenNmtSupportedOptions1.SetValue(value);
            }
        }

        public bool IsCanOpenEmergencySupported1
        {
            get
            {
                // Comparing with true gives the same result as the other flags' plain Value test.
                return !(this._isCanOpenEmergencySupportedOptions1.HasValue) || (this._isCanOpenEmergencySupportedOptions1.Value == true);
            }

            set
            {
                this._isCanOpenEmergencySupportedOptions1.SetValue(value);
            }
        }

        public bool IsCanOpenLssSupported1
        {
            get
            {
                return !this._isCanOpenLssSupportedOptions1.HasValue || this._isCanOpenLssSupportedOptions1.Value;
            }

            set
            {
                this._isCanOpenLssSupportedOptions1.SetValue(value);
            }
        }


        public HydraulicSymbolSource SymbolSource
        {
            get
            {
                if (this._symbolSourceOptions.HasValue)
                {
                    return this._symbolSourceOptions.Value;
                }

                // Ii is code 0, so an absent field reads as a stored zero.
                return HydraulicSymbolSource.Ii;
            }

            set
            {
                this._symbolSourceOptions.SetValue(value);
            }
        }

        public int SymbolSourceNumber
        {
            get
            {
                if (this._symbolSourceNumberOptions.HasValue)
                {
                    return this._symbolSourceNumberOptions.Value;
                }

                // Absent reads 0. The field holds 0..262143.
                return 0;
            }

            set
            {
                this._symbolSourceNumberOptions.SetValue(value);
            }
        }

        public MechanicalOptionsActuatorProperties ActuatorProperties
        {
            get
            {
                if (this._actuatorProperties.HasValue)
                {
                    return this._actuatorProperties.Value;
                }
                else
                {
                    // Absent option: DCV2 and DCV3 valves are bipolar and pumps unipolar. X15 and
                    // NotFound are unipolar, DCV4 is bipolar.
                    switch (this.ProductType)
                    {
                        case DiverseSoftwareOptionsDeviceGeneration.DCV2:
                        case DiverseSoftwareOptionsDeviceGeneration.DCV3:
                            // Example: a DCV3 radial piston pump reads UnipolarActuator, and a
                            // DCV3 valve reads BipolarActuator.
                            if (this.Device.DeviceModel is IRadialPistonPumpDeviceModel)
                            {
                                return MechanicalOptionsActuatorProperties.UnipolarActuator;
                            }

                            return MechanicalOptionsActuatorProperties.BipolarActuator;
                        case DiverseSoftwareOptionsDeviceGeneration.X15:
                            return MechanicalOptionsActuatorProperties.UnipolarActuator;
                        case DiverseSoftwareOptionsDeviceGeneration.DCV4:
                            return MechanicalOptionsActuatorProperties.BipolarActuator;
                        default:
                            return MechanicalOptionsActuatorProperties.UnipolarActuator;
                    }
                }
            }

            set
            {
                this._actuatorProperties.SetValue(value);
            }
        }

        public int RevisionOfValveOptionWord
        {
            get
            {
                if (this._revisionOfValveOptionWord.HasValue)
                {
                    return this._revisionOfValveOptionWord.Value;
                }

                // Absent reads 0. The five-bit field holds 0..31.
                return 0;
            }

            set
            {
                this._revisionOfValveOptionWord.SetValue(value);
            }
        }

        public bool IsVlvoptSetFromTeststand
        {
            get
            {
                // False when group 253 bit 5 is absent.
                return this._isVlvoptSetFromTeststand.HasValue && this._isVlvoptSetFromTeststand.Value;
            }

            set
            {
                this._isVlvoptSetFromTeststand.SetValue(value);
            }
        }

        public bool DigitalInputExists
        {
            get
            {
                // No option entry backs this flag. Either bit 7 or bit 8 of C43295opt marks the
                // input as present.
                if (this.C43295optParameter != null)
                {
                    return BitOperations.IsBitSet(this.C43295optParameter.Value, 7) || BitOperations.IsBitSet(this.C43295optParameter.Value, 8);
                }

                // Constant true when C43295opt is missing.
                return digitalInputExistsFallback;
            }
        }

        public bool InternalLvdtConfigured
        {
            get
            {
                // Always true. It reads neither group 4 nor IsInternalLVDTExisting.
                return true;
            }
        }

        public bool ExternalLvdtConfigured
        {
            get
            {
                // Always true, independent of IsExternalLVDTExisting and group 5.
                return true;
            }
        }

        public void RaisePropertyChangedEvents(IEnumerable<string> propertyNames)
        {
            // ToList runs before the events are raised, so the sequence is enumerated once. A null
            // sequence throws ArgumentNullException.
            propertyNames.ToList().ForEach(x => OnPropertyChanged(x));
        }

        public OptionsGroupBase Find(OptionsType optionsType, int groupNumber)
        {
            // ModelOptions is answered from MechanicOptions (groups 176..255). Every other type,
            // MechanicOptions and ValveOptions included, searches the merged valve option lists. A
            // group number in none of the lists returns null.
            if (optionsType == OptionsType.MainBoardOptions)
            {
                // Board lists cover groups 1..239, so group 0 or 240 returns null.
                return MainBoardOptions.FirstOrDefault(x => x.GroupNumber == groupNumber);
            }
            else if (optionsType == OptionsType.DaughterBoardOptions)
            {
                return DaughterBoardOptions.FirstOrDefault(x => x.GroupNumber == groupNumber);
            }
            else if (optionsType == OptionsType.ExtensionBoardOptions)
            {
                return ExtensionBoardOptions.FirstOrDefault(x => x.GroupNumber == groupNumber);
            }
            else if (optionsType == OptionsType.ModelOptions)
            {
                // Example: ModelOptions with group 250 finds a group here, while group 100 returns
                // null.
                return MechanicOptions.FirstOrDefault(x => x.GroupNumber == groupNumber);
            }

            // Example: group 200 is outside 1..127, so the mechanical list returns it. Group 240
            // or 254 is in no list and yields null.
            return ElectronicHardwareOptions.FirstOrDefault(x => x.GroupNumber == groupNumber) ??
                   MechanicalHardwareOptions.FirstOrDefault(x => x.GroupNumber == groupNumber) ??
                   SoftwareOptions.FirstOrDefault(x => x.GroupNumber == groupNumber);
        }

        public long[] GetAnalogInputSupportedTypes(int channel)
        {
            // Any channel outside 0..4, negative ones included, gets the full list of
            // AnalogInputType codes.
            switch (channel)
            {
                // Each channel property builds a new array per call, so changes to a returned
                // array do not affect later calls.
                case 0: return this.AnalogInput0SupportedTypes;
                case 1: return this.AnalogInput1SupportedTypes;
                case 2: return this.AnalogInput2SupportedTypes;
                case 3: return this.AnalogInput3SupportedTypes;
                case 4: return this.AnalogInput4SupportedTypes;
                default:
                    return new[]
                        {
                            (long)AnalogInputType.NotUsed,
                            (long)AnalogInputType.SpoolPositionSetpoint,
                            (long)AnalogInputType.UserDefined,
                            (long)AnalogInputType.PowerLimitation,
                            (long)AnalogInputType.PowerStageUdc,
                            (long)AnalogInputType.PowerStageIgbtTemperature,
                            (long)AnalogInputType.InjectionPressure,
                            (long)AnalogInputType.NomGeberBzw4to20mADatenstrom,
                            (long)AnalogInputType.TemperatureMotor,
                            (long)AnalogInputType.PowerStageUp,
                            (long)AnalogInputType.PowerStageUn,
                            (long)AnalogInputType.NomGeberBzw0to10VDatenstrom,
                            (long)AnalogInputType.Lvdt2Ref12VPpInsteadOf10VPp,
                        };
            }
        }

        public long[] GetAnalogOutputSupportedTypes(int channel)
        {
            // Any channel outside 0..1 gets the full output list, with NotUsed included.
            switch (channel)
            {
                case 0: return this.AnalogOutput0SupportedTypes;
                case 1: return this.AnalogOutput1SupportedTypes;
                default:
                    return new[]
                        {
                            (long)AnalogOutputType.NotUsed,
                            (long)AnalogOutputType.SpoolPositionActual,
                            (long)AnalogOutputType.UserDefined,
                            (long)AnalogOutputType.SensorModuleGainBzwActualPressure,
                            (long)AnalogOutputType.PowerStageUdc,
                            (long)AnalogOutputType.PowerStageFlowIgbtTemperature
                        };
            }
        }

        #region - Enums

        /// <summary>
        /// Codes 0..3 exactly fill the two-bit field of group 24. NotExisting = 0 is also what a
        /// null assignment stores.
        /// </summary>
        public enum HardwareOptionCanServiceInterface
        {
            CanServiceInterfaceNotExisting = 0,
            WithSwitchableTerminatingResistor = 1,
            WithFixTerminatingResistor = 2,
            WithoutTerminatingResistor = 3
        }

        /// <summary>
        /// Codes must fit the four-bit fields of group 26 (0..15). MultiEthernet has no case of its
        /// own in DeviceFieldbus.
        /// </summary>
        public enum FieldBusHardwareType
        {
            None = 0,
            Can = 1,
            Profibus = 2,
            EtherCat = 3,
            MultiEthernet = 4,
            Varan = 5,
            Powerlink = 6,
            Profinet = 7
        }

        /// <summary>
        /// ExternalNoneVolatileMemoryExists is code 0, but an absent field reads EEPROM, code 1.
        /// </summary>
        public enum MemoryType
        {
            ExternalNoneVolatileMemoryExists = 0,
            EEPROM = 1,
            FRAM = 2
        }

        /// <summary>
        /// Group 30 bits 0..2; codes 3..7 are unnamed.
        /// </summary>
        public enum HardwareOptionShutdownType
        {
            NotAvailable = 0,
            CurrentLimitation = 1,
            CurrentLimitationAndMonitoring = 2
        }

        public enum DiverseSoftwareOptionsProductGeneration
        {
            DCV2Software = 0,
            DCV3SoftwareOrHigher = 1
        }

        /// <summary>
        /// NotFound = 63 is the all-ones code of the six-bit field in group 128. The other values
        /// are the decoded generations.
        /// </summary>
        public enum DiverseSoftwareOptionsDeviceGeneration
        {
            DCV2 = 0,
            DCV3 = 1,
            X15 = 2,
            DCV4 = 3,
            NotFound = 63
        }

        public enum DiverseSoftwareOptionsDataloggerWidth
        {
            Datalogger8Bit = 0,
            Datalogger16Bit = 1
        }

        /// <summary>
        /// Enum values in this region are field codes, so renumbering one changes how existing
        /// option words read. Each must fit the width of its entry; for example, bits 0..2 allow
        /// 0..7.
        /// </summary>
        public enum HardwareOptionAnalogInput0Type
        {
            NotExisting = 0,
            Diff_pm10V_inkl10kOhm = 1,
            SingleEnded = 2,
            SpecialAssembly = 3,
            Diff_pm10V = 4,
            Diff_pm10mA = 5,
            Diff_4_20mA = 6,
            Diff_All = 7
        }

        /// <summary>
        /// Group 14 bits 0..2. Codes 4, 5 and 7 are unnamed and reach the default supported list.
        /// </summary>
        public enum HardwareOptionAnalogInput1Type
        {
            NotExisting = 0,
            Differentiell = 1,
            SingleEnded = 2,
            SpecialAssembly = 3,
            DiffI4_20mA = 6
        }

        /// <summary>
        /// Group 16 bits 0..2; codes 4 and 5 are unnamed.
        /// </summary>
        public enum HardwareOptionAnalogInput2Type
        {
            NotExisting = 0,
            AvailableWithSensorModuleInterface = 1,
            AvailableWithPressureSensor = 2,
            SpecialAssembly = 3,
            DiffI4_20mA = 6,
            Diff_All = 7
        }

        /// <summary>
        /// Group 17 bits 0..2; codes 4..6 are unnamed.
        /// </summary>
        public enum HardwareOptionAnalogInput3Type
        {
            NotExisting = 0,
            AvailableWithPressureSensor = 1,
            AvailableWithSensorModuleInterface = 2,
            SpecialAssembly = 3,
            Diff_All = 7
        }

        /// <summary>
        /// Group 18 bits 0..2; codes 5 and 6 are unnamed.
        /// </summary>
        public enum HardwareOptionAnalogInput4Type
        {
            NotExisting = 0,
            AvailableWithPressureSensor = 1,
            AvailableWithSensorModuleInterface = 2,
            PreFilter = 3,
            SpecialAssembly = 4,
            Diff_All = 7
        }

        /// <summary>
        /// Group 2 bits 0..2; only code 7 is unnamed.
        /// </summary>
        public enum HardwareOptionAnalogOutput0Type
        {
            NotExisting = 0,
            StandardVoltage = 1,
            VoltageWithResistance = 2,
            Current_4_20mA = 3,
            SpecialAssembly = 4,
            Voltage_2_10V = 5,
            Single_4_20mA_pm10V = 6
        }

        /// <summary>
        /// Group 15 bits 0..2; codes 5 and 7 are unnamed, and both reach the default list.
        /// </summary>
        public enum HardwareOptionAnalogOutput1Type
        {
            NotExisting = 0,
            StandardVoltage = 1,
            VoltageWithResistance = 2,
            Current_4_20mA = 3,
            SpecialAssembly = 4,
            Single_4_20mA_pm10V = 6
        }

        /// <summary>
        /// Group 177 bit 0; the single bit holds exactly these two codes.
        /// </summary>
        public enum MechanicalOptionsActuatorProperties
        {
            UnipolarActuator = 0,
            BipolarActuator = 1
        }

        /// <summary>
        /// Group 176 bits 18..19.
        /// </summary>
        public enum HydraulicSymbolSource
        {
            Ii = 0,
            Ie = 1,
            Ei = 2,
            Ee = 3
        }

        /// <summary>
        /// Group 4 bits 0..1. Only codes 1 and 2 make IsInternalLVDTExisting true.
        /// </summary>
        public enum Group0x04Type1
        {
            NotExisting = 0,
            InternalUseNoProtection = 1,
            InternalOrExternalUseWithProtection = 2
        }

        /// <summary>
        /// Group 4 bits 2..3; code 3 is unnamed.
        /// </summary>
        public enum Group0x04Type2
        {
            PosSekundaerverstaerkungNiedrig = 0,
            PosSekundaerverstaerkungMittel = 1,
            PosSekundaerverstaerkungHoch = 2
        }

        /// <summary>
        /// Group 4 bits 7..8.
        /// </summary>
        public enum Group0x04LVDT1FreqType
        {
            LVDT1Freq5kHz = 0,
            LVDT1Freq10kHz = 1,
            LVDT1Freq12kHz = 2
        }

        /// <summary>
        /// Group 5 bits 4..5.
        /// </summary>
        public enum Group0x05LVDT2FreqType
        {
            LVDT2Freq5kHz = 0,
            LVDT2Freq10kHz = 1,
            LVDT2Freq12kHz = 2
        }

        /// <summary>
        /// Group 5 bits 6..7.
        /// </summary>
        public enum Group0x05_1_Option1Type
        {
            AbtastwerteViaFirmware = 0,
            Winkelsensor = 1
        }

        /// <summary>
        /// Group 6 bits 0..2.
        /// </summary>
        public enum Group0x06Type1
        {
            Doppelendstufe_5A = 0,
            Einzelendstufe_5A = 1,
            Einzelendstufe_300mA = 2,
            Einzelendstufe_60mA = 3,
            Doppelendstufe_4A_Unipolar = 4,
            Einzelendstufe_4A_Unipolar = 5,
            Einzelendstufe_5A_240mA = 6
        }

        /// <summary>
        /// Group 6 bits 3..4.
        /// </summary>
        public enum Group0x06PowerStageEnableType
        {
            PowerStageEnableNotAvailable = 0,
            PowerStageEnableAvailableWithoutMonitoring = 1,
            PowerStageEnableAvailableWithMonitoring = 2
        }

        /// <summary>
        /// Group 8 bits 0..1.
        /// </summary>
        public enum Group0x08Type1
        {
            WithOTP = 0,
            WithFlash = 1,
            WithSpecial = 2
        }

        /// <summary>
        /// Group 9 bits 6..7.
        /// </summary>
        public enum Group0x09Sub1Type1
        {
            SmpsVersorgtLdoUndCtrl_W701_W703_W705 = 0,
            LdoVersorgtCtrlDirect_SmpsDeaktiv_W700_W702_W704 = 1,
            LdoVersorgtCtrlDirect_SmpsNichtVorhanden = 2
        }

        /// <summary>
        /// Group 11 bits 0..2. Only Ena1VomHauptstecker sets IsDigitalInputSignal1Existing, while
        /// any code but 0 makes EnableSignalConfigured true on Nvce, X15 and Dcv4.
        /// </summary>
        public enum Group0x0BType1
        {
            NoEnable1Signal = 0,
            Ena1VomHauptstecker = 1,
            Ena1VonLeiterplatte = 2,
            Ena1VomController = 3
        }

        /// <summary>
        /// Group 11 bits 3..4.
        /// </summary>
        public enum Group0x0BType2
        {
            Leistungsendstufe1HW_Freigabe = 0,
            Leistungsendstufe1ImmerFreigegeben = 1
        }

        /// <summary>
        /// Group 11 bits 6..7.
        /// </summary>
        public enum Group0x0BType3
        {
            Without2cndPath = 0,
            With2cndPath = 1
        }

        /// <summary>
        /// Group 12 bits 0..2; code 4 is why the field needs a third bit.
        /// </summary>
        public enum Group0x0CType1
        {
            NoEnable2Signal = 0,
            Ena2VomHauptstecker = 1,
            Ena2VonLeiterplatte = 2,
            Ena2VomController = 3,
            Ena2GekoppeltAnEnable1 = 4
        }

        /// <summary>
        /// Group 12 bits 3..4; all four codes are named.
        /// </summary>
        public enum Group0x0CType2
        {
            Leistungsendstufe2HW_Freigabe = 0,
            Leistungsendstufe2ImmerFreigegeben = 1,
            Leistungsendstufe2GekoppeltAn1 = 2,
            NotAvailable = 3
        }

        /// <summary>
        /// Group 12 bits 6..7.
        /// </summary>
        public enum Group0x0CType3
        {
            Without2cndPath = 0,
            With2cndPath = 1,
            NotAvailable = 2
        }

        /// <summary>
        /// Group 20 bits 0..1.
        /// </summary>
        public enum Group0x14Type1
        {
            NotAvailable = 0,
            SwitchPowerStage1 = 1,
            NotAffectPowerStage1 = 2
        }

        /// <summary>
        /// Group 20 bits 4..5.
        /// </summary>
        public enum Group0x14Type2
        {
            NotAvailable = 0,
            SwitchPowerStage2 = 1,
            NotAffectPowerStage2 = 2
        }

        /// <summary>
        /// Groups 134 and 138, bits 0..5. An unnamed stack 0 code sends DeviceFieldbus to the
        /// firmware string, while an unnamed stack 1 code gives CanOpen.
        /// </summary>
        public enum FieldbusStack
        {
            None = 0,
            CANopen = 1,
            EtherCAT = 2,
            Powerlink = 3,
            Profibus = 4,
            Profinet = 5,
            Varan = 6
        }

        /// <summary>
        /// Groups 134 and 138, bits 6..11. Codes 5..63 are unnamed.
        /// </summary>
        public enum FieldbusObjectDictionary
        {
            None = 0,
            CANopenOdi = 1,
            ProfibusOdi = 2,
            ProfinetOdi = 3,
            SercosOdi = 4
        }

        /// <summary>
        /// None = -1 lies outside the interface indices 0 and 1 that the option groups use.
        /// </summary>
        public enum InterfaceNumbers
        {
            None = -1,
            Itf0 = 0,
            Itf1 = 1
        }
        #endregion
        #endregion Properties
    }

}
