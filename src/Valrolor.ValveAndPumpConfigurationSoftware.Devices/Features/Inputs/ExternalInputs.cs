/*
 * Builds and maintains an ordered collection of the device's external inputs: an enabling signal,
 * two digital input signals, five analogue inputs and a digital input. Each is made from
 * parameters found by name in the device's parameter list. Each input property creates its object
 * lazily when the device configuration reports that input, and (except the enabling signal) drops
 * it when not. updateList reconciles Items against those properties under Items.SyncRoot,
 * inserting new inputs by SortKey, removing vanished ones and rebuilding the monitored parameter
 * list. Configuration and access-level changes rerun it on a new thread, and changes to the two
 * fault-status words rerun updateFaultStates, which copies single bits into the analogue inputs'
 * fault flags.
 */
using System.Collections.Generic;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Properties;
using System.Threading;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
  /// <summary>
  /// A class holding all external analogue and digital current inputs and digital signal inputs.
  /// </summary>
  public class ExternalInputs : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
  {
    #region - Fields -

    /// <summary>
    /// Returned through IDeviceParameterMonitorItem. Each updateList run clears and refills it: the
    /// two fault words first, then the value parameter of each input currently present.
    /// </summary>
    private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

    /// <summary>
    /// Fault-status words read bit by bit in updateFaultStates. The field is null when the
    /// parameter list has no such entry or the entry is not an IntegerDeviceParameter.
    /// </summary>
    private readonly IntegerDeviceParameter _fausts0Parameter;
    private readonly IntegerDeviceParameter _fausts1Parameter;

    /// <summary>
    /// Cached input objects, created on first read of the matching property. The enabling signal
    /// keeps its cached object while the configuration hides it, so re-enabling returns the same
    /// instance.
    /// </summary>
    private EnablingSignalInput _enablingSignalInput;

    /// <summary>
    /// Reset to null by their getters whenever the configuration reports the signal absent, so
    /// re-enabling builds a fresh object.
    /// </summary>
    private DigitalInputSignal _digitalInputSignal1;
    private DigitalInputSignal _digitalInputSignal2;

    /// <summary>
    /// Inputs 0 and 1 hold MainboardInput objects and inputs 2 to 4 hold PiggybackInput objects,
    /// all typed as AnalogInput.
    /// </summary>
    private AnalogInput _analogInput0;
    private AnalogInput _analogInput1;
    private AnalogInput _analogInput2;
    private AnalogInput _analogInput3;
    private AnalogInput _analogInput4;

    private DigitalInput _digitalInput;

    /// <summary>
    /// Backing field for Items. Its SyncRoot is the lock shared by updateList and
    /// updateFaultStates.
    /// </summary>
    private IDataCollection<Input> _items;

    #endregion

    #region - Constructor -

    /// <summary>
    /// Creates a new object of type ExternalInputs
    /// </summary>
    /// <param name="deviceModel"></param>
    public ExternalInputs(IHydraulicDeviceModel deviceModel)
    {
      // Set first, because the handlers and the updateList call below read it through the property
      // getters.
      DeviceModel = deviceModel;

      LocalizedDescription = new LocalizedString(() => Resources.ExternalInputs);

      // The access-level monitor is optional. When present, a change of CurrentAccessLevel
      // rebuilds Items on another thread.
      if (deviceModel?.AccessLevelMonitor != null)
      {
        deviceModel.AccessLevelMonitor.PropertyChanged += (s, a) =>
        {
          if (a.PropertyName == nameof(AccessLevelMonitor.CurrentAccessLevel))
          {
            updateListInBackground();
          }
        };
      }

      // Each configuration flag maps to exactly one input property. The handler raises
      // PropertyChanged for that property, so bindings re-read its getter, then rebuilds Items in
      // the background; other property names are ignored.
      DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
      {
        if (a.PropertyName == nameof(IDeviceConfiguration.EnableSignalConfigured))
        {
          OnPropertyChanged(nameof(EnablingSignalInput));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.AnalogInput0Exists))
        {
          OnPropertyChanged(nameof(AnalogInput0));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.AnalogInput1Exists))
        {
          OnPropertyChanged(nameof(AnalogInput1));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.AnalogInput2Exists))
        {
          OnPropertyChanged(nameof(AnalogInput2));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.AnalogInput3Exists))
        {
          OnPropertyChanged(nameof(AnalogInput3));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.AnalogInput4Exists))
        {
          OnPropertyChanged(nameof(AnalogInput4));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.DigitalInputExists))
        {
          OnPropertyChanged(nameof(DigitalInput));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.IsDigitalInputSignal1Existing))
        {
          OnPropertyChanged(nameof(DigitalInputSignal1));
          updateListInBackground();
        }
        else if (a.PropertyName == nameof(IDeviceConfiguration.IsDigitalInputSignal2Existing))
        {
          OnPropertyChanged(nameof(DigitalInputSignal2));
          updateListInBackground();
        }
      };

      // The fault-status parameters are looked up before the first updateList call, so the
      // first rebuild already puts them in the monitor list.
      _fausts0Parameter = deviceModel.DeviceShell.DeviceParameterList.Find("fausts[0]") as IntegerDeviceParameter;
      if (_fausts0Parameter != null)
      {
        // Only changes of Value recompute the fault flags; other property notifications on the
        // parameter are ignored.
        _fausts0Parameter.PropertyChanged += (s, a) =>
          {
            if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
            {
              updateFaultStatesInBackground();
            }
          };
      }

      _fausts1Parameter = deviceModel.DeviceShell.DeviceParameterList.Find("fausts[1]") as IntegerDeviceParameter;
      if (_fausts1Parameter != null)
      {
        _fausts1Parameter.PropertyChanged += (s, a) =>
          {
            if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
            {
              updateFaultStatesInBackground();
            }
          };
      }
      // Both calls run on the constructing thread, so Items, the monitor list and the initial
      // fault flags are filled before the constructor returns.
      updateList();

      updateFaultStates();
    }

    #endregion

    #region - Public properties -

    /// <summary>
    /// Gets the <see cref="LocalizedString"/> describing the external inputs.
    /// </summary>
    public LocalizedString LocalizedDescription { get; private set; }

    /// <summary>
    /// Returns the <see cref="EnablingSignalInput"/> for this device.
    /// </summary>
    public EnablingSignalInput EnablingSignalInput
    {
      get
      {
        // Returns null while the signal is not configured but keeps the cached object, unlike the
        // other input properties.
        if (!DeviceModel.DeviceConfiguration.EnableSignalConfigured)
        {
          return null;
        }

        // Looked up on every read, even when the object already exists. If the lookup fails and
        // nothing is cached, null is returned and updateList leaves the signal out.
        NumericDeviceParameter manstsreg = DeviceModel.DeviceShell.DeviceParameterList.Find("manstsreg") as NumericDeviceParameter;
        if (_enablingSignalInput == null && manstsreg != null)
        {
          // SortKey "1" places this input first in Items.
          _enablingSignalInput = new EnablingSignalInput(DeviceModel, manstsreg, Resources.ResourceManager, "EnablingSignalInputName", "EnablingSignalInputDescription")
            {
              SortKey = "1"
            };
        }

        return _enablingSignalInput;
      }
    }

    /// <summary>
    /// Returns the first <see cref="DigitalInputSignal"/> for this device.
    /// </summary>
    public DigitalInputSignal DigitalInputSignal1
    {
      get
      {
        // Clearing the cache when the input is absent means a later re-enable yields a new
        // instance, which updateList then treats as an insertion.
        if (!DeviceModel.DeviceConfiguration.IsDigitalInputSignal1Existing)
          _digitalInputSignal1 = null;
        else if (_digitalInputSignal1 == null)
        {
          // Prefers the indexed name "diginp[0]" and falls back to "diginp". If neither is a
          // NumericDeviceParameter the field stays null and the lookup is retried on the next
          // read.
          var diginp = DeviceModel.DeviceShell.DeviceParameterList.Find("diginp[0]") as NumericDeviceParameter
                 ?? DeviceModel.DeviceShell.DeviceParameterList.Find("diginp") as NumericDeviceParameter;
          if (diginp is object)
          {
            _digitalInputSignal1 = new DigitalInputSignal(DeviceModel, diginp, Resources.ResourceManager, "DigitalInputSignal1Name", "DigitalInputSignal1Description")
              {
                SortKey = "2"
              };
          }
        }

        return _digitalInputSignal1;
      }
    }

    /// <summary>
    /// Returns the second <see cref="DigitalInputSignal"/> for this device.
    /// </summary>
    public DigitalInputSignal DigitalInputSignal2
    {
      get
      {
        if (!DeviceModel.DeviceConfiguration.IsDigitalInputSignal2Existing)
          _digitalInputSignal2 = null;
        else if (_digitalInputSignal2 == null)
        {
          // Same fallback pattern as DigitalInputSignal1, with "diginp[1]" first and "diginp2"
          // second.
          var diginp = DeviceModel.DeviceShell.DeviceParameterList.Find("diginp[1]") as NumericDeviceParameter
                 ?? DeviceModel.DeviceShell.DeviceParameterList.Find("diginp2") as NumericDeviceParameter;
          if (diginp is object)
          {
            _digitalInputSignal2 = new DigitalInputSignal(DeviceModel, diginp, Resources.ResourceManager, "DigitalInputSignal2Name", "DigitalInputSignal2Description")
            {
              SortKey = "3"
            };
          }
        }

        return _digitalInputSignal2;
      }
    }

    /// <summary>
    /// Returns the <see cref="AnalogInput"/> for analogue input 0.
    /// </summary>
    public AnalogInput AnalogInput0
    {
      get
      {
        if (!DeviceModel.DeviceConfiguration.AnalogInput0Exists)
        {
          _analogInput0 = null;
        }
        else if (_analogInput0 == null)
        {
          // Only the value parameter is required. The type and the three faurea entries are passed
          // on even when null. For input N the faurea indices are 26+N, 31+N and 36+N; input 2,
          // for example, uses 28, 33 and 38.
          NumericDeviceParameter value = DeviceModel.DeviceShell.DeviceParameterList.Find("an0val") as NumericDeviceParameter;
          NumericDeviceParameter type = DeviceModel.DeviceShell.DeviceParameterList.Find("an0typ") as NumericDeviceParameter;
          NumericDeviceParameter cableBreakErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[26]") as NumericDeviceParameter;
          NumericDeviceParameter circuitFailureErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[31]") as NumericDeviceParameter;
          NumericDeviceParameter currentTooLowErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[36]") as NumericDeviceParameter;

          if (value is object)
          {
            // No object is built when the value parameter is missing, so updateList skips this
            // input until a later read finds it.
            _analogInput0 = new MainboardInput(value, type, cableBreakErrorTable, circuitFailureErrorTable, currentTooLowErrorTable, Resources.ResourceManager,
              "AnalogInput0Name", "AnalogInput0Description")
            {
              SortKey = "4"
            };
          }
        }

        return _analogInput0;
      }
    }

    /// <summary>
    /// Returns the <see cref="AnalogInput"/> for analogue input 1.
    /// </summary>
    public AnalogInput AnalogInput1
    {
      get
      {
        if (!DeviceModel.DeviceConfiguration.AnalogInput1Exists)
        {
          _analogInput1 = null;
        }
        else if (_analogInput1 == null)
        {
          NumericDeviceParameter value = DeviceModel.DeviceShell.DeviceParameterList.Find("an1val") as NumericDeviceParameter;
          NumericDeviceParameter type = DeviceModel.DeviceShell.DeviceParameterList.Find("an1typ") as NumericDeviceParameter;
          NumericDeviceParameter cableBreakErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[27]") as NumericDeviceParameter;
          NumericDeviceParameter circuitFailureErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[32]") as NumericDeviceParameter;
          NumericDeviceParameter currentTooLowErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[37]") as NumericDeviceParameter;

          if (value is object)
          {
            _analogInput1 = new MainboardInput(value, type, cableBreakErrorTable, circuitFailureErrorTable, currentTooLowErrorTable, Resources.ResourceManager,
              "AnalogInput1Name", "AnalogInput1Description")
              {
                SortKey = "5"
              };
          }
        }

        return _analogInput1;
      }
    }

    /// <summary>
    /// Returns the <see cref="AnalogInput"/> for analogue input 2.
    /// </summary>
    public AnalogInput AnalogInput2
    {
      get
      {
        if (!DeviceModel.DeviceConfiguration.AnalogInput2Exists)
        {
          _analogInput2 = null;
        }
        else if (_analogInput2 == null)
        {
          NumericDeviceParameter value = DeviceModel.DeviceShell.DeviceParameterList.Find("an2val") as NumericDeviceParameter;
          NumericDeviceParameter type = DeviceModel.DeviceShell.DeviceParameterList.Find("an2typ") as NumericDeviceParameter;
          NumericDeviceParameter cableBreakErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[28]") as NumericDeviceParameter;
          NumericDeviceParameter circuitFailureErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[33]") as NumericDeviceParameter;
          NumericDeviceParameter currentTooLowErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[38]") as NumericDeviceParameter;

          if (value is object)
          {
            // From input 2 on, the object is a PiggybackInput; the constructor arguments follow
            // the same pattern as the mainboard inputs.
            _analogInput2 = new PiggybackInput(value, type, cableBreakErrorTable, circuitFailureErrorTable, currentTooLowErrorTable, Resources.ResourceManager,
              "AnalogInput2Name", "AnalogInput2Description")
              {
                SortKey = "6"
               };
          }
        }

        return _analogInput2;
      }
    }

    /// <summary>
    /// Returns the <see cref="AnalogInput"/> for analogue input 3.
    /// </summary>
    public AnalogInput AnalogInput3
    {
      get
      {
        if (!DeviceModel.DeviceConfiguration.AnalogInput3Exists)
        {
          _analogInput3 = null;
        }
        else if (_analogInput3 == null)
        {
          NumericDeviceParameter value = DeviceModel.DeviceShell.DeviceParameterList.Find("an3val") as NumericDeviceParameter;
          NumericDeviceParameter type = DeviceModel.DeviceShell.DeviceParameterList.Find("an3typ") as NumericDeviceParameter;
          NumericDeviceParameter cableBreakErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[29]") as NumericDeviceParameter;
          NumericDeviceParameter circuitFailureErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[34]") as NumericDeviceParameter;
          NumericDeviceParameter currentTooLowErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[39]") as NumericDeviceParameter;

          if (value is object)
          {
            _analogInput3 = new PiggybackInput(value, type, cableBreakErrorTable, circuitFailureErrorTable, currentTooLowErrorTable, Resources.ResourceManager,
              "AnalogInput3Name", "AnalogInput3Description")
              {
                SortKey = "7"
              };
          }
        }

        return _analogInput3;
      }
    }

    /// <summary>
    /// Returns the <see cref="AnalogInput"/> for analogue input 4.
    /// </summary>
    public AnalogInput AnalogInput4
    {
      get
      {
        if (!DeviceModel.DeviceConfiguration.AnalogInput4Exists)
        {
          _analogInput4 = null;
        }
        else if (_analogInput4 == null)
        {
          NumericDeviceParameter value = DeviceModel.DeviceShell.DeviceParameterList.Find("an4val") as NumericDeviceParameter;
          NumericDeviceParameter type = DeviceModel.DeviceShell.DeviceParameterList.Find("an4typ") as NumericDeviceParameter;
          NumericDeviceParameter cableBreakErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[30]") as NumericDeviceParameter;
          NumericDeviceParameter circuitFailureErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[35]") as NumericDeviceParameter;
          NumericDeviceParameter currentTooLowErrorTable = DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[40]") as NumericDeviceParameter;

          if (value is object)
          {
            _analogInput4 = new PiggybackInput(value, type, cableBreakErrorTable, circuitFailureErrorTable, currentTooLowErrorTable, Resources.ResourceManager,
              "AnalogInput4Name", "AnalogInput4Description")
              {
                SortKey = "8"
              };
          }
        }

        return _analogInput4;
      }
    }
    /// <summary>
    /// Returns the <see cref="DigitalInput"/> for this device.
    /// </summary>
    public DigitalInput DigitalInput
    {
      get
      {
        if (!DeviceModel.DeviceConfiguration.DigitalInputExists)
        {
          _digitalInput = null;
        }
        else if (_digitalInput == null)
        {
          // Built only from "encraw" and the device model, without resource keys, unlike the other
          // inputs.
          var value = DeviceModel.DeviceShell.DeviceParameterList.Find("encraw") as NumericDeviceParameter;
          if (value is object)
          {
            _digitalInput = new DigitalInput(DeviceModel, value)
            {
              SortKey = "9"
            };
          }
        }

        return _digitalInput;
      }
    }

    /// <summary>
    /// Gets a list of all available input signals.
    /// </summary>
    public IDataCollection<Input> Items
    {
      get
      {
        // Created on first read. In practice the constructor's updateList call is that first read,
        // because it locks on Items.SyncRoot.
        return _items ?? (_items = CollectionFactory.Create<Input>());
      }
    }

    #endregion

    #region - Non-public properties -

    private IHydraulicDeviceModel DeviceModel { get; set; }

    /// <summary>
    /// Set only through Register. While it is null, parameters of removed inputs are not handed on.
    /// </summary>
    private AdditionalInputs AdditionalInputs { get; set; }
    #endregion

    #region - Non-public methods -

    internal void Register(AdditionalInputs additionalInputs)
    {
      AdditionalInputs = additionalInputs;
    }

    private void updateListInBackground()
    {
      // Each call starts a new thread. Concurrent runs are serialized by the lock in updateList,
      // so the last run to take the lock determines the final contents.
      Thread thread = new Thread(() =>
                                  {
                                    updateList();
                                  });
      thread.Start();
    }

    /// <summary>
    /// Reconciles Items by difference. removeList starts as a copy of Items, and each present input
    /// is either struck from it (already in Items) or queued in insertList (new). For example, if
    /// Items holds keys "1", "4" and "9", the digital input vanishes and analogue input 1 appears,
    /// the result is remove {"9"} and insert {"5"}.
    /// </summary>
    private void updateList()
    {
      lock (Items.SyncRoot)
      {
        List<Input> removeList = new List<Input>(Items);
        List<Input> insertList = new List<Input>();

        // The monitor list is rebuilt from scratch on every run, so inputs that disappeared stop
        // being monitored.
        _deviceParameterMonitorList.Clear();
        _deviceParameterMonitorList.Add(_fausts0Parameter);
        _deviceParameterMonitorList.Add(_fausts1Parameter);

        #region - EnableSignalConfigured -

        // Each block reads its property once into a local, because the getter may create or drop
        // the cached object. The local keeps the Contains test, the insertion and the monitor
        // entry on the same instance.
        EnablingSignalInput enablingSignalInput = EnablingSignalInput;
        if (enablingSignalInput is object)
        {
          if (removeList.Contains(enablingSignalInput))
          {
            removeList.Remove(enablingSignalInput);
          }
          else
          {
            insertList.Add(enablingSignalInput);
          }

          // An input's value parameter is monitored only while the input itself is present.
          _deviceParameterMonitorList.Add(enablingSignalInput.ValueDeviceParameter);
        }
        #endregion

        #region - AnalogInput0Exists -
        AnalogInput analogInput0 = AnalogInput0;
        if (analogInput0 is object)
        {
          if (removeList.Contains(analogInput0))
          {
            removeList.Remove(analogInput0);
          }
          else
          {
            insertList.Add(analogInput0);
          }

          _deviceParameterMonitorList.Add(analogInput0.ValueDeviceParameter);
        }
        #endregion

        #region - AnalogInput1Exists -
        AnalogInput analogInput1 = AnalogInput1;
        if (analogInput1 is object)
        {
          if (removeList.Contains(analogInput1))
          {
            removeList.Remove(analogInput1);
          }
          else
          {
            insertList.Add(analogInput1);
          }

          _deviceParameterMonitorList.Add(analogInput1.ValueDeviceParameter);
        }
        #endregion

        #region - AnalogInput2Exists -
        AnalogInput analogInput2 = AnalogInput2;
        if (analogInput2 is object)
        {
          if (removeList.Contains(analogInput2))
          {
            removeList.Remove(analogInput2);
          }
          else
          {
            insertList.Add(analogInput2);
          }

          _deviceParameterMonitorList.Add(analogInput2.ValueDeviceParameter);
        }
        #endregion

        #region - AnalogInput3Exists -
        AnalogInput analogInput3 = AnalogInput3;
        if (analogInput3 is object)
        {
          if (removeList.Contains(analogInput3))
          {
            removeList.Remove(analogInput3);
          }
          else
          {
            insertList.Add(analogInput3);
          }

          _deviceParameterMonitorList.Add(analogInput3.ValueDeviceParameter);
        }
        #endregion

        #region - AnalogInput4Exists -
        AnalogInput analogInput4 = AnalogInput4;
        if (analogInput4 is object)
        {
          if (removeList.Contains(analogInput4))
          {
            removeList.Remove(analogInput4);
          }
          else
          {
            insertList.Add(analogInput4);
          }

          _deviceParameterMonitorList.Add(analogInput4.ValueDeviceParameter);
        }
        #endregion

        #region - DigitalInputExists -
        DigitalInput digitalInput = DigitalInput;
        if (digitalInput is object)
        {
          if (removeList.Contains(digitalInput))
          {
            removeList.Remove(digitalInput);
          }
          else
          {
            insertList.Add(digitalInput);
          }

          _deviceParameterMonitorList.Add(digitalInput.ValueDeviceParameter);
        }
        #endregion

        #region - IsDigitalInputSignal1Existing -
        DigitalInputSignal digitalInputSignal1 = DigitalInputSignal1;
        if (digitalInputSignal1 is object)
        {
          if (removeList.Contains(digitalInputSignal1))
          {
            removeList.Remove(digitalInputSignal1);
          }
          else
          {
            insertList.Add(digitalInputSignal1);
          }

          _deviceParameterMonitorList.Add(digitalInputSignal1.ValueDeviceParameter);
        }
        #endregion

        #region - IsDigitalInputSignal2Existing -
        DigitalInputSignal digitalInputSignal2 = DigitalInputSignal2;
        if (digitalInputSignal2 is object)
        {
          if (removeList.Contains(digitalInputSignal2))
          {
            removeList.Remove(digitalInputSignal2);
          }
          else
          {
            insertList.Add(digitalInputSignal2);
          }

          _deviceParameterMonitorList.Add(digitalInputSignal2.ValueDeviceParameter);
        }
        #endregion

        // Removal happens before insertion, so the sorted list below mirrors only the surviving
        // items.
        Items.RemoveRange(removeList);
        // Parameters of removed inputs go to AdditionalInputs on a separate thread, and only once
        // the model is Initialized. removeList is not touched after this point, so that thread
        // reads a fixed list.
        if (AdditionalInputs is object && DeviceModel.State == DeviceModelState.Initialized)
        {
          Thread thread = new Thread(() =>
            {
              removeList.ForEach(x => AdditionalInputs.Add(x.ValueDeviceParameter));
            });
          thread.Start();
        }

        // Mirrors the survivors by SortKey so that each new input's index in Items can be read
        // from the map. Keys are compared as strings and must be distinct: SortedList.Add throws
        // on a duplicate, and a key such as "10" would sort between "1" and "2".
        SortedList<string, Input> sortedList = new SortedList<string, Input>();
        Items.ToList().ForEach(x =>
          {
            sortedList.Add(x.SortKey, x);
          });

        // Each new item enters the map before its index is taken, so Items stays sorted whatever
        // order insertList has. With survivors "1" and "9", inserting "4" gives index 1, then "2"
        // gives index 1 again, leaving 1, 2, 4, 9.
        insertList.ForEach(x =>
          {
            sortedList.Add(x.SortKey, x);
            Items.Insert(sortedList.IndexOfKey(x.SortKey), x);
          });
      }
    }

    private void updateFaultStatesInBackground()
    {
      // Every change of either fault-status word starts a new thread. The lock in
      // updateFaultStates makes the updates run one at a time.
      new Thread(() =>
      {
        updateFaultStates();
      }).Start();
    }

    // Read fault states
    private void updateFaultStates()
    {
      lock (Items.SyncRoot)
      {
      // When a fault word is missing, the flags it controls keep whatever values they had before.
      if (_fausts0Parameter is object)
      {
        if (AnalogInput0 is object)
        {
          AnalogInput0.IsCableBreakDetected = BitOperations.IsBitSet(_fausts0Parameter.Value, 26);
          AnalogInput0.IsCurrentTooLowDetected = BitOperations.IsBitSet(_fausts0Parameter.Value, 31);
        }

        if (AnalogInput1 is object)
        {
          AnalogInput1.IsCableBreakDetected = BitOperations.IsBitSet(_fausts0Parameter.Value, 27);
        }

        if (AnalogInput2 is object)
        {
          AnalogInput2.IsCableBreakDetected = BitOperations.IsBitSet(_fausts0Parameter.Value, 28);
        }

        if (AnalogInput3 is object)
        {
          AnalogInput3.IsCableBreakDetected = BitOperations.IsBitSet(_fausts0Parameter.Value, 29);
        }

        if (AnalogInput4 is object)
        {
          AnalogInput4.IsCableBreakDetected = BitOperations.IsBitSet(_fausts0Parameter.Value, 30);
        }
      }

      // In fausts[1], bits 4 to 8 set circuit failure for inputs 0 to 4, and bits 0 to 3 set
      // current-too-low for inputs 1 to 4. A value of 0x21 (bits 0 and 5), for example, marks
      // input 1 as both current-too-low and circuit failure.
      if (_fausts1Parameter is object)
      {
        if (AnalogInput0 is object)
        {
          AnalogInput0.IsCircuitFailureDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 4);
        }

        if (AnalogInput1 is object)
        {
          AnalogInput1.IsCurrentTooLowDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 0);
          AnalogInput1.IsCircuitFailureDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 5);
        }

        if (AnalogInput2 is object)
        {
          AnalogInput2.IsCurrentTooLowDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 1);
          AnalogInput2.IsCircuitFailureDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 6);
        }

        if (AnalogInput3 is object)
        {
          AnalogInput3.IsCurrentTooLowDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 2);
          AnalogInput3.IsCircuitFailureDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 7);
        }

        if (AnalogInput4 is object)
        {
          AnalogInput4.IsCurrentTooLowDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 3);
          AnalogInput4.IsCircuitFailureDetected = BitOperations.IsBitSet(_fausts1Parameter.Value, 8);
        }
      }
      }
    }
    #endregion
    #region - IDeviceParameterMonitorItem -
    bool IDeviceParameterMonitorItem.IgnorePausedFlag
    {
      get { return false; }
    }

    /// <summary>
    /// Returns the field itself rather than a copy, so callers see the list that each updateList
    /// run clears and refills in place.
    /// </summary>
    IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
    {
      get { return _deviceParameterMonitorList; }
    }
    #endregion
  }
}
