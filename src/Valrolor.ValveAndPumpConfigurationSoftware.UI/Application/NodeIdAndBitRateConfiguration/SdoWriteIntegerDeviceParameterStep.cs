/*
 * Writes one integer value to a device parameter as a change step and reports whether the device
 * accepted it. The write goes through the parameter's device shell, whose success callback
 * releases a wait of at most one second, and the result is then judged from the parameter's last
 * download transmission. A null parameter fails at once and nothing is written. When
 * IgnoreWriteError is set, a failed write is reported as successful with an "ignored" message.
 * Every outcome except the null case sets both the execution log message and the message log.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    public class SdoWriteIntegerDeviceParameterStep : ChangeStep
    {
        #region [ Constructors ]

        public SdoWriteIntegerDeviceParameterStep(IntegerDeviceParameter deviceParameter, int newValue)
        {
            DeviceParameter = deviceParameter;
            NewValue = newValue;
        }

        #endregion

        #region [ Public Properties ]

        #endregion

        #region [ Protected Properties ]

        #endregion

        #region [ Private Properties ]

        private IntegerDeviceParameter DeviceParameter { get; }
        private int NewValue { get; }

        #endregion

        #region [ Public Properties ]

        /// <summary>
        /// When true, an incomplete or aborted write makes Execute return true with the ignore
        /// message instead of returning false.
        /// </summary>
        public bool IgnoreWriteError { get; set; }

        #endregion

        #region [ Public Methods ]

        public override bool Execute()
        {
            // The ?? "NULL" fallback keeps the message formattable when no parameter was given,
            // because the null check only comes afterwards.
            ExecutionLogMessage =
                new LocalizedString(
                    () => Resources.SdoWriteIntegerDeviceParameterStep_Description,
                    DeviceParameter?.CanOpenAddress?.ToString() ?? "NULL",
                    NewValue);
            // With no parameter there is nothing to write, so the step fails, shows the address as
            // NULL and leaves MessageLog unset.
            if (DeviceParameter == null)
            {
                ExecutionLogMessage =
                    new LocalizedString(
                        () => Resources.SdoWriteIntegerDeviceParameterStep_Description + " " +
                              Resources.ChangeStep_FailedMessage,
                        DeviceParameter?.CanOpenAddress?.ToString() ?? "NULL",
                        NewValue);

                return false;
            }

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
                    // The callback can fire after Execute has timed out and disposed the event,
                    // and Set would then throw, so the exception is swallowed.
                    try
                    {
                        transmissionComplete.Set();
                    }
                    catch
                    {
                    }
                });
            // The wait result is not checked: after a signal or the 1000 ms timeout alike, control
            // falls through to the transmission check.
            transmissionComplete.WaitOne(1000);

            // For example, a transmission that completed but carries an abort code fails this test
            // just as one that never finished or is null does.
            if (DeviceParameter.LastDownloadTransmission?.IsComplete != true ||
                DeviceParameter.LastDownloadTransmission?.AbortCode != null)
            {
                // The abort code is appended in parentheses to the message; the parentheses are
                // empty when no code exists.
                if (IgnoreWriteError)
                {
                    ExecutionLogMessage =
                        new LocalizedString(
                            () => Resources.SdoWriteIntegerDeviceParameterStep_Description + " " +
                                  Resources.ChangeStep_IgnoreMessage + " (" +
                                  DeviceParameter.LastDownloadTransmission?.AbortCode?.ToString() + ")",
                            DeviceParameter?.CanOpenAddress?.ToString(),
                            NewValue);
                    MessageLog = DeviceParameter.LastDownloadTransmission?.MessageLog;
                    transmissionComplete.Dispose();

                    return true;
                }
                // This is the normal failure path when IgnoreWriteError is false; the abort code
                // is reported the same way as above.
                ExecutionLogMessage =
                    new LocalizedString(
                        () => Resources.SdoWriteIntegerDeviceParameterStep_Description + " " +
                              Resources.ChangeStep_FailedMessage + " (" +
                              DeviceParameter.LastDownloadTransmission?.AbortCode?.ToString() + ")",
                        DeviceParameter?.CanOpenAddress?.ToString(),
                        NewValue);
                MessageLog = DeviceParameter.LastDownloadTransmission?.MessageLog;
                transmissionComplete.Dispose();
                return false;
            }

            // The step reaches this point only when the transmission completed without an abort
            // code.
            ExecutionLogMessage =
                new LocalizedString(
                    () => Resources.SdoWriteIntegerDeviceParameterStep_Description + " " +
                          Resources.ChangeStep_DoneMessage,
                    DeviceParameter?.CanOpenAddress?.ToString(),
                    NewValue);
            MessageLog = DeviceParameter.LastDownloadTransmission?.MessageLog;
            transmissionComplete.Dispose();

            return true;
        }

        #endregion
    }
}
