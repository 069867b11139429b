/*
 * Sends an NMT reset-communication command for the device's node address on the NMT broadcast
 * COB-ID and reports whether it completed. Execute first removes the device's current field bus
 * device from the interface. It then queues the transmission with a callback that signals an
 * AutoResetEvent and waits up to five seconds, five times longer than the LSS steps. IsComplete
 * then chooses the log message and the result, and a success is followed by a 100 ms pause.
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

    public class NmtResetCommunicationStep : ChangeStep
    {

        #region Constructors
        public NmtResetCommunicationStep(
            IDeviceShell device)
        {
            Device = device;            
        }
        #endregion

        #region Public Methods

        public override bool Execute()
        {
            ExecutionLogMessage = new LocalizedString(() => { return Resources.NmtResetCommunicationStep_Description; });

            //node id is still "0x00", we may not be able to get a valid response
            //therefore remove device from CAN interface
            Device.FieldBusInterface.Remove(Device.CurrentFieldBusDevice);

            AutoResetEvent resetEvent = new AutoResetEvent(false);
            // Device.Address.Value is explicitly converted to a byte as the command's target node.
            // The command is sent on the broadcast NMT COB-ID rather than a node-specific one.
            NetworkManagementNodeControlTransmission _networkManagementNodeControlTransmission =
                new NetworkManagementNodeControlTransmission(
                    NetworkManagementCommandSpecifier.ResetCommunication,
                    (byte)Device.Address.Value,
                    CanOpenInterface.CobIdConfiguration.NetworkManagementBroadcastCobId,
                    x =>
                    {
                        // Swallows the ObjectDisposedException that Set throws when the callback
                        // fires after Execute has disposed the event.
                        try
                        {
                            resetEvent.Set();
                        }
                        catch { }
                    })
                {
                    // Both this timeout and the wait below are 5000 ms.
                    TimeOutPeriod = TimeSpan.FromMilliseconds(5000)
                };

            //do action
            CanOpenInterface.Add(_networkManagementNodeControlTransmission);

            //wait for the request to be completed
            resetEvent.WaitOne(5000);
            // The wait's return value is ignored, and only IsComplete decides success.
            if (_networkManagementNodeControlTransmission.IsComplete)
            {
                //Transmission completed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.NmtResetCommunicationStep_Description + " " + Resources.ChangeStep_DoneMessage; });
                MessageLog = _networkManagementNodeControlTransmission.MessageLog;

                Thread.Sleep(100);

                resetEvent.Dispose();

                return true;
            }
            else
            {
                //Transmission failed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.NmtResetCommunicationStep_Description + " " + Resources.ChangeStep_FailedMessage; });
                MessageLog = _networkManagementNodeControlTransmission.MessageLog;

                resetEvent.Dispose();

                return false;
            }
        }
        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        /// <summary>
        /// Null when the field bus interface is not a CanOpenInterface. Execute then throws
        /// NullReferenceException after the device has already been removed.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
