/*
 * Sends an LSS store-configuration request to the device and returns whether it completed. Execute
 * builds the transmission with the interface's master and slave layer setting COB-IDs and uses its
 * callback to signal an AutoResetEvent. It queues the transmission on the CanOpenInterface, waits
 * up to one second, and maps IsComplete to the log message, MessageLog and the boolean result.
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

    public class LssStoreConfigurationStep : ChangeStep
    {
        #region Constructors

        public LssStoreConfigurationStep(
            IDeviceShell device)
        {
            Device = device;
        }

        #endregion

        #region Public Methods

        public override bool Execute()
        {
            ExecutionLogMessage = new LocalizedString(() => { return Resources.LssStoreConfigurationStep_Description; });

            // Created and disposed by Execute on both of its return paths.
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            LayerSettingStoreConfigurationTransmission _layerSettingStoreConfigurationTransmission =
                new LayerSettingStoreConfigurationTransmission(
                    CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                    CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                    x =>
                    {
                        // Set throws ObjectDisposedException if the callback arrives after Execute
                        // has disposed the event, and the empty catch absorbs it.
                        try
                        {
                            resetEvent.Set();
                        }
                        catch { }
                    })
                {
                    // The transmission's own timeout equals the one-second wait below.
                    TimeOutPeriod = TimeSpan.FromMilliseconds(1000)
                };

            //do action
            CanOpenInterface.Add(_layerSettingStoreConfigurationTransmission);

            //wait for the request to be completed
            resetEvent.WaitOne(1000);
            // Any completed transmission counts as success, and no error code is examined here.
            if (_layerSettingStoreConfigurationTransmission.IsComplete)
            {
                //Transmission completed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssStoreConfigurationStep_Description + " " + Resources.ChangeStep_DoneMessage; });
                MessageLog = _layerSettingStoreConfigurationTransmission.MessageLog;

                // Keeps the step busy for another 100 ms before true is returned.
                Thread.Sleep(100);

                resetEvent.Dispose();


                return true;
            }
            else
            {
                //Transmission failed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssStoreConfigurationStep_Description + " " + Resources.ChangeStep_FailedMessage; });
                MessageLog = _layerSettingStoreConfigurationTransmission.MessageLog;

                resetEvent.Dispose();

                return false;
            }
        }

        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        /// <summary>
        /// Null when the field bus interface is not a CanOpenInterface, in which case Execute
        /// throws NullReferenceException.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
