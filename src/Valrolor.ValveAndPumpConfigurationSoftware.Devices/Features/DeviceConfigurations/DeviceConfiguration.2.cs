/*
 * Defines the contract for a device's configuration: hardware and software option flags, settings
 * for option groups, fieldbus and sensor choices, and access to the raw option groups. It extends
 * INotifyPropertyChanged so views can bind to it, and RaisePropertyChangedEvents lets a caller
 * push notifications for several names at once. Option data comes from six sources named by
 * OptionsType, each with its own OptionsParameterManager, and Find locates a group by source and
 * group number. The enums after the interface give the value sets for several of its properties.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Documentation;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    public interface IDeviceConfiguration : INotifyPropertyChanged
    {
        bool AnalogInput0Exists { get; set; }
        DeviceConfiguration.HardwareOptionAnalogInput0Type AnalogInput0Type { get; set; }
        bool AnalogInput1Exists { get; set; }
        DeviceConfiguration.HardwareOptionAnalogInput1Type AnalogInput1Type { get; set; }
        /// <summary>
        /// Unlike inputs 0 and 1, the Exists flags for analog inputs 2 to 4, and DigitalInputExists
        /// further down, have no setter, so through this interface they can only be read.
        /// </summary>
        bool AnalogInput2Exists { get; }
        DeviceConfiguration.HardwareOptionAnalogInput2Type AnalogInput2Type { get; set; }
        bool AnalogInput3Exists { get; }
        DeviceConfiguration.HardwareOptionAnalogInput3Type AnalogInput3Type { get; set; }
        bool AnalogInput4Exists { get; }
        DeviceConfiguration.HardwareOptionAnalogInput4Type AnalogInput4Type { get; set; }
        bool AnalogOutput0Exists { get; set; }
        DeviceConfiguration.HardwareOptionAnalogOutput0Type AnalogOutput0Type { get; set; }
        bool AnalogOutput1Exists { get; set; }
        DeviceConfiguration.HardwareOptionAnalogOutput1Type AnalogOutput1Type { get; set; }
        DeviceConfiguration.HardwareOptionCanServiceInterface CanServiceInterfaceTerminatingResistor { get; set; }
        bool DigitalInputExists { get; }
        bool DigitalOutput0Exists { get; set; }
        bool DigitalOutput1Exists { get; set; }
        bool DigitalOutput2Exists { get; set; }
        bool Monitorfunktion { get; set; }
        bool DigitalOutput2MonitoringExists { get; set; }
        bool DigitalOutput2Prepared { get; set; }
        bool EnableSignalConfigured { get; set; }
        /// <summary>
        /// Typed as a two-member enum rather than bool; EventHandlerNotAvailable is its zero
        /// default, and TransducerInterface below follows the same pattern.
        /// </summary>
        SoftwareOptionsSoftwareFeaturesEventHandler EventHandlerAvailable { get; set; }
        bool ExternalLvdtConfigured { get; }
        DeviceConfiguration.FieldBus Fieldbus { get; set; }
        DeviceConfiguration.FieldBus Fieldbus2 { get; set; }
        ByteOrder GetByteOrder { get; set; }
        /// <summary>
        /// Each option-group setting from here to Group0x14Option2 is typed by its own nested type
        /// of DeviceConfiguration, named after the group's hex number and option index.
        /// </summary>
        DeviceConfiguration.Group0x04LVDT1FreqType Group0x04LVDT1Freq { get; set; }
        DeviceConfiguration.Group0x04Type1 Group0x04Option1 { get; set; }
        DeviceConfiguration.Group0x04Type2 Group0x04Option2 { get; set; }
        DeviceConfiguration.Group0x05_1_Option1Type Group0x05_1_Option1 { get; set; }
        DeviceConfiguration.Group0x05LVDT2FreqType Group0x05LVDT2Freq { get; set; }
        DeviceConfiguration.Group0x06Type1 Group0x06Option1 { get; set; }
        DeviceConfiguration.Group0x08Type1 Group0x08Option1 { get; set; }
        DeviceConfiguration.Group0x09Sub1Type1 Group0x09Sub1Option1 { get; set; }
        DeviceConfiguration.Group0x0BType1 Group0x0BOption1 { get; set; }
        DeviceConfiguration.Group0x0BType2 Group0x0BOption2 { get; set; }
        DeviceConfiguration.Group0x0BType3 Group0x0BOption3 { get; set; }
        DeviceConfiguration.Group0x0CType1 Group0x0COption1 { get; set; }
        DeviceConfiguration.Group0x0CType2 Group0x0COption2 { get; set; }
        DeviceConfiguration.Group0x0CType3 Group0x0COption3 { get; set; }
        DeviceConfiguration.Group0x14Type1 Group0x14Option1 { get; set; }
        DeviceConfiguration.Group0x14Type2 Group0x14Option2 { get; set; }
        HydraulicDeviceHardwareGeneration HydraulicDeviceHardwareGeneration { get; }
        bool InternalLvdtConfigured { get; }
        bool InternalPressureSensorConfigured { get; set; }
        bool IsAnalogInput1LimitCurrentToLessThan10mA { get; set; }
        bool IsCanOpenEmergencySupported { get; set; }
        bool IsCanOpenLssSupported { get; set; }
        bool IsCanOpenNmtSupported { get; set; }
        bool IsCanOpenSdoBlockTransferSupported { get; set; }
        bool IsCanOpenSdoExpeditedSupported { get; set; }
        bool IsCanOpenSdoPdoSupported { get; set; }
        bool IsCanOpenSdoSegmentedSupported { get; set; }
        /// <summary>
        /// These Is flags through IsPressureSensorPConfigured are read-only, unlike the settable
        /// CanOpen support flags just above.
        /// </summary>
        bool IsCanServiceInterface { get; }
        bool IsCanServiceInterface24VSupplyOutput { get; }
        bool IsDigitalInputSignal1Existing { get; }
        bool IsDigitalInputSignal2Existing { get; }
        bool IsExternalLVDTExisting { get; }
        bool IsInternalLVDTExisting { get; }
        bool IsPressureSensorAConfigured { get; }
        bool IsPressureSensorBConfigured { get; }
        bool IsPressureSensorPConfigured { get; }
        bool IsVlvoptSetFromTeststand { get; set; }
        bool IsSpoolPositionSetpointConditioning_ScalingActiveSupported { get; set; }
        bool IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported { get; set; }
        bool IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported { get; set; }
        bool IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported { get; set; }
        bool IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported { get; set; }
        bool IsInputLimiterAvailable { get; set; }
        /// <summary>
        /// One read-only OptionsParameterManager per OptionsType member, in the same order as that
        /// enum: six managers for six option sources.
        /// </summary>
        OptionsParameterManager ValveOptionsParameterManager { get; }
        OptionsParameterManager ModelOptionsParameterManager { get; }
        OptionsParameterManager MainBoardOptionsParameterManager { get; }
        OptionsParameterManager DaughterBoardOptionsParameterManager { get; }
        OptionsParameterManager ExtensionBoardOptionsParameterManager { get; }
        OptionsParameterManager MechanicOptionsParameterManager { get; }
        /// <summary>
        /// Three categories expose merged groups, while the four board and mechanic sources below
        /// expose lists of single groups.
        /// </summary>
        IEnumerable<MergedOptionsGroup> ElectronicHardwareOptions { get; }
        IEnumerable<MergedOptionsGroup> MechanicalHardwareOptions { get; }
        IEnumerable<MergedOptionsGroup> SoftwareOptions { get; }
        IEnumerable<SingleOptionsGroup> MainBoardOptions { get; }
        IEnumerable<SingleOptionsGroup> DaughterBoardOptions { get; }
        IEnumerable<SingleOptionsGroup> ExtensionBoardOptions { get; }
        IEnumerable<SingleOptionsGroup> MechanicOptions { get; }
        /// <summary>
        /// Settable as a whole, while the per-sensor A, B and P flags above are read-only.
        /// </summary>
        PressureSensorsConfigurationType PressureSensorsConfiguration { get; set; }
        DeviceConfiguration.DiverseSoftwareOptionsDeviceGeneration ProductType { get; set; }
        int RevisionOfValveOptionWord { get; set; }
        DeviceConfiguration.HardwareOptionShutdownType ShutdownType { get; set; }
        DeviceConfiguration.HydraulicSymbolSource SymbolSource { get; set; }
        int SymbolSourceNumber { get; set; }
        SoftwareOptionsSoftwareFeaturesTransducerInterface TransducerInterface { get; set; }
        /// <summary>
        /// VdmaRevision has only a getter, while each of its four single-character parts has a
        /// setter.
        /// </summary>
        string VdmaRevision { get; }
        string VdmaRevisionChar1 { get; set; }
        string VdmaRevisionChar2 { get; set; }
        string VdmaRevisionChar3 { get; set; }
        string VdmaRevisionChar4 { get; set; }
        /// <summary>
        /// Takes any enumerable of property names so a caller can request change notifications for
        /// several properties in one call.
        /// </summary>
        void RaisePropertyChangedEvents(IEnumerable<string> propertyNames);
        IDeviceShell Device { get; }
        /// <summary>
        /// Looks up an option group by its source and group number and returns the common base
        /// type; a caller needing a specific group type must cast the result.
        /// </summary>
        OptionsGroupBase Find(OptionsType optionsType, int groupNumber);
    }

    /// <summary>
    /// Internal to this assembly; exposes the System.Type of an entry's value.
    /// </summary>
    internal interface IEnumOptionsConfigurationEntry
    {
        Type ValueType { get; }
    }

    /// <summary>
    /// Member order matches the six OptionsParameterManager properties of IDeviceConfiguration,
    /// from valve through mechanic options.
    /// </summary>
    public enum OptionsType
    {
        ValveOptions,
        ModelOptions,
        MainBoardOptions,
        DaughterBoardOptions,
        ExtensionBoardOptions,
        MechanicOptions
    }

    /// <summary>
    /// Members take ordinals 0 to 7 in declaration order, and each Unknown name carries its own
    /// ordinal, so a raw value of 5 cast to this enum yields Unknown5.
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

    public enum SoftwareOptionsSoftwareFeaturesEventHandler
    {
        EventHandlerNotAvailable,
        EventHandlerAvailable
    }

    public enum SoftwareOptionsSoftwareFeaturesTransducerInterface
    {
        TransducerInterfaceNotAvailable,
        TransducerInterfaceAvailable
    }
}
