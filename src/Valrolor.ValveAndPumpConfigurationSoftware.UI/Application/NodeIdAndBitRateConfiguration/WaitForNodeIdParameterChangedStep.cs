/*
 * Waits, as a change step, until a device parameter read back from the device holds the new node
 * ID. While the device is online, the step starts an SDO upload of the parameter on the first
 * poll, and again whenever the last upload aborted with an SDO protocol timeout. It checks the
 * parameter's Value every 100 ms for at most 150 polls. A null parameter, or a value that never
 * matches, ends the step with a power-cycle-required message.
 */
using System.Threading;
using Valrolor.Common;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    public class WaitForNodeIdParameterChangedStep : ChangeStep
    {
        #region [ Constructors ]

        public WaitForNodeIdParameterChangedStep(IntegerDeviceParameter deviceParameter, int newNodeId)
        {
            DeviceParameter = deviceParameter;
            NewNodeId = newNodeId;
        }

        #endregion

        #region [ Public Properties ]

        #endregion

        #region [ Protected Properties ]

        #endregion

        #region [ Private Properties ]

        private IntegerDeviceParameter DeviceParameter { get; }
        private int NewNodeId { get; }

        #endregion

        #region [ Public Methods ]

        public override bool Execute()
        {
            ExecutionLogMessage =
                new LocalizedString(() => Resources.WaitForParameterValueChangedStep_Description);
            // With no parameter to watch, the step fails at once with the same power-cycle message
            // instead of a separate error.
            if (DeviceParameter == null)
            {
                ExecutionLogMessage =
                    new LocalizedString(() => Resources.WaitForParameterValueChangedStep_PowerCycleRequiredMessage);

                return false;
            }

            var count = 0;
            // This flag stays false until the first read is issued. After that, new reads start
            // only when the last upload timed out, so a pending upload is not restarted on every
            // poll.
            var initiatedUploadAfterSdoRetransmissionTimedOut = false;
            while (DeviceParameter.Value != NewNodeId && ++count <= 150)
            {
                if (DeviceParameter.DeviceShell.DeviceConnectionType == DeviceConnectionType.Online)
                    // SDO upload is automatically triggered for bit rate (no problem), but it must be explicitly triggered for node ID
                {
                    // For example, poll 1 issues a read, and later polls issue none while that
                    // upload has no timeout abort. Once the upload aborts with
                    // SdoProtocolTimedOut, the next online poll reads again.
                    if (initiatedUploadAfterSdoRetransmissionTimedOut == false ||
                        DeviceParameter.LastUploadTransmission?.AbortCode ==
                        ServiceDataObjectAbortCode.SdoProtocolTimedOut)
                    {
                        DeviceParameter.DeviceShell.Read(
                            DeviceParameter,
                            readShadowParameter: true,
                            handlePreConditions: true,
                            addCommunicationLogEntry: true);
                        initiatedUploadAfterSdoRetransmissionTimedOut = true;
                    }
                }

                // The sleep also runs when the device is offline, so the 150-poll limit still
                // bounds the wait to about 15 seconds.
                Thread.Sleep(100);
            }

            // The cached value is tested again, since the last read may have finished during the
            // final sleep.
            if (DeviceParameter.Value != NewNodeId)
            {
                ExecutionLogMessage =
                    new LocalizedString(() => Resources.WaitForParameterValueChangedStep_PowerCycleRequiredMessage);

                return false;
            }

            ExecutionLogMessage =
                new LocalizedString(
                    () => Resources.WaitForParameterValueChangedStep_Description + " " +
                    Resources.ChangeStep_DoneMessage);

            return true;
        }

        #endregion
    }
}
