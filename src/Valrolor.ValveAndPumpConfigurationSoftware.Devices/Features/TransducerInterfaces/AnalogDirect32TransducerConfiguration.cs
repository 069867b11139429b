/*
 * Presents the analog-direct transducer setup of one transducer interface through
 * ITransducerConfiguration, with the same position resolution and position offset parameter names
 * as the 16-bit variant. The parameters are found by name in the device's parameter list on first
 * read and then kept. There is no SSI bit size parameter, and the description comes from a
 * resource key.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public class AnalogDirect32TransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
    {
        /// <summary>
        /// Stays null, and is searched for again on each read, until "drvtrdres_&lt;number&gt;"
        /// exists and is a NumericDeviceParameter.
        /// </summary>
        private NumericDeviceParameter _positionResolutionParameter;
        private NumericDeviceParameter _positionOffsetParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogDirect32TransducerConfiguration"/> class.
        /// </summary>
        /// <param name="transducerInterface">The transducer interface.</param>
        public AnalogDirect32TransducerConfiguration(TransducerInterface transducerInterface)
        {
            // The description is fetched by key through the ResourceManager when the delegate
            // runs. If the key is unknown, GetString returns null instead of failing to compile.
            LocalizedDescription = new LocalizedString(() =>
                Properties.Resources.ResourceManager.GetString("AnalogDirect32TransducerConfiguration_Description"));
            TransducerInterface = transducerInterface;
        }

        public NumericDeviceParameter PositionResolutionParameter
        {
            get
            {
                if (_positionResolutionParameter == null)
                    _positionResolutionParameter =
                        TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
                            "drvtrdres_" + TransducerInterface.Number) as NumericDeviceParameter;
                return _positionResolutionParameter;
            }
        }

        public NumericDeviceParameter PositionOffsetParameter
        {
            get
            {
                // For interface 3 this searches for "drvtrdofs_3". A null result is not kept, so
                // later reads retry the search.
                if (_positionOffsetParameter == null)
                    _positionOffsetParameter =
                        TransducerInterface.DeviceModel.DeviceShell.DeviceParameterList.Find(
                            "drvtrdofs_" + TransducerInterface.Number) as NumericDeviceParameter;
                return _positionOffsetParameter;
            }
        }

        /// <summary>
        /// Gets the ssi encoder bit size device parameter.
        /// </summary>
        /// <value>The SSI encoder bit size device parameter.</value>
        public IntegerDeviceParameter SsiEncoderBitSizeDeviceParameter => null;

        public LocalizedString LocalizedDescription { get; private set; }

        public TransducerInterface TransducerInterface { get; private set; }
    }
}
