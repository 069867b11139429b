/*
 * Builds and maintains the internal inputs of a hydraulic device: LVDT inputs, a pressure
 * transducer, three pressure sensors and a function generator. Each input property reads the
 * device configuration and parameter list on every call, creates its input once and caches it, and
 * returns null while the configuration leaves it out. updateList turns the current property
 * results into the sorted Items collection and the parameter monitor list, and updateFaultStates
 * copies bits of the fausts[0] parameter into the inputs' fault flags. Configuration and parameter
 * change events rerun these on new threads, and the constructor runs both once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;

    public class InternalInputs : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Bit field read by updateFaultStates; null when the device has no fausts[0] integer
        /// parameter, in which case fault flags are never set.
        /// </summary>
        private readonly IntegerDeviceParameter _fausts0Parameter;

        private InternalLvdtInput _internalLvdtInput;
        private ExternalLvdtInput _externalLvdtInput;
        private FunctionGenerator _functionGenerator;
        private InternalPressureTransducer _internalPressureTransducer;
        private InternalPressureSensor _internalPressureSensorA;
        private InternalPressureSensor _internalPressureSensorB;
        private InternalPressureSensor _internalPressureSensorP;

        private IDataCollection<Input> _items;

        public InternalInputs(IHydraulicDeviceModel deviceModel, StateMachine stateMachine)
        {
            DeviceModel = deviceModel;
            StateMachine = stateMachine;

            LocalizedDescription = new LocalizedString(() => Properties.Resources.InternalInputs);

            // Each configuration flag maps to the properties it gates; change notifications go out
            // before the background rebuild, so listeners may read a property before Items
            // reflects the change.
            DeviceModel.DeviceConfiguration.PropertyChanged += new PropertyChangedEventHandler(
                    (s, a) =>
                    {
                        if (a.PropertyName == "InternalLvdtConfigured")
                        {
                            OnPropertyChanged("InternalLvdtInput");
                            updateListInBackground();
                        }
                        else if (a.PropertyName == "ExternalLvdtConfigured")
                        {
                            OnPropertyChanged("ExternalLvdtInput");
                            updateListInBackground();
                        }
                        else if (a.PropertyName == "InternalPressureSensorConfigured")
                        {
                            OnPropertyChanged("InternalPressureTransducer");
                            updateListInBackground();
                        }
                        else if (a.PropertyName == "PressureSensorsConfiguration")
                        {
                            // One configuration value gates all three pressure sensors, so all
                            // three are announced.
                            OnPropertyChanged("InternalPressureSensorA");
                            OnPropertyChanged("InternalPressureSensorB");
                            OnPropertyChanged("InternalPressureSensorP");
                            updateListInBackground();
                        }
                    });

            _fausts0Parameter = DeviceModel.DeviceShell.DeviceParameterList.Find("fausts[0]") as IntegerDeviceParameter;

            // Runs after _fausts0Parameter is assigned, so the first pass already monitors it.
            updateList();

            // The Value handler is attached only after the first updateList; the direct call to
            // updateFaultStates below sets the flags from the current value, and later changes
            // update them on new threads.
            if (_fausts0Parameter != null)
            {
                _fausts0Parameter.PropertyChanged += new PropertyChangedEventHandler(
                    (s, a) =>
                    {
                        if (a.PropertyName == "Value")
                        {
                            updateFaultStatesInBackground();
                        }
                    });
            }
            updateFaultStates();
        }

        public LocalizedString LocalizedDescription { get; private set; }

        /// <summary>
        /// Returns null while the internal LVDT is not configured, but a created instance stays
        /// cached and is returned again when the flag is set back.
        /// </summary>
        public InternalLvdtInput InternalLvdtInput
        {
            get
            {
                if (!DeviceModel.DeviceConfiguration.InternalLvdtConfigured)
                {
                    return null;
                }

                // Two keys are tried for the value parameter; the second is used only when the
                // first is missing or not numeric.
                var splvalpltParameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("splvalplt") as NumericDeviceParameter;
                if (splvalpltParameter == null)
                {
                    splvalpltParameter =
                        DeviceModel.DeviceShell.DeviceParameterList.Find("pltsplval") as NumericDeviceParameter;
                }

                // These three parameters may be null; they are passed to the input as they are.
                var fccfgplt1Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[17]") as NumericDeviceParameter;
                var fccfgplt2Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[18]") as NumericDeviceParameter;
                var fccfgplt3Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[19]") as NumericDeviceParameter;

                // The input is created once, on the first call where the value parameter exists;
                // later calls return the cached object even if the parameter list changes, and
                // SortKey 1 fixes its place in sort order.
                if (_internalLvdtInput == null && splvalpltParameter != null)
                {
                    _internalLvdtInput = new InternalLvdtInput(DeviceModel, StateMachine, splvalpltParameter,
                            fccfgplt1Parameter, fccfgplt2Parameter, fccfgplt3Parameter)
                    { SortKey = "1" };
                }
                return _internalLvdtInput;
            }
        }

        public ExternalLvdtInput ExternalLvdtInput
        {
            get
            {
                if (!DeviceModel.DeviceConfiguration.ExternalLvdtConfigured)
                {
                    return null;
                }

                // Same pattern as the internal LVDT, using the keys splval and faurea[20] to
                // faurea[22], and SortKey 2.
                var splvalParameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("splval") as NumericDeviceParameter;
                var fccfg1Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[20]") as NumericDeviceParameter;
                var fccfg2Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[21]") as NumericDeviceParameter;
                var fccfg3Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[22]") as NumericDeviceParameter;

                if (_externalLvdtInput == null && splvalParameter != null)
                {
                    _externalLvdtInput = new ExternalLvdtInput(DeviceModel, StateMachine, splvalParameter,
                        fccfg1Parameter, fccfg2Parameter, fccfg3Parameter)
                    { SortKey = "2" };
                }
                return _externalLvdtInput;
            }
        }

        /// <summary>
        /// Not gated by the device configuration: it exists whenever the fcndem parameter does, and
        /// that parameter is handed to FunctionGenerator as its value parameter.
        /// </summary>
        public FunctionGenerator FunctionGenerator
        {
            get
            {
                var fcndemParameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("fcndem") as NumericDeviceParameter;

                if (_functionGenerator == null && fcndemParameter != null)
                {
                    // SortKey 7 places it last among the internal inputs in Items.
                    _functionGenerator = new FunctionGenerator(DeviceModel, fcndemParameter) { SortKey = "7" };
                }
                return _functionGenerator;
            }
        }

        public InternalPressureTransducer InternalPressureTransducer
        {
            get
            {
                // Gated by InternalPressureSensorConfigured; unlike the LVDT inputs it is built
                // without the device model or state machine.
                if (!DeviceModel.DeviceConfiguration.InternalPressureSensorConfigured)
                {
                    return null;
                }

                var prstrdParameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("prstrd") as NumericDeviceParameter;
                var fccfg1Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[23]") as NumericDeviceParameter;
                var fccfg2Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[24]") as NumericDeviceParameter;
                var fccfg3Parameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("faurea[25]") as NumericDeviceParameter;

                if (_internalPressureTransducer == null && prstrdParameter != null)
                {
                    _internalPressureTransducer = new InternalPressureTransducer(prstrdParameter,
                        fccfg1Parameter, fccfg2Parameter, fccfg3Parameter)
                    { SortKey = "3" };
                }

                return _internalPressureTransducer;
            }
        }

        public InternalPressureSensor InternalPressureSensorA
        {
            get
            {
                // Sensor A exists for the configurations All, NoB and NoP, so NoA or any other
                // value hides it; e.g. NoB yields sensors A and P but not B.
                if (DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.All
                    && DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.NoB
                    && DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.NoP)
                {
                    return null;
                }

                var prsmd2valParameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("prsmd2val") as NumericDeviceParameter;

                if (_internalPressureSensorA == null && prsmd2valParameter != null)
                {
                    _internalPressureSensorA = new InternalPressureSensor(prsmd2valParameter, "pA") { SortKey = "4" };
                }
                return _internalPressureSensorA;
            }
        }

        public InternalPressureSensor InternalPressureSensorB
        {
            get
            {
                // Sensor B is kept for All, NoA and NoP.
                if (DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.All
                    && DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.NoA
                    && DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.NoP)
                {
                    return null;
                }

                // Sensor B reads prsmd1val, while A reads prsmd2val and P reads prsmd0val.
                var prsmd1valParameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("prsmd1val") as NumericDeviceParameter;

                if (_internalPressureSensorB == null && prsmd1valParameter != null)
                {
                    _internalPressureSensorB = new InternalPressureSensor(prsmd1valParameter, "pB") { SortKey = "5" };
                }
                return _internalPressureSensorB;
            }
        }

        public InternalPressureSensor InternalPressureSensorP
        {
            get
            {
                // Sensor P is kept for All, NoA and NoB.
                if (DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.All
                    && DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.NoA
                    && DeviceModel.DeviceConfiguration.PressureSensorsConfiguration != PressureSensorsConfigurationType.NoB)
                {
                    return null;
                }

                var prsmd0valParameter =
                    DeviceModel.DeviceShell.DeviceParameterList.Find("prsmd0val") as NumericDeviceParameter;

                if (_internalPressureSensorP == null && prsmd0valParameter != null)
                {
                    _internalPressureSensorP = new InternalPressureSensor(prsmd0valParameter, "pP") { SortKey = "6" };
                }
                return _internalPressureSensorP;
            }
        }

        /// <summary>
        /// Holds only the inputs that updateList adds, kept in SortKey order.
        /// </summary>
        public IDataCollection<Input> Items { get { return _items ?? (_items = CollectionFactory.Create<Input>()); } }

        private IHydraulicDeviceModel DeviceModel { get; set; }
        private StateMachine StateMachine { get; set; }
        /// <summary>
        /// Null until Register is called; until then, removed inputs are not passed on.
        /// </summary>
        private AdditionalInputs AdditionalInputs { get; set; }
        internal void Register(AdditionalInputs additionalInputs)
        {
            AdditionalInputs = additionalInputs;
        }

        /// <summary>
        /// Each call starts its own thread; concurrent rebuilds wait on Items.SyncRoot and run one
        /// after another.
        /// </summary>
        private void updateListInBackground()
        {
            new Thread(updateList).Start();
        }

        /// <summary>
        /// Diffs the present inputs against Items: removeList starts with all current items, and
        /// each present input is either struck off it or queued in addList. Inputs whose property
        /// now returns null stay in removeList.
        /// </summary>
        private void updateList()
        {
            lock (Items.SyncRoot)
            {
                var removeList = new List<Input>(Items);
                var addList = new List<Input>();

                // The monitor list is rebuilt from scratch on every pass, so it holds fausts[0]
                // plus the value parameter of each input present right now.
                _deviceParameterMonitorList.Clear();
                _deviceParameterMonitorList.Add(_fausts0Parameter);
                {
                    // The LVDT inputs contribute only their value parameters to monitoring; this
                    // method never adds them to Items.
                    var internalLvdtInput = InternalLvdtInput;
                    if (internalLvdtInput != null)
                    {
                        _deviceParameterMonitorList.Add(internalLvdtInput.ValueDeviceParameter);
                    }

                    var externalLvdtInput = ExternalLvdtInput;
                    if (externalLvdtInput != null)
                    {
                        _deviceParameterMonitorList.Add(externalLvdtInput.ValueDeviceParameter);
                    }

                    var internalPressureTransducer = InternalPressureTransducer;
                    if (internalPressureTransducer != null)
                    {
                        if (removeList.Contains(internalPressureTransducer))
                        {
                            removeList.Remove(internalPressureTransducer);
                        }
                        else
                        {
                            addList.Add(internalPressureTransducer);
                        }
                        _deviceParameterMonitorList.Add(internalPressureTransducer.ValueDeviceParameter);
                    }

                    // Sensors are visited in the order P, B, A, but addList order does not decide
                    // their place in Items; the sorted insertion below does.
                    var internalPressureSensor = InternalPressureSensorP;
                    if (internalPressureSensor != null)
                    {
                        if (removeList.Contains(internalPressureSensor))
                        {
                            removeList.Remove(internalPressureSensor);
                        }
                        else
                        {
                            addList.Add(internalPressureSensor);
                        }
                        _deviceParameterMonitorList.Add(internalPressureSensor.ValueDeviceParameter);
                    }

                    internalPressureSensor = InternalPressureSensorB;
                    if (internalPressureSensor != null)
                    {
                        if (removeList.Contains(internalPressureSensor))
                        {
                            removeList.Remove(internalPressureSensor);
                        }
                        else
                        {
                            addList.Add(internalPressureSensor);
                        }
                        _deviceParameterMonitorList.Add(internalPressureSensor.ValueDeviceParameter);
                    }

                    internalPressureSensor = InternalPressureSensorA;
                    if (internalPressureSensor != null)
                    {
                        if (removeList.Contains(internalPressureSensor))
                        {
                            removeList.Remove(internalPressureSensor);
                        }
                        else
                        {
                            addList.Add(internalPressureSensor);
                        }
                        _deviceParameterMonitorList.Add(internalPressureSensor.ValueDeviceParameter);
                    }

                    var functionGenerator = FunctionGenerator;
                    if (functionGenerator != null)
                    {
                        if (removeList.Contains(functionGenerator))
                        {
                            removeList.Remove(functionGenerator);
                        }
                        else
                        {
                            addList.Add(functionGenerator);
                        }
                        _deviceParameterMonitorList.Add(functionGenerator.ValueDeviceParameter);
                    }
                }

                // Removed inputs leave Items before any inserts, so the insert indexes below are
                // computed against the remaining, still sorted items.
                Items.RemoveRange(removeList);
                // Only while the device model is Initialized, each removed input's value parameter
                // is handed to AdditionalInputs on a separate thread that does not hold
                // Items.SyncRoot.
                if (AdditionalInputs != null && DeviceModel.State == DeviceModelState.Initialized)
                {
                    new Thread(() => removeList.
                        ForEach(x => AdditionalInputs.Add(x.ValueDeviceParameter))).Start();
                }

                // Rebuilds the SortKey order: every kept item is entered into a SortedList, then
                // each new input is added and inserted at its key's index. For example, Items [3,
                // 7] plus a new 4 gives keys {3, 4, 7} and index 1, so Items becomes [3, 4, 7].
                // SortedList.Add throws on a repeated key, so each SortKey must be unique among
                // these inputs; string comparison of the single-digit keys matches numeric order.
                var sortedList = new SortedList<string, Input>();
                Items.ToList().ForEach(x => sortedList.Add(x.SortKey, x));
                addList.ForEach(x => { sortedList.Add(x.SortKey, x); Items.Insert(sortedList.IndexOfKey(x.SortKey), x); });
            }
        }

        /// <summary>
        /// Called for each change of the fausts[0] Value; each call starts its own thread.
        /// </summary>
        private void updateFaultStatesInBackground()
        {
            new Thread(updateFaultStates).Start();
        }

        private void updateFaultStates()
        {
            // Without the fausts[0] parameter, every fault flag keeps its previous value.
            if (_fausts0Parameter != null)
            {
                // Each property is read afresh, so an input hidden by the configuration gets no
                // updates, while its cached instance keeps the last flags it was given.
                if (InternalLvdtInput != null)
                {
                    // Bits 17 to 19 hold the internal LVDT's cable break, position out of range
                    // and circuit failure flags; bits 20 to 22 hold the same flags for the
                    // external LVDT.
                    InternalLvdtInput.IsCableBreakDetected = _fausts0Parameter.Value.IsBitSet(17);
                    InternalLvdtInput.IsPositionOutOfRangeDetected = _fausts0Parameter.Value.IsBitSet(18);
                    InternalLvdtInput.IsCircuitFailureDetected = _fausts0Parameter.Value.IsBitSet(19);
                }
                if (ExternalLvdtInput != null)
                {
                    ExternalLvdtInput.IsCableBreakDetected = _fausts0Parameter.Value.IsBitSet(20);
                    ExternalLvdtInput.IsPositionOutOfRangeDetected = _fausts0Parameter.Value.IsBitSet(21);
                    ExternalLvdtInput.IsCircuitFailureDetected = _fausts0Parameter.Value.IsBitSet(22);
                }
                if (InternalPressureTransducer != null)
                {
                    // Bits 23 to 25 hold the transducer's cable break, circuit failure and
                    // pressure peak flags, in that order.
                    InternalPressureTransducer.IsCableBreakDetected = _fausts0Parameter.Value.IsBitSet(23);
                    InternalPressureTransducer.IsCircuitFailureDetected = _fausts0Parameter.Value.IsBitSet(24);
                    InternalPressureTransducer.IsPressurePeakDetected = _fausts0Parameter.Value.IsBitSet(25);
                }
            }
        }

        #region IDeviceParameterMonitorItem Members

        /// <summary>
        /// Filled only by updateList and exposed through the interface as this same list object, so
        /// its contents change whenever a rebuild runs.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();
        bool IDeviceParameterMonitorItem.IgnorePausedFlag { get { return false; } }
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList { get { return _deviceParameterMonitorList; } }

        #endregion
    }
}
