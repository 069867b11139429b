/*
 * Runs a dialog that writes a new mode ID to the selected device, then optionally stores the
 * parameters and resets communication, logging each step. The command starts a worker thread, and
 * the steps are chained through success callbacks: the mode ID write leads to storeParameters,
 * which leads to restartCommunication. A failure callback at any step logs an error and clears
 * IsExecutionInProgress, which ends the chain. Integer parameters are looked up in the selected
 * shell's parameter list and are added there first if they are missing. Log entries are added
 * through the view's Dispatcher, so the bound collection is only changed on that thread.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeModeId.Properties;
using Valrolor.Windows;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeModeId;

public class ChangeModeIdViewModel : ViewModelBase
{
    /// <summary>
    /// These index and sub-index pairs are used to find or create the three integer parameters; the
    /// signature is the value written to the store parameter.
    /// </summary>
    private const ushort CurrentModeIdIndex = 0x4449;
    private const ushort ModeIdIndex = 0x4446;
    private const byte ValueSubIndex = 0;
    private const ushort StoreParametersIndex = 0x1010;
    private const byte StoreParametersSubIndex = 1;
    private const int StoreParametersSignature = 0x65766173;

    /// <summary>
    /// Enabled only when a device shell is selected and its connection type is not Virtual.
    /// </summary>
    public static DelegateCommand<MainViewModel> ShowChangeModeIdWindowCommand { get; private set; } = new(
        x => x is not null && x.SelectedDeviceShell is not null && x.SelectedDeviceShell.DeviceConnectionType is not DeviceConnectionType.Virtual,
        x => ShowDialogWindow(new ChangeModeIdWindow(x), App.CurrentApp.MainWindow));
    /// <summary>
    /// The parameter is the view's Dispatcher, and every later log update from the worker thread
    /// goes through it.
    /// </summary>
    public DelegateCommand<Dispatcher> ChangeModeIdCommand { get; }
    public DelegateCommand<Window> CloseWindowCommand { get; private set; }

    public ChangeModeIdViewModel(MainViewModel mainViewModel)
    {
        MainViewModel = mainViewModel;
        // This is null when the shell's field bus interface is not a CanOpenInterface.
        CanOpenInterface = MainViewModel.SelectedDeviceShell.FieldBusInterface as CanOpenInterface;
        // The selection starts at the value currently held in the parameter list, and it is set
        // back to ModeId after each run that completes.
        SelectedModeId = ModeId;
        // Reading CurrentModeIdParameter here creates and caches that parameter; the handler then
        // turns its Value changes into a CurrentModeId change so bindings refresh.
        CurrentModeIdParameter.PropertyChanged += (s, a) =>
        {
            if (a.PropertyName == (nameof(CurrentModeIdParameter.Value)))
            {
                OnPropertyChanged<ChangeModeIdViewModel>(x => x.CurrentModeId);
            }
        };
        ChangeModeIdCommand = new DelegateCommand<Dispatcher>(executeChangeModeIdCommand);
        CloseWindowCommand = new DelegateCommand<Window>(x => x.Close());
    }

    /// <summary>
    /// This is set when a run starts, and every ending branch of the chain clears it, whether the
    /// run succeeded or failed.
    /// </summary>
    private bool _isExecutionInProgress;

    public bool IsExecutionInProgress
    {
        get { return _isExecutionInProgress; }
        set
        {
            if (value != _isExecutionInProgress)
            {
                _isExecutionInProgress = value;
                OnPropertyChanged<ChangeModeIdViewModel>(x => x.IsExecutionInProgress);
            }
        }
    }

    /// <summary>
    /// It defaults to true, so the store step runs unless the user turns it off.
    /// </summary>
    private bool _storeCommunicationParameter = true;

    public bool StoreCommunicationParameter
    {
        get { return _storeCommunicationParameter; }
        set
        {
            if (value != _storeCommunicationParameter)
            {
                _storeCommunicationParameter = value;
                OnPropertyChanged<ChangeModeIdViewModel>(x => x.StoreCommunicationParameter);
            }
        }
    }

    /// <summary>
    /// It defaults to false, in which case restartCommunication ends the run without sending a
    /// reset.
    /// </summary>
    private bool _restartCommunication;

    public bool RestartCommunication
    {
        get { return _restartCommunication; }
        set
        {
            if (value != _restartCommunication)
            {
                _restartCommunication = value;
                OnPropertyChanged<ChangeModeIdViewModel>(x => x.RestartCommunication);
            }
        }
    }

    /// <summary>
    /// The value is read from the parameter list on each access, and SelectedModeId is reset to it
    /// when a run ends.
    /// </summary>
    public int ModeId
    {
        get { return (int)ModeIdParameter.Value; }
    }

    /// <summary>
    /// This has no setter notification; change events come from the handler attached in the
    /// constructor.
    /// </summary>
    public int CurrentModeId
    {
        get { return (int)CurrentModeIdParameter.Value; }
    }


    private int _selectedModeId;
    public int SelectedModeId
    {
        get { return _selectedModeId; }
        set
        {
            if (value != _selectedModeId)
            {
                _selectedModeId = value;
                OnPropertyChanged<ChangeModeIdViewModel>(x => x.SelectedModeId);
            }
        }
    }

    private IntegerDeviceParameter? _currentModeIdParameter;

    /// <summary>
    /// The parameter is cached after the first lookup, so the constructor's handler stays attached
    /// to one instance. ModeIdParameter and StoreParameter instead repeat the ensure-and-find on
    /// every access.
    /// </summary>
    public IntegerDeviceParameter CurrentModeIdParameter
    {
        get
        {
            if(_currentModeIdParameter is null)
            {
                ensureIntegerDeviceParameter(new CanOpenAddress(CurrentModeIdIndex, ValueSubIndex), IntegerDataType.Unsigned08);
                _currentModeIdParameter = MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(CurrentModeIdIndex, ValueSubIndex) as IntegerDeviceParameter;
            }
            return _currentModeIdParameter;
        }
    }

    public IntegerDeviceParameter ModeIdParameter
    {
        get
        {
            ensureIntegerDeviceParameter(new CanOpenAddress(ModeIdIndex, ValueSubIndex), IntegerDataType.Unsigned08);
            return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(ModeIdIndex, ValueSubIndex) as IntegerDeviceParameter;
        }
    }

    private IntegerDeviceParameter StoreParameter
    {
        get
        {
            // This is registered as Unsigned32, while the two mode ID parameters are 8-bit.
            ensureIntegerDeviceParameter(new CanOpenAddress(StoreParametersIndex, StoreParametersSubIndex), IntegerDataType.Unsigned32);
            return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(StoreParametersIndex, StoreParametersSubIndex) as IntegerDeviceParameter;
        }
    }

    public MainViewModel MainViewModel { get; }
    public CanOpenInterface CanOpenInterface { get; }

    private IDataCollection<ExecutionLogItem>? _executionLog;

    public IDataCollection<ExecutionLogItem> ExecutionLog
    {
        get
        {
            // Created on first use. The collection raises its own collection change
            // notifications, so a list bound to it follows each entry.
            return _executionLog ?? (_executionLog = CollectionFactory.Create<ExecutionLogItem>());
        }
    }

    /// <summary>
    /// The previous run's log is cleared and the run is marked active, then the chain starts on a
    /// new thread so the device writes do not block the UI thread.
    /// </summary>
    private void executeChangeModeIdCommand(Dispatcher dispatcher)
    {
        ExecutionLog.Clear();
        IsExecutionInProgress = true;
        new Thread(x => changeModId(dispatcher)).Start();
    }

    private void changeModId(Dispatcher dispatcher)
    {
        // The message closure reads SelectedModeId when the string is formatted, not when the
        // entry is created.
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeModeIdViewModel_ChangingModeIdMessage, SelectedModeId)), false), dispatcher);
        // The write lock is set to the same value that is then written through the parameter's
        // shell.
        ModeIdParameter.SetWriteLock(SelectedModeId);
        ModeIdParameter.DeviceShell.Write(
            ModeIdParameter,
            ModeIdParameter.ToByteArray(SelectedModeId),
            true,
            true,
            true,
            true,
            true,
            null,
            x =>
            {
                // On success the run continues with the store step; the failure callback below
                // logs the abort code or a fallback text and ends the run.
                addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeModeIdViewModel_DoneMessage), false), dispatcher);
                storeParameters(dispatcher);
            },
            x =>
            {
                addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeModeIdViewModel_FailedMessage, getErrorMessage(ModeIdParameter))), true), dispatcher);
                IsExecutionInProgress = false;
            },
            null,
            false,
            true
            );
    }

    private void storeParameters(Dispatcher dispatcher)
    {
        // When storing is off, control goes straight to the restart check, so the two options work
        // independently.
        if (StoreCommunicationParameter)
        {
            addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeModeIdViewModel_StoringCommunicationParameterMessage), false), dispatcher);
            StoreParameter.SetWriteLock(StoreParametersSignature);
            StoreParameter.DeviceShell.Write(
                StoreParameter,
                StoreParameter.ToByteArray(StoreParametersSignature),
                true,
                true,
                true,
                true,
                true,
                null,
                x =>
                {
                    addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeModeIdViewModel_DoneMessage), false), dispatcher);
                    restartCommunication(dispatcher);
                },
                x =>
                {
                    addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeModeIdViewModel_FailedMessage, getErrorMessage(StoreParameter))), true), dispatcher);
                    IsExecutionInProgress = false;
                },
                null,
                false,
                true
                );
        }
        else
        {
            restartCommunication(dispatcher);
        }
    }

    private void restartCommunication(Dispatcher dispatcher)
    {
        if (RestartCommunication)
        {
            addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeModeIdViewModel_RestartingCommunicationMessage), false), dispatcher);
            // This sends a reset-communication network management command through the selected
            // shell; on success, SelectedModeId is reset to the mode ID now in the parameter list.
            MainViewModel.SelectedDeviceShell.SendNetworkManagementNodeControlTransmission(
                NetworkManagementCommandSpecifier.ResetCommunication,
                true,
                null,
                () =>
                {
                    addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeModeIdViewModel_TriggeredMessage), false), dispatcher);
                    SelectedModeId = ModeId;
                    IsExecutionInProgress = false;
                },
                () =>
                {
                    // No parameter belongs to this step, so null is passed and getErrorMessage
                    // falls back to its connection-based text.
                    addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeModeIdViewModel_FailedMessage, getErrorMessage(null))), true), dispatcher);
                    IsExecutionInProgress = false;
                },
                null);
        }
        else
        {
            // Without a restart the run ends here, with the same reset as the restart's success
            // path.
            SelectedModeId = ModeId;
            IsExecutionInProgress = false;
        }
    }

    /// <summary>
    /// The abort code of the parameter's last download transmission is preferred. Without one, a
    /// non-Virtual connection gives the unknown-error text and a Virtual one gives the
    /// not-connected text.
    /// </summary>
    private string getErrorMessage(DeviceParameter? deviceParameter)
    {
        if (deviceParameter is not null && deviceParameter.LastDownloadTransmission is not null && deviceParameter.LastDownloadTransmission.AbortCode is not null)
        {
            return deviceParameter.LastDownloadTransmission.AbortCode.ToString();
        }
        else if (MainViewModel.SelectedDeviceShell.DeviceConnectionType is not DeviceConnectionType.Virtual)
        {
            return Resources.ChangeModeIdViewModel_UnknownErrorMessage;
        }
        return Resources.ChangeModeIdViewModel_NoConnectedErrorMessage;

    }

    /// <summary>
    /// An entry ending in "..." and a following entry starting with "..." are merged into one line.
    /// For example, "Writing..." followed by "...Done" becomes the single entry "Writing...Done",
    /// because Substring(3) drops the new leading dots.
    /// </summary>
    private void addExecutionLogItem(ExecutionLogItem item, Dispatcher dispatcher)
    {
        dispatcher.Invoke(() =>
        {
            if (ExecutionLog.Any())
            {
                if (ExecutionLog.Last().Message.ToString().EndsWith("..."))
                {
                    if (item.Message.ToString().StartsWith("..."))
                    {
                        var last = ExecutionLog.Last();
                        ExecutionLog.Remove(last);
                        // The merged entry takes the new item's error flag, and its closure
                        // re-reads both messages each time it is formatted.
                        ExecutionLog.Add(new ExecutionLogItem(new LocalizedString(() => last.Message.ToString() + item.Message.ToString().Substring(3)), item.IsErrorMessage));
                        return;
                    }
                }
            }
            ExecutionLog.Add(item);
        });
    }

    /// <summary>
    /// A parameter is added only when the list has nothing at that address, so repeated calls add
    /// no duplicates. If the existing entry is not an IntegerDeviceParameter, the callers' 'as'
    /// lookup returns null.
    /// </summary>
    private void ensureIntegerDeviceParameter(CanOpenAddress canOpenAddress, IntegerDataType dataType)
    {
        if (MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(canOpenAddress.Index, canOpenAddress.SubIndex) is null)
        {
            MainViewModel.SelectedDeviceShell.DeviceParameterList.Add(new IntegerDeviceParameter(MainViewModel.SelectedDeviceShell, canOpenAddress, dataType));
        }
    }
}

/// <summary>
/// Each log line holds a localized message and whether it reports a failure.
/// </summary>
public class ExecutionLogItem
{
    public ExecutionLogItem(LocalizedString message, bool isErrorMessage)
    {
        Message = message;
        IsErrorMessage = isErrorMessage;
    }

    public LocalizedString Message { get; }
    public bool IsErrorMessage { get; }
}
