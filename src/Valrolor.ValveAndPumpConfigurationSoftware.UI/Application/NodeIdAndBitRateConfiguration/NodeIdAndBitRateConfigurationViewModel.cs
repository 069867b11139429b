/*
 * Reads a device's node ID and CAN bit rate and changes them through one of four change modes:
 * LSS, the wide CAN parameters, the Profibus parameters or the local CAN service interface. On
 * construction it loads current and new values for the selected mode. It also starts a background
 * thread that probes LSS support, reads every candidate ID and rate parameter and, after the store
 * parameter read completes, decides the connection mode and ends the analysis. The two commands
 * dispatch on ChangeMode to methods that fill ChangeSteps with a step sequence and hand it to
 * executeChangeSteps. That method runs the steps on another thread, re-reads the parameters,
 * labels the first message step with the outcome and reloads the values. Parameters are looked up
 * by internal name on every access, and one whose last upload aborted with an unsupported-access
 * or missing-object code counts as absent.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;
using Valrolor.Windows;
using System.Linq;
using System.Threading;
using System.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    /// <summary>
    /// A view model which provides general support for configuring the NodeId and BitRate of the ValveAndPumpController device at runtime
    /// </summary>
    public class NodeIdAndBitRateConfigurationViewModel : ViewModelBase
    {
        #region Static members

        /// <summary>
        /// A <see cref="DelegateCommand{T}"/> that shows a <see cref="NodeIdAndBitRateConfigurationWindow"/> as a dialog.
        /// Accepts one command parameter: The device to receive the information.
        /// </summary>
        public static DelegateCommand<DeviceShell> ShowNodeIdAndBitRateConfigurationWindowCommand { get; private set; }

        #endregion

        #region Member variables

        /// <summary>
        /// Set in the analysis callback when any local CAN module ID, node ID or bit rate parameter
        /// resolves; updateConnectionMode reads it to choose between Local and CanOpen on hardware
        /// without LSS support.
        /// </summary>
        private bool _isServiceInterfaceAvailable;

        /// <summary>
        /// Assigned only by updateConnectionMode, which runs in the analysis callback; until then
        /// it holds the enum's default value.
        /// </summary>
        private ConnectionMode _connectionMode;
        /// <summary>
        /// Selects which initialize and execute branch runs; the constructor does not assign it, so
        /// it starts at the enum's default value unless the LSS probe fails and the
        /// IsLssProtocolSupported setter moves it.
        /// </summary>
        private NodeIdAndBitRateChangeMode _changeMode;
        private int _currentNodeId;
        private int _newNodeId;
        /// <summary>
        /// Starts true so the view treats the device as under analysis until the callback in
        /// detectCurrentAdapterType clears it.
        /// </summary>
        private bool _isAnalyzingInProgress = true;
        /// <summary>
        /// Starts true; if the probe sets it false while LSS mode is selected, the setter switches
        /// ChangeMode to a fieldbus-specific mode.
        /// </summary>
        private bool _isLssProtocolSupported = true;
        private CanOpenBitRate _currentBitRate;
        private CanOpenBitRate _newBitRate;
        /// <summary>
        /// The default true makes executeChangeBitRate use the global LSS sequence instead of the
        /// selective one.
        /// </summary>
        private bool _changeGlobal = true;
        /// <summary>
        /// The default true includes the ChangeMasterBitRateStep in every bit rate sequence.
        /// </summary>
        private bool _changeBitRate = true;
        /// <summary>
        /// Only ever replaced by a whole new list: the LSS probe and each execute method build one,
        /// and executeChangeSteps iterates whichever list is current when its thread runs.
        /// </summary>
        private System.Collections.Generic.List<ChangeStep> _changeSteps;
        private bool _isChangeInProgress;

        #endregion

        #region Construction and destruction

        /// <summary>
        /// Static constructor
        /// </summary>
        static NodeIdAndBitRateConfigurationViewModel()
        {
            // The can-execute predicate rejects null and any device whose connection type or
            // connection interface is virtual. The window receives the device and is shown modally
            // over the application's main window.
            ShowNodeIdAndBitRateConfigurationWindowCommand = new DelegateCommand<DeviceShell>(
                x => x != null &&
                     x != null && x.DeviceConnectionType != DeviceConnectionType.Virtual &&
                     x.DeviceConnectionInterface != DeviceConnectionInterfaces.Virtual,
                x => ShowDialogWindow(new NodeIdAndBitRateConfigurationWindow(x), App.CurrentApp.MainWindow)
                );
        }


        /// <summary>
        /// Initializes the view model given the device whose NodeId and BitRate are configured.
        /// </summary>
        /// <param name="device">The device to configure.</param>
        public NodeIdAndBitRateConfigurationViewModel(IDeviceShell device)
        {
            // Both commands use the same guard: LSS mode needs the device's field bus interface to
            // be a CanOpenInterface, and every other mode is always enabled. The Window parameter
            // reaches the execute methods, which do not use it.
            ExecuteChangeNodeIdCommand = new DelegateCommand<Window>(
                x =>
                {
                    if (ChangeMode == NodeIdAndBitRateChangeMode.LSS && CanOpenInterface == null)
                    {
                        return false;
                    }

                    return true;
                },
                executeChangeNodeId);
            ExecuteChangeBitRateCommand = new DelegateCommand<Window>(
                x =>
                {
                    if (ChangeMode == NodeIdAndBitRateChangeMode.LSS && CanOpenInterface == null)
                    {
                        return false;
                    }

                    return true;
                },
                executeChangeBitRate);

            // Device must be set before initializeByChangeMode, because every parameter property
            // resolves through Device.DeviceParameterList.
            Device = device;
            initializeByChangeMode();

            // Runs on a background thread, so the constructor returns before
            // IsLssProtocolSupported, IsServiceInterfaceAvailable and ConnectionMode reflect the
            // device.
            detectCurrentAdapterType();

            // IsInInitStateMachineState is computed, so it is re-announced whenever the status
            // word value changes, and the explicit raise after subscribing publishes its initial
            // value. The subscription needs the status word parameter to resolve to a non-null
            // parameter at construction.
            this.StatusWordParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(StatusWordParameter.Value))
                {
                    OnPropertyChanged(nameof(IsInInitStateMachineState));
                }
            };
            OnPropertyChanged(nameof(IsInInitStateMachineState));
        }
        #endregion

        #region Properties

        /// <summary>
        /// A command used to change the NodeId of the device
        /// </summary>
        public DelegateCommand<Window> ExecuteChangeNodeIdCommand { get; private set; }

        /// <summary>
        /// A command used to change the BitRate of the device
        /// </summary>
        public DelegateCommand<Window> ExecuteChangeBitRateCommand { get; private set; }

        /// <summary>
        /// True if the state machine is in in <see cref="StateMachineState.Init"/> or <see cref="StateMachineState.NotReady"/>.
        /// This is needed for connection mode LSS.
        /// </summary>
        public bool IsInInitStateMachineState
        {
            get
            {
                // Evaluated on each read from the status word's current value; any state other
                // than Init or NotReady gives false.
                StateMachineState state = Devices.Features.StateMachine.StateMachine.GetCurrentState(this.StatusWordParameter);
                return state == StateMachineState.Init || state == StateMachineState.NotReady;
            }
        }

        /// <summary>
        /// True if still analyzing the device
        /// </summary>
        public bool IsAnalyzingInProgress
        {
            get => _isAnalyzingInProgress;
            private set
            {
                // Called from the analysis thread; a repeated value raises no notification and
                // does not trigger the mode fallback.
                if (value != _isAnalyzingInProgress)
                {
                    _isAnalyzingInProgress = value;
                    OnPropertyChanged(nameof(IsAnalyzingInProgress));
                }
            }
        }

        /// <summary>
        /// True if the LSS protocol is supported
        /// </summary>
        public bool IsLssProtocolSupported
        {
            get => _isLssProtocolSupported;
            private set
            {
                if (value != _isLssProtocolSupported)
                {
                    _isLssProtocolSupported = value;
                    OnPropertyChanged(nameof(IsLssProtocolSupported));
                    // The fallback applies only while LSS is selected: a CANopen fieldbus device
                    // moves to CanOpen mode, a Profibus one to Profibus mode and anything else to
                    // Local mode. ChangeMode's setter then reloads current and new values from
                    // that mode's parameters.
                    if (!IsLssProtocolSupported && ChangeMode == NodeIdAndBitRateChangeMode.LSS)
                    {
                        if (Device.FieldBusType == FieldBusType.CanOpen)
                        {
                            ChangeMode = NodeIdAndBitRateChangeMode.CanOpen;
                        }
                        else if (Device.FieldBusType == FieldBusType.Profibus)
                        {
                            ChangeMode = NodeIdAndBitRateChangeMode.Profibus;
                        }
                        else
                        {
                            ChangeMode = NodeIdAndBitRateChangeMode.Local;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True if a service interface is available
        /// </summary>
        public bool IsServiceInterfaceAvailable
        {
            get => _isServiceInterfaceAvailable;
            private set
            {
                if (value != _isServiceInterfaceAvailable)
                {
                    _isServiceInterfaceAvailable = value;
                    OnPropertyChanged(nameof(IsServiceInterfaceAvailable));
                }
            }
        }

        /// <summary>
        /// True if the change area of the NodeId should be shown
        /// </summary>
        public bool ShowChangeNodeIdArea
        {
            get
            {
                // Each mode shows the node ID area only when the parameter its change sequence
                // writes resolves. The default branch covers LSS, which sends the ID over LSS
                // instead of writing a parameter, so it always shows the area.
                switch (this.ChangeMode)
                {
                    case NodeIdAndBitRateChangeMode.CanOpen:
                        return this.WideCanModuleIdParameter != null;
                    case NodeIdAndBitRateChangeMode.Profibus:
                        return this.ProfibusModuleIdParameter != null;
                    case NodeIdAndBitRateChangeMode.Local:
                        return this.LocalCanModuleIdParameter != null;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// True if the change area of the BitRate should be shown
        /// </summary>
        public bool ShowChangeBitRateArea
        {
            get
            {
                // Profibus never shows the bit rate area, matching executeChangeBitRate, which has
                // no Profibus branch.
                switch (this.ChangeMode)
                {
                    case NodeIdAndBitRateChangeMode.CanOpen:
                        return this.WideCanBitRateParameter != null;
                    case NodeIdAndBitRateChangeMode.Profibus:
                        return false;
                    case NodeIdAndBitRateChangeMode.Local:
                        return this.LocalCanBitRateParameter != null;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// The connection mode used for changing the NodeId and BitRate
        /// </summary>
        public ConnectionMode ConnectionMode
        {
            get => _connectionMode;
            private set
            {
                if (value != _connectionMode)
                {
                    _connectionMode = value;
                    // The mode's selection texts are re-announced so bindings refresh them; the
                    // Profibus text is not part of this set.
                    OnPropertyChanged(nameof(ConnectionMode));
                    OnPropertyChanged(nameof(LssChangeModeSelectionText));
                    OnPropertyChanged(nameof(WideCanChangeModeSelectionText));
                    OnPropertyChanged(nameof(LocalCanChangeModeSelectionText));
                }
            }
        }

        /// <summary>
        /// The selected change mode
        /// </summary>
        public NodeIdAndBitRateChangeMode ChangeMode
        {
            get => _changeMode;
            set
            {
                if (value != _changeMode)
                {
                    // Changing the mode reloads current and new node ID and bit rate from the
                    // newly selected mode's parameters, replacing any values edited in New fields.
                    _changeMode = value;
                    OnPropertyChanged(nameof(ChangeMode));
                    OnPropertyChanged(nameof(ShowChangeNodeIdArea));
                    OnPropertyChanged(nameof(ShowChangeBitRateArea));
                    initializeByChangeMode();
                }
            }
        }

        /// <summary>
        /// The radio button text for the LSS mode
        /// </summary>
        public string LssChangeModeSelectionText
        {
            get
            {
                // A fixed localized text; it does not depend on ConnectionMode even though that
                // setter re-announces it.
                return Resources.NodeIdAndBitRateConfigurationViewModel_ModeLss;
            }
        }

        /// <summary>
        /// The radio button text for the WideCAN mode
        /// </summary>
        public string WideCanChangeModeSelectionText
        {
            get
            {
                return Resources.NodeIdAndBitRateConfigurationViewModel_ModeWideCan;
            }
        }

        /// <summary>
        /// The radio button text for the Profibus mode
        /// </summary>
        public string ProfibusChangeModeSelectionText
        {
            get
            {
                return Resources.NodeIdAndBitRateConfigurationViewModel_ModeProfibus;
            }
        }

        /// <summary>
        /// The radio button text for the Local CAN mode
        /// </summary>
        public string LocalCanChangeModeSelectionText
        {
            get
            {
                return Resources.NodeIdAndBitRateConfigurationViewModel_ModeLocalCan;
            }
        }

        /// <summary>
        /// The current NodeId
        /// </summary>
        public int CurrentNodeId
        {
            get => _currentNodeId;
            set
            {
                if (value != _currentNodeId)
                {
                    _currentNodeId = value;
                    OnPropertyChanged(nameof(CurrentNodeId));
                }
            }
        }

        /// <summary>
        /// The new NodeId that should be set during the <see cref="ExecuteChangeNodeIdCommand"/>
        /// </summary>
        public int NewNodeId
        {
            get => _newNodeId;
            set
            {
                if (value != _newNodeId)
                {
                    _newNodeId = value;
                    OnPropertyChanged(nameof(NewNodeId));
                }
            }
        }

        /// <summary>
        /// The current (LSS) bit rate
        /// </summary>
        public CanOpenBitRate CurrentBitRate
        {
            get => _currentBitRate;
            set
            {
                if (value != _currentBitRate)
                {
                    _currentBitRate = value;
                    OnPropertyChanged(nameof(CurrentBitRate));
                }
            }
        }

        /// <summary>
        /// The new (LSS) bit rate that should be set during the <see cref="ExecuteChangeBitRateCommand"/>
        /// </summary>
        public CanOpenBitRate NewBitRate
        {
            get => _newBitRate;
            set
            {
                if (value != _newBitRate)
                {
                    _newBitRate = value;
                    OnPropertyChanged(nameof(NewBitRate));
                }
            }
        }

        /// <summary>
        /// True if all devices on the bus should be changed (only available for LSS mode)
        /// </summary>
        public bool ChangeGlobal
        {
            get => _changeGlobal;
            set
            {
                if (value != _changeGlobal)
                {
                    _changeGlobal = value;
                    OnPropertyChanged(nameof(ChangeGlobal));
                }
            }
        }

        /// <summary>
        /// True if the master (USB to CAN) bit rate should be changed
        /// </summary>
        public bool ChangeBitRate
        {
            get => _changeBitRate;
            set
            {
                if (value != _changeBitRate)
                {
                    _changeBitRate = value;
                    OnPropertyChanged(nameof(ChangeBitRate));
                }
            }
        }

        /// <summary>
        /// A list of available (LSS) bit rates
        /// </summary>
        public System.Collections.Generic.IList<CanOpenBitRate> AvailableBitRates
        {
            get
            {
                // Returns null without a CANopen interface. Otherwise the interface's selectable
                // rates are filtered to drop AutoActive and the 10 and 20 kbit rates, and a fresh
                // list is built on every read.
                CanOpenInterface ccan = CanOpenInterface;
                if (ccan == null)
                {
                    return null;
                }
                return ccan.AvailableSelectableBitRates.Where(x =>
                        x != CanOpenBitRate.AutoActive &&
                        x != CanOpenBitRate.BitRate10KBit &&
                        x != CanOpenBitRate.BitRate20KBit).ToList();
            }
        }

        /// <summary>
        /// The device to handle the NodeId and BitRate changes
        /// </summary>
        public IDeviceShell Device { get; }

        /// <summary>
        /// The individual steps of the change procedure
        /// </summary>
        public System.Collections.Generic.List<ChangeStep> ChangeSteps
        {
            get => _changeSteps;
            private set
            {
                // No equality check here, so every assignment notifies, including when the probe's
                // list is replaced by a change sequence.
                _changeSteps = value;
                OnPropertyChanged(nameof(ChangeSteps));
            }
        }

        /// <summary>
        /// True if a change is in progress
        /// </summary>
        public bool IsChangeInProgress
        {
            get => _isChangeInProgress;
            private set
            {
                if (value != _isChangeInProgress)
                {
                    _isChangeInProgress = value;
                    OnPropertyChanged(nameof(IsChangeInProgress));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Null whenever the device's field bus interface is not a CanOpenInterface; LSS mode, the
        /// command guards, AvailableBitRates and the LSS probe all depend on this.
        /// </summary>
        private CanOpenInterface CanOpenInterface => Device.FieldBusInterface as CanOpenInterface;

        /// <summary>
        /// Each parameter property performs a fresh lookup through getDeviceParameter on every
        /// access, so a parameter can appear or disappear once a read changes its last upload abort
        /// code.
        /// </summary>
        private IntegerDeviceParameter StatusWordParameter => getDeviceParameter("stswrd");

        private IntegerDeviceParameter ProfibusNodeIdParameter => getDeviceParameter("pronodide");

        private IntegerDeviceParameter ProfibusModuleIdParameter => getDeviceParameter("promodide");

        private IntegerDeviceParameter WideCanNodeIdParameter => getDeviceParameter("nodide");

        private IntegerDeviceParameter WideCanModuleIdParameter => getDeviceParameter("modide");

        private IntegerDeviceParameter WideCanBitRateParameter => getDeviceParameter("canbdr");

        private IntegerDeviceParameter LocalCanNodeIdParameter => getDeviceParameter("locnodide");

        /// <summary>
        /// Prefers the first parameter name and uses the alternative only when the first is missing
        /// or filtered out by getDeviceParameter.
        /// </summary>
        private IntegerDeviceParameter LocalCanModuleIdParameter => LocalCanModuleIdParameter1 ?? LocalCanModuleIdParameter2;

        private IntegerDeviceParameter LocalCanModuleIdParameter1 => getDeviceParameter("locmodide");

        private IntegerDeviceParameter LocalCanModuleIdParameter2 => getDeviceParameter("locmodideNEW");  //newer devices

        /// <summary>
        /// Same preference order as the local module ID: the first name wins, the second is used
        /// only when the first resolves to null.
        /// </summary>
        private IntegerDeviceParameter LocalCanBitRateParameter => LocalCanBitRateParameter1 ?? LocalCanBitRateParameter2;

        private IntegerDeviceParameter LocalCanBitRateParameter1 => getDeviceParameter("locbdr");

        private IntegerDeviceParameter LocalCanBitRateParameter2 => getDeviceParameter("loccanbdr");

        /// <summary>
        /// Written by SdoStoreParametersStep in every parameter-based sequence, and read last in
        /// both background threads, where its completion callback finishes the analysis or the
        /// change.
        /// </summary>
        private IntegerDeviceParameter StoreParameter => getDeviceParameter("stopar[0]");

        private IntegerDeviceParameter getDeviceParameter(string internalName)
        {
            // The as cast yields null for an unknown name or a parameter that is not an
            // IntegerDeviceParameter.
            IntegerDeviceParameter parameter = Device.DeviceParameterList.Find(internalName) as IntegerDeviceParameter;
            // A parameter whose last upload aborted with one of these three SDO codes is reported
            // as absent. When the parameter or its last transmission is missing, the
            // null-conditional chain gives null, which is not in the array, so such a parameter is
            // returned as found.
            if (System.Linq.Enumerable.Contains(new[]
            {
                ServiceDataObjectAbortCode.UnsupportedAccessError,
                ServiceDataObjectAbortCode.ObjectDoesNotExistError,
                ServiceDataObjectAbortCode.SubIndexDoesNotExistError
            }, parameter?.LastUploadTransmission?.AbortCode))
            {
                return null;
            }
            return parameter;
        }

        private void detectCurrentAdapterType()
        {
            // Order on the thread: probe LSS, read every candidate ID and rate parameter including
            // both local CAN alternatives, then read the store parameter with a callback that
            // finishes the analysis.
            var thread = new Thread(() =>
            {
                IsLssProtocolSupported = isLssSupported();
                
                foreach (var param in new[]
                {
                    ProfibusNodeIdParameter,
                    ProfibusModuleIdParameter,
                    WideCanNodeIdParameter,
                    WideCanModuleIdParameter,
                    WideCanBitRateParameter,
                    LocalCanNodeIdParameter,
                    LocalCanModuleIdParameter1,
                    LocalCanModuleIdParameter2,
                    LocalCanBitRateParameter1,
                    LocalCanBitRateParameter2
                })
                {
                    Device.Read(param, true, true, true);
                }

                Device.Read(StoreParameter, true, true, true, null, (x, b) =>
                {
                    // updateConnectionMode reads this flag and IsLssProtocolSupported, so the
                    // assignment has to come before the call.
                    IsServiceInterfaceAvailable = LocalCanModuleIdParameter != null || LocalCanNodeIdParameter != null || LocalCanBitRateParameter != null;
                    updateConnectionMode();

                    // Cleared last, so the view leaves its analyzing state only after the
                    // connection mode has been set.
                    IsAnalyzingInProgress = false;
                } );
            });
            thread.Start();
        }

        private void updateConnectionMode()
        {
            // Explicit connection interfaces map directly to a mode; only the default branch looks
            // at the CANopen interface, the fieldbus type and the device configuration.
            switch (Device.DeviceConnectionInterface)
            {
                case DeviceConnectionInterfaces.LocalCAN:
                    ConnectionMode = ConnectionMode.Local;
                    break;

                case DeviceConnectionInterfaces.CANopen:
                    ConnectionMode = ConnectionMode.CanOpen;
                    break;

                case DeviceConnectionInterfaces.Virtual:
                    ConnectionMode = ConnectionMode.NonCanOpen;
                    break;

                default:
                    // Without a CANopen interface neither LSS nor the service interface is
                    // considered and the mode is NonCanOpen.
                    if (CanOpenInterface == null)
                    {
                        ConnectionMode = ConnectionMode.NonCanOpen;
                    }
                    else
                    {
                        if (Device.FieldBusType != FieldBusType.CanOpen)
                        {
                            ConnectionMode = ConnectionMode.Local;
                        }

                        // Hardware whose options declare CANopen LSS support uses LSS when the probe
                        // succeeded. Other hardware uses the local service interface when one of its
                        // parameters exists. Both fall back to CANopen.
                        if (new DeviceConfiguration(Device).IsCanOpenLssSupported)
                        {
                            ConnectionMode = IsLssProtocolSupported ? ConnectionMode.LSS : ConnectionMode.CanOpen;
                        }
                        else
                        {
                            ConnectionMode = IsServiceInterfaceAvailable ? ConnectionMode.Local : ConnectionMode.CanOpen;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds a new DeviceConfiguration for the device on each call and returns its hardware
        /// generation.
        /// </summary>
        private HydraulicDeviceHardwareGeneration getDeviceHardwareGeneration()
        {
            return new DeviceConfiguration(Device).HydraulicDeviceHardwareGeneration;
        }

        private bool isLssSupported()
        {
            if (CanOpenInterface == null)
            {
                return false;  // LSS requires CANopen hardware
            }

            // A failed switch into LSS selective state is taken as no LSS support, and ChangeSteps
            // is left as it was.
            var lssSwitchStateSelectiveStep = new LssSwitchStateSelectiveStep(Device);
            if (!lssSwitchStateSelectiveStep.Execute())
            {
                return false;
            }
            // Each pause blocks the analysis thread for one second, so a successful probe delays
            // the parameter reads by about two seconds.
            Thread.Sleep(1000);

            var lssSwitchStateOperationalStep = new LssSwitchStateSelectiveStep(Device);
            lssSwitchStateOperationalStep.Execute();
            Thread.Sleep(1000);

            // Only on success are the probe's steps published, under a headline message, as the
            // current ChangeSteps.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_CheckLssSupported)) { IsHeadlineMessage = true },
                lssSwitchStateSelectiveStep,
                lssSwitchStateOperationalStep
            };
            return true;
        }

        private void initializeByChangeMode()
        {
            // A ChangeMode value outside these four cases leaves current and new values unchanged.
            switch (ChangeMode)
            {
                case NodeIdAndBitRateChangeMode.LSS:
                    initializeForLss();
                    break;

                case NodeIdAndBitRateChangeMode.CanOpen:
                    initializeForWideCan();
                    break;

                case NodeIdAndBitRateChangeMode.Profibus:
                    initializeForProfibus();
                    break;

                case NodeIdAndBitRateChangeMode.Local:
                    initializeForLocalCan();
                    break;
            }
        }

        private void initializeForLss()
        {
            // Without a current field bus device the LSS values keep whatever was last loaded.
            if (Device.CurrentFieldBusDevice == null)
            {
                return;
            }

            CurrentNodeId = Device.CurrentFieldBusDevice?.Address ?? 0;
            // Falls back to AutoActive when the interface is not CANopen.
            CurrentBitRate = (Device.FieldBusInterface as CanOpenInterface)?.BitRate ?? CanOpenBitRate.AutoActive;

            // New values start equal to the current ones, so an unedited dialog resubmits the same
            // node ID and bit rate.
            NewNodeId = CurrentNodeId;
            NewBitRate = CurrentBitRate;
        }

        private void initializeForWideCan()
        {
            // For virtual devices a zero ID is replaced by 127 in the parameter itself before
            // values are loaded. The null-conditional compare is false for a missing parameter, so
            // the assignment runs only when the parameter exists.
            if (Device.DeviceConnectionType == DeviceConnectionType.Virtual)
            {
                // preconfigure for primary devices
                if (WideCanNodeIdParameter?.Value == 0)
                {
                    WideCanNodeIdParameter.Value = 127;
                }
                if (WideCanModuleIdParameter?.Value == 0)
                {
                    WideCanModuleIdParameter.Value = 127;
                }
            }

            // The current node ID prefers the node ID parameter, then the module ID parameter,
            // then 127. Example: node ID missing and module ID 5 give CurrentNodeId 5.
            if (WideCanNodeIdParameter != null)
            {
                CurrentNodeId = (int)WideCanNodeIdParameter.Value;
            }
            else if (WideCanModuleIdParameter != null)
            {
                CurrentNodeId = (int)WideCanModuleIdParameter.Value;
            }
            else
            {
                CurrentNodeId = 127;
            }

            if (WideCanBitRateParameter != null)
            {
                // The parameter holds a plain rate: 250000 gives BitRate250KBit and an unlisted
                // value gives AutoActive; without the parameter 500 kbit is assumed.
                CurrentBitRate = integerToCanOpenBitRate(WideCanBitRateParameter.Value);
            }
            else
            {
                CurrentBitRate = CanOpenBitRate.BitRate500KBit;
            }

            // The new node ID starts from the module ID parameter, the one the change sequence
            // writes, so it can differ from CurrentNodeId, which prefers the node ID parameter.
            if (WideCanModuleIdParameter != null)
            {
                NewNodeId = (int)WideCanModuleIdParameter.Value;
            }
            else
            {
                NewNodeId = CurrentNodeId;
            }
            NewBitRate = CurrentBitRate;
        }

        private void initializeForProfibus()
        {
            // Same pattern as wide CAN, but the virtual preset is 125 and the fallback with
            // neither parameter is 126. No bit rate is loaded, so CurrentBitRate and NewBitRate
            // keep their previous values.
            if (Device.DeviceConnectionType == DeviceConnectionType.Virtual)
            {
                // preconfigure for primary devices
                if (ProfibusNodeIdParameter?.Value == 0)
                {
                    ProfibusNodeIdParameter.Value = 125;
                }
                if (ProfibusModuleIdParameter?.Value == 0)
                {
                    ProfibusModuleIdParameter.Value = 125;
                }
            }

            if (ProfibusNodeIdParameter != null)
            {
                CurrentNodeId = (int)ProfibusNodeIdParameter.Value;
            }
            else if (ProfibusModuleIdParameter != null)
            {
                CurrentNodeId = (int)ProfibusModuleIdParameter.Value;
            }
            else
            {
                CurrentNodeId = 126;
            }

            if (ProfibusModuleIdParameter != null)
            {
                NewNodeId = (int)ProfibusModuleIdParameter.Value;
            }
            else
            {
                NewNodeId = CurrentNodeId;
            }
        }

        private void initializeForLocalCan()
        {
            // Same order as wide CAN; LocalCanModuleIdParameter may resolve to either of its two
            // names, and the virtual preset writes to whichever resolves.
            if (Device.DeviceConnectionType == DeviceConnectionType.Virtual)
            {
                // preconfigure for primary devices
                if (LocalCanNodeIdParameter?.Value == 0)
                {
                    LocalCanNodeIdParameter.Value = 127;
                }
                if (LocalCanModuleIdParameter?.Value == 0)
                {
                    LocalCanModuleIdParameter.Value = 127;
                }
            }

            if (LocalCanNodeIdParameter != null)
            {
                CurrentNodeId = (int)LocalCanNodeIdParameter.Value;
            }
            else if (LocalCanModuleIdParameter != null)
            {
                CurrentNodeId = (int)LocalCanModuleIdParameter.Value;
            }
            else
            {
                CurrentNodeId = 127;
            }

            if (LocalCanBitRateParameter != null)
            {
                CurrentBitRate = integerToCanOpenBitRate(LocalCanBitRateParameter.Value);
            }
            else
            {
                CurrentBitRate = CanOpenBitRate.BitRate500KBit;
            }

            if (LocalCanModuleIdParameter != null)
            {
                NewNodeId = (int)LocalCanModuleIdParameter.Value;
            }
            else
            {
                NewNodeId = CurrentNodeId;
            }
            NewBitRate = CurrentBitRate;
        }

        private void executeChangeNodeId(Window parameter)
        {
            // Dispatches on ChangeMode; a value outside the four cases does nothing and
            // ChangeSteps stays unchanged.
            switch (ChangeMode)
            {
                case NodeIdAndBitRateChangeMode.LSS:
                    executeChangeNodeIdLss();
                    break;

                case NodeIdAndBitRateChangeMode.CanOpen:
                    executeChangeNodeIdCanOpen();
                    break;

                case NodeIdAndBitRateChangeMode.Profibus:
                    executeChangeNodeIdProfibus();
                    break;

                case NodeIdAndBitRateChangeMode.Local:
                    executeChangeNodeIdLocal();
                    break;
            }
        }

        private void executeChangeNodeIdLss()
        {
            // Enter selective state, send the new ID, store it, then leave the LSS state in a step
            // marked ExecuteOnFail that runs even after an earlier failure, reset communication
            // and wait for the device at the new ID. The byte cast truncates, so 300 would be sent
            // as 44.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeLssNodeId)),
                new LssSwitchStateSelectiveStep(Device),
                new LssConfigureNodeIdStep(Device, (byte)NewNodeId),
                new LssStoreConfigurationStep(Device),
                new LssSwitchStateSelectiveStep(Device) { ExecuteOnFail = true },
                new NmtResetCommunicationStep(Device),
                new WaitForChangedNodeIdStep(Device, NewNodeId)
            };

            executeChangeSteps();
        }

        private void executeChangeNodeIdCanOpen()
        {
            // Writes the new ID into the module ID parameter, stores parameters, resets
            // communication, then waits until the node ID parameter reports the new value. None of
            // these steps is marked ExecuteOnFail, so a failure skips the rest.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeCanOpenNodeId)),
                new SdoWriteIntegerDeviceParameterStep(WideCanModuleIdParameter, NewNodeId),
                new SdoStoreParametersStep(StoreParameter),
                new NmtResetCommunicationStep(Device),
                new WaitForNodeIdParameterChangedStep(WideCanNodeIdParameter, NewNodeId)
            };

            executeChangeSteps();
        }

        private void executeChangeNodeIdProfibus()
        {
            // Same sequence as wide CAN, using the Profibus module ID parameter for the write and
            // the Profibus node ID parameter for the wait.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeProfibusNodeId)),
                new SdoWriteIntegerDeviceParameterStep(ProfibusModuleIdParameter, NewNodeId),
                new SdoStoreParametersStep(StoreParameter),
                new NmtResetCommunicationStep(Device),
                new WaitForNodeIdParameterChangedStep(ProfibusNodeIdParameter, NewNodeId)
            };

            executeChangeSteps();
        }

        private void executeChangeNodeIdLocal()
        {
            // LocalCanModuleIdParameter is resolved when the list is built, so the write targets
            // whichever of its two names resolves at that moment.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeLocalCanNodeId)),
                new SdoWriteIntegerDeviceParameterStep(LocalCanModuleIdParameter, NewNodeId),
                new SdoStoreParametersStep(StoreParameter),
                new NmtResetCommunicationStep(Device),
                new WaitForNodeIdParameterChangedStep(LocalCanNodeIdParameter, NewNodeId)
            };

            executeChangeSteps();
        }

        private void executeChangeBitRate(Window parameter)
        {
            // There is no Profibus branch, so the bit rate command does nothing in Profibus mode;
            // in LSS mode ChangeGlobal chooses between the global and the selective sequence.
            switch (ChangeMode)
            {
                case NodeIdAndBitRateChangeMode.LSS:
                    if (ChangeGlobal)
                    {
                        executeChangeBitRateLssGlobal();
                    }
                    else
                    {
                        executeChangeBitRateLss();
                    }
                    break;

                case NodeIdAndBitRateChangeMode.CanOpen:
                    executeChangeBitRateCanOpen();
                    break;

                case NodeIdAndBitRateChangeMode.Local:
                    executeChangeBitRateLocal();
                    break;
            }
        }

        private void executeChangeBitRateLss()
        {
            // The master-rate entry is null when ChangeBitRate is false and the Where filter
            // removes it, so the list has eight steps instead of nine.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeLssBitRate)),
                new LssSwitchStateSelectiveStep(Device),
                new LssConfigureBitTimingParametersStep(Device, NewBitRate),
                new LssStoreConfigurationStep(Device),
                new LssActivateBitTimingParametersStep(Device),
                new LssSwitchStateSelectiveStep(Device) { ExecuteOnFail = true },
                new NmtResetCommunicationStep(Device),
                ChangeBitRate ? new ChangeMasterBitRateStep(Device, NewBitRate) : null,
                new WaitForChangedBitRateStep(Device, NewBitRate)
            }.Where(x => x != null).ToList();

            executeChangeSteps();
        }

        private void executeChangeBitRateLssGlobal()
        {
            // Addresses all devices: it switches them into configuration state without selecting
            // one, and the ExecuteOnFail step returns them to waiting state even after an earlier
            // failure.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeLssBitRateGobal)),
                new LssSwitchStateGlobalStep(Device, LayerSettingState.Configuration),
                new LssConfigureBitTimingParametersStep(Device, NewBitRate),
                new LssStoreConfigurationStep(Device),
                new LssActivateBitTimingParametersStep(Device),
                new LssSwitchStateGlobalStep(Device, LayerSettingState.Waiting) { ExecuteOnFail = true },
                new NmtResetCommunicationStep(Device),
                ChangeBitRate ? new ChangeMasterBitRateStep(Device, NewBitRate) : null,
                new WaitForChangedBitRateStep(Device, NewBitRate)
            }.Where(x => x != null).ToList();

            executeChangeSteps();
        }

        /// <summary>
        /// The parameter takes the bit rate as a plain number, for example BitRate250KBit becomes
        /// 250000.
        /// </summary>
        private void executeChangeBitRateCanOpen()
        {
            // NewBitRate passes through the CanOpenBitRate overload of integerToCanOpenBitRate, so
            // a NewBitRate of AutoActive, loaded when the parameter held an unlisted rate, would
            // be written as 0.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeCanOpenBitRate)),
                new SdoWriteIntegerDeviceParameterStep(WideCanBitRateParameter, integerToCanOpenBitRate(NewBitRate)) { IgnoreWriteError = true },  // Write error may be ok because the bit rate has actually been changed
                new SdoStoreParametersStep(StoreParameter),
                new NmtResetCommunicationStep(Device),
                ChangeBitRate ? new ChangeMasterBitRateStep(Device, NewBitRate) : null,
                new WaitForChangedBitRateStep(Device, NewBitRate)
            }.Where(x => x != null).ToList();

            executeChangeSteps();
        }

        private void executeChangeBitRateLocal()
        {
            // LocalCanBitRateParameter resolves to the first present of its two names when the
            // list is built.
            ChangeSteps = new System.Collections.Generic.List<ChangeStep>
            {
                new MessageStep(new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_ChangeLocalCanBitRate)),
                new SdoWriteIntegerDeviceParameterStep(LocalCanBitRateParameter, integerToCanOpenBitRate(NewBitRate)) { IgnoreWriteError = true },  // Write error may be ok because the bit rate has actually been changed
                new SdoStoreParametersStep(StoreParameter),
                new NmtResetCommunicationStep(Device),
                ChangeBitRate ? new ChangeMasterBitRateStep(Device, NewBitRate) : null,
                new WaitForChangedBitRateStep(Device, NewBitRate)
            }.Where(x => x != null).ToList();

            executeChangeSteps();
        }

        private void executeChangeSteps()
        {
            // Runs the current ChangeSteps on a background thread. After a failed step, later
            // steps run only if marked ExecuteOnFail; a failed wait step is promoted to a headline
            // and recorded separately, without skipping later steps.
            var thread = new Thread(() =>
            {
                IsChangeInProgress = true;

                var failedStep = false;
                var waitStepFailed = false;
                foreach (var step in ChangeSteps)
                {
                    if (failedStep && !step.ExecuteOnFail)
                    {
                        continue;
                    }

                    if (!step.Execute())
                    {
                        // A failed wait step alone does not mark the sequence as failed; it leads
                        // to the power-cycle suffix below.
                        if (step is WaitForChangedBitRateStep || step is WaitForChangedNodeIdStep || step is WaitForNodeIdParameterChangedStep)
                        {
                            step.IsHeadlineMessage = true;
                            waitStepFailed = true;
                        }
                        else
                        {
                            failedStep = true;
                        }
                    }
                }

                // Re-reads every candidate parameter so that initializeByChangeMode in the
                // callback can load the values the sequence changed.
                foreach (var param in new[]
                {
                    ProfibusNodeIdParameter,
                    ProfibusModuleIdParameter,
                    WideCanNodeIdParameter,
                    WideCanModuleIdParameter,
                    WideCanBitRateParameter,
                    LocalCanNodeIdParameter,
                    LocalCanModuleIdParameter1,
                    LocalCanModuleIdParameter2,
                    LocalCanBitRateParameter1,
                    LocalCanBitRateParameter2
                })
                {
                    Device.Read(param, true, true, true);
                }

                Device.Read(StoreParameter, true, true, true, null, (x, b) =>
                {
                    // Every sequence starts with a MessageStep, which receives the outcome: failed
                    // if any non-wait step failed, done if no step failed, otherwise the
                    // power-cycle suffix. Example: only WaitForChangedBitRateStep fails, so the
                    // power-cycle suffix is shown.
                    var lastMessage = ChangeSteps.FirstOrDefault() as MessageStep;
                    if (lastMessage != null)
                    {
                        if (failedStep)
                        {
                            lastMessage.IsErrorMessage = true;
                            lastMessage.Suffix = new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_FailedSuffix);
                        }
                        else if (!waitStepFailed)
                        {
                            lastMessage.IsDoneMessage = true;
                            lastMessage.Suffix = new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_DoneSuffix);
                        }
                        else
                        {
                            lastMessage.Suffix = new LocalizedString(() => Resources.NodeIdAndBitRateConfigurationWindow_PowerCycleSuffix);
                        }
                    }

                    // Reloads current and new values for the active mode, then clears
                    // IsChangeInProgress last, so the busy state lasts until the values are
                    // refreshed.
                    initializeByChangeMode();
                    IsChangeInProgress = false;
                } );
            });
            thread.Start();
        }

        /// <summary>
        /// Rates without a matching enum value map to AutoActive. For example, 100000 gives
        /// AutoActive.
        /// </summary>
        private static CanOpenBitRate integerToCanOpenBitRate(long value)
        {
            // Callers pass parameter values unchanged; only these eight exact rates match, so
            // 125001 also gives AutoActive.
            switch (value)
            {
                case 10000:
                    return CanOpenBitRate.BitRate10KBit;
                case 20000:
                    return CanOpenBitRate.BitRate20KBit;
                case 50000:
                    return CanOpenBitRate.BitRate50KBit;
                case 125000:
                    return CanOpenBitRate.BitRate125KBit;
                case 250000:
                    return CanOpenBitRate.BitRate250KBit;
                case 500000:
                    return CanOpenBitRate.BitRate500KBit;
                case 800000:
                    return CanOpenBitRate.BitRate800KBit;
                case 1000000:
                    return CanOpenBitRate.BitRate1000KBit;
                default:
                    return CanOpenBitRate.AutoActive;
            }
        }

        /// <summary>
        /// Enum values that are not plain rates map to 0. For example, AutoActive gives 0.
        /// </summary>
        private static int integerToCanOpenBitRate(CanOpenBitRate bitRate)
        {
            // Inverse of the long overload for the eight listed rates: BitRate800KBit gives
            // 800000, and converting that back gives BitRate800KBit again.
            switch (bitRate)
            {
                case CanOpenBitRate.BitRate10KBit:
                    return 10000;
                case CanOpenBitRate.BitRate20KBit:
                    return 20000;
                case CanOpenBitRate.BitRate50KBit:
                    return 50000;
                case CanOpenBitRate.BitRate125KBit:
                    return 125000;
                case CanOpenBitRate.BitRate250KBit:
                    return 250000;
                case CanOpenBitRate.BitRate500KBit:
                    return 500000;
                case CanOpenBitRate.BitRate800KBit:
                    return 800000;
                case CanOpenBitRate.BitRate1000KBit:
                    return 1000000;
                default:
                    return 0;
            }
        }

        #endregion
    }
}
