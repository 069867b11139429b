/*
 * Binds a set point to whichever input the device's reference parameter currently points at. The
 * constructor subscribes to the input collection and to the reference parameter, and each change
 * runs updateInput. updateInput resolves the referenced parameter with
 * DeviceParameter.CalcReferencedParameter, finds the input whose value parameter is that same
 * object, and moves the consumer registration and the analog error subscription over to it.
 * ChangeInput works the other way: it writes a new reference value to the device and leaves the
 * swap of Input to the Value change that follows.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints
{
    public class LocalSetPoint : SetPoint
    {
        private readonly IDeviceModel _deviceModel;
        private readonly Inputs.Inputs _inputs;

        /// <summary>
        /// Passes null as the input to the base constructor; the real input is resolved by the
        /// updateInput call at the end, after the fields it reads have been set.
        /// </summary>
        public LocalSetPoint(string uniqueId, string typeId, IDeviceModel deviceModel, IntegerDeviceParameter referenceDeviceParameter, Inputs.Inputs inputs,
            System.Resources.ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
            : base(uniqueId, typeId, deviceModel, null, resourceManager, nameResourceKey, descriptionResourceKey)
        {
            _deviceModel = deviceModel;
            ReferenceDeviceParameter = referenceDeviceParameter;
            _inputs = inputs;

            // Observe changes of the set of inputs
            var collectionChanged = inputs?.Items as INotifyCollectionChanged;
            // Only an item collection that implements INotifyCollectionChanged is observed;
            // otherwise input matching happens only here and on reference parameter changes.
            if (collectionChanged != null)
            {
                collectionChanged.CollectionChanged += (s, a) =>
                {
                    // Check which input matches the current value in the local setpoint
                    updateInput();
                };
            }

            // Observe whether the current local setpoint input is changed in the firmware
            if (referenceDeviceParameter != null)
            {
                referenceDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        updateInput();
                    }

                    if (a.PropertyName == "IsWritable")
                    {
                        IsInputChangeable = ReferenceDeviceParameter.IsWritable;
                    }
                };

                // Seeds IsInputChangeable from the current writability, because the handler above
                // only reacts to later changes; without a reference parameter the flag keeps its
                // default of false.
                IsInputChangeable = ReferenceDeviceParameter.IsWritable;
            }

            updateInput();
        }

        /// <summary>
        /// True only when the current input is an AnalogInput that reports an error; no input, or a
        /// non-analog input, gives false.
        /// </summary>
        public bool IsInputErrorActive
        {
            get
            {
                var analogInput = Input as AnalogInput;
                return analogInput != null && analogInput.IsErrorActive;
            }
        }

        public IntegerDeviceParameter ReferenceDeviceParameter { get; private set; }

        /// <summary>
        /// Does nothing for a null input or for an input without a value parameter.
        /// </summary>
        public void ChangeInput(Inputs.Input newInput)
        {
            if (newInput != null && newInput.ValueDeviceParameter != null)
            {
                // Write parameter, Value changed by firmware
                var referenceValue = DeviceParameter.CalcReferenceValue(newInput.ValueDeviceParameter);
                ReferenceDeviceParameter.SetWriteLock(referenceValue);
                _deviceModel.DeviceShell.Write(ReferenceDeviceParameter, ReferenceDeviceParameter.ToByteArray(referenceValue), true, true, true, true, true, null, null, null, null, false, true);
            }
        }

        private void updateInput()
        {
            if (ReferenceDeviceParameter == null)
            {
                return;
            }

            // Releases the old input first, so the set point stays registered only with the input
            // it currently points at; the analog handler is detached too, so a previous input can
            // no longer raise IsInputErrorActive here.
            if (Input != null)
            {
                Input.RemoveInputConsumer(this);
            }

            var analogInput = Input as AnalogInput;
            if (analogInput != null)
            {
                // Analog inputs need to detect errors
                analogInput.PropertyChanged -= analogInput_PropertyChanged;
            }

            var referencedParameter = DeviceParameter.CalcReferencedParameter(ReferenceDeviceParameter.Value, _deviceModel.DeviceShell);

            if (referencedParameter != null)
            {
                // Obtain corresponding input and inform it about the consumption
                foreach (var input in _inputs.GetItems())
                {
                    // Matching compares device parameter objects by reference, so the first input
                    // that holds the very same parameter instance is taken.
                    if (input.ValueDeviceParameter == referencedParameter)
                    {
                        Input = input;
                        analogInput = Input as AnalogInput;
                        if (analogInput != null)
                        {
                            // Analog inputs need to detect errors
                            analogInput.PropertyChanged += analogInput_PropertyChanged;
                        }

                        OnPropertyChanged<LocalSetPoint>(x => x.IsInputErrorActive);

                        if (Input != null)
                        {
                            Input.AddInputConsumer(this);
                        }

                        return;
                    }
                }
            }

            // Reached when the reference cannot be resolved or no input owns the referenced
            // parameter; the set point is left without an input and its error flag reads false.
            Input = null;
            OnPropertyChanged<LocalSetPoint>(x => x.IsInputErrorActive);
        }

        private void analogInput_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsErrorActive")
            {
                // Error status for the current input has been changed: Update flag
                OnPropertyChanged<LocalSetPoint>(x => x.IsInputErrorActive);
            }
        }
    }
}
