/*
 * Assigns a new CANopen node id through an LSS configure-node-id request and reports the outcome
 * as a ChangeStep. Execute queues the transmission on the device's CanOpenInterface and waits up
 * to one second on an AutoResetEvent that the completion callback sets. It then fills
 * ExecutionLogMessage and MessageLog according to whether the transmission completed. Unlike the
 * bit-rate step, a completed transmission counts as success without any error-code check.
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
    public class LssConfigureNodeIdStep : ChangeStep
    {
        #region Constructors

        public LssConfigureNodeIdStep(
            IDeviceShell device,
            byte newNodeId)
        {
            Device = device;
            NewNodeId = newNodeId;
        }

        #endregion

        #region Public Methods

        public override bool Execute()
        {
            ExecutionLogMessage = new LocalizedString(() => { return Resources.LssConfigureNodeIdStep_Description; });

            AutoResetEvent resetEvent = new AutoResetEvent(false);
            // NewNodeId is passed unchanged, and no range check is made here, so any byte value
            // reaches the transmission.
            LayerSettingConfigureNodeIdTransmission _layerSettingConfigureNodeIdTransmission =
                new LayerSettingConfigureNodeIdTransmission(
                    NewNodeId,
                    CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                    CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                    x =>
                    {
                        // Swallows the ObjectDisposedException that Set raises if the callback
                        // fires after Execute has disposed the event, which can happen once the
                        // one-second wait has ended.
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
            CanOpenInterface.Add(_layerSettingConfigureNodeIdTransmission);

            //wait for the request to be completed
            resetEvent.WaitOne(1000);
            // Completion alone decides the result. The wait's return value is ignored, so a
            // timed-out wait still succeeds if IsComplete became true in the meantime.
            if (_layerSettingConfigureNodeIdTransmission.IsComplete)
            {
                //Transmission completed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssConfigureNodeIdStep_Description + " " + Resources.ChangeStep_DoneMessage; });
                MessageLog = _layerSettingConfigureNodeIdTransmission.MessageLog;

                // Delays the success return by 100 ms.
                Thread.Sleep(100);

                resetEvent.Dispose();

                return true;
            }
            else
            {
                //Transmission failed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssConfigureNodeIdStep_Description + " " + Resources.ChangeStep_FailedMessage; });
                MessageLog = _layerSettingConfigureNodeIdTransmission.MessageLog;

                resetEvent.Dispose();

                return false;
            }
        }

        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        private byte NewNodeId { get; }

        /// <summary>
        /// The as cast yields null for a field bus interface that is not a CanOpenInterface, which
        /// makes Execute throw NullReferenceException.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
