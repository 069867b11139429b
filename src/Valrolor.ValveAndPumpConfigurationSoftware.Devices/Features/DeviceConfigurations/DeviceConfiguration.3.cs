/*
 * Presents the option words of a hydraulic valve or pump device as typed properties and keeps
 * several of them in step with two integer device parameters. Each property reads an options
 * configuration entry, identified by an options type, a group number and a bit range such as group
 * 128 bits 6..11. When that entry holds no value, the property falls back to a bit of C43293opt or
 * C43295opt, a rule on the device model, or a local fallback field. The constructor links matching
 * entries to this instance, builds the option group lists that Find searches, and relays parameter
 * changes as property notifications.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations
{
    /// <summary>
    /// wichtiger Hinweis: Bei änderungen "DeviceConfiguration" auch DeviceConfigurationEditor/DeviceConfigurationEditorViewModel überprüfen (neue Optionen result list to TCPAndViewmodel)
    /// </summary>
    public class DeviceConfiguration : NotifyPropertyChangedItem, IDeviceConfiguration
    {
        #region FALLBACK VALUES ONLY IF ITEM IS MISSING

        /// <summary>
        /// The mutable fields in this region are changed by their property setters when neither the
        /// options entry nor C43293opt supplies a value. The const ones fix AnalogInput2Exists to
        /// AnalogInput4Exists and DigitalInputExists at true whenever their options entry (if any)
        /// and C43295opt are both missing.
        /// </summary>
        private bool monitorfunktionFallback = false;
        private const bool analogInput2ExistsFallback = true;
        private const bool analogInput3ExistsFallback = true;
        private const bool analogInput4ExistsFallback = true;
        private bool digitalOutput2PreparedFallback = false;
        private const bool digitalOutput2ExistsFallback = false;
        private const bool digitalOutput2MonitoringExistsFallback = false;
        private const bool digitalInputExistsFallback = true;

        #endregion

        public enum DiverseSoftwareOptionsProductGeneration
        {
            DCV2Software,
            DCV3SoftwareOrHigher
        }

        public enum DiverseSoftwareOptionsDataloggerWidth
        {
            Datalogger8Bit,    // DCV2
            Datalogger16Bit,   // DCV3 and higher
        }

        /// <summary>
        /// Values 0 to 3 are implicit, and NotFound is 63, which ProductType uses as its marker for
        /// "not decided yet" before trying the next source. Because the stored field spans bits
        /// 6..11, a raw 63 read from the device cannot be told apart from that marker, so
        /// ProductType goes on to the device-model fallback.
        /// </summary>
        public enum DiverseSoftwareOptionsDeviceGeneration
        {
            DCV2,
            DCV3,     // for PSC DCV4 too
            X15,
            DCV4,
            NotFound = 63,
        }

        /// <summary>
        /// Hardware option of analog input 0 (sub-index [1].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the hardware options
        // 1)   Note: NOT PRESENT is exactly the same like FALSE
        // 2)   Note: Differential means that it has 5 electrical wires with 8 pole connector e.g. CANopen wiring
        public enum HardwareOptionAnalogInput0Type
        {
            // Assignment of the hardware option for analog input 0 (bit signal)
            // Note: NOT EXISTING is exactly the same like FALSE
            NotExisting = 0,     // NOT EXISTING
            /// <summary>
            /// Value 1 is also what the AnalogInput0Exists setter writes for true. Switching
            /// existence on therefore replaces any other type, for example SingleEnded (2), with
            /// this one.
            /// </summary>
            Diff_pm10V_inkl10kOhm = 1,     // +-10V INCL. 10k Ohm 2)
            SingleEnded = 2,     // SINGLE ENDED
            SpecialAssembly = 3,     // SPECIAL ASSEMBLY
            Diff_pm10V = 4,     // EXISTING +-10V 2)
            Diff_pm10mA = 5,     // EXISTING +-10mA 2)
            Diff_4_20mA = 6,     // EXISTING 4...20mA 2)
        }

        /// <summary>
        /// Hardware option of analog input 1 (sub-index [14].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the Hardware options
        // 1)   Note: NOT PRESENT is exactly the same like FALSE
        // 2)   Note: Differential means that it has 5 electrical wires (8 pole connecter inly at CANopen devices)
        public enum HardwareOptionAnalogInput1Type
        {
            // Assignment of the hardware option for analog input 1 (bit signal)
            // Note: NOT EXISTING is exactly the same like FALSE
            NotExisting = 0,            // NOT EXISTING
            /// <summary>
            /// Value 1 is what the AnalogInput1Exists setter writes for true. Values 4 and 5 have
            /// no name here, unlike in HardwareOptionAnalogInput0Type.
            /// </summary>
            Differentiell = 1,          // EXISTING OHNE 10kOhm 2)
            SingleEnded = 2,            // SINGLE ENDED 2) 
            SpecialAssembly = 3,        // SPECIAL ASSEMBLY
            DiffI4_20mA = 6,            // 4...20mA OHNE 10kOhm
        }

        /// <summary>
        /// Hardware option of analog input 2 (sub-index [16].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the hardware options
        // 1)   Note: NOT PRESENT is exactly the same like FALSE
        // 2)   Note: Differential means that it has 5 electrical wires (8 pole connecter inly at CANopen devices)
        public enum HardwareOptionAnalogInput2Type
        {
            // Assignment of the hardware option for analog input 2 (bit signal)
            // Note: NOT EXISTING is exactly the same like FALSE
            NotExisting = 0,                      // NOT EXISTING
            /// <summary>
            /// AnalogInput2Exists counts every value except NotExisting as present, SpecialAssembly
            /// and DiffI4_20mA included.
            /// </summary>
            AvailableWithSensorModuleInterface = 1,    // EXISTING 2)
            AvailableWithPressureSensor = 2,        // SINGLE ENDED 2) 
            SpecialAssembly = 3,                  // SPECIAL ASSEMBLY
            DiffI4_20mA = 6,                      //DIFFERENTIAL 4...20mA
        }

        /// <summary>
        /// Hardware option of analog input 3 (sub-index [17].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the hardware options
        // 1)   Not EXISTING is exactly the same like FALSE 
        public enum HardwareOptionAnalogInput3Type
        {
            // Assignment of the hardware option for analog input 3 (bit signal)
            // Note: NOT EXISTING is exactly the same like FALSE
            NotExisting = 0,                           // NOT EXISTING
            /// <summary>
            /// Values 1 and 2 carry the opposite meanings from HardwareOptionAnalogInput2Type,
            /// where 1 is the sensor module interface and 2 the pressure sensor, so code that maps
            /// between the two by number would swap them.
            /// </summary>
            AvailableWithPressureSensor = 1,                // EXISTING 2)
            AvailableWithSensorModuleInterface = 2,         // -
            SpecialAssembly = 3,                       // SPECIAL ASSEMBLY
        }

        /// <summary>
        /// Hardware option of analog input 4 (sub-index [18].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the hardware options
        // 1)   Not EXISTING is exactly the same like FALSE 
        public enum HardwareOptionAnalogInput4Type
        {
            // Assignment of the hardware option for analog input 4 (bit signal)
            // Note: NOT EXISTING is exactly the same like FALSE
            NotExisting = 0,                           // NOT EXISTING
            AvailableWithPressureSensor = 1,                // EXISTING 2)
            AvailableWithSensorModuleInterface = 2,         // -
            /// <summary>
            /// PreFilter takes 3, so SpecialAssembly moves to 4 here, while it is 3 in
            /// HardwareOptionAnalogInput3Type.
            /// </summary>
            PreFilter = 3,
            SpecialAssembly = 4,                       // SPECIAL ASSEMBLY
        }

        /// <summary>
        /// Hardware option of analog output 0 (sub-index [2].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the Hardware options
        // 1)   Not EXISTING is exactly the same like FALSE 
        public enum HardwareOptionAnalogOutput0Type
        {
            // Assignment of the Hardware option for analog output 0 (bit signal)
            // Not EXISTING is exactly the same like FALSE
            NotExisting = 0,            // NOT EXISTING, analog output 0 is unused
            /// <summary>
            /// Value 1 is what the AnalogOutput0Exists setter writes for true.
            /// </summary>
            StandardVoltage = 1,        // EXISTING +- 10V WITHOUT RESISTANCE
            VoltageWithResistance = 2,  // EXISTING +- 10V WITH ADDITIONAL RESISTANCE
            Current = 3,                // EXISTING +- 10mA
            SpecialAssembly = 4,        // SPECIAL ASSEMBLY
            /// <summary>
            /// Only output 0 defines value 5; HardwareOptionAnalogOutput1Type stops at 4.
            /// </summary>
            Voltage_2_10V = 5,          // EXISTING 2...10V WITHOUT RESISTANCE
        }

        /// <summary>
        /// Hardware option of analog output 1 (sub-index [15].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the hardware options
        // 1)   Not EXISTING is exactly the same like FALSE 
        public enum HardwareOptionAnalogOutput1Type
        {
            // Assignment of the hardware option for analog output 1 (bit signal)
            // Note: NOT EXISTING is exactly the same like FALSE
            NotExisting = 0,            // NOT EXISTING
            /// <summary>
            /// Value 1 is what the AnalogOutput1Exists setter writes for true.
            /// </summary>
            StandardVoltage = 1,        // EXISTING +-10V WITHOUT RESISTANCE
            VoltageWithResistance = 2,  // EXISTING +-10V WITH RESISTANCE
            Current = 3,                // EXISTING +-10mA
            SpecialAssembly = 4,        // SPECIAL ASSEMBLY
        }

        /// <summary>
        /// Hardware option of trigger signal generation (sub-index [20].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the hardware options bit signal
        // NOT AVAILABLE is exactly the same like FALSE
        public enum Group0x14Type1
        {
            /// <summary>
            /// Stored in group 20 (0x14 in the type name), bits 0..1; a missing entry reads as
            /// NotAvailable.
            /// </summary>
            NotAvailable = 0,
            SwitchPowerStage1 = 1,
            NotAffectPowerStage1 = 2,
        }

        /// <summary>
        /// Hardware option of trigger signal generation (sub-index [20].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the hardware options bit signal
        // NOT AVAILABLE is exactly the same like FALSE
        public enum Group0x14Type2
        {
            /// <summary>
            /// Stored in group 20, bits 4..5, the second power stage's counterpart of
            /// Group0x14Type1.
            /// </summary>
            NotAvailable = 0,
            SwitchPowerStage2 = 1,
            NotAffectPowerStage2 = 2,
        }

        /// <summary>
        /// Serial service interface terminating resistor (sub-index [24].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Serial service interface terminating resistor
        // Assignment of the hardware options for serial service interface terminating resistor (Bit signal)
        // IF VALUE IS 0, THEN THE SOFTWARE WILL DETERMINE IF A CAN-SERVICE IS AVAILABLE AS A FALLBACK SOLUTION
        public enum HardwareOptionCanServiceInterface
        {
            /// <summary>
            /// Stored in group 24, bits 0..1, which hold exactly these four values;
            /// IsCanServiceInterface is true for values 1 to 3.
            /// </summary>
            CanServiceInterfaceNotExisting = 0,             // NOT EXISTING
            WithSwitchableTerminatingResistor = 1,          // WITH SWITCHABLE TERMINATING RESISTOR
            WithFixTerminatingResistor = 2,                 // WITH FIX TERMINATING RESISTOR
            WithoutTerminatingResistor = 3,                 // WITHOUT TERMINATING RESISTOR
        }

        /// <summary>
        /// Hardware option of fieldbus type (sub-index [26].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        // Assignment of the Hardware options bit signal
        public enum FieldBus
        {
            /// <summary>
            /// Fieldbus and Fieldbus2 both use this enum in four-bit fields, so raw values up to 15
            /// can be read, and value 4 has no name here.
            /// </summary>
            None = 0,         // no fieldbus
            Can = 1,          // Controller Area Network
            Profibus = 2,     // Process Field Bus
            EtherCat = 3,     // Ethernet for Control Automation Technology
            Varan = 5,        // VARAN Bus
            Powerlink = 6,    // Powerlink Bus        
            Profinet = 7,       // Profinet Bus
        }

        /// <summary>
        /// Software option of transducer interface (sub-index [131].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        public enum SoftwareOptionsSoftwareFeaturesTransducerInterface
        {
            /// <summary>
            /// Stored in group 131, bits 0..2; TransducerInterface derives a value from device
            /// parameters when the entry is missing.
            /// </summary>
            TransducerInterfaceNotAvailable = 0,
            TransducerInterfaceAvailable = 1,
        }

        /// <summary>
        /// Software option of event handler (sub-index [131].3)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        public enum SoftwareOptionsSoftwareFeaturesEventHandler
        {
            /// <summary>
            /// Stored in group 131, bits 3..5; EventHandlerAvailable derives a value from device
            /// parameters when the entry is missing.
            /// </summary>
            EventHandlerNotAvailable = 0,
            EventHandlerAvailable = 1,
        }

        /// <summary>
        /// Hardware option of shutdown type (sub-index [30].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        public enum HardwareOptionShutdownType
        {
            /// <summary>
            /// Stored in group 30, bits 0..2; a missing entry reads as NotAvailable.
            /// </summary>
            NotAvailable = 0,
            CurrentLimitation = 1,
            CurrentLimitationAndMonitoring = 2,
        }

        /// <summary>
        /// Stored in group 4, bits 0..1. Once the entry holds a value, both non-zero values count
        /// as an internal LVDT in IsInternalLVDTExisting.
        /// </summary>
        public enum Group0x04Type1
        {
            NotExisting = 0,
            InternalUseNoProtection = 1,
            InternalOrExternalUseWithProtection = 2,
        }
        /// <summary>
        /// Stored in group 4, bits 2..3; a missing entry reads as value 0.
        /// </summary>
        public enum Group0x04Type2
        {
            PosSekundaerverstaerkungNiedrig = 0,
            PosSekundaerverstaerkungMittel = 1,
            PosSekundaerverstaerkungHoch = 2,
        }
        /// <summary>
        /// Stored in group 4, bits 7..8; a missing entry reads as the 5 kHz value 0.
        /// </summary>
        public enum Group0x04LVDT1FreqType
        {
            LVDT1Freq5kHz = 0,
            LVDT1Freq10kHz = 1,
        }
        /// <summary>
        /// Stored in group 5, bits 4..5; a missing entry reads as value 0, like LVDT 1.
        /// </summary>
        public enum Group0x05LVDT2FreqType
        {
            LVDT2Freq5kHz = 0,
            LVDT2Freq10kHz = 1,
        }
        /// <summary>
        /// Stored in group 5, bits 6..7; a missing entry reads as AbtastwerteViaFirmware.
        /// </summary>
        public enum Group0x05_1_Option1Type
        {
            AbtastwerteViaFirmware = 0,
            Winkelsensor = 1,
        }
        /// <summary>
        /// The implicit values run 0 to 5 and are stored in group 6, bits 0..2; a missing entry
        /// reads as value 0.
        /// </summary>
        public enum Group0x06Type1
        {
            Doppelenstufe_5A = 0,
            Einzelendstufe_5A,
            Einzelendstufe_300mA,
            Einzelendstufe_60mA,
            Doppelenstufe_4A_Unipolar,
            Einzelendstufe_4A_Unipolar
        }
        /// <summary>
        /// The implicit values run 0 to 2 and are stored in group 8, bits 0..1.
        /// </summary>
        public enum Group0x08Type1
        {
            WithOTP = 0,
            WithFlash,
            WithSpecial,
        }
        /// <summary>
        /// The implicit values run 0 to 2 and are stored in group 9, bits 6..7.
        /// </summary>
        public enum Group0x09Sub1Type1
        {
            SmpsVersorgtLdoUndCtrl_W701_W703_W705 = 0,
            LdoVersorgtCtrlDirect_SmpsDeaktiv_W700_W702_W704,
            LdoVersorgtCtrlDirect_SmpsNichtVorhanden
        }
        /// <summary>
        /// Stored in group 11 (0x0B in the type name), bits 0..2. EnableSignalConfigured and
        /// IsDigitalInputSignal1Existing both read this option.
        /// </summary>
        public enum Group0x0BType1
        {
            NoEnable1Signal = 0,
            Ena1VomHauptstecker,
            Ena1VonLeiterplatte,
            Ena1VomController
        }
        /// <summary>
        /// Stored in group 11, bits 3..4.
        /// </summary>
        public enum Group0x0BType2
        {
            Leistungsendstufe1HW_Freigabe = 0,
            Leistungsendstufe1ImmerFreigegeben
        }
        /// <summary>
        /// Stored in group 11, bits 6..7.
        /// </summary>
        public enum Group0x0BType3
        {
            Without2cndPath = 0,
            With2cndPath
        }
        /// <summary>
        /// Stored in group 12 (0x0C), bits 0..2, which is enough for the five implicit values 0 to
        /// 4; only Ena2VomHauptstecker makes IsDigitalInputSignal2Existing true.
        /// </summary>
        public enum Group0x0CType1
        {
            NoEnable2Signal = 0,
            Ena2VomHauptstecker,
            Ena2VonLeiterplatte,
            Ena2VomController,
            Ena2GekoppeltAnEnable1
        }
        /// <summary>
        /// Stored in group 12, bits 3..4. NotAvailable takes implicit value 3, the highest value
        /// two bits can hold.
        /// </summary>
        public enum Group0x0CType2
        {
            Leistungsendstufe2HW_Freigabe = 0,
            Leistungsendstufe2ImmerFreigegeben,
            Leistungsendstufe2GekoppeltAn1,
            NotAvailable
        }
        public enum Group0x0CType3
        {
            Without2cndPath = 0,
            With2cndPath,
            NotAvailable
        }

        /// <summary>
        /// Stored in group 176, bits 18..19. The lower eighteen bits of the same group hold
        /// SymbolSourceNumber.
        /// </summary>
        public enum HydraulicSymbolSource
        {
            Ii = 0,
            Ie = 1,
            Ei = 2,
            Ee = 3,
        }

        /// <summary>
        /// Mechanical hardware options (sub-index [177].0)
        /// Bit description of valveOptions signal: 0 means not set, 1 means set bit
        /// </summary>
        public enum MechanicalOptionsActuatorProperties // see note in valveOptions-file
        {
            UnipolarActuator = 0,         // e.g. DFplus, NG6 new, NG10 new, GE, NG25, GM6_4 (bipolar GM6_4 via Pi,setpoint = 255)
            BipolarActuator = 1,          // e.g. NG 3 old, GM 7-8-9, QYE040, QGE080, NG6 old, NG 10 old, GM 6-3
        }

        /// <summary>
        /// Field initialisers have already run when this body starts, so every options entry field
        /// exists for the reflection pass, which sets each one's DeviceConfiguration to this
        /// instance. That pass compares FieldType.BaseType for equality, so it links only fields
        /// whose type derives directly from OptionsConfigurationEntry. The managers are created
        /// before the group lists because each group receives one, and the two parameter
        /// subscriptions come last.
        /// </summary>
        public DeviceConfiguration(IDeviceShell device)
        {
            Device = device;

            // Finalize OptionsParameters (needed for Parameter setter from DeviceParameters)
            GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Where(x => x.FieldType.BaseType == typeof(OptionsConfigurationEntry))
                .ToList()
                .ForEach(x => (x.GetValue(this) as OptionsConfigurationEntry).DeviceConfiguration = this);

            // OptionsParameterManager
            ValveOptionsParameterManager = new OptionsParameterManager(OptionsType.ValveOptions, this);
            ModelOptionsParameterManager = new OptionsParameterManager(OptionsType.ModelOptions, this);
            // Each board options type gets its own manager, which its group list below reads from.
            // The three merged lists all share ValveOptionsParameterManager.
            MainBoardOptionsParameterManager = new OptionsParameterManager(OptionsType.MainBoardOptions, this);
            DaughterBoardOptionsParameterManager = new OptionsParameterManager(OptionsType.DaughterBoardOptions, this);
            ExtensionBoardOptionsParameterManager = new OptionsParameterManager(OptionsType.ExtensionBoardOptions, this);
            MechanicOptionsParameterManager = new OptionsParameterManager(OptionsType.MechanicOptions, this);

            // Fill MergedOptionsList
            ElectronicHardwareOptions = Enumerable.Range(1, 127).Select(x => new MergedOptionsGroup(x, this, ValveOptionsParameterManager)).ToList();
            // Enumerable.Range takes a start and a count. Electronic groups are 1..127 (127
            // groups), mechanical groups 176..239 (64) and software groups 128..175 (48), so Find
            // returns null for a valve group such as 240 or 0.
            MechanicalHardwareOptions = Enumerable.Range(176, 64).Select(x => new MergedOptionsGroup(x, this, ValveOptionsParameterManager)).ToList();
            // The software range starts right after the electronic range and is built as a list so
            // that group 253 can be appended.
            var soft = Enumerable.Range(128, 48).ToList();
            soft.Add(253); // Add index 253 for revision option word
            // SoftwareOptions therefore holds 49 groups with 253 last, and Find reaches them only
            // after the electronic and mechanical lists have been scanned.
            SoftwareOptions = soft.Select(x => new MergedOptionsGroup(x, this, ValveOptionsParameterManager)).ToList();

            // Fill SingleOptionList
            MainBoardOptions = Enumerable.Range(1, 239).Select(x => new SingleOptionsGroup(x, this, MainBoardOptionsParameterManager)).ToList();
            // Daughter and extension boards mirror MainBoardOptions with groups 1..239, 239
            // entries each, on their own managers. MechanicOptions spans 176..255 (80 groups),
            // which reaches past the merged mechanical range that stops at 239.
            DaughterBoardOptions = Enumerable.Range(1, 239).Select(x => new SingleOptionsGroup(x, this, DaughterBoardOptionsParameterManager)).ToList();
            ExtensionBoardOptions = Enumerable.Range(1, 239).Select(x => new SingleOptionsGroup(x, this, ExtensionBoardOptionsParameterManager)).ToList();
            MechanicOptions = Enumerable.Range(176, 80).Select(x => new SingleOptionsGroup(x, this, MechanicOptionsParameterManager)).ToList();

            // The as-cast yields null when the parameter is missing or of another type. In that
            // case no handler is attached, and every reader of this property branches to an
            // options entry or a fallback field.
            C43293optParameter = device.DeviceParameterList.Find("C43293opt") as IntegerDeviceParameter;
            if (C43293optParameter != null)
            {
                // The eight names raised here are exactly the properties whose getters read a bit
                // of this word, so a change of the word on the device refreshes each dependent
                // binding.
                C43293optParameter.PropertyChanged += (s, a) =>
                {
                    // Other property names raised by the parameter are ignored, so only a change
                    // of the stored word triggers the eight notifications.
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged(nameof(AnalogInput0Exists));
                        OnPropertyChanged(nameof(AnalogInput1Exists));
                        OnPropertyChanged(nameof(AnalogOutput0Exists));
                        OnPropertyChanged(nameof(AnalogOutput1Exists));
                        OnPropertyChanged(nameof(DigitalOutput0Exists));
                        OnPropertyChanged(nameof(DigitalOutput1Exists));
                        OnPropertyChanged(nameof(DigitalOutput2Prepared));
                        OnPropertyChanged(nameof(InternalPressureSensorConfigured));
                    }
                };
            }
            // This word feeds only read-only properties through bits 3, 4, 5, 7 and 8. None of the
            // four properties notified below has a setter, so a change on the device reaches
            // bindings through this handler.
            C43295optParameter = device.DeviceParameterList.Find("C43295opt") as IntegerDeviceParameter;
            if (C43295optParameter != null)
            {
                C43295optParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged(nameof(AnalogInput2Exists));
                        OnPropertyChanged(nameof(AnalogInput3Exists));
                        OnPropertyChanged(nameof(AnalogInput4Exists));
                        OnPropertyChanged(nameof(DigitalInputExists));
                    }
                };
            }
        }

        /// <summary>
        /// The managers and group lists are get-only and assigned once in the constructor, and this
        /// class never adds groups to or removes groups from the lists afterwards.
        /// </summary>
        public OptionsParameterManager ValveOptionsParameterManager { get; }
        public OptionsParameterManager ModelOptionsParameterManager { get; }
        public OptionsParameterManager MainBoardOptionsParameterManager { get; }
        public OptionsParameterManager DaughterBoardOptionsParameterManager { get; }
        public OptionsParameterManager ExtensionBoardOptionsParameterManager { get; }
        public OptionsParameterManager MechanicOptionsParameterManager { get; }
        /// <summary>
        /// These are List instances exposed as IEnumerable. Find scans them front to back with
        /// FirstOrDefault, so the first group with a matching number wins.
        /// </summary>
        public IEnumerable<MergedOptionsGroup> ElectronicHardwareOptions { get; }
        public IEnumerable<MergedOptionsGroup> MechanicalHardwareOptions { get; }
        public IEnumerable<MergedOptionsGroup> SoftwareOptions { get; }
        public IEnumerable<SingleOptionsGroup> MainBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> DaughterBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> ExtensionBoardOptions { get; }
        public IEnumerable<SingleOptionsGroup> MechanicOptions { get; }

        // DAten der DeviceConfigurationTabViewmodel
        public IDeviceShell Device { get; }

        /// <summary>
        /// Looked up once in the constructor and never reassigned. If the device lacks the
        /// parameter, it stays null and the getters and setters that use it switch to their
        /// fallback paths.
        /// </summary>
        private IntegerDeviceParameter C43293optParameter { get; set; }
        /// <summary>
        /// Nothing in this class writes to the second word; only getters read it.
        /// </summary>
        private IntegerDeviceParameter C43295optParameter { get; set; }

        /// <summary>
        /// Group 1, bits 0..2. The name list includes AnalogInput0Exists because that property
        /// takes its value from this entry whenever the entry holds one.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput0Type> _analogInput0TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput0Type>(OptionsType.ValveOptions, 1, 0, 2, new[] { nameof(AnalogInput0Type), nameof(AnalogInput0Exists) });
        /// <summary>
        /// Consulted only when the entry has no value and C43293opt is absent. The setter updates
        /// it in that same situation, so it works as local storage rather than a constant.
        /// </summary>
        private bool analogInput0ExistsFallback = true;
        public HardwareOptionAnalogInput0Type AnalogInput0Type
        {
            // A missing entry reads as NotExisting here, but AnalogInput0Exists then asks the
            // parameter bit or the fallback field instead. The type can therefore read NotExisting
            // while the input is reported present.
            get => _analogInput0TypeOptions.HasValue ? _analogInput0TypeOptions.Value : HardwareOptionAnalogInput0Type.NotExisting;
            set => _analogInput0TypeOptions.SetValue(value);
        }

        /// <summary>
        /// Reads three sources in order: the type entry (present unless NotExisting), then bit 3 of
        /// C43293opt, then the fallback field. With no entry and the parameter present, the result
        /// is exactly bit 3 of the word, whatever the fallback field holds.
        /// </summary>
        public bool AnalogInput0Exists
        {
            get => _analogInput0TypeOptions.HasValue ? AnalogInput0Type != HardwareOptionAnalogInput0Type.NotExisting
                : C43293optParameter != null ? C43293optParameter.Value.IsBitSet(3)
                : analogInput0ExistsFallback;
            set
            {
                // The entry is written first in every case. True stores raw value 1, which is
                // Diff_pm10V_inkl10kOhm, and false stores NotExisting, so turning existence on
                // overwrites a previously chosen type such as SingleEnded.
                _analogInput0TypeOptions.SetValue((HardwareOptionAnalogInput0Type)(value ? 1 : 0));
                if (C43293optParameter != null)
                {
                    // Bit 3 is changed on a copy of the current word, the copy is handed to
                    // SetWriteLock, and the parameter's bytes are then sent through its own
                    // DeviceShell. All other bits of the word carry over unchanged, which matters
                    // because seven other properties read bits of it.
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 3, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                }
                else if (!_analogInput0TypeOptions.HasValue && analogInput0ExistsFallback != value)
                {
                    analogInput0ExistsFallback = value;
                    OnPropertyChanged(nameof(AnalogInput0Exists));
                }
            }
        }

        /// <summary>
        /// Uses the group 4 entry when it has a value. Without it, the device model decides: a
        /// radial piston pump, digital control valve or axis control valve of generation Div, Nvce,
        /// X15 or Dcv4 reports true, and any other model or generation reports false. Stage type
        /// plays no part here, unlike in IsExternalLVDTExisting.
        /// </summary>
        public bool IsInternalLVDTExisting
        {
            get => _group0x04Option1.HasValue ? Group0x04Option1 == Group0x04Type1.InternalUseNoProtection || Group0x04Option1 == Group0x04Type1.InternalOrExternalUseWithProtection :
                (Device.DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump && ((radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) ||
                (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15) ||
                (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4))) ||
                (Device.DeviceModel is IDigitalControlValveDeviceModel digitalControlValve && ((digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) ||
                (digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                (digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15) ||
                (digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4))) ||
                (Device.DeviceModel is IAxisControlValveDeviceModel axisControlValve && ((axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) ||
                (axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                (axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15) ||
                (axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)));
        }
        /// <summary>
        /// Group 4, bits 0..1. IsInternalLVDTExisting is listed because it switches to this entry
        /// once the entry has a value.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x04Type1> _group0x04Option1 = new EnumOptionsConfigurationEntry<Group0x04Type1>(OptionsType.ValveOptions, 4, 0, 1, new[] { nameof(Group0x04Option1), nameof(IsInternalLVDTExisting) });
        public Group0x04Type1 Group0x04Option1
        {
            get => _group0x04Option1.HasValue ? _group0x04Option1.Value : Group0x04Type1.NotExisting;
            set => _group0x04Option1.SetValue(value);
        }
        /// <summary>
        /// Group 4, bits 2..3; a missing entry reads as PosSekundaerverstaerkungNiedrig.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x04Type2> _group0x04Option2 = new EnumOptionsConfigurationEntry<Group0x04Type2>(OptionsType.ValveOptions, 4, 2, 3, new[] { nameof(Group0x04Option2) });
        public Group0x04Type2 Group0x04Option2
        {
            get => _group0x04Option2.HasValue ? _group0x04Option2.Value : Group0x04Type2.PosSekundaerverstaerkungNiedrig;
            set => _group0x04Option2.SetValue(value);
        }
        /// <summary>
        /// Group 4, bits 7..8. Bits 4..6 of this group are not mapped by this class.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x04LVDT1FreqType> _group0x04LVDT1Freq = new EnumOptionsConfigurationEntry<Group0x04LVDT1FreqType>(OptionsType.ValveOptions, 4, 7, 8, new[] { nameof(Group0x04LVDT1Freq) });
        public Group0x04LVDT1FreqType Group0x04LVDT1Freq
        {
            get => _group0x04LVDT1Freq.HasValue ? _group0x04LVDT1Freq.Value : Group0x04LVDT1FreqType.LVDT1Freq5kHz;
            set => _group0x04LVDT1Freq.SetValue(value);
        }
        /// <summary>
        /// Group 5, bit 0, read as a boolean.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isExternalLVDTExistingOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 5, 0, 0, new[] { nameof(IsExternalLVDTExisting) });
        /// <summary>
        /// For pumps, the model fallback matches IsInternalLVDTExisting, but a digital control
        /// valve or axis control valve must also be StageType.DualStage. For example, an axis
        /// control valve of generation Nvce reports true only when it is dual stage.
        /// </summary>
        public bool IsExternalLVDTExisting
        {
            get => _isExternalLVDTExistingOptions.HasValue ? _isExternalLVDTExistingOptions.Value :
                (Device.DeviceModel is IRadialPistonPumpDeviceModel radialPistonPump && ((radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) ||
                (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15) ||
                (radialPistonPump.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4))) ||
                (Device.DeviceModel is IDigitalControlValveDeviceModel digitalControlValve && ((digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) ||
                (digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                (digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15) ||
                (digitalControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)) && digitalControlValve.StageType == StageType.DualStage) ||
                (Device.DeviceModel is IAxisControlValveDeviceModel axisControlValve && ((axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) ||
                (axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                (axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15) ||
                (axisControlValve.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)) && axisControlValve.StageType == StageType.DualStage);
        }
        /// <summary>
        /// Group 5, bits 4..5.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x05LVDT2FreqType> _group0x05LVDT2Freq = new EnumOptionsConfigurationEntry<Group0x05LVDT2FreqType>(OptionsType.ValveOptions, 5, 4, 5, new[] { nameof(Group0x05LVDT2Freq) });
        public Group0x05LVDT2FreqType Group0x05LVDT2Freq
        {
            get => _group0x05LVDT2Freq.HasValue ? _group0x05LVDT2Freq.Value : Group0x05LVDT2FreqType.LVDT2Freq5kHz;
            set => _group0x05LVDT2Freq.SetValue(value);
        }
        /// <summary>
        /// Group 5, bits 6..7.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x05_1_Option1Type> _group0x05_1_Option1 = new EnumOptionsConfigurationEntry<Group0x05_1_Option1Type>(OptionsType.ValveOptions, 5, 6, 7, new[] { nameof(Group0x05_1_Option1) });
        public Group0x05_1_Option1Type Group0x05_1_Option1
        {
            get => _group0x05_1_Option1.HasValue ? _group0x05_1_Option1.Value : Group0x05_1_Option1Type.AbtastwerteViaFirmware;
            set => _group0x05_1_Option1.SetValue(value);
        }
        /// <summary>
        /// Group 6, bits 0..2, which is wide enough for all six values of Group0x06Type1; a missing
        /// entry reads as value 0.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x06Type1> _group0x06Option1 = new EnumOptionsConfigurationEntry<Group0x06Type1>(OptionsType.ValveOptions, 6, 0, 2, new[] { nameof(Group0x06Option1) });
        public Group0x06Type1 Group0x06Option1
        {
            get => _group0x06Option1.HasValue ? _group0x06Option1.Value : Group0x06Type1.Doppelenstufe_5A;
            set => _group0x06Option1.SetValue(value);
        }
        /// <summary>
        /// Group 7, bit 0, with no device-parameter path. When the entry is missing, the fallback
        /// field in the region at the top keeps the value.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _monitorfunktionOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 7, 0, 0, new[] { nameof(Monitorfunktion) });
        public bool Monitorfunktion
        {
            get => _monitorfunktionOptions.HasValue ? _monitorfunktionOptions.Value : monitorfunktionFallback;
            set
            {
                // SetValue runs first. If the entry still has no value afterwards, the fallback
                // field takes the new value and the change is announced here.
                _monitorfunktionOptions.SetValue(value);
                if (!_monitorfunktionOptions.HasValue && monitorfunktionFallback != value)
                {
                    monitorfunktionFallback = value;
                    OnPropertyChanged(nameof(Monitorfunktion));
                }
            }
        }
        /// <summary>
        /// Group 8, bits 0..1; a missing entry reads as value 0, WithOTP.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x08Type1> _group0x08Option1 = new EnumOptionsConfigurationEntry<Group0x08Type1>(OptionsType.ValveOptions, 8, 0, 1, new[] { nameof(Group0x08Option1) });
        public Group0x08Type1 Group0x08Option1
        {
            get => _group0x08Option1.HasValue ? _group0x08Option1.Value : Group0x08Type1.WithOTP;
            set => _group0x08Option1.SetValue(value);
        }
        /// <summary>
        /// Group 9, bits 6..7.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x09Sub1Type1> _group0x09Sub1Option1 = new EnumOptionsConfigurationEntry<Group0x09Sub1Type1>(OptionsType.ValveOptions, 9, 6, 7, new[] { nameof(Group0x09Sub1Option1) });
        public Group0x09Sub1Type1 Group0x09Sub1Option1
        {
            get => _group0x09Sub1Option1.HasValue ? _group0x09Sub1Option1.Value : Group0x09Sub1Type1.SmpsVersorgtLdoUndCtrl_W701_W703_W705;
            set => _group0x09Sub1Option1.SetValue(value);
        }

        /// <summary>
        /// Group 11, bits 0..2. EnableSignalConfigured is listed because its non-Div branch reads
        /// this option.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0BType1> _group0x0BOption1 = new EnumOptionsConfigurationEntry<Group0x0BType1>(OptionsType.ValveOptions, 11, 0, 2, new[] { nameof(Group0x0BOption1), nameof(EnableSignalConfigured) });
        public Group0x0BType1 Group0x0BOption1
        {
            get => _group0x0BOption1.HasValue ? _group0x0BOption1.Value : Group0x0BType1.NoEnable1Signal;
            set => _group0x0BOption1.SetValue(value);
        }
        /// <summary>
        /// Group 11, bits 3..4.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0BType2> _group0x0BOption2 = new EnumOptionsConfigurationEntry<Group0x0BType2>(OptionsType.ValveOptions, 11, 3, 4, new[] { nameof(Group0x0BOption2) });
        public Group0x0BType2 Group0x0BOption2
        {
            get => _group0x0BOption2.HasValue ? _group0x0BOption2.Value : Group0x0BType2.Leistungsendstufe1HW_Freigabe;
            set => _group0x0BOption2.SetValue(value);
        }
        /// <summary>
        /// Group 11, bits 6..7.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0BType3> _group0x0BOption3 = new EnumOptionsConfigurationEntry<Group0x0BType3>(OptionsType.ValveOptions, 11, 6, 7, new[] { nameof(Group0x0BOption3) });
        public Group0x0BType3 Group0x0BOption3
        {
            get => _group0x0BOption3.HasValue ? _group0x0BOption3.Value : Group0x0BType3.Without2cndPath;
            set => _group0x0BOption3.SetValue(value);
        }
        /// <summary>
        /// The generation comes from ProductType, not straight from the device model. Div asks the
        /// firmware through DeviceSupportsEnableInput and ignores group 11; Nvce, X15 and Dcv4 need
        /// Group0x0BOption1 to differ from NoEnable1Signal; None yields false. On the left of ==
        /// the name is the property, and the member access after it resolves to the enum type, as
        /// C# allows when a property shares its type's name.
        /// </summary>
        public bool EnableSignalConfigured
        {
            get => HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Div ?
            DeviceSupportsEnableInput() :
            (HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce ||
            HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.X15 ||
            HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4) &&
            Group0x0BOption1 != Group0x0BType1.NoEnable1Signal;
            // Assignments are discarded, so a binding can write here without effect; the value is
            // always recomputed.
            set { }
        }

        /// <summary>
        /// Only Ena1VomHauptstecker counts. A missing group 11 entry reads as NoEnable1Signal and
        /// so gives false.
        /// </summary>
        public bool IsDigitalInputSignal1Existing => Group0x0BOption1 == Group0x0BType1.Ena1VomHauptstecker;

        /// <summary>
        /// Starts from true and turns false only for a recognised older firmware: a DCV2 string
        /// with a DV number below 13, or a DCV3 string below 2. For example, DV 12 on DCV2 gives
        /// false and DV 13 gives true. A string that neither IsDcv2 nor IsDcv3 accepts leaves the
        /// result true.
        /// </summary>
        private bool DeviceSupportsEnableInput()
        {
            bool supported = true;
            // The null-conditional yields null when mansfwver is missing or is not a string
            // parameter, and that null is passed to FirmwareVersionProvider as is.
            var firmwareVersionString = (Device.DeviceParameterList.Find("mansfwver") as StringDeviceParameter)?.Value;
            if (FirmwareVersionProvider.IsDcv2(firmwareVersionString))
            {
                if (FirmwareVersionProvider.GetDvNumber(firmwareVersionString) < 13)
                {
                    supported = false;
                }
            }
            else if (FirmwareVersionProvider.IsDcv3(firmwareVersionString))
            {
                if (FirmwareVersionProvider.GetDvNumber(firmwareVersionString) < 2)
                {
                    supported = false;
                }
            }
            return supported;
        }
        /// <summary>
        /// Group 12, bits 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0CType1> _group0x0COption1 = new EnumOptionsConfigurationEntry<Group0x0CType1>(OptionsType.ValveOptions, 12, 0, 2, new[] { nameof(Group0x0COption1) });
        public Group0x0CType1 Group0x0COption1
        {
            get => _group0x0COption1.HasValue ? _group0x0COption1.Value : Group0x0CType1.NoEnable2Signal;
            set => _group0x0COption1.SetValue(value);
        }
        /// <summary>
        /// Group 12, bits 3..4.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0CType2> _group0x0COption2 = new EnumOptionsConfigurationEntry<Group0x0CType2>(OptionsType.ValveOptions, 12, 3, 4, new[] { nameof(Group0x0COption2) });
        public Group0x0CType2 Group0x0COption2
        {
            get => _group0x0COption2.HasValue ? _group0x0COption2.Value : Group0x0CType2.Leistungsendstufe2HW_Freigabe;
            set => _group0x0COption2.SetValue(value);
        }
        /// <summary>
        /// Group 12, bits 6..7.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x0CType3> _group0x0COption3 = new EnumOptionsConfigurationEntry<Group0x0CType3>(OptionsType.ValveOptions, 12, 6, 7, new[] { nameof(Group0x0COption3) });
        public Group0x0CType3 Group0x0COption3
        {
            get => _group0x0COption3.HasValue ? _group0x0COption3.Value : Group0x0CType3.Without2cndPath;
            set => _group0x0COption3.SetValue(value);
        }
        /// <summary>
        /// Only Ena2VomHauptstecker counts; a missing group 12 entry gives false.
        /// </summary>
        public bool IsDigitalInputSignal2Existing => Group0x0COption1 == Group0x0CType1.Ena2VomHauptstecker;

        /// <summary>
        /// Group 14, bits 0..2. Bit 3 of the same group belongs to
        /// IsAnalogInput1LimitCurrentToLessThan10mA.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput1Type> _analogInput1TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput1Type>(OptionsType.ValveOptions, 14, 0, 2, new[] { nameof(AnalogInput1Type), nameof(AnalogInput1Exists) });
        private bool analogInput1ExistsFallback = true;
        public HardwareOptionAnalogInput1Type AnalogInput1Type
        {
            get => _analogInput1TypeOptions.HasValue ? _analogInput1TypeOptions.Value : HardwareOptionAnalogInput1Type.NotExisting;
            set => _analogInput1TypeOptions.SetValue(value);
        }
        /// <summary>
        /// Follows the same three-step order as AnalogInput0Exists, using bit 4 of C43293opt. The
        /// setter writes raw value 1, Differentiell, for true.
        /// </summary>
        public bool AnalogInput1Exists
        {
            get => _analogInput1TypeOptions.HasValue ? AnalogInput1Type != HardwareOptionAnalogInput1Type.NotExisting
                : C43293optParameter != null ? C43293optParameter.Value.IsBitSet(4)
                : analogInput1ExistsFallback;
            set
            {
                _analogInput1TypeOptions.SetValue((HardwareOptionAnalogInput1Type)(value ? 1 : 0));
                if (C43293optParameter != null)
                {
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 4, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                }
                else if (!_analogInput1TypeOptions.HasValue && analogInput1ExistsFallback != value)
                {
                    analogInput1ExistsFallback = value;
                    OnPropertyChanged(nameof(AnalogInput1Exists));
                }
            }
        }
        /// <summary>
        /// Group 14, bit 3. Unlike most boolean options here, a missing entry reads as true.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isAnalogInput1LimitCurrentToLessThan10mA = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 14, 3, 3, new[] { nameof(IsAnalogInput1LimitCurrentToLessThan10mA) });
        public bool IsAnalogInput1LimitCurrentToLessThan10mA
        {
            get => _isAnalogInput1LimitCurrentToLessThan10mA.HasValue ? _isAnalogInput1LimitCurrentToLessThan10mA.Value : true;
            set => _isAnalogInput1LimitCurrentToLessThan10mA.SetValue(value);
        }
        /// <summary>
        /// Group 16, bits 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput2Type> _analogInput2TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput2Type>(OptionsType.ValveOptions, 16, 0, 2, new[] { nameof(AnalogInput2Type), nameof(AnalogInput2Exists) });
        public HardwareOptionAnalogInput2Type AnalogInput2Type
        {
            get => _analogInput2TypeOptions.HasValue ? _analogInput2TypeOptions.Value : HardwareOptionAnalogInput2Type.NotExisting;
            set => _analogInput2TypeOptions.SetValue(value);
        }
        /// <summary>
        /// With no entry, the null-conditional gives a null bool when C43295opt is absent, and ??
        /// then substitutes the constant true; otherwise bit 3 of that word decides. There is no
        /// setter, so existence changes only through AnalogInput2Type or the device word.
        /// </summary>
        public bool AnalogInput2Exists => _analogInput2TypeOptions.HasValue ? AnalogInput2Type != HardwareOptionAnalogInput2Type.NotExisting
            : C43295optParameter?.Value.IsBitSet(3) ?? analogInput2ExistsFallback;
        /// <summary>
        /// Group 17, bits 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput3Type> _analogInput3TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput3Type>(OptionsType.ValveOptions, 17, 0, 2, new[] { nameof(AnalogInput3Type), nameof(AnalogInput3Exists) });
        public HardwareOptionAnalogInput3Type AnalogInput3Type
        {
            get => _analogInput3TypeOptions.HasValue ? _analogInput3TypeOptions.Value : HardwareOptionAnalogInput3Type.NotExisting;
            set => _analogInput3TypeOptions.SetValue(value);
        }
        /// <summary>
        /// Same rule as AnalogInput2Exists, using bit 4 of C43295opt.
        /// </summary>
        public bool AnalogInput3Exists => _analogInput3TypeOptions.HasValue ? AnalogInput3Type != HardwareOptionAnalogInput3Type.NotExisting
            : C43295optParameter?.Value.IsBitSet(4) ?? analogInput3ExistsFallback;
        /// <summary>
        /// Group 18, bits 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogInput4Type> _analogInput4TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogInput4Type>(OptionsType.ValveOptions, 18, 0, 2, new[] { nameof(AnalogInput4Type), nameof(AnalogInput4Exists) });
        public HardwareOptionAnalogInput4Type AnalogInput4Type
        {
            get => _analogInput4TypeOptions.HasValue ? _analogInput4TypeOptions.Value : HardwareOptionAnalogInput4Type.NotExisting;
            set => _analogInput4TypeOptions.SetValue(value);
        }
        /// <summary>
        /// Same rule as AnalogInput2Exists, using bit 5 of C43295opt.
        /// </summary>
        public bool AnalogInput4Exists => _analogInput4TypeOptions.HasValue ? AnalogInput4Type != HardwareOptionAnalogInput4Type.NotExisting
            : C43295optParameter?.Value.IsBitSet(5) ?? analogInput4ExistsFallback;
        /// <summary>
        /// Group 2, bits 0..2, wide enough for values up to Voltage_2_10V (5).
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput0Type> _analogOutput0TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput0Type>(OptionsType.ValveOptions, 2, 0, 2, new[] { nameof(AnalogOutput0Type), nameof(AnalogOutput0Exists) });
        private bool analogOutput0ExistsFallback = true;
        public HardwareOptionAnalogOutput0Type AnalogOutput0Type
        {
            get => _analogOutput0TypeOptions.HasValue ? _analogOutput0TypeOptions.Value : HardwareOptionAnalogOutput0Type.NotExisting;
            set => _analogOutput0TypeOptions.SetValue(value);
        }
        /// <summary>
        /// Bit 7 of C43293opt backs this output when the type entry is empty. The setter writes raw
        /// value 1, StandardVoltage, for true.
        /// </summary>
        public bool AnalogOutput0Exists
        {
            get => _analogOutput0TypeOptions.HasValue ? AnalogOutput0Type != HardwareOptionAnalogOutput0Type.NotExisting
                : C43293optParameter != null ? C43293optParameter.Value.IsBitSet(7)
                : analogOutput0ExistsFallback;
            set
            {
                _analogOutput0TypeOptions.SetValue((HardwareOptionAnalogOutput0Type)(value ? 1 : 0));
                if (C43293optParameter != null)
                {
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 7, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                }
                else if (!_analogOutput0TypeOptions.HasValue && analogOutput0ExistsFallback != value)
                {
                    analogOutput0ExistsFallback = value;
                    OnPropertyChanged(nameof(AnalogOutput0Exists));
                }
            }
        }
        /// <summary>
        /// Group 15, bits 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput1Type> _analogOutput1TypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionAnalogOutput1Type>(OptionsType.ValveOptions, 15, 0, 2, new[] { nameof(AnalogOutput1Type), nameof(AnalogOutput1Exists) });
        private bool analogOutput1ExistsFallback = true;
        public HardwareOptionAnalogOutput1Type AnalogOutput1Type
        {
            get => _analogOutput1TypeOptions.HasValue ? _analogOutput1TypeOptions.Value : HardwareOptionAnalogOutput1Type.NotExisting;
            set => _analogOutput1TypeOptions.SetValue(value);
        }
        /// <summary>
        /// Uses bit 8 of C43293opt, with the same setter flow as AnalogOutput0Exists.
        /// </summary>
        public bool AnalogOutput1Exists
        {
            get => _analogOutput1TypeOptions.HasValue ? AnalogOutput1Type != HardwareOptionAnalogOutput1Type.NotExisting
                : C43293optParameter != null ? C43293optParameter.Value.IsBitSet(8)
                : analogOutput1ExistsFallback;
            set
            {
                _analogOutput1TypeOptions.SetValue((HardwareOptionAnalogOutput1Type)(value ? 1 : 0));
                if (C43293optParameter != null)
                {
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 8, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                }
                else if (!_analogOutput1TypeOptions.HasValue && analogOutput1ExistsFallback != value)
                {
                    analogOutput1ExistsFallback = value;
                    OnPropertyChanged(nameof(AnalogOutput1Exists));
                }
            }
        }
        /// <summary>
        /// Group 13, bit 0. This is a plain boolean, so the setter stores the value itself rather
        /// than a type number.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _digitalOutput0ExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 13, 0, 0, new[] { nameof(DigitalOutput0Exists) });
        private bool digitalOutput0ExistsFallback = true;
        public bool DigitalOutput0Exists
        {
            // Falls back to bit 9 of C43293opt, then to the local field, which starts true.
            get => _digitalOutput0ExistsOptions.HasValue ? _digitalOutput0ExistsOptions.Value
                : C43293optParameter != null ? C43293optParameter.Value.IsBitSet(9)
                : digitalOutput0ExistsFallback;
            set
            {
                _digitalOutput0ExistsOptions.SetValue(value);
                if (C43293optParameter != null)
                {
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 9, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                }
                else if (!_digitalOutput0ExistsOptions.HasValue && digitalOutput0ExistsFallback != value)
                {
                    digitalOutput0ExistsFallback = value;
                    OnPropertyChanged(nameof(DigitalOutput0Exists));
                }
            }
        }
        /// <summary>
        /// Group 13, bit 1, paired with bit 10 of C43293opt.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _digitalOutput1ExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 13, 1, 1, new[] { nameof(DigitalOutput1Exists) });
        private bool digitalOutput1ExistsFallback = true;
        public bool DigitalOutput1Exists
        {
            get => _digitalOutput1ExistsOptions.HasValue ? _digitalOutput1ExistsOptions.Value
                : C43293optParameter != null ? C43293optParameter.Value.IsBitSet(10)
                : digitalOutput1ExistsFallback;
            set
            {
                _digitalOutput1ExistsOptions.SetValue(value);
                if (C43293optParameter != null)
                {
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 10, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                }
                else if (!_digitalOutput1ExistsOptions.HasValue && digitalOutput1ExistsFallback != value)
                {
                    digitalOutput1ExistsFallback = value;
                    OnPropertyChanged(nameof(DigitalOutput1Exists));
                }
            }
        }
        /// <summary>
        /// Group 13, bit 2, paired with bit 11 of C43293opt. Its fallback field lives in the region
        /// at the top and starts false, unlike the true defaults of outputs 0 and 1.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _digitalOutput2PreparedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 13, 2, 2, new[] { nameof(DigitalOutput2Prepared) });
        public bool DigitalOutput2Prepared
        {
            get => _digitalOutput2PreparedOptions.HasValue ? _digitalOutput2PreparedOptions.Value
                : C43293optParameter != null ? C43293optParameter.Value.IsBitSet(11)
                : digitalOutput2PreparedFallback;
            set
            {
                _digitalOutput2PreparedOptions.SetValue(value);
                if (C43293optParameter != null)
                {
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 11, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                }
                else if (!_digitalOutput2PreparedOptions.HasValue && digitalOutput2PreparedFallback != value)
                {
                    digitalOutput2PreparedFallback = value;
                    OnPropertyChanged(nameof(DigitalOutput2Prepared));
                }
            }
        }
        /// <summary>
        /// Group 20, bits 0..1.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x14Type1> _group0x14Option1 = new EnumOptionsConfigurationEntry<Group0x14Type1>(OptionsType.ValveOptions, 20, 0, 1, new[] { nameof(Group0x14Option1) });
        public Group0x14Type1 Group0x14Option1
        {
            get => _group0x14Option1.HasValue ? _group0x14Option1.Value : Group0x14Type1.NotAvailable;
            set => _group0x14Option1.SetValue(value);
        }
        /// <summary>
        /// Group 20, bits 4..5.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<Group0x14Type2> _group0x14Option2 = new EnumOptionsConfigurationEntry<Group0x14Type2>(OptionsType.ValveOptions, 20, 4, 5, new[] { nameof(Group0x14Option2) });
        public Group0x14Type2 Group0x14Option2
        {
            get => _group0x14Option2.HasValue ? _group0x14Option2.Value : Group0x14Type2.NotAvailable;
            set => _group0x14Option2.SetValue(value);
        }
        /// <summary>
        /// Group 21, bit 0, with no device-word path; a missing entry reads as false.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _digitalOutput2ExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 21, 0, 0, new[] { nameof(DigitalOutput2Exists) });
        public bool DigitalOutput2Exists
        {
            get => _digitalOutput2ExistsOptions.HasValue && _digitalOutput2ExistsOptions.Value;
            set
            {
                _digitalOutput2ExistsOptions.SetValue(value);
                // The notification fires on every assignment, even when the value is unchanged.
                OnPropertyChanged(nameof(DigitalOutput2Exists));
            }
        }
        /// <summary>
        /// Group 21, bit 1, following the same pattern as DigitalOutput2Exists.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _digitalOutput2MonitoringExistsOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 21, 1, 1, new[] { nameof(DigitalOutput2MonitoringExists) });
        public bool DigitalOutput2MonitoringExists
        {
            get => _digitalOutput2MonitoringExistsOptions.HasValue && _digitalOutput2MonitoringExistsOptions.Value;
            set
            {
                _digitalOutput2MonitoringExistsOptions.SetValue(value);
                OnPropertyChanged(nameof(DigitalOutput2MonitoringExists));
            }
        }
        /// <summary>
        /// Group 22, bit 0.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _internalPressureSensorConfiguredOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 22, 0, 0, new[] { nameof(InternalPressureSensorConfigured) });
        public bool InternalPressureSensorConfigured
        {
            // With no entry, bit 6 of C43293opt counts only for non-pump models. A radial piston
            // pump reads false whatever bit 6 holds, even right after this setter has set it.
            get => _internalPressureSensorConfiguredOptions.HasValue ? _internalPressureSensorConfiguredOptions.Value
                : C43293optParameter != null ? (C43293optParameter.Value.IsBitSet(6) && !(Device.DeviceModel is IRadialPistonPumpDeviceModel))
                : internalPressureSensorConfiguredFallback;
            set
            {
                _internalPressureSensorConfiguredOptions.SetValue(value);
                if (C43293optParameter != null)
                {
                    var v = C43293optParameter.Value;
                    BitOperations.SetBit(ref v, 6, value);
                    C43293optParameter.SetWriteLock(v);
                    C43293optParameter.DeviceShell.Write(C43293optParameter, C43293optParameter.ToByteArray());
                    // This setter announces the change itself after writing the word, unlike the
                    // other setters that write C43293opt.
                    OnPropertyChanged(nameof(InternalPressureSensorConfigured));
                }
                else if (!_internalPressureSensorConfiguredOptions.HasValue && internalPressureSensorConfiguredFallback != value)
                {
                    internalPressureSensorConfiguredFallback = value;
                    OnPropertyChanged(nameof(InternalPressureSensorConfigured));
                }
            }
        }
        /// <summary>
        /// Starts true; C# permits a field to be declared after the property that uses it.
        /// </summary>
        private bool internalPressureSensorConfiguredFallback = true;
        /// <summary>
        /// Group 23, bits 0..2. The three sensor flags are listed because they are computed from
        /// this value.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<PressureSensorsConfigurationType> _pressureSensorsConfigurationOptions = new EnumOptionsConfigurationEntry<PressureSensorsConfigurationType>(OptionsType.ValveOptions, 23, 0, 2, new[] { nameof(PressureSensorsConfiguration), nameof(IsPressureSensorAConfigured), nameof(IsPressureSensorBConfigured), nameof(IsPressureSensorPConfigured) });
        public PressureSensorsConfigurationType PressureSensorsConfiguration
        {
            get => _pressureSensorsConfigurationOptions.HasValue ? _pressureSensorsConfigurationOptions.Value : PressureSensorsConfigurationType.None;
            set => _pressureSensorsConfigurationOptions.SetValue(value);
        }
        /// <summary>
        /// A sensor counts as configured under All or under any No-variant that excludes a
        /// different sensor. For example, NoA gives B and P true and A false; a missing entry reads
        /// as None, so all three are false.
        /// </summary>
        public bool IsPressureSensorAConfigured => PressureSensorsConfiguration == PressureSensorsConfigurationType.All ||
                                                    PressureSensorsConfiguration == PressureSensorsConfigurationType.NoB ||
                                                    PressureSensorsConfiguration == PressureSensorsConfigurationType.NoP;
        public bool IsPressureSensorBConfigured => PressureSensorsConfiguration == PressureSensorsConfigurationType.All ||
                                                    PressureSensorsConfiguration == PressureSensorsConfigurationType.NoA ||
                                                    PressureSensorsConfiguration == PressureSensorsConfigurationType.NoP;
        public bool IsPressureSensorPConfigured => PressureSensorsConfiguration == PressureSensorsConfigurationType.All ||
                                                    PressureSensorsConfiguration == PressureSensorsConfigurationType.NoA ||
                                                    PressureSensorsConfiguration == PressureSensorsConfigurationType.NoB;
        /// <summary>
        /// Group 24, bits 0..1; IsCanServiceInterface is listed because it derives from this value.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionCanServiceInterface> _canServiceInterfaceTerminatingResistorOptions = new EnumOptionsConfigurationEntry<HardwareOptionCanServiceInterface>(OptionsType.ValveOptions, 24, 0, 1, new[] { nameof(CanServiceInterfaceTerminatingResistor), nameof(IsCanServiceInterface) });
        public HardwareOptionCanServiceInterface CanServiceInterfaceTerminatingResistor
        {
            get => _canServiceInterfaceTerminatingResistorOptions.HasValue ? _canServiceInterfaceTerminatingResistorOptions.Value : HardwareOptionCanServiceInterface.CanServiceInterfaceNotExisting;
            set => _canServiceInterfaceTerminatingResistorOptions.SetValue(value);
        }
        /// <summary>
        /// True for any of the three resistor variants. A missing entry reads as
        /// CanServiceInterfaceNotExisting, which gives false.
        /// </summary>
        public bool IsCanServiceInterface => CanServiceInterfaceTerminatingResistor != HardwareOptionCanServiceInterface.CanServiceInterfaceNotExisting;
        private readonly BooleanOptionsConfigurationEntry _isCanServiceInterface24VSupplyOutputOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 24, 2, 2, new[] { nameof(IsCanServiceInterface24VSupplyOutput) });
        /// <summary>
        /// Group 24, bit 2. This property is read-only and reads false when the entry is missing.
        /// </summary>
        public bool IsCanServiceInterface24VSupplyOutput => _isCanServiceInterface24VSupplyOutputOptions.HasValue && _isCanServiceInterface24VSupplyOutputOptions.Value;
        /// <summary>
        /// Group 26, bits 0..3.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<FieldBus> _fieldbusOptions = new EnumOptionsConfigurationEntry<FieldBus>(OptionsType.ValveOptions, 26, 0, 3, new[] { nameof(Fieldbus) });
        public FieldBus Fieldbus
        {
            get => _fieldbusOptions.HasValue ? _fieldbusOptions.Value : FieldBus.None;
            set => _fieldbusOptions.SetValue(value);
        }
        /// <summary>
        /// Group 26, bits 6..9. This second fieldbus uses the same enum and width; bits 4..5 of the
        /// group are not mapped here.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<FieldBus> _fieldbus2Options = new EnumOptionsConfigurationEntry<FieldBus>(OptionsType.ValveOptions, 26, 6, 9, new[] { nameof(Fieldbus2) });
        public FieldBus Fieldbus2
        {
            get => _fieldbus2Options.HasValue ? _fieldbus2Options.Value : FieldBus.None;
            set => _fieldbus2Options.SetValue(value);
        }
        /// <summary>
        /// Group 30, bits 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HardwareOptionShutdownType> _shutdownTypeOptions = new EnumOptionsConfigurationEntry<HardwareOptionShutdownType>(OptionsType.ValveOptions, 30, 0, 2, new[] { nameof(HardwareOptionShutdownType) });
        public HardwareOptionShutdownType ShutdownType
        {
            get => _shutdownTypeOptions.HasValue ? _shutdownTypeOptions.Value : HardwareOptionShutdownType.NotAvailable;
            set => _shutdownTypeOptions.SetValue(value);
        }
        /// <summary>
        /// Group 128, bit 0. Its three dependent names match those of the bits 6..11 entry, so a
        /// change to either refreshes the same properties.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _productTypeOptionsSubIndex0 = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 128, 0, 0, new[] { nameof(ProductType), nameof(HydraulicDeviceHardwareGeneration), nameof(EnableSignalConfigured) });
        /// <summary>
        /// Six bits, 6..11, so raw values run from 0 to 63, and the top value coincides with
        /// NotFound.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<DiverseSoftwareOptionsDeviceGeneration> _productTypeOptions = new EnumOptionsConfigurationEntry<DiverseSoftwareOptionsDeviceGeneration>(OptionsType.ValveOptions, 128, 6, 11, new[] { nameof(ProductType), nameof(HydraulicDeviceHardwareGeneration), nameof(EnableSignalConfigured) });
        public DiverseSoftwareOptionsDeviceGeneration ProductType
        {
            get
            {
                // NotFound marks that no source has decided yet; each later step runs only while
                // the result still holds it.
                var result = DiverseSoftwareOptionsDeviceGeneration.NotFound;
                if (_productTypeOptionsSubIndex0.HasValue)
                {
                    if (!_productTypeOptionsSubIndex0.Value)
                    {
                        result = DiverseSoftwareOptionsDeviceGeneration.DCV2;
                    }
                }
                // Reached when bit 0 is stored as true or has no entry at all. If the raw value
                // read here equals NotFound, the result stays undecided and the code moves on.
                if (result == DiverseSoftwareOptionsDeviceGeneration.NotFound && _productTypeOptions.HasValue)
                {
                    result = _productTypeOptions.Value;
                }
                if (result == DiverseSoftwareOptionsDeviceGeneration.NotFound)
                {
                    // The last resort is the model's hardware generation. For example, bit 0 set,
                    // no bits 6..11 entry and a model of generation X15 give X15.
                    if (Device.DeviceModel is IHydraulicDeviceModel m)
                    {
                        // Generations outside these four fall out of the switch and NotFound is
                        // returned. A model that is not an IHydraulicDeviceModel also gets
                        // NotFound.
                        switch (m.HardwareGeneration)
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
                    }
                }
                return result;
            }
            // The setter writes bits 6..11 only. While bit 0 of group 128 is clear, the getter
            // returns DCV2 whatever generation is written.
            set => _productTypeOptions.SetValue(value);
        }
        /// <summary>
        /// Reverses the model mapping in ProductType: DCV2 gives Div, DCV3 gives Nvce, X15 gives
        /// X15 and DCV4 gives Dcv4, while NotFound and any unnamed raw value give None. Many
        /// getters below take their defaults from this property.
        /// </summary>
        public HydraulicDeviceHardwareGeneration HydraulicDeviceHardwareGeneration
        {
            get
            {
                switch (ProductType)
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
        /// <summary>
        /// Group 128, bit 1; a missing entry reads as BigEndian.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<ByteOrder> _getByteOrderOptions = new EnumOptionsConfigurationEntry<ByteOrder>(OptionsType.ValveOptions, 128, 1, 1, new[] { nameof(GetByteOrder) });
        public ByteOrder GetByteOrder
        {
            get => _getByteOrderOptions.HasValue ? _getByteOrderOptions.Value : ByteOrder.BigEndian;
            set => _getByteOrderOptions.SetValue(value);
        }
        /// <summary>
        /// Group 129 holds four six-bit fields, read as strings, at bits 0..5, 6..11, 12..17 and
        /// 18..23. Each field lists VdmaRevision so that the joined string is refreshed as well.
        /// </summary>
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar1Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 0, 5, new[] { nameof(VdmaRevisionChar1), nameof(VdmaRevision) });
        public string VdmaRevisionChar1
        {
            get => _vdmaRevisionChar1Options.HasValue ? _vdmaRevisionChar1Options.Value : "";
            set => _vdmaRevisionChar1Options.SetValue(value);
        }
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar2Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 6, 11, new[] { nameof(VdmaRevisionChar2), nameof(VdmaRevision) });
        public string VdmaRevisionChar2
        {
            get => _vdmaRevisionChar2Options.HasValue ? _vdmaRevisionChar2Options.Value : "";
            set => _vdmaRevisionChar2Options.SetValue(value);
        }
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar3Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 12, 17, new[] { nameof(VdmaRevisionChar3), nameof(VdmaRevision) });
        public string VdmaRevisionChar3
        {
            get => _vdmaRevisionChar3Options.HasValue ? _vdmaRevisionChar3Options.Value : "";
            set => _vdmaRevisionChar3Options.SetValue(value);
        }
        private readonly StringOptionsConfigurationEntry _vdmaRevisionChar4Options = new StringOptionsConfigurationEntry(OptionsType.ValveOptions, 129, 18, 23, new[] { nameof(VdmaRevisionChar4), nameof(VdmaRevision) });
        public string VdmaRevisionChar4
        {
            get => _vdmaRevisionChar4Options.HasValue ? _vdmaRevisionChar4Options.Value : "";
            set => _vdmaRevisionChar4Options.SetValue(value);
        }
        /// <summary>
        /// Recomputed on each read. A missing part contributes an empty string, so with only the
        /// first two parts present the result is those two joined.
        /// </summary>
        public string VdmaRevision => VdmaRevisionChar1 + VdmaRevisionChar2 + VdmaRevisionChar3 + VdmaRevisionChar4;

        /// <summary>
        /// Group 130, bits 0..6, hold seven CANopen feature flags of one bit each. Every one of
        /// them reads true when its entry is missing.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoSegmentedSupportedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 0, 0, new[] { nameof(IsCanOpenSdoSegmentedSupported) });
        public bool IsCanOpenSdoSegmentedSupported
        {
            get => _isCanOpenSdoSegmentedSupportedOptions.HasValue ? _isCanOpenSdoSegmentedSupportedOptions.Value : true;
            set => _isCanOpenSdoSegmentedSupportedOptions.SetValue(value);
        }
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoExpeditedSupportedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 1, 1, new[] { nameof(IsCanOpenSdoExpeditedSupported) });
        public bool IsCanOpenSdoExpeditedSupported
        {
            get => _isCanOpenSdoExpeditedSupportedOptions.HasValue ? _isCanOpenSdoExpeditedSupportedOptions.Value : true;
            set => _isCanOpenSdoExpeditedSupportedOptions.SetValue(value);
        }
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoBlockTransferSupportedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 2, 2, new[] { nameof(IsCanOpenSdoBlockTransferSupported) });
        public bool IsCanOpenSdoBlockTransferSupported
        {
            get => _isCanOpenSdoBlockTransferSupportedOptions.HasValue ? _isCanOpenSdoBlockTransferSupportedOptions.Value : true;
            set => _isCanOpenSdoBlockTransferSupportedOptions.SetValue(value);
        }
        private readonly BooleanOptionsConfigurationEntry _isCanOpenSdoPdoSupportedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 3, 3, new[] { nameof(IsCanOpenSdoPdoSupported) });
        public bool IsCanOpenSdoPdoSupported
        {
            get => _isCanOpenSdoPdoSupportedOptions.HasValue ? _isCanOpenSdoPdoSupportedOptions.Value : true;
            set => _isCanOpenSdoPdoSupportedOptions.SetValue(value);
        }
        private readonly BooleanOptionsConfigurationEntry _isCanOpenNmtSupportedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 4, 4, new[] { nameof(IsCanOpenNmtSupported) });
        public bool IsCanOpenNmtSupported
        {
            get => _isCanOpenNmtSupportedOptions.HasValue ? _isCanOpenNmtSupportedOptions.Value : true;
            set => _isCanOpenNmtSupportedOptions.SetValue(value);
        }
        private readonly BooleanOptionsConfigurationEntry _isCanOpenEmergencySupportedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 5, 5, new[] { nameof(IsCanOpenEmergencySupported) });
        public bool IsCanOpenEmergencySupported
        {
            get => _isCanOpenEmergencySupportedOptions.HasValue ? _isCanOpenEmergencySupportedOptions.Value : true;
            set => _isCanOpenEmergencySupportedOptions.SetValue(value);
        }
        /// <summary>
        /// Group 130, bit 6, the last of the seven flags.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isCanOpenLssSupportedOptions = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 130, 6, 6, new[] { nameof(IsCanOpenLssSupported) });
        public bool IsCanOpenLssSupported
        {
            get => _isCanOpenLssSupportedOptions.HasValue ? _isCanOpenLssSupportedOptions.Value : true;
            set => _isCanOpenLssSupportedOptions.SetValue(value);
        }
        /// <summary>
        /// Group 131, bits 0..2.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesTransducerInterface> _transducerInterfaceOptions = new EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesTransducerInterface>(OptionsType.ValveOptions, 131, 0, 2, new[] { nameof(TransducerInterface) });
        /// <summary>
        /// Works in three steps: the stored option is used first; otherwise X15 reads as not
        /// available; otherwise the device's parameter list is probed, and the interface counts as
        /// available if either the vlvtrdmax/vlvtrdstc[0] pair or the drvtrdmax/drvtrdstc[0] pair
        /// exists.
        /// </summary>
        public SoftwareOptionsSoftwareFeaturesTransducerInterface TransducerInterface
        {
            get
            {
                if (_transducerInterfaceOptions.HasValue)
                {
                    return _transducerInterfaceOptions.Value;
                }
                else if (HydraulicDeviceHardwareGeneration == HydraulicDeviceHardwareGeneration.X15)
                {
                    return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceNotAvailable;
                }
                else
                {
                    if (Device.DeviceModel is IHydraulicDeviceModel hydraulicDeviceModel)
                    {
                        // The lookup goes through the model's DeviceShell, not through Device.
                        // Both names of a pair must be found; one alone is not enough.
                        var vlvtrdmaxParameter = hydraulicDeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdmax");
                        var vlvtrdstcParameter = hydraulicDeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdstc[0]");
                        if (vlvtrdmaxParameter != null && vlvtrdstcParameter != null)
                        {
                            return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceAvailable;
                        }
                        var drvtrdmaxParameter = hydraulicDeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdmax");
                        var drvtrdstcParameter = hydraulicDeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdstc[0]");
                        if (drvtrdmaxParameter != null && drvtrdstcParameter != null)
                        {
                            return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceAvailable;
                        }
                    }
                    // Also reached for a model that is not an IHydraulicDeviceModel.
                    return SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceNotAvailable;
                }
            }
            set => _transducerInterfaceOptions.SetValue(value);
        }
        /// <summary>
        /// Group 131, bits 3..5.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesEventHandler> _eventHandlerAvailableOptions = new EnumOptionsConfigurationEntry<SoftwareOptionsSoftwareFeaturesEventHandler>(OptionsType.ValveOptions, 131, 3, 5, new[] { nameof(EventHandlerAvailable) });
        /// <summary>
        /// Follows the same order as TransducerInterface: the stored option, then X15 as not
        /// available, then whether evtena[0] exists in the device's parameter list.
        /// </summary>
        public SoftwareOptionsSoftwareFeaturesEventHandler EventHandlerAvailable
        {
            get
            {
                if (_eventHandlerAvailableOptions.HasValue)
                {
                    return _eventHandlerAvailableOptions.Value;
                }
                else if (HydraulicDeviceHardwareGeneration.Equals(HydraulicDeviceHardwareGeneration.X15))
                {
                    return SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerNotAvailable;
                }
                else
                {
                    if (Device.DeviceModel is IHydraulicDeviceModel hydraulicDeviceModel)
                    {
                        var evtenaParameter = hydraulicDeviceModel.DeviceShell.DeviceParameterList.Find("evtena[0]");
                        if (evtenaParameter != null)
                        {
                            return SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerAvailable;
                        }
                    }
                    return SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerNotAvailable;
                }
            }
            set => _eventHandlerAvailableOptions.SetValue(value);
        }
        /// <summary>
        /// Group 131, bit 6.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionSetpointConditioning_ScalingActiveSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 6, 6, new[] { nameof(IsSpoolPositionSetpointConditioning_ScalingActiveSupported) });
        /// <summary>
        /// When the entry is missing, this reads true for Nvce, X15 and Dcv4 and false for Div and
        /// None. Bits 7 to 10 below follow the same rule.
        /// </summary>
        public bool IsSpoolPositionSetpointConditioning_ScalingActiveSupported
        {
            get
            {
                if (_isSpoolPositionSetpointConditioning_ScalingActiveSupported.HasValue)
                {
                    return _isSpoolPositionSetpointConditioning_ScalingActiveSupported.Value;
                }
                else
                {
                    return HydraulicDeviceHardwareGeneration switch
                    {
                        HydraulicDeviceHardwareGeneration.Nvce or HydraulicDeviceHardwareGeneration.X15 or HydraulicDeviceHardwareGeneration.Dcv4 => true,
                        _ => false,
                    };
                }
            }
            set => _isSpoolPositionSetpointConditioning_ScalingActiveSupported.SetValue(value);
        }

        /// <summary>
        /// Group 131, bit 7.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionSetpointConditioning_LimitTouchCheckSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 7, 7, new[] { nameof(IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported) });
        public bool IsSpoolPositionSetpointConditioning_LimitTouchCheckSupported
        {
            get
            {
                if (_isSpoolPositionSetpointConditioning_LimitTouchCheckSupported.HasValue)
                {
                    return _isSpoolPositionSetpointConditioning_LimitTouchCheckSupported.Value;
                }
                else
                {
                    return HydraulicDeviceHardwareGeneration switch
                    {
                        HydraulicDeviceHardwareGeneration.Nvce or HydraulicDeviceHardwareGeneration.X15 or HydraulicDeviceHardwareGeneration.Dcv4 => true,
                        _ => false,
                    };
                }
            }
            set => _isSpoolPositionSetpointConditioning_LimitTouchCheckSupported.SetValue(value);
        }
        /// <summary>
        /// Group 131, bit 8.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 8, 8, new[] { nameof(IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported) });
        public bool IsSpoolPositionActuatorConditioning_DirectionalGainScalingSupported
        {
            get
            {
                if (_isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported.HasValue)
                {
                    return _isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported.Value;
                }
                else
                {
                    return HydraulicDeviceHardwareGeneration switch
                    {
                        HydraulicDeviceHardwareGeneration.Nvce or HydraulicDeviceHardwareGeneration.X15 or HydraulicDeviceHardwareGeneration.Dcv4 => true,
                        _ => false,
                    };
                }
            }
            set => _isSpoolPositionActuatorConditioning_DirectionalGainScalingSupported.SetValue(value);
        }
        /// <summary>
        /// Group 131, bit 9.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 9, 9, new[] { nameof(IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported) });
        public bool IsSpoolPositionActuatorConditioning_CompensateCharacteristicSupported
        {
            get
            {
                if (_isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported.HasValue)
                {
                    return _isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported.Value;
                }
                else
                {
                    return HydraulicDeviceHardwareGeneration switch
                    {
                        HydraulicDeviceHardwareGeneration.Nvce or HydraulicDeviceHardwareGeneration.X15 or HydraulicDeviceHardwareGeneration.Dcv4 => true,
                        _ => false,
                    };
                }
            }
            set => _isSpoolPositionActuatorConditioning_CompensateCharacteristicSupported.SetValue(value);
        }
        /// <summary>
        /// Group 131, bit 10.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isSpoolPositionActuatorConditioning_ZeroCorrectionSupported = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 10, 10, new[] { nameof(IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported) });
        public bool IsSpoolPositionActuatorConditioning_ZeroCorrectionSupported
        {
            get
            {
                if (_isSpoolPositionActuatorConditioning_ZeroCorrectionSupported.HasValue)
                {
                    return _isSpoolPositionActuatorConditioning_ZeroCorrectionSupported.Value;
                }
                else
                {
                    return HydraulicDeviceHardwareGeneration switch
                    {
                        HydraulicDeviceHardwareGeneration.Nvce or HydraulicDeviceHardwareGeneration.X15 or HydraulicDeviceHardwareGeneration.Dcv4 => true,
                        _ => false,
                    };
                }
            }
            set => _isSpoolPositionActuatorConditioning_ZeroCorrectionSupported.SetValue(value);
        }
        /// <summary>
        /// Group 131, bit 18. Unlike bits 6..10, it has no generation default and reads false when
        /// the entry is missing.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isInputLimiterAvailable = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 131, 18, 18, new[] { nameof(IsInputLimiterAvailable) });
        public bool IsInputLimiterAvailable
        {
            get => _isInputLimiterAvailable.HasValue && _isInputLimiterAvailable.Value;
            set => _isInputLimiterAvailable.SetValue(value);
        }
        /// <summary>
        /// Group 176, bits 18..19. This group lies in the merged mechanical range 176..239 and is
        /// shared with SymbolSourceNumber.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<HydraulicSymbolSource> _symbolSourceOptions = new EnumOptionsConfigurationEntry<HydraulicSymbolSource>(OptionsType.ValveOptions, 176, 18, 19, new[] { nameof(SymbolSource) });
        public HydraulicSymbolSource SymbolSource
        {
            get => _symbolSourceOptions.HasValue ? _symbolSourceOptions.Value : HydraulicSymbolSource.Ii;
            set => _symbolSourceOptions.SetValue(value);
        }

        /// <summary>
        /// Bits 0..17 of group 176. Eighteen bits allow values from 0 to 262143; a missing entry
        /// reads as 0.
        /// </summary>
        private readonly IntegerOptionsConfigurationEntry _symbolSourceNumberOptions = new IntegerOptionsConfigurationEntry(OptionsType.ValveOptions, 176, 0, 17, new[] { nameof(SymbolSourceNumber) });
        public int SymbolSourceNumber
        {
            get => _symbolSourceNumberOptions.HasValue ? _symbolSourceNumberOptions.Value : 0;
            set => _symbolSourceNumberOptions.SetValue(value);
        }

        /// <summary>
        /// Group 177, bit 0, a single bit holding the two enum values.
        /// </summary>
        private readonly EnumOptionsConfigurationEntry<MechanicalOptionsActuatorProperties> _actuatorProperties = new EnumOptionsConfigurationEntry<MechanicalOptionsActuatorProperties>(OptionsType.ValveOptions, 177, 0, 0, new[] { nameof(ActuatorProperties) });
        /// <summary>
        /// Without a stored option, the choice follows ProductType, which may itself come from the
        /// device model. DCV2 and DCV3 give unipolar for a radial piston pump and bipolar
        /// otherwise, X15 gives unipolar and DCV4 bipolar. For example, a digital control valve
        /// reported as DCV3 reads BipolarActuator.
        /// </summary>
        public MechanicalOptionsActuatorProperties ActuatorProperties
        {
            get
            {
                if (_actuatorProperties.HasValue)
                {
                    return _actuatorProperties.Value;
                }
                else
                {
                    switch (ProductType)
                    {
                        case DiverseSoftwareOptionsDeviceGeneration.DCV2:
                        case DiverseSoftwareOptionsDeviceGeneration.DCV3:
                            if (Device.DeviceModel is IRadialPistonPumpDeviceModel)
                            {
                                return MechanicalOptionsActuatorProperties.UnipolarActuator;
                            }
                            else
                            {
                                return MechanicalOptionsActuatorProperties.BipolarActuator;
                            }
                        case DiverseSoftwareOptionsDeviceGeneration.X15: return MechanicalOptionsActuatorProperties.UnipolarActuator;
                        case DiverseSoftwareOptionsDeviceGeneration.DCV4: return MechanicalOptionsActuatorProperties.BipolarActuator;
                        default: return MechanicalOptionsActuatorProperties.UnipolarActuator; // Falback
                    }
                }
            }
            set => _actuatorProperties.SetValue(value);
        }

        /// <summary>
        /// Group 253, bits 0..4, so values from 0 to 31. Group 253 is the one appended to
        /// SoftwareOptions in the constructor.
        /// </summary>
        private readonly IntegerOptionsConfigurationEntry _revisionOfValveOptionWord = new IntegerOptionsConfigurationEntry(OptionsType.ValveOptions, 253, 0, 4, new[] { nameof(RevisionOfValveOptionWord) });
        public int RevisionOfValveOptionWord
        {
            get => _revisionOfValveOptionWord.HasValue ? _revisionOfValveOptionWord.Value : 0;
            set => _revisionOfValveOptionWord.SetValue(value);
        }

        /// <summary>
        /// Group 253, bit 5; a missing entry reads as false.
        /// </summary>
        private readonly BooleanOptionsConfigurationEntry _isVlvoptSetFromTeststand = new BooleanOptionsConfigurationEntry(OptionsType.ValveOptions, 253, 5, 5, new[] { nameof(IsVlvoptSetFromTeststand) });
        public bool IsVlvoptSetFromTeststand
        {
            get => _isVlvoptSetFromTeststand.HasValue && _isVlvoptSetFromTeststand.Value;
            set => _isVlvoptSetFromTeststand.SetValue(value);
        }

        /// <summary>
        /// No options entry backs this property. With C43295opt present, it is true when bit 7 or
        /// bit 8 is set, so either bit alone is enough; without the parameter, it is the constant
        /// true from the fallback region.
        /// </summary>
        public bool DigitalInputExists => C43295optParameter == null ? digitalInputExistsFallback
            : C43295optParameter.Value.IsBitSet(7) || C43295optParameter.Value.IsBitSet(8);
        /// <summary>
        /// Both properties always return true.
        /// </summary>
        public bool InternalLvdtConfigured => true;
        public bool ExternalLvdtConfigured => true;

        /// <summary>
        /// The names are copied into a list before the loop and raised in order, with duplicates
        /// raised again. A null argument makes ToList throw ArgumentNullException.
        /// </summary>
        public void RaisePropertyChangedEvents(IEnumerable<string> propertyNames)
        {
            propertyNames.ToList().ForEach(x => OnPropertyChanged(x));
        }

        /// <summary>
        /// Main, daughter and extension board types search their own SingleOptionsGroup lists, and
        /// ModelOptions searches MechanicOptions. Any other type, ValveOptions and MechanicOptions
        /// included, falls through to the merged lists. FirstOrDefault returns null when no group
        /// carries the number.
        /// </summary>
        public OptionsGroupBase Find(OptionsType optionsType, int groupNumber)
        {
            if (optionsType == OptionsType.MainBoardOptions)
            {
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
                return MechanicOptions.FirstOrDefault(x => x.GroupNumber == groupNumber);
            }

            // The merged lists are tried in order: electronic, then mechanical, then software.
            // Their ranges (1..127, 176..239, and 128..175 plus 253) do not overlap, so at most
            // one list can match.
            return ElectronicHardwareOptions.FirstOrDefault(x => x.GroupNumber == groupNumber) ??
                MechanicalHardwareOptions.FirstOrDefault(x => x.GroupNumber == groupNumber) ??
                SoftwareOptions.FirstOrDefault(x => x.GroupNumber == groupNumber);
        }
    }
}
