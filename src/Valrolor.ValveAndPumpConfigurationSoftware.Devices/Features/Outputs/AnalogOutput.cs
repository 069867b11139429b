/*
 * Models one analog output of a hydraulic device whose shown parameter is found through an integer
 * reference parameter on the device. The constructor stores the parameters, builds the localized
 * texts from resource keys through delegates, and subscribes to Value changes of the type and
 * reference parameters. A reference change resolves MappedDeviceParameter through
 * DeviceParameter.CalcReferencedParameter and then asks the device model's external outputs to
 * rebuild their list. ChangeMappedDeviceParameter works the other way: it encodes a parameter as a
 * reference value and writes it to the device, and the resolved property follows from the change
 * notification.
 */
using System.Resources;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    /// <summary>
    /// An analog output whose shown parameter is the one its reference parameter points to, not the
    /// raw value.
    /// </summary>
    public class AnalogOutput : Output
    {
        private AnalogOutputType _outputType;
        private DeviceParameter _mappedDeviceParameter;

        public AnalogOutput(
            IHydraulicDeviceModel deviceModel,
            NumericDeviceParameter valueDeviceParameter,
            NumericDeviceParameter typeDeviceParameter,
            IntegerDeviceParameter referenceDeviceParameter,
            ResourceManager resourceManager,
            string nameResourceKey,
            string descriptionResourceKey
            )
        {
            DeviceModel = deviceModel;
            ValueDeviceParameter = valueDeviceParameter;
            TypeDeviceParameter = typeDeviceParameter;
            
            LocalizedName = new LocalizedString(() => resourceManager.GetString(nameResourceKey));
            LocalizedDescription = new LocalizedString(() => resourceManager.GetString(descriptionResourceKey));
            // The type text is the description's text, read through LocalizedDescription whenever
            // the delegate runs.
            LocalizedType = new LocalizedString(() => LocalizedDescription.ToString());

            // With no type parameter there is no subscription, and OutputType keeps the enum's
            // default value.
            if (TypeDeviceParameter != null)
            {
                TypeDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        updateOutputType();
                    };
                };
                // Runs once at construction, since the handler fires only on later changes.
                updateOutputType();
            }

            ReferenceDeviceParameter = referenceDeviceParameter;
            if (ReferenceDeviceParameter != null)
            {
                ReferenceDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                    {
                        // Only changes after construction refresh the external outputs list; the
                        // first resolution below passes false and skips that refresh.
                        updateMappedDeviceParameter(/*updateExternalOutputs:*/true);
                    }
                };
            }
            // This runs even when no reference parameter was given; updateMappedDeviceParameter
            // then does nothing, so MappedDeviceParameter and DisplayDeviceParameter stay null.
            updateMappedDeviceParameter(/*updateExternalOutputs:*/false);
        }

        public AnalogOutputType OutputType
        {
            get => _outputType;
            private set
            {
                // Comparing first means a Value event that resolves to the same type raises no
                // notification.
                if (value != _outputType)
                {
                    _outputType = value;
                    OnPropertyChanged<AnalogOutput>(x => x.OutputType);
                }
            }
        }

        public NumericDeviceParameter TypeDeviceParameter { get; private set; }

        /// <summary>
        /// Raises a change for DisplayDeviceParameter as well, since that property returns this
        /// value.
        /// </summary>
        public DeviceParameter MappedDeviceParameter
        {
            get => _mappedDeviceParameter;
            private set
            {
                if (value != _mappedDeviceParameter)
                {
                    _mappedDeviceParameter = value;
                    OnPropertyChanged<AnalogOutput>(x => x.MappedDeviceParameter);
                    OnPropertyChanged<AnalogOutput>(x => x.DisplayDeviceParameter);
                }
            }
        }

        /// <summary>
        /// Code that compares outputs by DisplayDeviceParameter, such as the duplicate checks in
        /// AdditionalOutputs, sees the mapped parameter here and not ValueDeviceParameter.
        /// </summary>
        public override DeviceParameter DisplayDeviceParameter => MappedDeviceParameter;

        public IntegerDeviceParameter ReferenceDeviceParameter { get; private set; }           

        public LocalizedString LocalizedName { get; private set; }

        public LocalizedString LocalizedDescription { get; private set; }

        public LocalizedString LocalizedType { get; private set; }

        public IHydraulicDeviceModel DeviceModel { get; }

        /// <summary>
        /// Writes the encoded reference to the device; MappedDeviceParameter updates when the
        /// reference's Value changes. Does nothing without a reference parameter.
        /// </summary>
        public void ChangeMappedDeviceParameter(DeviceParameter mappedDeviceParameter)
        {
            if (ReferenceDeviceParameter != null)
            {
                int referenceValue = DeviceParameter.CalcReferenceValue(mappedDeviceParameter);
                // As in the other reference writers, the write lock takes the new value before the
                // bytes are sent.
                ReferenceDeviceParameter.SetWriteLock(referenceValue);
                DeviceModel.DeviceShell.Write(ReferenceDeviceParameter, ReferenceDeviceParameter.ToByteArray(referenceValue));
            }
        }

        private void updateOutputType()
        {
            // Every type value currently maps to Unspecified.
            OutputType = AnalogOutputType.Unspecified;
        }

        private void updateMappedDeviceParameter(bool updateExternalOutputs)
        {
            if (ReferenceDeviceParameter != null)
            {
                MappedDeviceParameter = DeviceParameter.CalcReferencedParameter(ReferenceDeviceParameter.Value, DeviceModel.DeviceShell);
                // Both conditions must hold, so the refresh is skipped when the device model has
                // no external outputs and during construction, where the flag is false.
                if ((DeviceModel.ExternalOutputs != null) && updateExternalOutputs)
                {
                    DeviceModel.ExternalOutputs.UpdateList();
                }
            }
        }
    }
}
