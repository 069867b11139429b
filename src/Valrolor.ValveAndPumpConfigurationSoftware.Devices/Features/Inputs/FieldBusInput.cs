using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    /// <summary>
    /// FieldBus input of the device.
    /// </summary>
    public class FieldBusInput : Input
    {
        #region Member Fields

        private FieldBusInputType _inputType;
        #endregion

        #region Construction

        /// <summary>
        /// Constructs an instance of <see cref="FieldBusInput"/> with its
        /// device component.
        /// </summary>
        /// <param name="inputType"><see cref="FieldBusInputType"/>.</param>
        /// <param name="valueDeviceParameter"><see cref="ValueDeviceParameter"/>.</param>
        public FieldBusInput(FieldBusInputType inputType, NumericDeviceParameter valueDeviceParameter)
        {
            // The value parameter is assigned directly. Unlike InputType, it raises no change
            // notification during construction.
            InputType = inputType;
            ValueDeviceParameter = valueDeviceParameter;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the input type.
        /// </summary>
        public FieldBusInputType InputType
        {
            get { return _inputType; }
            set
            {
                // Notification is raised only when the value really changes.
                if (value != _inputType)
                {
                    _inputType = value;
                    OnPropertyChanged((FieldBusInput x) => x.InputType);
                }
            }
        }
        #endregion
    }
}
