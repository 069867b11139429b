/*
 * Presents the analog-direct transducer setup of one transducer interface through
 * ITransducerConfiguration. It offers a localized description and the interface's position
 * resolution and position offset parameters. Each parameter is found by name in the device's
 * parameter list on first read and then kept, and no SSI bit size parameter is offered.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public class AnalogDirect16TransducerConfiguration : NotifyPropertyChangedItem, ITransducerConfiguration
    {
        /// <summary>
        /// Holds the "drvtrdres_" lookup once it succeeds. While the device has no such parameter,
        /// or it is not numeric, this stays null and every read searches again.
        /// </summary>
        private NumericDeviceParameter _positionResolutionParameter;
        private NumericDeviceParameter _positionOffsetParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogDirect16TransducerConfiguration"/> class.
        /// </summary>
        /// <param name="transducerInterface">The transducer interface.</param>
        public AnalogDirect16TransducerConfiguration(TransducerInterface transducerInterface)
        {
            // The resource is read inside a delegate rather than at construction, so the text is
            // not fixed here.
            LocalizedDescription = new LocalizedString(() =>
                Properties.Resources.AnalogDirect16TransducerConfiguration_Description);
            TransducerInterface = transducerInterface;
        }

        public NumericDeviceParameter PositionResolutionParameter
        {
            get
            {
                // The name is the prefix plus the interface number, so interface 2 gives
                // "drvtrdres_2". A missing or non-numeric match is null, and null is not kept.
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
                // Same lookup pattern as the resolution parameter, using the "drvtrdofs_" prefix.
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
