/*
 * Waits, as a change step, until the device's CANopen interface reports the expected new bit rate.
 * It polls every 100 ms for at most 150 polls, about 15 seconds. If the rate still differs after
 * that, the step fails with a message saying a power cycle is required; otherwise it reports done.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    public class WaitForChangedBitRateStep : ChangeStep
    {
        #region [ Constructors ]

        public WaitForChangedBitRateStep(IDeviceShell device, CanOpenBitRate newBitRate)
        {
            Device = device;
            NewBitRate = newBitRate;
        }

        #endregion

        #region [ Public Properties ]

        #endregion

        #region [ Protected Properties ]

        #endregion

        #region [ Private Properties ]

        private IDeviceShell Device { get; }
        private CanOpenBitRate NewBitRate { get; }

        #endregion

        #region [ Public Methods ]

        public override bool Execute()
        {
            ExecutionLogMessage =
                new LocalizedString(() => Resources.WaitForChangedBitRateStep_Description);
            var count = 0;
            // The count is incremented only while the rate still differs. A fieldbus interface
            // that is not a CanOpenInterface yields null, which never equals NewBitRate, so the
            // loop then runs all 150 polls.
            while ((Device.FieldBusInterface as CanOpenInterface)?.BitRate != NewBitRate && ++count <= 150)
            {
                Thread.Sleep(100);
            }

            // The rate is tested again rather than the counter, since it may have changed during
            // the last sleep.
            if ((Device.FieldBusInterface as CanOpenInterface)?.BitRate != NewBitRate)
            {
                ExecutionLogMessage =
                    new LocalizedString(() => Resources.WaitForChangedBitRateStep_PowerCycleRequiredMessage);

                return false;
            }

            ExecutionLogMessage =
                new LocalizedString(
                    () => Resources.WaitForChangedBitRateStep_Description + " " + Resources.ChangeStep_DoneMessage);

            return true;
        }

        #endregion
    }
}
