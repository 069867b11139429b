/*
 * Changes a device's CANopen bit rate through an LSS configure-bit-timing request, as a ChangeStep
 * whose Execute returns success or failure. Execute builds the transmission with the new bit rate,
 * registers a callback that signals an AutoResetEvent, queues the transmission on the device's
 * CanOpenInterface and blocks the calling thread for up to one second. It then sets
 * ExecutionLogMessage and MessageLog from the transmission's completion flag and error code. The
 * device and bit rate are fixed at construction, and Execute needs the device's field bus
 * interface to be a CanOpenInterface.
 */
using System;
using System.Threading;
using Valrolor.Common;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    public class LssConfigureBitTimingParametersStep : ChangeStep
    {
        #region Constructors

        public LssConfigureBitTimingParametersStep(
            IDeviceShell device,
            CanOpenBitRate newCanOpenBitRate)
        {
            Device = device;
            NewCanOpenBitRate = newCanOpenBitRate;
        }

        #endregion

        #region Public Methods

        public override bool Execute()
        {

            // Set before anything is sent, so the step's message is already in place if a later
            // call throws.
            ExecutionLogMessage = new LocalizedString(() => { return Resources.LssConfigureBitTimingParametersStep_Description; });

            AutoResetEvent resetEvent = new AutoResetEvent(false);
            // The bit rate goes out as the byte value of the CanOpenBitRate enum member, between
            // the master and slave layer setting COB-IDs read from the interface's configuration.
            LayerSettingConfigureBitTimingParametersTransmission _LayerSettingConfigureBitTimingParametersTransmission =
                new LayerSettingConfigureBitTimingParametersTransmission(
                    0x00,
                    (byte)NewCanOpenBitRate,
                    CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                    CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                    x =>
                    {
                        // If the callback runs after Execute has disposed the event, Set throws
                        // ObjectDisposedException, and the empty catch keeps it from reaching
                        // whoever invokes the callback.
                        try
                        {
                            resetEvent.Set();
                        }
                        catch { }
                    })
                {
                    TimeOutPeriod = TimeSpan.FromMilliseconds(1000)
                }; ;

            //do action
            CanOpenInterface.Add(_LayerSettingConfigureBitTimingParametersTransmission);

            //wait for the request to be completed
            resetEvent.WaitOne(1000);
            // The result of the wait is not used, so success depends on IsComplete and then on
            // ErrorCode. Any nonzero code makes the step fail, and the log message gets the
            // bit-rate-not-supported suffix.
            if (_LayerSettingConfigureBitTimingParametersTransmission.IsComplete)
            {
                //Transmission completed
                if (_LayerSettingConfigureBitTimingParametersTransmission.ErrorCode != 0)
                {
                    //Error
                    ExecutionLogMessage = new LocalizedString(() => { return Resources.LssConfigureBitTimingParametersStep_Description + " " + Resources.LssConfigureBitTimingParametersStep_BitRateNotSupportedSuffix; });
                    MessageLog = _LayerSettingConfigureBitTimingParametersTransmission.MessageLog;

                    resetEvent.Dispose();

                    return false;
                }
                else
                {
                    //OK
                    ExecutionLogMessage = new LocalizedString(() => { return Resources.LssConfigureBitTimingParametersStep_Description + " " + Resources.ChangeStep_DoneMessage; });
                    MessageLog = _LayerSettingConfigureBitTimingParametersTransmission.MessageLog;

                    // Holds the step for 100 ms after a successful exchange before it returns
                    // true.
                    Thread.Sleep(100);

                    resetEvent.Dispose();

                    return true;
                }
            }
            else
            {
                //Transmission failed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssConfigureBitTimingParametersStep_Description + " " + Resources.ChangeStep_FailedMessage; });
                MessageLog = _LayerSettingConfigureBitTimingParametersTransmission.MessageLog;

                resetEvent.Dispose();

                return false;
            }
        }

        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        private CanOpenBitRate NewCanOpenBitRate { get; }

        /// <summary>
        /// The as cast gives null when the field bus interface is not a CanOpenInterface, and
        /// Execute then throws NullReferenceException at the first CobIdConfiguration read.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
