/*
 * Runs a step-by-step dialog that gathers the settings for a new device shell and, when the user
 * confirms, registers the shell with DeviceShellDetector.Current. The static constructor builds
 * the commands once. Each command receives the view model or its AddDeviceWindow as its parameter,
 * and uses it to move ConfigurationStep back and forth, close the window, or import firmware XML
 * and valve options files into storage. Property setters keep dependent values in step: changing
 * DeviceType rewrites capability bits and resets the pressure sensor default, and the FieldBusType
 * and FirmwareVersion getters fall back to values the converters offer for the current selection.
 * On OK, addDevice builds the DeviceShell, and for hydraulic models it attaches an offline
 * initialization action that replays a valve options log as parameter writes and routes transducer
 * inputs.
 */
using Microsoft.Win32;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using Valrolor.Windows;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Holds the state of one device being added. The Cancel and OK commands act only when an
    /// AddDeviceWindow's DataContext is of this type.
    /// </summary>
    public class AddDeviceViewModel : ViewModelBase
    {
        #region private properties

        /// <summary>
        /// Current wizard page. BackStepCommand and NextStepCommand change it by one, or by two for
        /// generation Div firmware.
        /// </summary>
        private ConfigurationStep _configurationStep;
        private DeviceType _deviceType;
        private FieldBusType _fieldBusType;
        private string _firmwareVersion;
        private string _description;
        private string _modelName;
        /// <summary>
        /// Bit field of capability flags, handed unchanged to the DeviceShell. The constructor sets
        /// bits 24 to 29, and the DeviceType setter rewrites bits 0, 12, 15, 18 and 20.
        /// </summary>
        private long _deviceCapability;
        private string _valveOptionsConfiguration;
        /// <summary>
        /// Null means no choice yet. The getter then derives a default from DeviceType, and the
        /// DeviceType setter resets the field to null so the default is derived again.
        /// </summary>
        private bool? _internalPressureSensorConfigured;
        private PressureSensorsConfigurationType _pressureSensorsConfigurationType;

        /// <summary>
        /// Text exactly as the user entered it, decimal or 0x-prefixed hex. The parsed number is
        /// kept in the private VendorId property, so the text and the number are stored separately.
        /// </summary>
        private string _vendorIdString;

        private string _productCodeString;

        private string _revisionNumberString;

        private string _serialNumberString;

        private bool _isConnected;

        /// <summary>
        /// Used only when IsConnected is true. Otherwise addDevice passes a null address.
        /// </summary>
        private int _address;

        /// <summary>
        /// Chosen lazily from FieldBusGateway on first read, unless the user has already set it.
        /// </summary>
        private FieldBusInterface _fieldBusInterface;

        #endregion private properties

        #region public properties

        #region commands

        /// <summary>
        ///     Command to open the add device dialog window
        /// </summary>
        public static DelegateCommand ShowAddDeviceOverlayWindowCommand { get; private set; }

        /// <summary>
        ///     Command to go back one configuration step
        /// </summary>
        public static DelegateCommand<AddDeviceViewModel> BackStepCommand { get; private set; }

        /// <summary>
        ///     Command to go to next configuration step
        /// </summary>
        public static DelegateCommand<AddDeviceViewModel> NextStepCommand { get; private set; }

        /// <summary>
        ///     Command to cancel the process of adding a device
        /// </summary>
        public static DelegateCommand<AddDeviceWindow> CancelCommand { get; private set; }

        /// <summary>
        ///     Command to confirm the configuration and add the device to the network
        /// </summary>
        public static DelegateCommand<AddDeviceWindow> OkCommand { get; private set; }

        /// <summary>
        ///     Command to add a firmware version
        /// </summary>
        public static DelegateCommand<AddDeviceViewModel> AddFirmwareCommand { get; private set; }

        /// <summary>
        ///     Command to add a valve options configuration
        /// </summary>
        public static DelegateCommand<AddDeviceViewModel> AddValveOptionsConfigurationCommand { get; private set; }

        #endregion commands

        #region configuration

        /// <summary>
        /// Runs once before the type is first used. Because the commands are static, one set serves
        /// every view model instance, so each command takes its target as a parameter and checks it
        /// for null in CanExecute.
        /// </summary>
        static AddDeviceViewModel()
        {
            // Each invocation creates a new AddDeviceWindow and passes the main window along as
            // the second argument.
            ShowAddDeviceOverlayWindowCommand = new DelegateCommand(() => ShowDialogWindow(new AddDeviceWindow(), App.CurrentApp.MainWindow));

            // CanExecute disables the command on the first step. Execute usually subtracts one
            // from the step.
            BackStepCommand = new DelegateCommand<AddDeviceViewModel>(
                x => x is { } && x.ConfigurationStep != ConfigurationStep.SelectDeviceType,
                x =>
                {
                    // Going back from the step after ConfigureValveOptions skips that step for
                    // hardware generation Div. The step arithmetic relies on the steps being
                    // consecutive enum values.
                    var newStep = x.ConfigurationStep - 1;
                    // Example: with Div firmware, going back from the step right after
                    // ConfigureValveOptions first gives ConfigureValveOptions, and this branch
                    // lowers it by one more. The lookup reads the FirmwareVersion getter, which
                    // may reselect a default firmware.
                    if (newStep == ConfigurationStep.ConfigureValveOptions && HydraulicDeviceModel.GetHardwareVersionByFirmwareVersion(x.FirmwareVersion) == HydraulicDeviceHardwareGeneration.Div)
                    {
                        newStep = newStep - 1;
                    }
                    x.ConfigurationStep = newStep;
                });

            // Disabled on DeviceIdentification, the last step. From there only OkCommand can
            // finish the wizard.
            NextStepCommand = new DelegateCommand<AddDeviceViewModel>(
                x => x is { } && x.ConfigurationStep != ConfigurationStep.DeviceIdentification,
                x =>
                {
                    // This mirrors BackStepCommand: for generation Div firmware the step number
                    // advances by two, so ConfigureValveOptions is never shown.
                    var newStep = x.ConfigurationStep + 1;
                    if (newStep == ConfigurationStep.ConfigureValveOptions && HydraulicDeviceModel.GetHardwareVersionByFirmwareVersion(x.FirmwareVersion) == HydraulicDeviceHardwareGeneration.Div)
                    {
                        newStep = newStep + 1;
                    }
                    x.ConfigurationStep = newStep;
                });

            // Closes the window without adding anything. The entered values are not kept anywhere
            // else.
            CancelCommand = new DelegateCommand<AddDeviceWindow>(
                x => x is { } && x.DataContext is AddDeviceViewModel,
                x => x.Close());

            // Enabled only on the DeviceIdentification step. addDevice runs before Close, so if
            // addDevice throws, the window stays open.
            OkCommand = new DelegateCommand<AddDeviceWindow>(
                x => x is { } && x.DataContext is AddDeviceViewModel && ((AddDeviceViewModel)x.DataContext).ConfigurationStep == ConfigurationStep.DeviceIdentification,
                x =>
                {
                    ((AddDeviceViewModel)x.DataContext).addDevice();

                    x.Close();
                });

            // Both import commands hand off to instance methods that show an OpenFileDialog owned
            // by the main window.
            AddFirmwareCommand = new DelegateCommand<AddDeviceViewModel>(
                x => x is { },
                x => x.executeAddFirmwareCommand());

            AddValveOptionsConfigurationCommand = new DelegateCommand<AddDeviceViewModel>(
                x => x is { },
                x => x.executeAddValveOptionsConfigurationCommand());
        }

        /// <summary>
        ///     Default c'tor
        /// </summary>
        public AddDeviceViewModel()
        {
            // Fields are set directly here, which bypasses the setters, so no change notifications
            // are raised during construction.
            _configurationStep = ConfigurationStep.SelectDeviceType;
            _fieldBusType = FieldBusType.EtherCat;
            // The identification strings are assigned without the parsing setters, so the matching
            // long properties are set separately further down, and both sets of values must agree.
            _vendorIdString = "40";
            _productCodeString = "0";
            _revisionNumberString = "0";
            _serialNumberString = "0";
            _address = 127;

            // Bits 24 to 29 are set for every new device whatever its type. The DeviceType setter
            // never clears them.
            BitOperations.SetBit(ref _deviceCapability, 24, true);
            BitOperations.SetBit(ref _deviceCapability, 25, true);
            BitOperations.SetBit(ref _deviceCapability, 26, true);
            BitOperations.SetBit(ref _deviceCapability, 27, true);
            BitOperations.SetBit(ref _deviceCapability, 28, true);
            BitOperations.SetBit(ref _deviceCapability, 29, true);

            // Picks the last listed firmware containing "-DV018", otherwise the last one listed,
            // and null when the list is empty. The list depends on the default DeviceType and on
            // FieldBusType, whose getter may correct the stored bus type.
            var allFirmwareVersions = getAvailableFirmwareVersions();
            _firmwareVersion = allFirmwareVersions.LastOrDefault(firmware => firmware.Contains("-DV018"))
                               ?? allFirmwareVersions.LastOrDefault();
            // The number is one more than the current shell count. For example, with 3 shells
            // already present the description gets 4.
            _description = string.Format(CultureInfo.CurrentCulture, Resources.AddDeviceViewModel_DefaultDeviceDescription, DeviceShellDetector.Current.DeviceShells.Count + 1);

            VendorId = 40;
            ProductCode = 0;
            RevisionNumber = 0;
            // Uses the same numbering as the description. With 3 existing shells the serial is 4,
            // and _serialNumberString becomes "4" so the text matches the number.
            SerialNumber = DeviceShellDetector.Current.DeviceShells.Count + 1;
            _serialNumberString = SerialNumber.ToString();

            // Seeds the built-in valve options configurations into storage so that
            // AvailableValveOptionsConfigurations lists them.
            ensureValveOptionsConfigurations();
        }

        #endregion configuration

        #region configuration step

        /// <summary>
        ///     Last completed configuration step
        /// </summary>
        public ConfigurationStep ConfigurationStep
        {
            get { return _configurationStep; }
            set
            {
                // The equality guard raises a notification only on a real change. The other
                // setters in this class follow the same pattern.
                if (value != _configurationStep)
                {
                    _configurationStep = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.ConfigurationStep);
                }
            }
        }

        #endregion configuration step

        #region device configuration

        /// <summary>
        ///     Device type
        /// </summary>
        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (value != _deviceType)
                {
                    _deviceType = value;
                    // FieldBusType and FirmwareVersion are announced too, because their getters
                    // depend on DeviceType and may now return a different fallback.
                    OnPropertyChanged<AddDeviceViewModel>(x => x.DeviceType);
                    OnPropertyChanged<AddDeviceViewModel>(x => x.FieldBusType);
                    OnPropertyChanged<AddDeviceViewModel>(x => x.FirmwareVersion);

                    // Bits 0 and 12 are always opposite: a RadialPistonPump sets 12 and clears 0,
                    // and every other type sets 0 and clears 12.
                    if (DeviceType == DeviceType.RadialPistonPump)
                    {
                        BitOperations.SetBit(ref _deviceCapability, 0, false);
                        BitOperations.SetBit(ref _deviceCapability, 12, true);
                    }
                    else
                    {
                        BitOperations.SetBit(ref _deviceCapability, 0, true);
                        BitOperations.SetBit(ref _deviceCapability, 12, false);
                    }
                    // Bits 18 and 20 are set only for AxisControlValve and cleared for every other
                    // type.
                    if (DeviceType == DeviceType.AxisControlValve)
                    {
                        BitOperations.SetBit(ref _deviceCapability, 18, true);
                        BitOperations.SetBit(ref _deviceCapability, 20, true);
                    }
                    else
                    {
                        BitOperations.SetBit(ref _deviceCapability, 18, false);
                        BitOperations.SetBit(ref _deviceCapability, 20, false);
                    }
                    //  Set 'internal' temperature capability flag for HDD & pumps
                    if (BitOperations.IsBitSet(_deviceCapability, 12) || BitOperations.IsBitSet(_deviceCapability, 13) || BitOperations.IsBitSet(_deviceCapability, 14))
                    {
                        // This setter never changes bits 13 and 14, so their state comes only from
                        // an earlier DeviceCapability assignment.
                        BitOperations.SetBit(ref _deviceCapability, 15, true);
                    }
                    else
                    {
                        BitOperations.SetBit(ref _deviceCapability, 15, false);
                    }
                    // DeviceCapability is announced once, after all bit changes are done.
                    OnPropertyChanged<AddDeviceViewModel>(x => x.DeviceCapability);
                    // Writing the field bypasses the setter, so PressureSensorsConfigurationType
                    // is left as it was. The next read of InternalPressureSensorConfigured then
                    // recomputes the default for the new type.
                    _internalPressureSensorConfigured = null;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.InternalPressureSensorConfigured);
                }
            }
        }

        /// <summary>
        ///     Field bus type which is used for the connection of the device
        /// </summary>
        public FieldBusType FieldBusType
        {
            get
            {
                // Corrects itself on every read. If the stored type is not offered for the current
                // DeviceType, it is replaced by the first offered type, or by the enum default
                // when the list is empty, and the replacement is stored without a notification.
                return _fieldBusType = getAvailableFieldBusTypes().Contains(_fieldBusType) ? _fieldBusType : getAvailableFieldBusTypes().FirstOrDefault();
            }
            set
            {
                if (value != _fieldBusType)
                {
                    _fieldBusType = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.FieldBusType);
                    // The firmware list depends on the bus type, so FirmwareVersion is announced
                    // so that bindings read its possibly new fallback.
                    OnPropertyChanged<AddDeviceViewModel>(x => x.FirmwareVersion);
                }
            }
        }

        /// <summary>
        ///     Firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                var allFirmwareVersions = getAvailableFirmwareVersions();
                // Uses the same fallback as the constructor. The value may be null when no
                // firmware is listed, and the reset raises no notification.
                if (!getAvailableFirmwareVersions().Contains(_firmwareVersion))
                {
                    _firmwareVersion = allFirmwareVersions.LastOrDefault(firmware => firmware.Contains("-DV018"))
                                       ?? allFirmwareVersions.LastOrDefault();
                }
                return _firmwareVersion;
            }
            set
            {
                // Rejects null with an ArgumentException. An empty string is accepted like any
                // other value.
                if (value == null)
                {
                    throw new ArgumentException();
                }
                if (value != _firmwareVersion)
                {
                    _firmwareVersion = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.FirmwareVersion);
                }
            }
        }

        /// <summary>
        ///     Device description (name) defined by user
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.Description);
                }
            }
        }

        /// <summary>
        ///     Device model (unique) defined by user
        /// </summary>
        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                if (value != _modelName)
                {
                    _modelName = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.ModelName);
                }
            }
        }

        /// <summary>
        ///     device capability
        /// </summary>
        public long DeviceCapability
        {
            get
            {
                return _deviceCapability;
            }
            set
            {
                if (value != _deviceCapability)
                {
                    _deviceCapability = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.DeviceCapability);
                }
            }
        }

        /// <summary>
        ///     Gets all known valve options configurations
        /// </summary>
        public IList<string> AvailableValveOptionsConfigurations => new[] { "-" }.Concat(ApplicationDataStorage.Current.Select<ValveOptionsConfiguration>().Select(x => x.UniqueId).OrderBy(x => x)).ToList();

        /// <summary>
        ///     valve options configuration
        /// </summary>
        public string ValveOptionsConfiguration
        {
            get
            {
                // The first available entry is always the "-" placeholder, so "-" becomes the
                // default. When no stored configuration has that id, addDevice falls back to the
                // generated log content.
                return _valveOptionsConfiguration ?? (_valveOptionsConfiguration = AvailableValveOptionsConfigurations.FirstOrDefault());
            }
            set
            {
                if (value != _valveOptionsConfiguration)
                {
                    _valveOptionsConfiguration = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.ValveOptionsConfiguration);
                }
            }
        }

        /// <summary>
        ///     is internal pressure sensor configured
        /// </summary>
        public bool InternalPressureSensorConfigured
        {
            get
            {
                if (!_internalPressureSensorConfigured.HasValue)
                {
                    // Example: a RadialPistonPump defaults to false, and every other type defaults
                    // to true.
                    _internalPressureSensorConfigured = DeviceType != DeviceType.RadialPistonPump;
                }
                return _internalPressureSensorConfigured.Value;
            }
            set
            {
                // The nullable field is compared with a bool. While the field is null, any value
                // counts as different, so the first assignment always notifies.
                if (value != _internalPressureSensorConfigured)
                {
                    _internalPressureSensorConfigured = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.InternalPressureSensorConfigured);
                    // Internal and external sensors exclude each other. Choosing the internal
                    // sensor resets the external setting to None, and that None does not call back
                    // here, so the pair of setters never loops.
                    if (InternalPressureSensorConfigured)
                    {
                        PressureSensorsConfigurationType = PressureSensorsConfigurationType.None;
                    }
                }
            }
        }

        /// <summary>
        ///     Configuration of additional external pressure sensors
        /// </summary>
        public PressureSensorsConfigurationType PressureSensorsConfigurationType
        {
            get
            {
                return _pressureSensorsConfigurationType;
            }
            set
            {
                if (value != _pressureSensorsConfigurationType)
                {
                    _pressureSensorsConfigurationType = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.PressureSensorsConfigurationType);
                    // The reverse of the internal-sensor rule: any external sensor setting other
                    // than None clears the internal flag. Setting false does not touch the
                    // external value, so the calls end here.
                    if (PressureSensorsConfigurationType != PressureSensorsConfigurationType.None)
                    {
                        InternalPressureSensorConfigured = false;
                    }
                }
            }
        }

        #endregion device configuration

        #region device identification

        /// <summary>
        ///     Vendor ID, can be differently formatted strings representing the same value
        /// </summary>
        public string VendorIdString
        {
            get
            {
                return _vendorIdString;
            }
            set
            {
                if (value != _vendorIdString)
                {
                    // Example: "0x1A" parses as hex to 26, and "26" parses as decimal to 26.
                    // Parsing runs before the field is assigned, so invalid or overflowing text
                    // throws and leaves both the text and the number unchanged.
                    if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        VendorId = long.Parse(value.Substring(2), NumberStyles.AllowHexSpecifier);
                    }
                    else
                    {
                        VendorId = long.Parse(value);
                    }
                    _vendorIdString = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.VendorIdString);
                }
            }
        }

        /// <summary>
        /// Parsed vendor ID that addDevice passes to the DeviceShell.
        /// </summary>
        private long VendorId { get; set; }

        /// <summary>
        ///     Product code, can be differently formatted strings representing the same value
        /// </summary>
        public string ProductCodeString
        {
            get
            {
                return _productCodeString;
            }
            set
            {
                if (value != _productCodeString)
                {
                    // Uses the same decimal-or-0x parsing as VendorIdString.
                    if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        ProductCode = long.Parse(value.Substring(2), NumberStyles.AllowHexSpecifier);
                    }
                    else
                    {
                        ProductCode = long.Parse(value);
                    }
                    _productCodeString = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.ProductCodeString);
                }
            }
        }

        /// <summary>
        /// Parsed product code that addDevice passes to the DeviceShell.
        /// </summary>
        private long ProductCode { get; set; }

        /// <summary>
        ///     Revision number, can be differently formatted strings representing the same value
        /// </summary>
        public string RevisionNumberString
        {
            get
            {
                return _revisionNumberString;
            }
            set
            {
                if (value != _revisionNumberString)
                {
                    // Uses the same decimal-or-0x parsing as VendorIdString.
                    if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        RevisionNumber = long.Parse(value.Substring(2), NumberStyles.AllowHexSpecifier);
                    }
                    else
                    {
                        RevisionNumber = long.Parse(value);
                    }
                    _revisionNumberString = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.RevisionNumberString);
                }
            }
        }

        /// <summary>
        /// Parsed revision number that addDevice passes to the DeviceShell.
        /// </summary>
        private long RevisionNumber { get; set; }

        /// <summary>
        ///     Serial number, can be differently formatted strings representing the same value
        /// </summary>
        public string SerialNumberString
        {
            get
            {
                return _serialNumberString;
            }
            set
            {
                if (value != _serialNumberString)
                {
                    // Uses the same decimal-or-0x parsing as VendorIdString.
                    if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        SerialNumber = long.Parse(value.Substring(2), NumberStyles.AllowHexSpecifier);
                    }
                    else
                    {
                        SerialNumber = long.Parse(value);
                    }
                    _serialNumberString = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.SerialNumberString);
                }
            }
        }

        /// <summary>
        /// Parsed serial number. The constructor seeds it from the shell count.
        /// </summary>
        private long SerialNumber { get; set; }

        /// <summary>
        ///     Is the device initially connected
        /// </summary>
        public bool IsConnected
        {
            // Decides whether addDevice passes FieldBusInterface and Address or nulls for both.
            get
            {
                return _isConnected;
            }
            set
            {
                if (value != _isConnected)
                {
                    _isConnected = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.IsConnected);
                }
            }
        }

        /// <summary>
        ///     Configured address
        /// </summary>
        public int Address
        {
            get
            {
                return _address;
            }
            set
            {
                if (value != _address)
                {
                    _address = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.Address);
                }
            }
        }

        /// <summary>
        ///     The field bus interface to which the device is connected
        /// </summary>
        public FieldBusInterface FieldBusInterface
        {
            get
            {
                // On first read, takes the gateway's first FieldBusInterface, or null when there
                // is none, and caches it. Later changes to the gateway's list do not affect the
                // cached value.
                return _fieldBusInterface ?? (_fieldBusInterface = FieldBusGateway.Current.FieldBusInterfaces.OfType<FieldBusInterface>().FirstOrDefault());
            }
            set
            {
                // Compares references, so a different instance that is equal by value still counts
                // as a change.
                if (!ReferenceEquals(value, _fieldBusInterface))
                {
                    _fieldBusInterface = value;
                    OnPropertyChanged<AddDeviceViewModel>(x => x.FieldBusInterface);
                }
            }
        }

        #endregion device identification

        #endregion public properties

        #region private methods

        /// <summary>
        /// Builds the DeviceShell from the wizard values, attaches the offline initialization
        /// action for hydraulic models, and then registers the shell.
        /// </summary>
        private void addDevice()
        {
            var deviceName = ModelName;

            // Without a model name, a resource text is chosen by DeviceType. Any type not in the
            // switch keeps the empty or null name.
            if (string.IsNullOrEmpty(deviceName))
            {
                switch (DeviceType)
                {
                    case DeviceType.AxisControlValve:
                        deviceName = Resources.AddDeviceViewModel_VirtualACV;
                        break;
                    case DeviceType.DigitalControlValve:
                        deviceName = Resources.AddDeviceViewModel_VirtualDCV;
                        break;
                    case DeviceType.RadialPistonPump:
                        deviceName = Resources.AddDeviceViewModel_VirtualRKP;
                        break;
                    default:
                        break;
                }
            }

            // When IsConnected is false, the interface and the address are both null.
            var deviceShell = new DeviceShell(IsConnected ? FieldBusInterface : null,
                                              IsConnected ? Address : (int?)null,
                                              VendorId,
                                              ProductCode,
                                              RevisionNumber,
                                              SerialNumber,
                                              0x198,
                                              DeviceCapability,
                                              FirmwareVersion,
                                              deviceName,
                                              Description);

            // The action is only stored here, not run. It captures this view model, so
            // ValveOptionsConfiguration and the sensor settings are read at the moment the action
            // runs.
            if (deviceShell.DeviceModel is HydraulicDeviceModel hydDeviceModel)
            {
                hydDeviceModel.OfflineInitializationAction =
                    () =>
                    {
                        // The current level is saved so it can be restored at the end. The
                        // parameter writes below run at Level4.
                        var currentAccessLevel = hydDeviceModel.AccessLevelMonitor.CurrentAccessLevel;
                        hydDeviceModel.AccessLevelMonitor.ChangeAccessLevel(AccessLevel.Level4, null);

                        // Uses the stored configuration's log when the selected id is found.
                        // Otherwise it generates content for the firmware generation, which for
                        // Dcv4 is empty because that case writes parameters directly.
                        var logFile = ApplicationDataStorage.Current.Find<ValveOptionsConfiguration>(ValveOptionsConfiguration)?.LogFileContent
                                      ?? createOfflineInitializationLogFileContent(hydDeviceModel);

                        if (!string.IsNullOrEmpty(logFile))
                        {
                            var parser = new WriteParameterCommandParser(hydDeviceModel.DeviceShell, false, false);
                            // Splitting on '\n' leaves a trailing '\r' on each line, which
                            // parseCommand trims. Lines that produce no command are dropped, and
                            // the rest are executed in file order.
                            logFile.Split('\n').Select(x => parseCommand(parser, x))
                                .Where(x => x is { })
                                .ToList()
                                .ForEach(x => x.Execute(null, null, null, null));
                        }

                        // Only without a matching stored configuration are the wizard's internal
                        // and external sensor choices copied into DeviceConfiguration. With a
                        // stored configuration, these two values are left untouched.
                        if (ApplicationDataStorage.Current.Find<ValveOptionsConfiguration>(ValveOptionsConfiguration) is null
                            && hydDeviceModel.DeviceConfiguration is not null)
                        {
                            hydDeviceModel.DeviceConfiguration.InternalPressureSensorConfigured = InternalPressureSensorConfigured;
                            hydDeviceModel.DeviceConfiguration.PressureSensorsConfiguration = PressureSensorsConfigurationType;
                        }

                        // Inputs are routed only when the transducer interface is available. The external
                        // AnalogInput2 is the default. The internal transducer replaces it when
                        // configured, and a matching PressureSensorsConfiguration case overrides
                        // both, because the switch runs last.
                        if (hydDeviceModel.DeviceConfiguration?.TransducerInterface == SoftwareOptionsSoftwareFeaturesTransducerInterface.TransducerInterfaceAvailable)
                        {
                            Input analogInput2 = hydDeviceModel.ExternalInputs?.AnalogInput2;
                            Input pressureSensor2 = null;
                            Input pressureSensor3 = null;
                            if (hydDeviceModel.DeviceConfiguration.InternalPressureSensorConfigured)
                            {
                                analogInput2 = hydDeviceModel.InternalInputs?.InternalPressureTransducer;
                            }
                            // Example: NoB routes sensor A to interface 0 and sensor P to
                            // interface 1 and leaves interface 2 alone. All routes A, B and P to
                            // interfaces 0, 1 and 2.
                            switch (hydDeviceModel.DeviceConfiguration.PressureSensorsConfiguration)
                            {
                                case PressureSensorsConfigurationType.All:
                                    analogInput2 = hydDeviceModel.InternalInputs?.InternalPressureSensorA;
                                    pressureSensor2 = hydDeviceModel.InternalInputs?.InternalPressureSensorB;
                                    pressureSensor3 = hydDeviceModel.InternalInputs?.InternalPressureSensorP;
                                    break;
                                case PressureSensorsConfigurationType.NoB:
                                    analogInput2 = hydDeviceModel.InternalInputs?.InternalPressureSensorA;
                                    pressureSensor2 = hydDeviceModel.InternalInputs?.InternalPressureSensorP;
                                    break;
                                case PressureSensorsConfigurationType.NoP:
                                    analogInput2 = hydDeviceModel.InternalInputs?.InternalPressureSensorA;
                                    pressureSensor2 = hydDeviceModel.InternalInputs?.InternalPressureSensorB;
                                    break;
                                case PressureSensorsConfigurationType.NoA:
                                    analogInput2 = hydDeviceModel.InternalInputs?.InternalPressureSensorP;
                                    pressureSensor2 = hydDeviceModel.InternalInputs?.InternalPressureSensorB;
                                    break;
                            }
                            // Each interface is changed only if it exists and an input was chosen
                            // for it. Its TypeParameter is then set to 2.
                            if (hydDeviceModel.TransducerInterfaces?.Count >= 1 && analogInput2 != null)
                            {
                                hydDeviceModel.TransducerInterfaces[0].ChangeInput(analogInput2);
                                hydDeviceModel.TransducerInterfaces[0].TypeParameter.Value = 2;
                            }
                            if (hydDeviceModel.TransducerInterfaces?.Count >= 2 && pressureSensor2 != null)
                            {
                                hydDeviceModel.TransducerInterfaces[1].ChangeInput(pressureSensor2);
                                hydDeviceModel.TransducerInterfaces[1].TypeParameter.Value = 2;
                            }
                            if (hydDeviceModel.TransducerInterfaces?.Count >= 3 && pressureSensor3 != null)
                            {
                                hydDeviceModel.TransducerInterfaces[2].ChangeInput(pressureSensor3);
                                hydDeviceModel.TransducerInterfaces[2].TypeParameter.Value = 2;
                            }
                        }
                        // Restores the access level saved at the start. If anything earlier in the
                        // action throws, this line is not reached.
                        hydDeviceModel.AccessLevelMonitor.ChangeAccessLevel(currentAccessLevel, null);
                    };
            }

            // Registers the shell only after the initialization action is attached, so the action
            // is in place once the detector holds the shell.
            DeviceShellDetector.Current.Add(deviceShell);
        }

        private IList<FieldBusType> getAvailableFieldBusTypes()
        {
            // Calls the converter directly. A null result, or one that is not a list, yields an
            // empty list.
            return new FieldBusTypesConverter().Convert(DeviceType, typeof(IList<FieldBusType>), null, CultureInfo.CurrentUICulture) as IList<FieldBusType> ?? new List<FieldBusType>();
        }

        private IList<string> getAvailableFirmwareVersions()
        {
            // Reads the FieldBusType property rather than the field, so the bus type is corrected
            // before the firmware list is requested.
            return new FirmwareVersionsConverter().Convert(new object[] { DeviceType, FieldBusType }, typeof(IList<string>), null, CultureInfo.CurrentUICulture) as IList<string> ?? new List<string>();
        }

        private void executeAddFirmwareCommand()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = "xml",
                Filter = "Firmware Version Files (*.xml)|*.xml",
                Multiselect = false
            };

            if (openFileDialog.ShowDialog(App.CurrentApp.MainWindow) == true)
            {
                var fileName = openFileDialog.FileName;
                // Example: "C:\fw\AB_12.xml" becomes "C:\fw\AB_12", then "AB_12" after the last
                // backslash, then "AB-12" after replacing underscores. Replace removes every
                // ".xml" in the path, not only the extension.
                var bareFileName = fileName.Replace(".xml", "");
                bareFileName = bareFileName.Substring(bareFileName.LastIndexOf("\\", StringComparison.Ordinal) + 1).Replace("_", "-");

                //  read file content, it might be compressed, or not
                try
                {
                    // Tries GZip first. A file that is not compressed throws during decompression
                    // and is read again as plain text in the catch block.
                    using (var inputStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var compressedStream = new GZipStream(inputStream, CompressionMode.Decompress))
                    {
                        // Each decompressed byte becomes one char, which gives the same characters
                        // as the ISO-8859-1 decoding used in the fallback path.
                        var buffer = new List<int>();
                        var stop = 0;
                        while (stop != -1)
                        {
                            stop = compressedStream.ReadByte();
                            if (stop != -1)
                            {
                                buffer.Add(stop);
                            }
                        }
                        var stringBuilder = new StringBuilder(buffer.Count);
                        foreach (var value in buffer)
                        {
                            stringBuilder.Append((char)value);
                        }
                        var data = stringBuilder.ToString();

                        // Saves the XML under the derived name. Announcing FieldBusType makes
                        // bindings re-read it, and its getter runs the converters again.
                        FirmwareVersionProvider.GetFirmwareVersion(bareFileName).SaveFirmwareXml(data, false);
                        OnPropertyChanged<AddDeviceViewModel>(x => x.FieldBusType);
                    }
                }
                catch
                {
                    // Any exception from the GZip path, including one from the save, leads here.
                    // An exception thrown in this block propagates to the caller.
                    using (var inputStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = new StreamReader(inputStream, Encoding.GetEncoding("ISO-8859-1")))
                    {
                        var data = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(data))
                        {
                            FirmwareVersionProvider.GetFirmwareVersion(bareFileName).SaveFirmwareXml(data, false);
                            OnPropertyChanged<AddDeviceViewModel>(x => x.FieldBusType);
                        }
                    }
                }

                // The imported name is selected even when nothing was saved. If the name is not
                // listed, the FirmwareVersion getter replaces it with the fallback on the next
                // read.
                FirmwareVersion = bareFileName;
            }
        }

        private void executeAddValveOptionsConfigurationCommand()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = "vlvopt",
                Filter = "Pre-defined Configuration Files (*.vlvopt)|*.vlvopt",
                Multiselect = false
            };

            if (openFileDialog.ShowDialog(App.CurrentApp.MainWindow) == true)
            {
                var fileName = openFileDialog.FileName;
                var bareFileName = fileName.Replace(".vlvopt", "");
                // Keeps underscores, unlike the firmware import. The file name without its
                // extension becomes the configuration's id.
                bareFileName = bareFileName.Substring(bareFileName.LastIndexOf("\\", StringComparison.Ordinal) + 1);

                try
                {
                    using (var inputStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = new StreamReader(inputStream, Encoding.GetEncoding("ISO-8859-1")))
                    {
                        var data = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(data))
                        {
                            // Importing a file whose id already exists overwrites that entry's log
                            // content instead of adding a duplicate.
                            var existing = ApplicationDataStorage.Current.Find<ValveOptionsConfiguration>(bareFileName);
                            if (existing is not null)
                            {
                                existing.LogFileContent = data;
                                ApplicationDataStorage.Current.Save(existing);
                            }
                            else
                            {
                                ApplicationDataStorage.Current.Save(new ValveOptionsConfiguration(bareFileName, data));
                            }
                            // Selects the imported configuration and announces the list so the new
                            // id appears.
                            ValveOptionsConfiguration = bareFileName;
                            OnPropertyChanged<AddDeviceViewModel>(x => x.AvailableValveOptionsConfigurations);
                        }
                    }
                }
                catch
                { }
            }
        }

        private void ensureValveOptionsConfigurations()
        {
            // These three configurations are always seeded. Two more are added when firmware whose
            // name starts with "CC54146" is available.
            var resourcesToCopy = (new[] { "dualStageControllerValvePump", "pFlowControllerValve", "defaultPowerlinkValve" }).ToList();

            var allFirmwareVersions = FirmwareVersionProvider.GetAvailableFirmwareVersions(false);
            if (allFirmwareVersions.Any(x => x.Name.StartsWith("CC54146")))
            {
                resourcesToCopy.Add("defaultX15Valve");
                resourcesToCopy.Add("dualStageX15Valve");
            }

            resourcesToCopy.ToList().ForEach(
                x =>
                {
                    // Only ids not yet in storage are copied, so stored entries, including ones
                    // changed by import, are never overwritten here.
                    if (ApplicationDataStorage.Current.Find<ValveOptionsConfiguration>(x) == null)
                    {
                        // Resource keys use underscores where the id has hyphens. A resource that
                        // is missing or is not a byte array is skipped.
                        if (Resources.ResourceManager.GetObject(x.Replace("-", "_")) is Byte[] bytes)
                        {
                            // Decodes the resource bytes with Encoding.Default and stores the text
                            // as the configuration's log.
                            ApplicationDataStorage.Current.Save(new ValveOptionsConfiguration(x, Encoding.Default.GetString(bytes)));
                        }
                    }
                });
        }

        /// <summary>
        /// Builds tab-separated "name value" lines ending in CRLF. Generation Div and any unlisted
        /// generation return an empty string, which makes the caller skip parsing.
        /// </summary>
        private string createOfflineInitializationLogFileContent(HydraulicDeviceModel hydraulicDeviceModel)
        {
            var fileContent = "";
            // The generation comes from this view model's FirmwareVersion, not from the model
            // passed in.
            switch (HydraulicDeviceModel.GetHardwareVersionByFirmwareVersion(FirmwareVersion))
            {
                case HydraulicDeviceHardwareGeneration.Nvce:
                    // Nvce produces 11 entries, vlvopt[0] to vlvopt[10], each a name, a tab and a
                    // hex value.
                    fileContent += @"vlvopt[0]	0xfd01" + "\r\n";
                    fileContent += @"vlvopt[1]	0x8007" + "\r\n";
                    fileContent += @"vlvopt[2]	0x8041" + "\r\n";
                    fileContent += @"vlvopt[3]	0x8131" + "\r\n";
                    fileContent += @"vlvopt[4]	0x816E" + "\r\n";
                    fileContent += @"vlvopt[5]	0x81B6" + "\r\n";
                    fileContent += @"vlvopt[6]	0x81EA" + "\r\n";
                    fileContent += @"vlvopt[7]	0xFE01" + "\r\n";
                    fileContent += @"vlvopt[8]	0x1600" + "\r\n";
                    fileContent += @"vlvopt[9]	0x1700" + "\r\n";
                    fileContent += @"vlvopt[10]	0x0000" + "\r\n";
                    break;
                case HydraulicDeviceHardwareGeneration.X15:
                    // X15 produces 23 entries, vlvopt[0] to vlvopt[22], in the same format.
                    fileContent += @"vlvopt[0]	0xfd01" + "\r\n";
                    fileContent += @"vlvopt[1]	0x8007" + "\r\n";
                    fileContent += @"vlvopt[2]	0x8042" + "\r\n";
                    fileContent += @"vlvopt[3]	0x8131" + "\r\n";
                    fileContent += @"vlvopt[4]	0x816E" + "\r\n";
                    fileContent += @"vlvopt[5]	0x81B6" + "\r\n";
                    fileContent += @"vlvopt[6]	0x81EA" + "\r\n";
                    fileContent += @"vlvopt[7]	0x8203" + "\r\n";
                    fileContent += @"vlvopt[8]	0x8240" + "\r\n";
                    fileContent += @"vlvopt[9]	0x8309" + "\r\n";
                    fileContent += @"vlvopt[10]	0xFE00" + "\r\n";
                    fileContent += @"vlvopt[11]	0x0101" + "\r\n";
                    fileContent += @"vlvopt[12]	0x0201" + "\r\n";
                    fileContent += @"vlvopt[13]	0x0401" + "\r\n";
                    fileContent += @"vlvopt[14]	0x0500" + "\r\n";
                    fileContent += @"vlvopt[15]	0x0600" + "\r\n";
                    fileContent += @"vlvopt[16]	0x0B09" + "\r\n";
                    fileContent += @"vlvopt[17]	0x0D03" + "\r\n";
                    fileContent += @"vlvopt[18]	0xFE01" + "\r\n";
                    fileContent += @"vlvopt[19]	0x1600" + "\r\n";
                    fileContent += @"vlvopt[20]	0x1700" + "\r\n";
                    fileContent += @"vlvopt[21]	0x1802" + "\r\n";
                    fileContent += @"vlvopt[22]	0x0000" + "\r\n";
                    break;
                case HydraulicDeviceHardwareGeneration.Dcv4:
                    // Dcv4 writes straight into the model's parameters and leaves fileContent
                    // empty, so the caller does no log replay.
                    CopyManbrdoptBehindVlvopt(hydraulicDeviceModel);
                    break;
                default:
                    break;
            }

            return fileContent;
        }

        /// <summary>
        /// Fills vlvopt parameters that are currently zero: the first one gets 0xFE00, and the
        /// following ones get the non-zero manbrdopt values in list order.
        /// </summary>
        private static void CopyManbrdoptBehindVlvopt(HydraulicDeviceModel hydraulicDeviceModel)
        {
            // Non-zero manbrdopt integer parameters, in the order the parameter list returns them.
            var manBrdOptses = hydraulicDeviceModel.DeviceShell.DeviceParameterList.GetAll().Where(x => x.InternalName.StartsWith("manbrdopt[", StringComparison.OrdinalIgnoreCase)).OfType<IntegerDeviceParameter>().Where(x => (int)x.DecimalValue != 0).ToList();
            // Zero-valued vlvopt integer parameters. They need not be consecutive.
            var vlvOpts = hydraulicDeviceModel.DeviceShell.DeviceParameterList.GetAll().Where(x => x.InternalName.StartsWith("vlvopt[", StringComparison.OrdinalIgnoreCase)).OfType<IntegerDeviceParameter>().Where(x => (int)x.DecimalValue == 0).ToList();

            // Example: non-zero manbrdopt values [A, B] and zero slots [v5, v6, v7, v8] give v5 =
            // 0xFE00, v6 = A, v7 = B, and v8 is left unchanged when the loop breaks. With no zero
            // slots, nothing is written.
            var current = -1;
            foreach (var vlvOpt in vlvOpts)
            {
                if (current == -1)
                {
                    vlvOpt.DecimalValue = 0xFE00;
                }
                else if (current >= manBrdOptses.Count)
                {
                    break;
                }
                else
                {
                    vlvOpt.DecimalValue = manBrdOptses[current].DecimalValue;
                }
                current++;
            }
        }

        private ICommandLineCommand parseCommand(WriteParameterCommandParser parser, string line)
        {
            // Drops everything after the first ';', so "vlvopt[0]\t0xfd01 ; x" becomes
            // "vlvopt[0]\t0xfd01". Trim also removes the '\r' left by splitting on '\n'.
            var commandLine = line.Contains(";") ? line.Split(';').First().Trim() : line.Trim();

            // The return value of Parse is ignored. The out command is returned as is, and the
            // caller drops nulls.
            parser.Parse(commandLine, out var command);

            return command;
        }

        #endregion private methods
    }
}
