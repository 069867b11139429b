/*
 * Sends the store-parameters command to a device as one change step. It writes a fixed integer to
 * the given parameter through the parameter's device shell and blocks the calling thread until the
 * success callback fires or 5 seconds pass. Success or failure is judged from the parameter's last
 * download transmission, not from the wait, and the step's log message and message log are set to
 * match. On success the device model's configuration change monitor is marked as revisioned, and
 * the step waits one more second before returning true.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    #region Class SdoStoreParametersStep

    public class SdoStoreParametersStep : ChangeStep
    {
        #region [ Constructors ]

        public SdoStoreParametersStep(IntegerDeviceParameter deviceParameter)
        {
            DeviceParameter = deviceParameter;
        }

        #endregion

        #region [ Public Properties ]

        #endregion

        #region [ Protected Properties ]

        #endregion

        #region [ Private Properties ]

        /// <summary>
        /// This constant is the only value the step ever writes, because the constructor takes no
        /// value.
        /// </summary>
        private int NewValue { get; } = 0x65766173; // 0x65766173 = "save"

        private IntegerDeviceParameter DeviceParameter { get; }

        #endregion

        #region [ Public Methods ]

        public override bool Execute()
        {
            // This is the starting message; it is replaced below by a done or failed variant once
            // the outcome is known.
            ExecutionLogMessage =
                new LocalizedString(
                    () => Resources.SdoStoreParametersStep_Description,
                    DeviceParameter?.CanOpenAddress?.ToString());

            // The event is signalled only from the write's successCompleteAction callback, so
            // without that callback the wait below runs to its full timeout.
            var transmissionComplete = new AutoResetEvent(false);
            DeviceParameter.SetWriteLock(NewValue);
            DeviceParameter.DeviceShell.Write(
                DeviceParameter,
                DeviceParameter.ToByteArray(NewValue),
                writeShadowParameter: true,
                handlePreConditions: true,
                readInfluencedDeviceParameter: true,
                readAfterFailedWrite: false,
                addCommunicationLogEntry: true,
                successCompleteAction:
                delegate
                {
                    // The callback may run after Execute has already disposed the event, for
                    // example after a timeout, and Set on a disposed event throws, so the
                    // exception is swallowed.
                    try
                    {
                        transmissionComplete.Set();
                    }
                    catch
                    {
                    }
                });
            // The return value is ignored: whether the event was signalled or the 5000 ms ran out,
            // the outcome is read from LastDownloadTransmission next.
            transmissionComplete.WaitOne(5000);
            // The step fails when the transmission is null, incomplete or carries an abort code,
            // because a null transmission also makes the != true test true.
            if (DeviceParameter.LastDownloadTransmission?.IsComplete != true ||
                DeviceParameter.LastDownloadTransmission?.AbortCode != null)
            {
                ExecutionLogMessage =
                    new LocalizedString(
                        () => Resources.SdoStoreParametersStep_Description + " " +
                              Resources.ChangeStep_FailedMessage + " (" +
                              DeviceParameter.LastDownloadTransmission?.AbortCode?.ToString() + ")",
                        DeviceParameter?.CanOpenAddress?.ToString());
                MessageLog = DeviceParameter.LastDownloadTransmission?.MessageLog;
                transmissionComplete.Dispose();

                return false;
            }

            // This is reached only after a confirmed store, so only a successful store marks the
            // configuration as revisioned.
            DeviceParameter.DeviceShell.DeviceModel?.ConfigurationChangeMonitor?.MarkAsRevisionedState();
            ExecutionLogMessage =
                new LocalizedString(
                    () => Resources.SdoStoreParametersStep_Description + " " + Resources.ChangeStep_DoneMessage,
                    DeviceParameter?.CanOpenAddress?.ToString());
            MessageLog = DeviceParameter.LastDownloadTransmission?.MessageLog;
            Thread.Sleep(1000); // wait for change to take effect in device
            transmissionComplete.Dispose();

            return true;
        }

        #endregion

        #region [ Protected Methods ]

        #endregion

        #region [ Private Methods ]

        #endregion
    }

    #endregion
}
