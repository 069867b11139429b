/*
 * Models one numbered transducer interface of a hydraulic device model. It finds its device
 * parameters by name, keeps Input pointing at the input named by the reference parameter, and
 * picks the Configuration that matches the type parameter. The constructor routes changes from the
 * model's input collection and from the reference and type parameters into UpdateInput.
 * UpdateInput assigns Input, and the Input setter always calls UpdateConfiguration. ChangeInput
 * works the other way: it chooses a type for a new input and writes the type and reference values
 * to the device. Registered consumers drive IsInUse, and only the value parameter is offered for
 * monitoring.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public class TransducerInterface : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        #region Fields

        /// <summary>
        /// Lazily cached by the property getters below; a null field means the parameter was not
        /// found yet, so a missing parameter is searched for again on every read.
        /// </summary>
        private IntegerDeviceParameter _inputReferenceParameter;
        private IntegerDeviceParameter _typeParameter;
        private NumericDeviceParameter _signParameter;
        private NumericDeviceParameter _valueParameter;
        private Input _input;
        private ITransducerConfiguration _configuration;

        /// <summary>
        /// Objects registered through AddTransducerInterfaceConsumer; the count drives IsInUse, and
        /// null and duplicate entries are never stored.
        /// </summary>
        private readonly List<object> _transducerInterfaceConsumers = new List<object>();

        /// <summary>
        /// Holds at most the ValueParameter, added once in the constructor;
        /// TransducerInterfacesList copies these entries into its own monitor list.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #endregion Fields

        #region Constructors

        public TransducerInterface(int number, IHydraulicDeviceModel deviceModel)
        {
            Number = number;
            // The resource key is built from Number, e.g. interface 2 looks up
            // "TransducerInterface2Name".
            LocalizedName = new LocalizedString(() => Properties.Resources.ResourceManager.GetString("TransducerInterface" + Number.ToString() + "Name"));
            LocalizedDescription = new LocalizedString(() => Properties.Resources.ResourceManager.GetString("TransducerInterface" + Number.ToString() + "Description"));

            DeviceModel = deviceModel;

            // When the model has no Inputs yet, a one-shot handler waits for its "Inputs" property
            // change, subscribes to the new item collection, and then removes itself.
            if (deviceModel.Inputs == null)
            {
                // Declared before it is assigned so the lambda can refer to itself when it
                // unsubscribes.
                PropertyChangedEventHandler deviceModelPropertyChangedEventHandler = null;
                deviceModelPropertyChangedEventHandler = (sender, args) =>
                {
                    if (args.PropertyName == "Inputs")
                    {
                        var notifyCollectionChanged = DeviceModel.Inputs?.Items as INotifyCollectionChanged;
                        if (notifyCollectionChanged != null)
                        {
                            notifyCollectionChanged.CollectionChanged += (s, a) => { UpdateInput(); };

                            // The handler is removed only once a notifying collection was found;
                            // until then it keeps waiting for later "Inputs" changes.
                            DeviceModel.PropertyChanged -= deviceModelPropertyChangedEventHandler;

                            // Initial sync, because the reference parameter may already name one
                            // of the inputs that have just become available.
                            UpdateInput();
                        }
                    }
                };

                DeviceModel.PropertyChanged += deviceModelPropertyChangedEventHandler;
            }
            else
            {
                // No UpdateInput call here; the reference and type parameter blocks below do the
                // initial sync.
                var notifyCollectionChanged = DeviceModel.Inputs?.Items as INotifyCollectionChanged;
                if (notifyCollectionChanged != null)
                {
                    notifyCollectionChanged.CollectionChanged += (sender, args) => { UpdateInput(); };
                }
            }

            // All configurations are built before the first UpdateInput call, because the Input
            // setter calls UpdateConfiguration, which only selects among these prebuilt objects.
            PressureTransducerConfiguration = new PressureTransducerConfiguration(this);
            GeneralTransducerConfiguration = new GeneralTransducerConfiguration(this);
            // Without an offset parameter the general configuration is dropped, so a
            // GeneralTransducer type then gives a null Configuration.
            if (GeneralTransducerConfiguration.OffsetParameter == null)
            {
                GeneralTransducerConfiguration = null;
            }
            // Position and 32-bit configurations exist only for axis control valve models; for
            // other models these properties stay null.
            if (DeviceModel is IAxisControlValveDeviceModel)
            {
                IncrementalPositionTransducerConfiguration = new IncrementalPositionTransducerConfiguration(this);
                SsiBinaryPositionTransducerConfiguration = new SsiBinaryPositionTransducerConfiguration(this);
                GrayCodePositionTransducerConfiguration = new GrayCodePositionTransducerConfiguration(this);
                AnalogPositionTransducerConfiguration = new AnalogPositionTransducerConfiguration(this);
                AnalogDirect32TransducerConfiguration = new AnalogDirect32TransducerConfiguration(this);
            }
            AnalogDirect16TransducerConfiguration = new AnalogDirect16TransducerConfiguration(this);

            if (InputReferenceParameter != null)
            {
                // Any change of the reference value re-resolves which input this interface points
                // at.
                InputReferenceParameter.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Value") UpdateInput();
                };

                UpdateInput();
            }

            if (TypeParameter != null)
            {
                // A type change also goes through UpdateInput: the Off type clears Input, and
                // otherwise the setter re-runs UpdateConfiguration even when the input itself is
                // unchanged.
                TypeParameter.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Value") UpdateInput();
                };

                UpdateInput();
            }

            if (ValueParameter != null)
            {
                // Only the value parameter is put forward for monitoring.
                _deviceParameterMonitorList.Add(ValueParameter);
            }
        }

        #endregion Constructors

        #region Properties

        public int Number { get; private set; }

        public string UniqueId
        {
            // Uses the same prefix as the resource keys, e.g. interface 3 gives
            // "TransducerInterface3".
            get { return "TransducerInterface" + Number.ToString(); }
        }

        public bool IsInputErrorActive
        {
            get
            {
                // True only for an AnalogInput that reports an error; a null input or any other
                // input type gives false. Input_PropertyChanged keeps bindings current.
                AnalogInput input = Input as AnalogInput;
                return input != null && input.IsErrorActive;
            }
        }

        public bool IsInUse
        {
            get
            {
                return _transducerInterfaceConsumers.Count > 0;
            }
        }

        public LocalizedString LocalizedName { get; private set; }

        public LocalizedString LocalizedDescription { get; private set; }

        public IntegerDeviceParameter InputReferenceParameter
        {
            get
            {
                // Tries the "vlvtrdpar_" name plus Number first, then the "drvtrdpar_" name; the
                // three getters below follow the same fallback pattern.
                if (_inputReferenceParameter == null)
                {
                    _inputReferenceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdpar_" + Number.ToString()) as IntegerDeviceParameter;
                }

                if (_inputReferenceParameter == null)
                {
                    _inputReferenceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdpar_" + Number.ToString()) as IntegerDeviceParameter;
                }

                return _inputReferenceParameter;
            }
        }

        public IntegerDeviceParameter TypeParameter
        {
            get
            {
                if (_typeParameter == null)
                {
                    _typeParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdtyp_" + Number.ToString()) as IntegerDeviceParameter;
                }

                if (_typeParameter == null)
                {
                    _typeParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdtyp_" + Number.ToString()) as IntegerDeviceParameter;
                }

                return _typeParameter;
            }
        }

        public NumericDeviceParameter SignParameter
        {
            get
            {
                if (_signParameter == null)
                {
                    _signParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdsgn_" + Number.ToString()) as NumericDeviceParameter;
                }

                if (_signParameter == null)
                {
                    _signParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdsgn_" + Number.ToString()) as NumericDeviceParameter;
                }

                return _signParameter;
            }
        }

        public NumericDeviceParameter ValueParameter
        {
            get
            {
                if (_valueParameter == null)
                {
                    // The index in the name is zero-based, so interface 1 looks up "trditfval[0]"
                    // and then "drvtrditfval[0]".
                    _valueParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("trditfval[" + (Number - 1).ToString() + "]") as NumericDeviceParameter;
                }

                if (_valueParameter == null)
                {
                    _valueParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrditfval[" + (Number - 1).ToString() + "]") as NumericDeviceParameter;
                }

                return _valueParameter;
            }
        }

        public Input Input
        {
            get { return _input; }
            private set
            {
                // The old input is unhooked (consumer registration and PropertyChanged) before the
                // new one is hooked, so a replaced input keeps no subscription to this interface
                // or consumer entry for it.
                if (value != _input)
                {
                    if (_input != null)
                    {
                        _input.RemoveInputConsumer(this);
                        _input.PropertyChanged -= Input_PropertyChanged;
                    }

                    _input = value;

                    if (_input != null)
                    {
                        _input.PropertyChanged += Input_PropertyChanged;
                        _input.AddInputConsumer(this);
                    }

                    OnPropertyChanged<TransducerInterface>(x => Input);
                    OnPropertyChanged<TransducerInterface>(x => IsInputErrorActive);
                }

                // Outside the change check, so every assignment, even of the same input,
                // re-selects the configuration from the current type value.
                UpdateConfiguration();
            }
        }

        public ITransducerConfiguration Configuration
        {
            get { return _configuration; }
            private set
            {
                if (value != _configuration)
                {
                    _configuration = value;
                    OnPropertyChanged<TransducerInterface>(x => Configuration);
                }
            }
        }

        public PressureTransducerConfiguration PressureTransducerConfiguration { get; private set; }

        public GeneralTransducerConfiguration GeneralTransducerConfiguration { get; private set; }

        public IncrementalPositionTransducerConfiguration IncrementalPositionTransducerConfiguration { get; private set; }

        public SsiBinaryPositionTransducerConfiguration SsiBinaryPositionTransducerConfiguration { get; private set; }

        public GrayCodePositionTransducerConfiguration GrayCodePositionTransducerConfiguration { get; private set; }

        public AnalogPositionTransducerConfiguration AnalogPositionTransducerConfiguration { get; private set; }

        public AnalogDirect32TransducerConfiguration AnalogDirect32TransducerConfiguration { get; private set; }

        public AnalogDirect16TransducerConfiguration AnalogDirect16TransducerConfiguration { get; private set; }

        public IHydraulicDeviceModel DeviceModel { get; private set; }

        public TransducerStructure TransducerStructure
        {
            get
            {
                // Prefers the valve structure and falls back to the drive structure; null when the
                // model has neither.
                TransducerStructure transducerStructure = DeviceModel.ValveTransducerStructure;
                if (transducerStructure == null)
                {
                    transducerStructure = DeviceModel.DriveTransducerStructure;
                }

                return transducerStructure;
            }
        }

        public IntegerDataBlockDeviceParameter TransducerStructureDataBlockDeviceParameter
        {
            get
            {
                IntegerDataBlockDeviceParameter transducerStructureDataBlockDeviceParameter = null;
                // Takes the first IntegerDataBlockDeviceParameter child of the valve structure's
                // parameter. The drive structure is used only when the valve structure or its
                // StructureParameter is null. The result is null if neither exists or no such
                // child is present.
                if (DeviceModel.ValveTransducerStructure != null && DeviceModel.ValveTransducerStructure.StructureParameter != null)
                {
                    transducerStructureDataBlockDeviceParameter = DeviceModel.ValveTransducerStructure.StructureParameter.ChildDeviceParameterList.OfType<IntegerDataBlockDeviceParameter>().FirstOrDefault();
                }
                else if (DeviceModel.DriveTransducerStructure != null && DeviceModel.DriveTransducerStructure.StructureParameter != null)
                {
                    transducerStructureDataBlockDeviceParameter = DeviceModel.DriveTransducerStructure.StructureParameter.ChildDeviceParameterList.OfType<IntegerDataBlockDeviceParameter>().FirstOrDefault();
                }

                return transducerStructureDataBlockDeviceParameter;
            }
        }

        #endregion Properties

        #region Methods

        public void ChangeInput(Input newInput)
        {
            // Without a reference parameter nothing is written.
            if (InputReferenceParameter == null) return;

            int newType = 0;
            int newInputNumber = 0;
            // A null input, or one without a value parameter, skips type selection, so type 0 and
            // reference 0 are written.
            if (newInput != null && newInput.ValueDeviceParameter != null)
            {
                // Keeps the current type when it fits the new input. The SSI, Gray code and
                // incremental position types fit only a DigitalInput. Every other type fits only a
                // non-digital input whose current value is a member of TransducerInterfaceType.
                if (TypeParameter.Value != 0)
                {
                    newType = (int)TypeParameter.Value;
                    if (TypeParameter.Value == (int)TransducerInterfaceType.SsiBinaryPositionTransducer || TypeParameter.Value == (int)TransducerInterfaceType.GrayCodePositionTransducer || TypeParameter.Value == (int)TransducerInterfaceType.IncrementalPositionTransducer)
                    {
                        if (!(newInput is DigitalInput))
                        {
                            newType = 0;
                        }
                    }
                    else
                    {
                        if (newInput is DigitalInput)
                        {
                            newType = 0;
                        }
                        try
                        {
                            // Checks the raw type value against every member value of the enum; an
                            // undefined value forces a new default choice.
                            if (!Enum.GetValues(typeof(TransducerInterfaceType)).Cast<int>().Contains((int)TypeParameter.Value))
                            {
                                newType = 0;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // A default is chosen in steps, and later steps override earlier ones. For
                // example, an InternalPressureTransducer whose value parameter is 32-bit on an
                // axis model passes the AnalogDirect32 step but ends up as PressureTransducer.
                if (newType == 0)
                {
                    // AnalogDirect16 is used unless its enum value lies below the type parameter's
                    // minimum, in which case GeneralTransducer is used instead.
                    if ((int)TransducerInterfaceType.AnalogDirect16Transducer >= TypeParameter.DecimalMinValue)
                    {
                        newType = (int)TransducerInterfaceType.AnalogDirect16Transducer;
                    }
                    else
                    {
                        newType = (int)TransducerInterfaceType.GeneralTransducer;
                    }
                    if (DeviceModel is IAxisControlValveDeviceModel && newInput.ValueDeviceParameter is IntegerDeviceParameter)
                    {
                        if ((newInput.ValueDeviceParameter as IntegerDeviceParameter).DataType == IntegerDataType.Integer32 ||
                            (newInput.ValueDeviceParameter as IntegerDeviceParameter).DataType == IntegerDataType.Unsigned32)
                        {
                            newType = (int)TransducerInterfaceType.AnalogDirect32Transducer;
                        }
                    }
                    if (newInput is InternalPressureTransducer)
                    {
                        newType = (int)TransducerInterfaceType.PressureTransducer;
                    }
                    else if (newInput is DigitalInput && DeviceModel is IAxisControlValveDeviceModel)
                    {
                        newType = (int)TransducerInterfaceType.SsiBinaryPositionTransducer;
                    }
                }
                // Encodes the input's value parameter as a reference number; UpdateInput reverses
                // this with CalcReferencedParameter.
                newInputNumber = DeviceParameter.CalcReferenceValue(newInput.ValueDeviceParameter);
            }
            // The type is written before the reference, and each parameter's write lock is set to
            // its new value just before its write.
            TypeParameter.SetWriteLock(newType);
            TypeParameter.DeviceShell.Write(TypeParameter, TypeParameter.ToByteArray(newType), true, true, true, true, true, null, null, null, null, false, true);
            InputReferenceParameter.SetWriteLock(newInputNumber);
            InputReferenceParameter.DeviceShell.Write(InputReferenceParameter, InputReferenceParameter.ToByteArray(newInputNumber), true, true, true, true, true, null, null, null, null, false, true);
        }

        internal void AddTransducerInterfaceConsumer(object transducerInterfaceConsumer)
        {
            // A null consumer is ignored, and a duplicate is not counted twice.
            if (transducerInterfaceConsumer != null)
            {
                if (!_transducerInterfaceConsumers.Contains(transducerInterfaceConsumer))
                {
                    _transducerInterfaceConsumers.Add(transducerInterfaceConsumer);
                    // IsInUse changes only on the step from zero to one consumer, so notification
                    // is raised only then.
                    if (_transducerInterfaceConsumers.Count == 1)
                    {
                        OnPropertyChanged<TransducerInterface>(x => x.IsInUse);
                    }
                }
            }
        }

        internal void RemoveTransducerInterfaceConsumer(object transducerInterfaceConsumer)
        {
            // Removing an unregistered consumer does nothing; IsInUse is notified only when the
            // last consumer leaves.
            if (_transducerInterfaceConsumers.Contains(transducerInterfaceConsumer))
            {
                _transducerInterfaceConsumers.Remove(transducerInterfaceConsumer);
                if (_transducerInterfaceConsumers.Count == 0)
                {
                    OnPropertyChanged<TransducerInterface>(x => x.IsInUse);
                }
            }
        }

        private void UpdateInput()
        {
            // The Off type clears Input whatever the reference says; without a type parameter this
            // check is skipped.
            if (TypeParameter != null && TypeParameter.Value == (long)TransducerInterfaceType.TransducerInterfaceOff)
            {
                Input = null;
            }
            else if (DeviceModel.Inputs != null && InputReferenceParameter != null)
            {
                // Turns the stored reference number back into the device parameter it names.
                DeviceParameter valueDeviceParameter = DeviceParameter.CalcReferencedParameter(InputReferenceParameter.Value, DeviceModel.DeviceShell);
                if (valueDeviceParameter != null)
                {
                    Input input = null;
                    // Linear search by parameter identity; the first input whose value parameter
                    // matches wins, and no match sets Input to null.
                    foreach (Input item in DeviceModel.Inputs.GetItems())
                    {
                        if (item.ValueDeviceParameter == valueDeviceParameter)
                        {
                            input = item;
                            break;
                        }
                    }
                    Input = input;
                }
                else
                {
                    Input = null;
                }
            }
        }

        public void UpdateConfiguration()
        {
            // Maps the type value to its prebuilt configuration; any other value, such as Off,
            // gives null. A matched type can also give null when its configuration was not created
            // for this model.
            if (TypeParameter.Value == (long)TransducerInterfaceType.PressureTransducer)
            {
                Configuration = PressureTransducerConfiguration;
            }
            else if (TypeParameter.Value == (long)TransducerInterfaceType.GeneralTransducer)
            {
                Configuration = GeneralTransducerConfiguration;
            }
            else if (TypeParameter.Value == (long)TransducerInterfaceType.IncrementalPositionTransducer)
            {
                Configuration = IncrementalPositionTransducerConfiguration;
            }
            else if (TypeParameter.Value == (long)TransducerInterfaceType.SsiBinaryPositionTransducer)
            {
                Configuration = SsiBinaryPositionTransducerConfiguration;
            }
            else if (TypeParameter.Value == (long)TransducerInterfaceType.GrayCodePositionTransducer)
            {
                Configuration = GrayCodePositionTransducerConfiguration;
            }
            else if (TypeParameter.Value == (long)TransducerInterfaceType.AnalogPositionTransducer)
            {
                Configuration = AnalogPositionTransducerConfiguration;
            }
            else if (TypeParameter.Value == (long)TransducerInterfaceType.AnalogDirect32Transducer)
            {
                Configuration = AnalogDirect32TransducerConfiguration;
            }
            else if (TypeParameter.Value == (long)TransducerInterfaceType.AnalogDirect16Transducer)
            {
                Configuration = AnalogDirect16TransducerConfiguration;
            }
            else
            {
                Configuration = null;
            }
        }

        #endregion Methods

        #region Event Handlers

        private void Input_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only error-state changes are forwarded, because IsInputErrorActive depends on
            // nothing else of the input.
            if (args.PropertyName == "IsErrorActive")
            {
                OnPropertyChanged<TransducerInterface>(x => IsInputErrorActive);
            }
        }

        #endregion Event Handlers

        #region IDeviceParameterMonitorItem members

        bool IDeviceParameterMonitorItem.IgnorePausedFlag { get { return false; } }

        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList { get { return _deviceParameterMonitorList; } }

        #endregion IDeviceParameterMonitorItem members
    }
}
