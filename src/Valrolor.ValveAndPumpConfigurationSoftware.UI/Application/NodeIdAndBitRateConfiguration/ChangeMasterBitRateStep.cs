using Valrolor.Common;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    /// <summary>
    /// Switches the master (the device's CANopen interface, e.g. the USB-to-CAN adapter) to the new
    /// bit rate, so the device is found again at that rate. Success means the interface reports the
    /// new bit rate.
    /// </summary>
    public class ChangeMasterBitRateStep : ChangeStep
    {
        #region Constructors

        public ChangeMasterBitRateStep(
            IDeviceShell device,
            CanOpenBitRate newBitRate)
        {
            Device = device;
            NewBitRate = newBitRate;
        }

        #endregion

        #region Public Methods

        public override bool Execute()
        {
            ExecutionLogMessage = new LocalizedString(() => { return Resources.ChangeMasterBitRateStep_Description; });

            CanOpenInterface.BitRate = NewBitRate;

            if (CanOpenInterface.BitRate != NewBitRate)
            {
                ExecutionLogMessage = new LocalizedString(() => { return Resources.ChangeMasterBitRateStep_Description + " " + Resources.ChangeStep_FailedMessage; });

                return false;
            }

            ExecutionLogMessage = new LocalizedString(() => { return Resources.ChangeMasterBitRateStep_Description + " " + Resources.ChangeStep_DoneMessage; });

            return true;
        }

        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        private CanOpenBitRate NewBitRate { get; }

        /// <summary>
        /// Null unless the device uses a CanOpenInterface. Execute then throws on first use.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
