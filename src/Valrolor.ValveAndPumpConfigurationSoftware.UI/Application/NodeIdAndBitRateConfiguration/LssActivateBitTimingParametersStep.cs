/*
 * Sends one layer setting activate bit timing request over the device's CANopen interface and
 * blocks the calling thread until the transmission's callback fires or one second passes. The
 * transmission's IsComplete flag decides success, not the result of the wait. Its message log is
 * copied to the step in both outcomes.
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
    /// <summary>
    /// Sends a layer setting activate bit timing request (switch delay 0), so the devices in
    /// configuration state take the configured bit rate. The request has no reply; it is complete
    /// once it has been sent.
    /// </summary>
    public class LssActivateBitTimingParametersStep : ChangeStep
    {
        #region Constructors

        public LssActivateBitTimingParametersStep(
            IDeviceShell device)
        {
            Device = device;
        }

        #endregion

        #region Public Methods

        public override bool Execute()
        {
            ExecutionLogMessage = new LocalizedString(() => { return Resources.LssActivateBitTimingParametersStep_Description; });

            // Starts unsignaled, and the transmission callback sets it to release the wait below.
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            // This throws a NullReferenceException when the device's interface is not a
            // CanOpenInterface, because CobIdConfiguration is read from null.
            LayerSettingActivateBitTimingParametersTransmission _layerSettingActivateBitTimingParametersTransmission =
                new LayerSettingActivateBitTimingParametersTransmission(
                    0,
                    CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                    x =>
                    {
                        // Catching here keeps a late callback from throwing out of the
                        // transmission, for example an ObjectDisposedException after the event was
                        // disposed on timeout.
                        try
                        {
                            resetEvent.Set();
                        }
                        catch { }
                    })
                {
                    // Matches the one-second wait below, so the transmission and the step give up
                    // at the same time.
                    TimeOutPeriod = TimeSpan.FromMilliseconds(1000)
                };

            //do action
            CanOpenInterface.Add(_layerSettingActivateBitTimingParametersTransmission);

            //wait for the request to be sent
            resetEvent.WaitOne(1000);
            // A timed-out wait also reaches this check, because WaitOne's result is ignored.
            if (_layerSettingActivateBitTimingParametersTransmission.IsComplete)
            {
                //Transmission completed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssActivateBitTimingParametersStep_Description + " " + Resources.ChangeStep_DoneMessage; });
                MessageLog = _layerSettingActivateBitTimingParametersTransmission.MessageLog;

                // Pauses 100 ms, on success only, before the next step of the sequence runs.
                Thread.Sleep(100);

                resetEvent.Dispose();

                return true;
            }
            else
            {
                //Transmission failed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssActivateBitTimingParametersStep_Description + " " + Resources.ChangeStep_FailedMessage; });
                MessageLog = _layerSettingActivateBitTimingParametersTransmission.MessageLog;

                resetEvent.Dispose();

                return false;
            }
        }

        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        /// <summary>
        /// Null when the interface is not CANopen.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
