/*
 * Drives a dialog that changes a CANopen device's node ID and bit rate, either over the
 * layer-setting (LSS) service or by SDO writes to device parameters. Each run starts from an
 * execute method that records the UI dispatcher, clears the log, checks whether there is anything
 * to do and then moves the work to a new thread. From there each step queues one transmission or
 * write, and its success callback starts the next step. A failure callback logs the error and
 * clears IsExecutionInProgress, which ends the chain. Log entries reach the UI through
 * addExecutionLogItem, which marshals onto the stored dispatcher and merges "..."-continued
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Valrolor.Common;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeNodeIdAndBitRate.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Converter;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeNodeIdAndBitRate
{
  /// <summary>
  /// View model for one dialog instance, bound to the device shell that is selected when the dialog
  /// is created.
  /// </summary>
  public class ChangeNodeIdAndBitRateViewModel : ViewModelBase
  {
    #region command definitions

    /// <summary>
    /// Static, so the main window can bind to it before any dialog view model exists.
    /// </summary>
    public static DelegateCommand<MainViewModel> ShowChangeNodeIdAndBitRateWindowCommand { get; private set; }

    static ChangeNodeIdAndBitRateViewModel()
    {
      // Enabled only when the main view model has a selected device shell whose connection type is
      // not Virtual; executing it opens the dialog modally over the main window.
      ShowChangeNodeIdAndBitRateWindowCommand = new DelegateCommand<MainViewModel>(
        x => x != null && x.SelectedDeviceShell != null && x.SelectedDeviceShell.DeviceConnectionType != DeviceConnectionType.Virtual,
        x => ViewModelBase.ShowDialogWindow(new ChangeNodeIdAndBitRateWindow(x), App.CurrentApp.MainWindow));
    }

    public DelegateCommand<Window> CloseWindowCommand { get; private set; }
    public DelegateCommand<WorkflowStep> ChangeWorkflowStepCommand { get; private set; }
    /// <summary>
    /// Both execute commands take the view's Dispatcher so that log updates raised on worker or
    /// callback threads can be marshalled back to the UI thread.
    /// </summary>
    public DelegateCommand<Dispatcher> ChangeNodeIdAndBitRateByLssCommand { get; private set; }
    public DelegateCommand<Dispatcher> ChangeNodeIdAndBitRateBySdoCommand { get; private set; }

    #endregion

    #region constructor

    /// <summary>
    /// Precondition: mainViewModel.SelectedDeviceShell is non-null, and its FieldBusInterface is a
    /// CanOpenInterface; otherwise the `as` cast yields null and reading
    /// AvailableSelectableBitRates throws.
    /// </summary>
    public ChangeNodeIdAndBitRateViewModel(MainViewModel mainViewModel)
    {
      MainViewModel = mainViewModel;

      CloseWindowCommand = new DelegateCommand<Window>(x =>
      {
        x.Close();
      });
      // The step can only be changed while no run is in progress, so the parameter set a running
      // chain works on cannot switch under it.
      ChangeWorkflowStepCommand = new DelegateCommand<WorkflowStep>(x => !IsExecutionInProgress, x =>
      {
        CurrentWorkflowStep = x;
      });
      ChangeNodeIdAndBitRateByLssCommand = new DelegateCommand<Dispatcher>(executeChangeNodeIdByLssCommand);
      ChangeNodeIdAndBitRateBySdoCommand = new DelegateCommand<Dispatcher>(executeChangeNodeIdBySdoCommand);

      // The handler is attached to the shell selected at construction time, so later selection
      // changes in the main view model are not followed. A change of that shell's Address
      // re-raises CurrentNodeId.
      MainViewModel.SelectedDeviceShell.PropertyChanged += (s, a) =>
      {
        if (a.PropertyName == "Address") OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.CurrentNodeId);
      };

      CanOpenInterface = MainViewModel.SelectedDeviceShell.FieldBusInterface as CanOpenInterface;
      // Only fixed rates are offered: the selectable rates leave out the automatic modes.
      AvailableBitRates = CanOpenInterface.AvailableSelectableBitRates.ToList();
    }

    #endregion

    #region fields

    private WorkflowStep _currentWorkflowStep;
    private bool _isExecutionInProgress;

    private bool _changeAllBitRates;
    /// <summary>
    /// Storing and restarting are on by default, so an SDO run ends by saving the parameters and
    /// resetting communication unless the user opts out.
    /// </summary>
    private bool _storeCommunicationParameter = true;
    private bool _restartCommunication = true;

    private int _selectedVendorId;
    private int _selectedProductCode;
    private int _selectedRevisionNumber;
    private int _selectedSerialNumber;
    private int _selectedDelayTime;
    private int _selectedNodeId;
    private CanOpenBitRate _selectedBitRate;
    private IDataCollection<ExecutionLogItem> _executionLog;

    #endregion

    #region properties

    public MainViewModel MainViewModel { get; private set; }

    public WorkflowStep CurrentWorkflowStep
    {
      get
      {
        return _currentWorkflowStep;
      }
      private set
      {
        // Re-selecting the current step is ignored, so reset() runs, and the log is cleared, only
        // on a real change.
        if (value == _currentWorkflowStep) return;
        _currentWorkflowStep = value;
        // reset() runs before the notification, so bound fields already show the device's values
        // when the new step appears.
        reset();
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.CurrentWorkflowStep);
      }
    }

    /// <summary>
    /// While true, ChangeWorkflowStepCommand's predicate returns false; every chain end, whether
    /// success or failure, sets it back to false.
    /// </summary>
    public bool IsExecutionInProgress
    {
      get
      {
        return _isExecutionInProgress;
      }
      set
      {
        if (value == _isExecutionInProgress) return;
        _isExecutionInProgress = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.IsExecutionInProgress);
      }
    }

    public bool ChangeAllBitRates
    {
      get
      {
        return _changeAllBitRates;
      }
      set
      {
        if (value == _changeAllBitRates) return;
        _changeAllBitRates = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.ChangeAllBitRates);
      }
    }
    public bool StoreCommunicationParameter
    {
      get
      {
        return _storeCommunicationParameter;
      }
      set
      {
        if (value == _storeCommunicationParameter) return;
        _storeCommunicationParameter = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.StoreCommunicationParameter);
      }
    }
    public bool RestartCommunication
    {
      get
      {
        return _restartCommunication;
      }
      set
      {
        if (value == _restartCommunication) return;
        _restartCommunication = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.RestartCommunication);
      }
    }

    public int SelectedVendorId
    {
      get
      {
        return _selectedVendorId;
      }
      set
      {
        if (value == _selectedVendorId) return;
        _selectedVendorId = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.SelectedVendorId);
      }
    }
    public int SelectedProductCode
    {
      get
      {
        return _selectedProductCode;
      }
      set
      {
        if (value == _selectedProductCode) return;
        _selectedProductCode = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.SelectedProductCode);
      }
    }
    public int SelectedRevisionNumber
    {
      get
      {
        return _selectedRevisionNumber;
      }
      set
      {
        if (value == _selectedRevisionNumber) return;
        _selectedRevisionNumber = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.SelectedRevisionNumber);
      }
    }
    public int SelectedSerialNumber
    {
      get
      {
        return _selectedSerialNumber;
      }
      set
      {
        if (value == _selectedSerialNumber) return;
        _selectedSerialNumber = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.SelectedSerialNumber);
      }
    }

    public int SelectedDelayTime
    {
      get
      {
        return _selectedDelayTime;
      }
      set
      {
        if (value == _selectedDelayTime) return;
        _selectedDelayTime = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.SelectedDelayTime);
      }
    }

    public int SelectedNodeId
    {
      get
      {
        return _selectedNodeId;
      }
      set
      {
        if (value == _selectedNodeId) return;
        _selectedNodeId = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.SelectedNodeId);
      }
    }
    public CanOpenBitRate SelectedBitRate
    {
      get
      {
        return _selectedBitRate;
      }
      set
      {
        if (value == _selectedBitRate) return;
        _selectedBitRate = value;
        OnPropertyChanged<ChangeNodeIdAndBitRateViewModel>(x => x.SelectedBitRate);
      }
    }
    #endregion

    #region readonly properties

    /// <summary>
    /// Falls back to 0x7F when there is no main view model, no selected shell or no address.
    /// </summary>
    public int CurrentNodeId => MainViewModel?.SelectedDeviceShell?.Address ?? 0x7F;
    public CanOpenInterface CanOpenInterface { get; }

    public IList<CanOpenBitRate> AvailableBitRates { get; }

    /// <summary>
    /// The four public parameter properties below first add a matching integer entry to the shell's
    /// parameter list if the index/subindex is missing, so Find can return it. The `as` cast still
    /// gives null if an existing entry at that address is not an IntegerDeviceParameter.
    /// </summary>
    public IntegerDeviceParameter FieldBusInterfaceNodeIdParameter
    {
      get
      {
        ensureIntegerDeviceParameter(new CanOpenAddress(0x3002, 0x00), IntegerDataType.Unsigned08);
        return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x3002, 0x00) as IntegerDeviceParameter;
      }
    }
    public IntegerDeviceParameter ServiceInterfaceNodeIdParameter
    {
      get
      {
        ensureIntegerDeviceParameter(new CanOpenAddress(0x5B00, 0x00), IntegerDataType.Unsigned08);
        return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x5B00, 0x00) as IntegerDeviceParameter;
      }
    }

    public IntegerDeviceParameter FieldBusInterfaceBitRateParameter
    {
      get
      {
        ensureIntegerDeviceParameter(new CanOpenAddress(0x3003, 0x00), IntegerDataType.Unsigned32);
        return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x3003, 0x00) as IntegerDeviceParameter;
      }
    }
    public IntegerDeviceParameter ServiceInterfaceBitRateParameter
    {
      get
      {
        ensureIntegerDeviceParameter(new CanOpenAddress(0x5B01, 0x00), IntegerDataType.Unsigned32);
        return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x5B01, 0x00) as IntegerDeviceParameter;
      }
    }

    /// <summary>
    /// Created on first use. The collection raises its own collection change notifications, so a
    /// list bound to it follows each entry.
    /// </summary>
    public IDataCollection<ExecutionLogItem> ExecutionLog => _executionLog ?? (_executionLog = CollectionFactory.Create<ExecutionLogItem>());
    #endregion

    #region private readonly properties

    /// <summary>
    /// Every workflow step except FieldBusInterfaceBySdo selects the service-interface entries;
    /// BitRateParameter and StoreParameter follow the same rule.
    /// </summary>
    private IntegerDeviceParameter NodeIdParameter => CurrentWorkflowStep != WorkflowStep.FieldBusInterfaceBySdo ? ServiceInterfaceNodeIdParameter : FieldBusInterfaceNodeIdParameter;

    private IntegerDeviceParameter BitRateParameter => CurrentWorkflowStep != WorkflowStep.FieldBusInterfaceBySdo ? ServiceInterfaceBitRateParameter : FieldBusInterfaceBitRateParameter;

    /// <summary>
    /// These four identity lookups do not create missing entries; if one is absent, reset() fails
    /// when it reads Value.
    /// </summary>
    private IntegerDeviceParameter VendorIdParameter => MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x1018, 0x01) as IntegerDeviceParameter;
    private IntegerDeviceParameter ProductCodeParameter => MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x1018, 0x02) as IntegerDeviceParameter;
    private IntegerDeviceParameter RevisionNumberParameter => MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x1018, 0x03) as IntegerDeviceParameter;
    private IntegerDeviceParameter SerialNumberParameter => MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x1018, 0x04) as IntegerDeviceParameter;

    private IntegerDeviceParameter FieldBusInterfaceStoreParameter
    {
      get
      {
        ensureIntegerDeviceParameter(new CanOpenAddress(0x1010, 0x02), IntegerDataType.Unsigned32);
        return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x1010, 0x02) as IntegerDeviceParameter;
      }
    }
    private IntegerDeviceParameter ServiceInterfaceStoreParameter
    {
      get
      {
        ensureIntegerDeviceParameter(new CanOpenAddress(0x1010, 0x01), IntegerDataType.Unsigned32);
        return MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(0x1010, 0x01) as IntegerDeviceParameter;
      }
    }
    /// <summary>
    /// Each store entry is created on first use if missing, like the public parameter properties.
    /// </summary>
    private IntegerDeviceParameter StoreParameter => CurrentWorkflowStep != WorkflowStep.FieldBusInterfaceBySdo ? ServiceInterfaceStoreParameter : FieldBusInterfaceStoreParameter;
    #endregion

    #region temporary properties

    /// <summary>
    /// Set only by the SDO bit-rate step. It is applied to the interface, and then cleared, after a
    /// successful communication reset; if restarting is turned off, it stays pending.
    /// </summary>
    private CanOpenBitRate? NewBitRate { get; set; }
    /// <summary>
    /// Null until an execute command runs; addExecutionLogItem depends on it being set.
    /// </summary>
    private Dispatcher Dispatcher { get; set; }

    #endregion

    #region methods

    /// <summary>
    /// Reloads all selections from the device: the identity values from its parameter entries, the
    /// node ID from the shell address and the bit rate from the interface. Each Value is cast to
    /// int.
    /// </summary>
    private void reset()
    {
      ExecutionLog.Clear();
      SelectedVendorId = (int)VendorIdParameter.Value;
      SelectedProductCode = (int)ProductCodeParameter.Value;
      SelectedRevisionNumber = (int)RevisionNumberParameter.Value;
      SelectedSerialNumber = (int)SerialNumberParameter.Value;
      SelectedNodeId = CurrentNodeId;
      SelectedBitRate = CanOpenInterface.BitRate;
    }

    /// <summary>
    /// Runs on the UI thread: the log is cleared and the no-op check is made there, and only a real
    /// change starts a worker thread.
    /// </summary>
    private void executeChangeNodeIdByLssCommand(Dispatcher dispatcher)
    {
      Dispatcher = dispatcher;
      ExecutionLog.Clear();
      // Example: node 5 at 250 kBit with selections 5 and 250 kBit only logs the nothing-to-do
      // message and never sets IsExecutionInProgress.
      if (SelectedNodeId == CurrentNodeId && SelectedBitRate == CanOpenInterface.BitRate)
      {
        ExecutionLog.Add(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_NothingToDoMessage)));
        return;
      }

      IsExecutionInProgress = true;
      // The chain runs off the UI thread because changeBitRateByLss can block it with
      // Thread.Sleep.
      new Thread(changeNodIdByLss).Start();
    }
    /// <summary>
    /// Node ID chain: selective state switch using the selected identity values, configure the node
    /// ID, store it, switch every node back to Waiting, remove the current field bus device from
    /// the interface, then continue with the bit rate. Each arrow only fires on the previous step's
    /// success.
    /// </summary>
    private void changeNodIdByLss()
    {
      // change node id
      if (SelectedNodeId != CurrentNodeId)
      {
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_ChangingNodeIdMessage, SelectedNodeId))));
        lssSwitchStateSelective(() =>
        {
          lssConfigureNodeId(() =>
          {
            lssStoreConfiguration(() =>
            {
              lssSwitchStateGlobal(LayerSettingState.Waiting, () =>
              {
                // This runs only after the new node ID has been stored and the global Waiting
                // switch has completed.
                MainViewModel.SelectedDeviceShell.FieldBusInterface.Remove(MainViewModel.SelectedDeviceShell.CurrentFieldBusDevice);
                changeBitRateByLss(true);
              });
            });
          });
        });
        return;
      }

      // Node ID unchanged, so the bit-rate step runs directly with no settling wait.
      changeBitRateByLss(false);
    }
    /// <summary>
    /// Compares the selected rate with the interface's current rate; if they are equal, the run
    /// simply ends here.
    /// </summary>
    private void changeBitRateByLss(bool nodeIdChanged)
    {
      // change bit rate
      if (SelectedBitRate != CanOpenInterface.BitRate)
      {
        // After a node ID change the thread blocks for 3 s in total: 500 ms with the in-progress
        // flag cleared, then 2500 ms with it set again, before any bit-rate transmission is
        // queued.
        if (nodeIdChanged)
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_WaitingMessage)));
          IsExecutionInProgress = false;
          Thread.Sleep(500);
          IsExecutionInProgress = true;
          Thread.Sleep(2500); // wait for node served start configuration state
        }

        // The rate is formatted for the log with the current localization culture.
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_ChangingBitRateMessage, new CanOpenBitRateStringConverter().Convert(SelectedBitRate, typeof(string), null, LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture)))));
        // With ChangeAllBitRates the configuration state is entered with a global switch, so every
        // node listening to the LSS master COB-ID is addressed; otherwise only the node matching
        // the selected identity values is.
        if (ChangeAllBitRates)
        {
          lssSwitchStateGlobal(LayerSettingState.Configuration, () =>
          {
            lssConfigureBitTimingParameters(() =>
            {
              lssStoreConfiguration(() =>
              {
                lssActivateBitTimingParameters(() =>
                {
                  // The local interface switches to the new rate only after activation has been
                  // acknowledged, so earlier steps still run at the old rate.
                  CanOpenInterface.BitRate = SelectedBitRate;
                  IsExecutionInProgress = false;
                });
              });
            });
          });
          return;
        }

        // The selective path repeats the same configure, store and activate sequence, so the two
        // branches must be kept in step.
        lssSwitchStateSelective(() =>
        {
          lssConfigureBitTimingParameters(() =>
          {
            lssStoreConfiguration(() =>
            {
              lssActivateBitTimingParameters(() =>
              {
                CanOpenInterface.BitRate = SelectedBitRate;
                IsExecutionInProgress = false;
              });
            });
          });
        });
        return;
      }

      IsExecutionInProgress = false;
    }

    /// <summary>
    /// Each lss* helper follows one pattern: log the step, build a transmission with the
    /// interface's LSS COB-IDs, queue it with CanOpenInterface.Add, and on completion either log
    /// done and call completeAction, or log the failure and end the run.
    /// </summary>
    private void lssSwitchStateSelective(Action completeAction)
    {
      addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_SwitchStateSelectiveMessage))));
      // The identity values are cast from int to uint, so a negative field value is sent as its
      // two's-complement bit pattern.
      var transmission = new LayerSettingSwitchStateSelectiveTransmission((uint)SelectedVendorId, (uint)SelectedProductCode, (uint)SelectedRevisionNumber, (uint)SelectedSerialNumber, CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId, CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId, x =>
      {
        if (x.IsComplete)
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          completeAction();
          return;
        }
        // With a null parameter, getErrorMessage gives only a generic or not-connected text, never
        // an abort code.
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(null))), true));
        IsExecutionInProgress = false;
      });
      CanOpenInterface.Add(transmission);
    }
    private void lssSwitchStateGlobal(LayerSettingState state, Action completeAction)
    {
      addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_SwitchStateGlobalMessage))));
      // Only the master COB-ID is passed, with no slave COB-ID, so this step completes without a
      // per-node reply.
      var transmission = new LayerSettingSwitchStateGlobalTransmission(state, CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId, x =>
      {
        if (x.IsComplete)
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          completeAction();
          return;
        }
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(null))), true));
        IsExecutionInProgress = false;
      });
      CanOpenInterface.Add(transmission);
    }

    private void lssConfigureNodeId(Action completeAction)
    {
      addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_ConfigureNodeIdMessage))));
      // The node ID is cast to byte, so a value above 255 is truncated to its low eight bits.
      var transmission = new LayerSettingConfigureNodeIdTransmission((byte)SelectedNodeId, CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId, CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId, x =>
      {
        if (x.IsComplete)
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          completeAction();
          return;
        }
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(null))), true));
        IsExecutionInProgress = false;
      });
      CanOpenInterface.Add(transmission);
    }
    private void lssConfigureBitTimingParameters(Action completeAction)
    {
      addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_ConfigureBitTimingParametersMessage))));
      // The first argument is 0x00, and the bit-rate argument is the numeric value of the selected
      // CanOpenBitRate enum member cast to byte.
      var transmission = new LayerSettingConfigureBitTimingParametersTransmission(0x00, (byte)SelectedBitRate, CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId, CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId, x =>
      {
        if (x.IsComplete)
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          completeAction();
          return;
        }
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(null))), true));
        IsExecutionInProgress = false;
      });
      CanOpenInterface.Add(transmission);
    }
    private void lssActivateBitTimingParameters(Action completeAction)
    {
      addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_ActivateBitTimingParametersMessage))));
      // SelectedDelayTime is cast to ushort, so it only holds in the range 0 to 65535.
      var transmission = new LayerSettingActivateBitTimingParametersTransmission((ushort)SelectedDelayTime, CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId, x =>
      {
        if (x.IsComplete)
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          completeAction();
          return;
        }
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(null))), true));
        IsExecutionInProgress = false;
      });
      CanOpenInterface.Add(transmission);
    }
    private void lssStoreConfiguration(Action completeAction)
    {
      addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_StoreConfigurationMessage))));
      var transmission = new LayerSettingStoreConfigurationTransmission(CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId, CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId, x =>
      {
        if (x.IsComplete)
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          completeAction();
          return;
        }
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(null))), true));
        IsExecutionInProgress = false;
      });
      CanOpenInterface.Add(transmission);
    }

    /// <summary>
    /// Same entry checks as the LSS path; the work then goes to changeNodIdBySdo on a new thread.
    /// </summary>
    private void executeChangeNodeIdBySdoCommand(Dispatcher dispatcher)
    {
      Dispatcher = dispatcher;
      ExecutionLog.Clear();
      if (SelectedNodeId == CurrentNodeId && SelectedBitRate == CanOpenInterface.BitRate)
      {
        ExecutionLog.Add(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_NothingToDoMessage)));
        return;
      }

      IsExecutionInProgress = true;
      new Thread(changeNodIdBySdo).Start();
    }
    /// <summary>
    /// SDO chain: write the node ID, write the bit rate, store, then restart communication. Each
    /// later step also runs on its own when the earlier one has nothing to change.
    /// </summary>
    private void changeNodIdBySdo()
    {
      // change node id
      if (SelectedNodeId != CurrentNodeId)
      {
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_ChangingNodeIdMessage, SelectedNodeId))));
        // The write lock and the encoded bytes both use the new node ID. The entry written depends
        // on CurrentWorkflowStep through NodeIdParameter.
        NodeIdParameter.SetWriteLock(SelectedNodeId);
        NodeIdParameter.DeviceShell.Write(NodeIdParameter, NodeIdParameter.ToByteArray(SelectedNodeId), true, true, true, true, true, null, x =>
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          // The bit-rate step, and not the end of the run, follows a successful node ID write.
          changeBitRateBySdo();
        },
          x =>
          {
            // getErrorMessage gets the parameter here, so an SDO abort code from its last download
            // shows in the log if one exists.
            addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(NodeIdParameter))), true));
            IsExecutionInProgress = false;
          }, null, false, true);
        return;
      }

      changeBitRateBySdo();
    }
    private void changeBitRateBySdo()
    {
      if (SelectedBitRate != CanOpenInterface.BitRate)
      {
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_ChangingBitRateMessage, new CanOpenBitRateStringConverter().Convert(SelectedBitRate, typeof(string), null, LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture)))));
        // Kept until the communication reset succeeds, because the interface's own rate must not
        // change while the device still runs at the old one.
        NewBitRate = SelectedBitRate;
        // The device entry takes BitRate values, not CanOpenBitRate, so the value is mapped first.
        // An unmapped rate is written as Unknown.
        BitRateParameter.SetWriteLock((int)CanOpenBitRate2BitRate(SelectedBitRate));
        BitRateParameter.DeviceShell.Write(BitRateParameter, BitRateParameter.ToByteArray((int)CanOpenBitRate2BitRate(SelectedBitRate)), true, true, true, true, true, null, x =>
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          // Storing follows the bit-rate write, or runs directly when the rate is unchanged, so a
          // node-ID-only change is still stored.
          storeParameters();
        },
          x =>
          {
            addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(BitRateParameter))), true));
            IsExecutionInProgress = false;
          }, null, false, true);
        return;
      }
      storeParameters();
    }

    /// <summary>
    /// Maps the CANopen rate enum to BitRate. Every value not listed, including the auto-baud
    /// modes, becomes Unknown.
    /// </summary>
    public BitRate CanOpenBitRate2BitRate(CanOpenBitRate canOpenBitRate)
    {
      // Example: BitRate800KBit maps to Rate800KBit, while any value not listed here, such as an
      // automatic mode, maps to Unknown and is written as such.
      switch (canOpenBitRate)
      {
        case CanOpenBitRate.BitRate1000KBit:
          return BitRate.Rate1000KBit;
        case CanOpenBitRate.BitRate800KBit:
          return BitRate.Rate800KBit;
        case CanOpenBitRate.BitRate500KBit:
          return BitRate.Rate500KBit;
        case CanOpenBitRate.BitRate250KBit:
          return BitRate.Rate250KBit;
        case CanOpenBitRate.BitRate125KBit:
          return BitRate.Rate125KBit;
        case CanOpenBitRate.BitRate50KBit:
          return BitRate.Rate50KBit;
        case CanOpenBitRate.BitRate20KBit:
          return BitRate.Rate20KBit;
        case CanOpenBitRate.BitRate10KBit:
          return BitRate.Rate10KBit;
        default:
          return BitRate.Unknown;
      }
    }
    /// <summary>
    /// Skipped entirely when StoreCommunicationParameter is false; the restart step then runs at
    /// once.
    /// </summary>
    private void storeParameters()
    {
      if (StoreCommunicationParameter)
      {
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_StoringCommunicationParameterMessage)));
        // The same constant value is used both for the write lock and as the written payload,
        // encoded by the store entry's Unsigned32 type.
        StoreParameter.SetWriteLock(0x65766173);
        StoreParameter.DeviceShell.Write(StoreParameter, StoreParameter.ToByteArray(0x65766173), true, true, true, true, true, null, x =>
        {
          addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_DoneMessage)));
          restartCommunication();
        },
          x =>
          {
            addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(StoreParameter))), true));
            IsExecutionInProgress = false;
          }, null, false, true);
        return;
      }
      restartCommunication();
    }
    /// <summary>
    /// When restarting is off, the run ends here and any NewBitRate stays unapplied.
    /// </summary>
    private void restartCommunication()
    {
      if (RestartCommunication)
      {
        addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_RestartingCommunicationMessage)));
        // Sends an NMT reset-communication command to the selected shell; the first callback
        // handles success and the second handles failure.
        MainViewModel.SelectedDeviceShell.SendNetworkManagementNodeControlTransmission(NetworkManagementCommandSpecifier.ResetCommunication, true,
          null,
          () =>
          {
            addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => Resources.ChangeNodeIdAndBitRateViewModel_TriggeredMessage)));
            IsExecutionInProgress = false;
            // The interface adopts the new rate only after the reset was triggered, so later
            // traffic uses the rate the device now runs at.
            if (NewBitRate.HasValue)
            {
              CanOpenInterface.BitRate = NewBitRate.Value;
              NewBitRate = null;
            }
          },
          () =>
          {
            addExecutionLogItem(new ExecutionLogItem(new LocalizedString(() => string.Format(Resources.ChangeNodeIdAndBitRateViewModel_FailedMessage, getErrorMessage(null))), true));
            IsExecutionInProgress = false;
          }, null);
        return;
      }
      IsExecutionInProgress = false;
    }

    /// <summary>
    /// Picks the most specific text: the abort code from the parameter's last download, if there is
    /// one; otherwise a generic error for a real connection, or a not-connected message for a
    /// virtual one.
    /// </summary>
    private string getErrorMessage(DeviceParameter deviceParameter)
    {
      if (deviceParameter != null && deviceParameter.LastDownloadTransmission != null && deviceParameter.LastDownloadTransmission.AbortCode != null)
        return deviceParameter.LastDownloadTransmission.AbortCode.ToString();

      if (MainViewModel.SelectedDeviceShell.DeviceConnectionType != DeviceConnectionType.Virtual)
        return Resources.ChangeNodeIdAndBitRateViewModel_UnknownErrorMessage;

      return Resources.ChangeNodeIdAndBitRateViewModel_NoConnectedErrorMessage;
    }

    /// <summary>
    /// Blocks the calling thread until the UI thread has updated the log, so entries keep the order
    /// in which steps logged them.
    /// </summary>
    private void addExecutionLogItem(ExecutionLogItem item)
    {
      Dispatcher.Invoke(() =>
      {
        if (ExecutionLog.Any())
        {
          // Merges continuations: if the last entry reads "A..." and the new one "...B", the last
          // entry is replaced by one reading "A...B" that takes the new item's error flag.
          if (ExecutionLog.Last().Message.ToString().EndsWith("..."))
          {
            if (item.Message.ToString().StartsWith("..."))
            {
              var last = ExecutionLog.Last();
              ExecutionLog.Remove(last);
              // The merged text is built lazily from both localized messages, so it follows later
              // culture changes.
              ExecutionLog.Add(new ExecutionLogItem(new LocalizedString(() => last.Message.ToString() + item.Message.ToString().Substring(3)), item.IsErrorMessage));
              return;
            }
          }
        }

        ExecutionLog.Add(item);
      });
    }

    /// <summary>
    /// Adds a fresh entry of the given type only when nothing exists at that index/subindex; an
    /// existing entry of another type is left as it is.
    /// </summary>
    private void ensureIntegerDeviceParameter(CanOpenAddress canOpenAddress, IntegerDataType dataType)
    {
      if (MainViewModel.SelectedDeviceShell.DeviceParameterList.Find(canOpenAddress.Index, canOpenAddress.SubIndex) != null)
        return;

      MainViewModel.SelectedDeviceShell.DeviceParameterList.Add(new IntegerDeviceParameter(MainViewModel.SelectedDeviceShell, canOpenAddress, dataType));
    }
    #endregion
  }
}
