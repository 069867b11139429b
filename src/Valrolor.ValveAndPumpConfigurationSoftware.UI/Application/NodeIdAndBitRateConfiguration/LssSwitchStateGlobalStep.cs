/*
 * Sends an LSS switch-state-global request that moves devices into either the waiting or the
 * configuration LSS state, chosen at construction with waiting as the default. Execute builds the
 * transmission with only the master layer setting COB-ID and lets its callback signal an
 * AutoResetEvent. It queues the transmission on the device's CanOpenInterface and waits up to one
 * second. Every log message passes the state's localized name as a second LocalizedString
 * argument. On success the step pauses 500 ms rather than the 100 ms used by the other steps here.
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
    public class LssSwitchStateGlobalStep : ChangeStep
    {
        #region Constructors

        public LssSwitchStateGlobalStep(
            IDeviceShell device,
            LayerSettingState newState = LayerSettingState.Waiting)
        {
            Device = device;
            NewState = newState;
        }

        #endregion

        #region Public Methods

        public override bool Execute()
        {
            // The second argument is Resources.LssStateWaiting when NewState is Waiting and
            // Resources.LssStateConfiguration for any other value.
            ExecutionLogMessage = new LocalizedString(() => { return Resources.LssSwitchStateGlobalStep_Description; }, NewState == LayerSettingState.Waiting ? Resources.LssStateWaiting : Resources.LssStateConfiguration);

            AutoResetEvent resetEvent = new AutoResetEvent(false);

            Device.DeviceParameterList.Find(0x1018, 0x01);
            Device.DeviceParameterList.Find(0x1018, 0x02);
            Device.DeviceParameterList.Find(0x1018, 0x03);
            Device.DeviceParameterList.Find(0x1018, 0x04);

            // No slave COB-ID is passed, so unlike the other LSS steps this transmission is given
            // only the master COB-ID.
            LayerSettingSwitchStateGlobalTransmission _layerSettingSwitchStateGlobalTransmission =
                new LayerSettingSwitchStateGlobalTransmission(
                    NewState,
                    CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                    x =>
                    {
                        // Absorbs the ObjectDisposedException that Set throws if the callback
                        // fires after Execute has already disposed the event.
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
            CanOpenInterface.Add(_layerSettingSwitchStateGlobalTransmission);

            //wait for the request to be completed
            resetEvent.WaitOne(1000);
            // The wait's return value is ignored, and IsComplete alone picks the success or
            // failure message.
            if (_layerSettingSwitchStateGlobalTransmission.IsComplete)
            {
                //Transmission completed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssSwitchStateGlobalStep_Description + " " + Resources.ChangeStep_DoneMessage; }, NewState == LayerSettingState.Waiting ? Resources.LssStateWaiting : Resources.LssStateConfiguration);
                MessageLog = _layerSettingSwitchStateGlobalTransmission.MessageLog;

                // Holds the step for 500 ms after completion before returning true.
                Thread.Sleep(500);

                resetEvent.Dispose();


                return true;
            }
            else
            {
                //Transmission failed
                ExecutionLogMessage = new LocalizedString(() => { return Resources.LssSwitchStateGlobalStep_Description + " " + Resources.ChangeStep_FailedMessage; }, NewState == LayerSettingState.Waiting ? Resources.LssStateWaiting : Resources.LssStateConfiguration);
                MessageLog = _layerSettingSwitchStateGlobalTransmission.MessageLog;

                resetEvent.Dispose();

                return false;
            }
        }

        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        private LayerSettingState NewState { get; }

        /// <summary>
        /// The as cast gives null for a non-CanOpen field bus interface, and Execute then throws
        /// NullReferenceException.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
