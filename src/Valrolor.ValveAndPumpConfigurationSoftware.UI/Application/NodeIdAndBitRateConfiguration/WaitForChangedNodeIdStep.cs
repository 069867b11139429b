/*
 * Waits, as a change step, for the device to be found under its new node ID. It first asks the
 * fieldbus device detector to look for a device at that ID. It then polls the device's address
 * every 100 ms for at most 150 polls, about 15 seconds, and fails with a power-cycle-required
 * message if the address never matches.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    public class WaitForChangedNodeIdStep : ChangeStep
    {
        #region [ Constructors ]

        public WaitForChangedNodeIdStep(IDeviceShell device, int newNodeId)
        {
            Device = device;
            NewNodeId = newNodeId;
        }

        #endregion

        #region [ Public Properties ]

        #endregion

        #region [ Protected Properties ]

        #endregion

        #region [ Private Properties ]

        private IDeviceShell Device { get; }
        private int NewNodeId { get; }

        #endregion

        #region [ Public Methods ]

        public override bool Execute()
        {
            ExecutionLogMessage =
                new LocalizedString(() => Resources.WaitForChangedNodeIdStep_Description);
            // The ID is cast to byte, so larger values wrap; for example, 256 becomes 0. The
            // detector then searches for that address.
            Device.FieldBusInterface.DeviceDetector.ExecuteManualDeviceDetection((byte)NewNodeId, null);
            var count = 0;
            while (Device.Address != NewNodeId && ++count <= 150)
            {
                Thread.Sleep(100);
            }

            // The address is tested again rather than the counter, because the device may have
            // appeared during the last sleep.
            if (Device.Address != NewNodeId)
            {
                ExecutionLogMessage =
                    new LocalizedString(() => Resources.WaitForChangedNodeIdStep_PowerCycleRequiredMessage);

                return false;
            }

            ExecutionLogMessage =
                new LocalizedString(
                    () => Resources.WaitForChangedNodeIdStep_Description + " " + Resources.ChangeStep_DoneMessage);

            return true;
        }

        #endregion
    }
}
