/*
 * Backs a window for sending CANopen layer setting service requests: bit-timing, node-id, store,
 * global and selective state switches, and fastscan. Text properties hold the user's input as
 * strings bound to the view. Each execute method converts the strings it needs into numbers,
 * builds one transmission, hands it to the selected CANopen interface and blocks for up to two
 * seconds on an AutoResetEvent that the transmission's callback sets. Afterwards the
 * transmission's message log, plus a timeout error if the wait expired, is appended to the shared
 * LogMessages collection. Changing the selected interface moves two logging callbacks for identify
 * replies from the old interface to the new one, and Dispose clears the selection so they are
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.LayerSettingServices.Properties;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.LayerSettingServices
{
    /// <summary>
    /// View model for the layer setting services window. All results and failures go to LogMessages
    /// rather than being thrown back to the caller: every execute method catches any exception and
    /// turns it into log entries.
    /// </summary>
    public class LayerSettingServicesViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Selected position in the global switch-state choice. executeSwitchStateGlobalCommand
        /// maps 0 to Waiting and 1 to Configuration.
        /// </summary>
        private int _switchStateGlobalStateIndex;
        /// <summary>
        /// The four identity values are kept as raw text. executeSwitchStateSelectiveCommand parses
        /// each one with uint.Parse, so any non-numeric or empty value makes that command fail.
        /// </summary>
        private string _vendorId;
        private string _productCode;
        private string _revisionNumber;
        private string _serialNumber;

        /// <summary>
        /// Parsed with byte.Parse by executeConfigureNodeIdCommand, so only text for 0 to 255 gets
        /// past parsing.
        /// </summary>
        private string _nodeId;
      

        /// <summary>
        /// Selector and index are both parsed as byte by
        /// executeConfigureBitTimingParametersCommand.
        /// </summary>
        private string _tableSelector;
        private string _tableIndex;
        /// <summary>
        /// Parsed as ushort (0 to 65535) by executeActivateBitTimingParametersCommand.
        /// </summary>
        private string _delayTime;
        /// <summary>
        /// The fastscan inputs: IdNumber is parsed as uint, and the other three are parsed as byte.
        /// </summary>
        private string _idNumber;
        private string _bitChecked;
        private string _lssSub;
        private string _lssNext;
        /// <summary>
        /// Cached interface selection. The getter fills it lazily, and the setter moves the
        /// identify logging callbacks between interfaces.
        /// </summary>
        private IFieldBusInterface _selectedFieldBusInterface;
        /// <summary>
        /// Created on first access through LogMessages. Code should read it through that property
        /// so the collection exists.
        /// </summary>
        private IDataCollection<LogMessage> _logMessages;

        static LayerSettingServicesViewModel()
        {
            // Shared by all instances because it is static. It opens the window with the
            // application's main window as owner.
            ShowLayerSettingServicesWindowCommand = new DelegateCommand(() =>
            {
                ShowWindow<LayerSettingServicesWindow>(() => new LayerSettingServicesWindow(), App.CurrentApp.MainWindow, true);
            });
        }

        public LayerSettingServicesViewModel()
        {
            // Values for simulation
            _vendorId = "40";
            _productCode = "0";
            _revisionNumber = "0";
            _serialNumber = "0";

            _nodeId = "127";


            _tableSelector = "0";
            _tableIndex = "1";
            _delayTime = "0";
            _idNumber = "0";
            _bitChecked = "31";
            _lssSub = "0";
            _lssNext = "0";

            // Each command wraps a private method that runs synchronously on whichever thread
            // invokes the command.
            ExecuteActivateBitTimingParametersCommand = new DelegateCommand(executeActivateBitTimingParametersCommand);
            ExecuteConfigureBitTimingParametersCommand = new DelegateCommand(executeConfigureBitTimingParametersCommand);
            ExecuteConfigureNodeIdCommand = new DelegateCommand(executeConfigureNodeIdCommand);
            ExecuteStoreConfigurationCommand = new DelegateCommand(executeStoreConfigurationCommand);
            ExecuteSwitchStateGlobalCommand = new DelegateCommand(executeSwitchStateGlobalCommand);
            ExecuteSwitchStateSelectiveCommand = new DelegateCommand(executeSwitchStateSelectiveCommand);
            ExecuteFastscanCommand = new DelegateCommand(executeFastscanCommand);

            // The handler is created once and stored, so register and unregister can pass the very
            // same delegate instance. It logs the message log of an identify-slave transmission
            // reported by the interface.
            LogLayerSettingIdentifySlaveTransmissionAction =
                x => AddLogMessage(x.MessageLog.Select(y => y.Message).ToList());
            // Same pattern as the handler above, for non-configured-slave identify transmissions.
            LogLayerSettingIdentifyNonConfiguredSlaveTransmissionAction =
                x => AddLogMessage(x.MessageLog.Select(y => y.Message).ToList());

            // Every step here is null-tolerant. If there is no app, no main window, or a
            // DataContext that is not a MainViewModel, the fields keep the simulation values set
            // above.
            var mainViewModel = App.CurrentApp?.MainWindow?.DataContext as MainViewModel;
            if (mainViewModel?.SelectedDeviceShell != null)
            {
                // A missing "ideobj" entry, or one that is not an IntegerDeviceParameter, yields
                // an empty string rather than the default. A later selective switch would then
                // fail in uint.Parse and log a general error. The fields are written directly, so
                // no change notification is raised during construction.
                _vendorId = (mainViewModel.SelectedDeviceShell.DeviceParameterList.Find("ideobj[0]") as IntegerDeviceParameter)?.Value.ToString() ?? "";
                _productCode = (mainViewModel.SelectedDeviceShell.DeviceParameterList.Find("ideobj[1]") as IntegerDeviceParameter)?.Value.ToString() ?? "";
                _revisionNumber = (mainViewModel.SelectedDeviceShell.DeviceParameterList.Find("ideobj[2]") as IntegerDeviceParameter)?.Value.ToString() ?? "";
                _serialNumber = (mainViewModel.SelectedDeviceShell.DeviceParameterList.Find("ideobj[3]") as IntegerDeviceParameter)?.Value.ToString() ?? "";
            }
        }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ShowLayerSettingServicesWindowCommand" />
        /// </summary>
        public static DelegateCommand ShowLayerSettingServicesWindowCommand { get; private set; }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ExecuteActivateBitTimingParametersCommand" />
        /// </summary>
        public DelegateCommand ExecuteActivateBitTimingParametersCommand { get; private set; }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ExecuteConfigureBitTimingParametersCommand" />
        /// </summary>
        public DelegateCommand ExecuteConfigureBitTimingParametersCommand { get; private set; }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ExecuteConfigureNodeIdCommand" />
        /// </summary>
        public DelegateCommand ExecuteConfigureNodeIdCommand { get; private set; }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ExecuteStoreConfigurationCommand" />
        /// </summary>
        public DelegateCommand ExecuteStoreConfigurationCommand { get; private set; }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ExecuteSwitchStateGlobalCommand" />
        /// </summary>
        public DelegateCommand ExecuteSwitchStateGlobalCommand { get; private set; }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ExecuteSwitchStateSelectiveCommand" />
        /// </summary>
        public DelegateCommand ExecuteSwitchStateSelectiveCommand { get; private set; }

        /// <summary>
        ///     Gets a ICommand object that can be used to bind to the <see cref="ExecuteFastscanCommand" />
        /// </summary>
        public DelegateCommand ExecuteFastscanCommand { get; private set; }

        /// <summary>
        ///     Gets or sets the <see cref="SwitchStateGlobalStateIndex"/> property.
        /// </summary>
        public int SwitchStateGlobalStateIndex
        {
            get { return _switchStateGlobalStateIndex; }
            set
            {
                // The change notification is raised only when the value really changes, so setting
                // the same index again does nothing.
                if (value != _switchStateGlobalStateIndex)
                {
                    _switchStateGlobalStateIndex = value;
                    OnPropertyChanged(nameof(SwitchStateGlobalStateIndex));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="VendorId" /> property.
        /// </summary>
        public string VendorId
        {
            get { return _vendorId; }
            set
            {
                // String comparison with != is by value, so retyping identical text raises no
                // notification.
                if (value != _vendorId)
                {
                    _vendorId = value;
                    OnPropertyChanged(nameof(VendorId));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="ProductCode" /> property.
        /// </summary>
        public string ProductCode
        {
            get { return _productCode; }
            set
            {
                if (value != _productCode)
                {
                    _productCode = value;
                    OnPropertyChanged(nameof(ProductCode));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="RevisionNumber" /> property.
        /// </summary>
        public string RevisionNumber
        {
            get { return _revisionNumber; }
            set
            {
                if (value != _revisionNumber)
                {
                    _revisionNumber = value;
                    OnPropertyChanged(nameof(RevisionNumber));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="SerialNumber" /> property.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (value != _serialNumber)
                {
                    _serialNumber = value;
                    OnPropertyChanged(nameof(SerialNumber));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="NodeId" /> property.
        /// </summary>
        public string NodeId
        {
            get { return _nodeId; }
            set
            {
                if (value != _nodeId)
                {
                    _nodeId = value;
                    OnPropertyChanged(nameof(NodeId));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="TableSelector" />
        ///     property.
        /// </summary>
        public string TableSelector
        {
            get { return _tableSelector; }
            set
            {
                if (value != _tableSelector)
                {
                    _tableSelector = value;
                    OnPropertyChanged(nameof(TableSelector));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="TableIndex" /> property.
        /// </summary>
        public string TableIndex
        {
            get { return _tableIndex; }
            set
            {
                if (value != _tableIndex)
                {
                    _tableIndex = value;
                    OnPropertyChanged(nameof(TableIndex));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="DelayTime" /> property.
        /// </summary>
        public string DelayTime
        {
            get { return _delayTime; }
            set
            {
                if (value != _delayTime)
                {
                    _delayTime = value;
                    OnPropertyChanged(nameof(DelayTime));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="IdNumber" /> property.
        /// </summary>
        public string IdNumber
        {
            get { return _idNumber; }
            set
            {
                if (value != _idNumber)
                {
                    _idNumber = value;
                    OnPropertyChanged(nameof(IdNumber));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="BitChecked" /> property.
        /// </summary>
        public string BitChecked
        {
            get { return _bitChecked; }
            set
            {
                if (value != _bitChecked)
                {
                    _bitChecked = value;
                    OnPropertyChanged(nameof(BitChecked));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="LssSub" /> property.
        /// </summary>
        public string LssSub
        {
            get { return _lssSub; }
            set
            {
                if (value != _lssSub)
                {
                    _lssSub = value;
                    OnPropertyChanged(nameof(LssSub));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="LssNext" /> property.
        /// </summary>
        public string LssNext
        {
            get { return _lssNext; }
            set
            {
                if (value != _lssNext)
                {
                    _lssNext = value;
                    OnPropertyChanged(nameof(LssNext));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="SelectedFieldBusInterface" /> property.
        /// </summary>
        public IFieldBusInterface SelectedFieldBusInterface
        {
            get
            {
                // The default is resolved on first read. If the gateway has no interfaces, the
                // field stays null and the lookup is repeated on the next read.
                if (_selectedFieldBusInterface == null)
                {
                    // A CANopen interface is preferred. For example, with a serial interface
                    // listed before a CANopen one, the CANopen one is chosen. With only the serial
                    // one, that is chosen, and each command then logs the "no CANopen field bus
                    // selected" error.
                    _selectedFieldBusInterface = FieldBusGateway.Current.FieldBusInterfaces.OfType<CanOpenInterface>().FirstOrDefault() ??
                                                 FieldBusGateway.Current.FieldBusInterfaces.FirstOrDefault();
                }

                return _selectedFieldBusInterface;
            }
            set
            {
                if (value != _selectedFieldBusInterface)
                {
                    // Unregistering must come before the field is overwritten, because the old
                    // reference is lost after assignment. The "as" casts turn non-CANopen
                    // interfaces into null, and the helper methods skip null.
                    unregisterTransmissionReceivedActions(_selectedFieldBusInterface as CanOpenInterface);
                    _selectedFieldBusInterface = value;
                    registerTransmissionReceivedActions(_selectedFieldBusInterface as CanOpenInterface);
                    OnPropertyChanged(nameof(SelectedFieldBusInterface));
                }
            }
        }

        /// <summary>
        ///     Gets the <see cref="LogMessages" />
        ///     property.
        /// </summary>
        public IDataCollection<LogMessage> LogMessages
        {
            get
            {
                if (_logMessages == null)
                {
                    // Lazy creation keeps every AddLogMessage overload working no matter which
                    // member is used first.
                    _logMessages = CollectionFactory.Create<LogMessage>();
                }

                return _logMessages;
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="LogLayerSettingIdentifySlaveTransmissionAction" />
        ///     property.
        /// </summary>
        private Action<LayerSettingIdentifySlaveTransmission> LogLayerSettingIdentifySlaveTransmissionAction { get; }

        /// <summary>
        ///     Gets or sets the <see cref="LogLayerSettingIdentifyNonConfiguredSlaveTransmissionAction" />
        ///     property.
        /// </summary>
        private Action<LayerSettingIdentifyNonConfiguredSlaveTransmission> LogLayerSettingIdentifyNonConfiguredSlaveTransmissionAction { get; }

      
        /// <summary>
        ///     Adds a new <see paramref="LogMessage" />.
        /// </summary>
        /// <param name="logMessage"><see cref="LogMessage" /></param>
        public void AddLogMessage(LogMessage logMessage)
        {
            // All other overloads funnel into this one, so LogMessages is the single sink for
            // output.
            LogMessages.Add(logMessage);
        }

        /// <summary>
        ///     Adds a new <see cref="IDataCollection{T}" /> of
        ///     <see cref="FieldBusMessage" />.
        /// </summary>
        /// <param name="messages"><see cref="IDataCollection{T}" /> of <see cref="FieldBusMessage" /></param>
        public void AddLogMessage(IEnumerable<FieldBusMessage> messages)
        {
            // Each field bus message produces two log lines: the message with a direction prefix,
            // then its description indented on its own line.
            foreach (var message in messages)
            {
                // The prefix is "[r]" for Received, "[s]" for Send and "[-]" for any other
                // processing state. For example, a received message is logged as "[r]: " followed
                // by the message's ToString text.
                var state = message.ProcessingState == FieldBusMessageState.Received ? "[r]" : message.ProcessingState == FieldBusMessageState.Send ? "[s]" : "[-]";
                AddLogMessage(new CanOpenLogMessage(state + ": " + message));
                // The five spaces and the parentheses set the description apart from the line
                // above it.
                AddLogMessage(new CanOpenLogMessage("     (" + message.Description + ")"));
            }
        }

        /// <summary>
        /// Adds a new <see cref="ServiceDataObjectAbortCode"/>.
        /// </summary>
        /// <param name="canOpenAbortCode"><see cref="ServiceDataObjectAbortCode"/></param>
        public void AddLogMessage(ServiceDataObjectAbortCode canOpenAbortCode)
        {
            // A null abort code means there is nothing to report, so no entry is added.
            if (canOpenAbortCode != null)
            {
                AddLogMessage(new ErrorLogMessage($"... error occurred: {canOpenAbortCode}"));
            }
        }
        /// <summary>
        /// Sends an activate-bit-timing request carrying the delay time and only the master COB-ID.
        /// </summary>
        private void executeActivateBitTimingParametersCommand()
        {
            try
            {
                // The pattern match both checks the type and captures the interface once, so the
                // getter's lazy lookup runs a single time per command.
                if (SelectedFieldBusInterface is CanOpenInterface selectedCanOpenInterface)
                {
                    // A new, unsignalled event is created per call, so a signal from an earlier
                    // transmission cannot release this wait.
                    var autoResetEvent = new AutoResetEvent(false);

                    // ushort.Parse throws for text that is not an integer or lies outside 0 to
                    // 65535. For example, "70000" raises an OverflowException, which the catch
                    // below turns into log lines.
                    var activateBitTimingParametersCommand = new LayerSettingActivateBitTimingParametersTransmission(
                        ushort.Parse(DelayTime),
                        selectedCanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                        (x) => { autoResetEvent.Set(); });

                    // The callback passed above sets the event once the interface has processed
                    // the transmission.
                    selectedCanOpenInterface.Add(activateBitTimingParametersCommand);

                    // Blocks the calling thread for at most 2000 milliseconds. The result is false
                    // if the callback did not fire in time.
                    var isSignalled = autoResetEvent.WaitOne(2000);

                    // The message log is written whether or not the wait succeeded, so a timeout
                    // still shows whatever was sent or received so far.
                    AddLogMessage(activateBitTimingParametersCommand.MessageLog.Select(x => x.Message).ToList());

                    if (!isSignalled)
                    {
                        AddLogMessage(new ErrorLogMessage("Timeout occurred"));
                    }
                }
                else
                {
                    // With no CANopen interface selected, nothing is sent. The requested delay
                    // time is still logged, followed by the error.
                    AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteActivateBitTimingParametersCommandMessage, DelayTime)));
                    AddLogMessage(new ErrorLogMessage(Resources.LayerSettingServicesCommands_NoCanOpenFieldBusSelectedErrorMessage));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including parse errors and errors thrown by the interface, is
                // logged as the requested action plus the exception message instead of being
                // rethrown.
                AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteActivateBitTimingParametersCommandMessage, DelayTime)));
                AddLogMessage(new ErrorLogMessage(string.Format(Resources.LayerSettingServicesCommands_GeneralErrorMessage, ex.Message)));
            }
        }

        /// <summary>
        /// Sends a configure-bit-timing request with the table selector and table index, using both
        /// master and slave COB-IDs.
        /// </summary>
        private void executeConfigureBitTimingParametersCommand()
        {
            try
            {
                if (SelectedFieldBusInterface is CanOpenInterface selectedCanOpenInterface)
                {
                    var autoResetEvent = new AutoResetEvent(false);

                    // Both byte.Parse calls run before any transmission exists. Invalid selector
                    // or index text therefore jumps straight to the catch, and nothing is queued.
                    var configureNodeIdTransmission = new LayerSettingConfigureBitTimingParametersTransmission(byte.Parse(TableSelector),
                                                                                                               byte.Parse(TableIndex),
                                                                                                               selectedCanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                                                                                                               selectedCanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                                                                                                               (x) => { autoResetEvent.Set(); });

                    selectedCanOpenInterface.Add(configureNodeIdTransmission);

                    // Same two-second limit as the other commands. A missing reply leads to a
                    // "Timeout occurred" error after the log has been copied.
                    var isSignalled = autoResetEvent.WaitOne(2000);

                    AddLogMessage(configureNodeIdTransmission.MessageLog.Select(x => x.Message).ToList());

                    if (!isSignalled)
                    {
                        AddLogMessage(new ErrorLogMessage("Timeout occurred"));
                    }
                }
                else
                {
                    // The info line echoes the raw selector and index text so the log shows what
                    // was requested.
                    AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteConfigureBitTimingParametersCommandMessage,
                                                                   TableSelector,
                                                                   TableIndex)));
                    AddLogMessage(new ErrorLogMessage(Resources.LayerSettingServicesCommands_NoCanOpenFieldBusSelectedErrorMessage));
                }
            }
            catch (Exception ex)
            {
                AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteConfigureBitTimingParametersCommandMessage,
                                                               TableSelector,
                                                               TableIndex)));
                AddLogMessage(new ErrorLogMessage(string.Format(Resources.LayerSettingServicesCommands_GeneralErrorMessage, ex.Message)));
            }
        }

        /// <summary>
        ///     Executes a command to configure node id.
        /// </summary>
        private void executeConfigureNodeIdCommand()
        {
            // The flow is the same as the other execute methods: parse, build, add, wait, log,
            // then report a timeout.
            try
            {
                if (SelectedFieldBusInterface is CanOpenInterface selectedCanOpenInterface)
                {
                    var autoResetEvent = new AutoResetEvent(false);

                    // NodeId must parse as a byte. The default "127" passes, while "300" throws an
                    // OverflowException and ends in the catch block.
                    var configureNodeIdTransmission = new LayerSettingConfigureNodeIdTransmission(byte.Parse(NodeId),
                                                                                                  selectedCanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                                                                                                  selectedCanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                                                                                                  (x) => { autoResetEvent.Set(); });

                    selectedCanOpenInterface.Add(configureNodeIdTransmission);

                    var isSignalled = autoResetEvent.WaitOne(2000);

                    // The transmission's message log holds the exchanged field bus messages, each
                    // of which becomes two log lines.
                    AddLogMessage(configureNodeIdTransmission.MessageLog.Select(x => x.Message).ToList());

                    if (!isSignalled)
                    {
                        AddLogMessage(new ErrorLogMessage("Timeout occurred"));
                    }
                }
                else
                {
                    AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteConfigureNodeIdCommandMessage, NodeId)));
                    AddLogMessage(new ErrorLogMessage(Resources.LayerSettingServicesCommands_NoCanOpenFieldBusSelectedErrorMessage));
                }
            }
            catch (Exception ex)
            {
                AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteConfigureNodeIdCommandMessage, NodeId)));
                AddLogMessage(new ErrorLogMessage(string.Format(Resources.LayerSettingServicesCommands_GeneralErrorMessage, ex.Message)));
            }
        }

        /// <summary>
        ///     Executes a command to store configuration.
        /// </summary>
        private void executeStoreConfigurationCommand()
        {
            try
            {
                // No user input is parsed here, so failures can only come from the interface or
                // the transmission itself.
                if (SelectedFieldBusInterface is CanOpenInterface selectedCanOpenInterface)
                {
                    var autoResetEvent = new AutoResetEvent(false);

                    // The store request takes no parameters apart from the master and slave
                    // COB-IDs and the completion callback.
                    var storeConfigurationTransmission = new LayerSettingStoreConfigurationTransmission(selectedCanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                                                                                                        selectedCanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                                                                                                        (x) => { autoResetEvent.Set(); });

                    selectedCanOpenInterface.Add(storeConfigurationTransmission);

                    var isSignalled = autoResetEvent.WaitOne(2000);

                    AddLogMessage(storeConfigurationTransmission.MessageLog.Select(x => x.Message).ToList());

                    if (!isSignalled)
                    {
                        AddLogMessage(new ErrorLogMessage("Timeout occurred"));
                    }
                }
                else
                {
                    // The info text is formatted with NodeId as its argument.
                    AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteStoreConfigurationCommandMessage, NodeId)));
                    AddLogMessage(new ErrorLogMessage(Resources.LayerSettingServicesCommands_NoCanOpenFieldBusSelectedErrorMessage));
                }
            }
            catch (Exception ex)
            {
                AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteStoreConfigurationCommandMessage, NodeId)));
                AddLogMessage(new ErrorLogMessage(string.Format(Resources.LayerSettingServicesCommands_GeneralErrorMessage, ex.Message)));
            }
        }

        /// <summary>
        ///     Executes a command to switch state in global mode.
        /// </summary>
        private void executeSwitchStateGlobalCommand()
        {
            // Waiting is the starting value. Any index other than 0 or 1 leaves it unchanged, so
            // Waiting is requested.
            var switchState = LayerSettingState.Waiting;

            // The index comes from the bound SwitchStateGlobalStateIndex. For example, index 1
            // selects Configuration.
            switch (SwitchStateGlobalStateIndex)
            {
                case 0:
                    switchState = LayerSettingState.Waiting;
                    break;
                case 1:
                    switchState = LayerSettingState.Configuration;
                    break;
            }

            try
            {
                if (SelectedFieldBusInterface is CanOpenInterface selectedCanOpenInterface)
                {
                    var autoResetEvent = new AutoResetEvent(false);

                    // Only the master COB-ID is passed to the global switch-state transmission.
                    var layerSettingSwitchStateGlobalTransmission = new LayerSettingSwitchStateGlobalTransmission(switchState,
                                                                                                                   selectedCanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                                                                                                                   (x) => { autoResetEvent.Set(); });

                    selectedCanOpenInterface.Add(layerSettingSwitchStateGlobalTransmission);

                    // After this wait, the identify handlers registered on the interface may still
                    // log replies that arrive later.
                    var isSignalled = autoResetEvent.WaitOne(2000);

                    AddLogMessage(layerSettingSwitchStateGlobalTransmission.MessageLog.Select(x => x.Message).ToList());

                    if (!isSignalled)
                    {
                        AddLogMessage(new ErrorLogMessage("Timeout occurred"));
                    }
                }
                else
                {
                    // The chosen LayerSettingState is inserted into the message through its
                    // ToString text.
                    AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteSwitchStateGlobalCommandMesssage, switchState)));
                    AddLogMessage(new ErrorLogMessage(Resources.LayerSettingServicesCommands_NoCanOpenFieldBusSelectedErrorMessage));
                }
            }
            catch (Exception ex)
            {
                AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteSwitchStateGlobalCommandMesssage, switchState)));
                AddLogMessage(new ErrorLogMessage(string.Format(Resources.LayerSettingServicesCommands_GeneralErrorMessage, ex.Message)));
            }
        }

        /// <summary>
        ///     Executes a command to switch state in selective mode.
        /// </summary>
        private void executeSwitchStateSelectiveCommand()
        {
            // Addresses one device by its four identity values instead of switching all devices at
            // once.
            try
            {
                if (SelectedFieldBusInterface is CanOpenInterface selectedCanOpenInterface)
                {
                    var autoResetEvent = new AutoResetEvent(false);

                    // All four identity strings must parse as uint, from 0 to 4294967295. For
                    // example, the empty string produced when a device parameter is missing raises
                    // a FormatException here.
                    var layerSettingSwitchStateSelectiveTransmission = new LayerSettingSwitchStateSelectiveTransmission(uint.Parse(VendorId),
                                                                                                                         uint.Parse(ProductCode),
                                                                                                                         uint.Parse(RevisionNumber),
                                                                                                                         uint.Parse(SerialNumber),
                                                                                                                         selectedCanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                                                                                                                         selectedCanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                                                                                                                         (x) => { autoResetEvent.Set(); });

                    selectedCanOpenInterface.Add(layerSettingSwitchStateSelectiveTransmission);

                    // A timeout is reported as an error only after the message log has been
                    // copied.
                    var isSignalled = autoResetEvent.WaitOne(2000);

                    AddLogMessage(layerSettingSwitchStateSelectiveTransmission.MessageLog.Select(x => x.Message).ToList());

                    if (!isSignalled)
                    {
                        AddLogMessage(new ErrorLogMessage("Timeout occurred"));
                    }
                }
                else
                {
                    // The four raw identity strings are echoed so the log shows exactly what was
                    // requested.
                    AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteSwitchStateSelectiveCommandMessage,
                                                                   VendorId,
                                                                   ProductCode,
                                                                   RevisionNumber,
                                                                   SerialNumber)));
                    AddLogMessage(new ErrorLogMessage(Resources.LayerSettingServicesCommands_NoCanOpenFieldBusSelectedErrorMessage));
                }
            }
            catch (Exception ex)
            {
                AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteSwitchStateSelectiveCommandMessage,
                                                               VendorId,
                                                               ProductCode,
                                                               RevisionNumber,
                                                               SerialNumber)));
                AddLogMessage(new ErrorLogMessage(string.Format(Resources.LayerSettingServicesCommands_GeneralErrorMessage, ex.Message)));
            }
        }

        /// <summary>
        ///     Executes a command to fastscan.
        /// </summary>
        private void executeFastscanCommand()
        {
            // Sends a fastscan request built from the four fastscan inputs and only the master
            // COB-ID.
            try
            {
                if (SelectedFieldBusInterface is CanOpenInterface selectedCanOpenInterface)
                {
                    var autoResetEvent = new AutoResetEvent(false);

                    // IdNumber is parsed as uint, and BitChecked, LssSub and LssNext as byte. The
                    // defaults "0", "31", "0" and "0" all parse.
                    var layerSettingFastscanTransmission = new LayerSettingFastscanTransmission(uint.Parse(IdNumber),
                                                                                                byte.Parse(BitChecked),
                                                                                                byte.Parse(LssSub),
                                                                                                byte.Parse(LssNext),
                                                                                                selectedCanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                                                                                                (x) => { autoResetEvent.Set(); });

                    selectedCanOpenInterface.Add(layerSettingFastscanTransmission);

                    var isSignalled = autoResetEvent.WaitOne(2000);

                    // Replies that come in outside this transmission may also be logged by the
                    // identify handlers registered on the interface.
                    AddLogMessage(layerSettingFastscanTransmission.MessageLog.Select(x => x.Message).ToList());

                    if (!isSignalled)
                    {
                        AddLogMessage(new ErrorLogMessage("Timeout occurred"));
                    }
                }
                else
                {
                    // The four raw fastscan strings are echoed, in the same order as they are
                    // passed to the transmission.
                    AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteFastscanCommandMessage,
                                                                   IdNumber,
                                                                   BitChecked,
                                                                   LssSub,
                                                                   LssNext)));
                    AddLogMessage(new ErrorLogMessage(Resources.LayerSettingServicesCommands_NoCanOpenFieldBusSelectedErrorMessage));
                }
            }
            catch (Exception ex)
            {
                AddLogMessage(new InfoLogMessage(string.Format(Resources.LayerSettingServicesCommands_ExecuteFastscanCommandMessage,
                                                               IdNumber,
                                                               BitChecked,
                                                               LssSub,
                                                               LssNext)));
                AddLogMessage(new ErrorLogMessage(string.Format(Resources.LayerSettingServicesCommands_GeneralErrorMessage, ex.Message)));
            }
        }

        /// <summary>
        ///     Registers the used transmission received actions.
        /// </summary>
        /// <param name="canOpenInterface"><see cref="CanOpenInterface" /></param>
        private void registerTransmissionReceivedActions(CanOpenInterface canOpenInterface)
        {
            // Null covers both "no interface" and "not a CANopen interface", because callers pass
            // the result of an "as" cast.
            if (canOpenInterface == null)
            {
                return;
            }

            // Both identify handlers are registered together, so any CANopen interface that is
            // registered has both attached.
            canOpenInterface.RegisterTransmissionReceivedAction(LogLayerSettingIdentifySlaveTransmissionAction);
            canOpenInterface.RegisterTransmissionReceivedAction(LogLayerSettingIdentifyNonConfiguredSlaveTransmissionAction);
        }

        /// <summary>
        ///     Unregisters the used transmission received actions.
        /// </summary>
        /// <param name="canOpenInterface"><see cref="CanOpenInterface" /></param>
        private void unregisterTransmissionReceivedActions(CanOpenInterface canOpenInterface)
        {
            // Null is skipped here for the same reason as in registration.
            if (canOpenInterface == null)
            {
                return;
            }

            // The stored delegate instances are passed, so exactly the handlers that were
            // registered are removed.
            canOpenInterface.UnregisterTransmissionReceivedAction(LogLayerSettingIdentifySlaveTransmissionAction);
            canOpenInterface.UnregisterTransmissionReceivedAction(LogLayerSettingIdentifyNonConfiguredSlaveTransmissionAction);
        }

        /// <summary>
        /// Guards Dispose so that the cleanup runs at most once.
        /// </summary>
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Later calls do nothing once disposedValue is set.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Remove the current selected field bus interface.
                    SelectedFieldBusInterface = null;
                }

                // Set even when disposing is false, which marks the object as disposed on either
                // path.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Runs the managed cleanup, which routes through the SelectedFieldBusInterface setter
            // so the handlers come off the current interface.
            Dispose(true);
            // Tells the garbage collector not to call a finalizer for this object, since cleanup
            // has already run.
            GC.SuppressFinalize(this);
        }
    }
}
