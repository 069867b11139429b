/*
 * Sends an LSS switch-state-selective request addressed by the device's four identity values and
 * returns whether it completed. Execute reads the vendor id, product code, revision number and
 * serial number from the device parameter list at index 0x1018, subindexes 1 to 4. It casts each
 * value to uint and passes them, with the master and slave layer setting COB-IDs, into the
 * transmission. The completion callback signals an AutoResetEvent, the transmission is queued on
 * the CanOpenInterface, and the step waits up to one second before judging by IsComplete.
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
    public class LssSwitchStateSelectiveStep : ChangeStep
    {

        #region Constructors
        public LssSwitchStateSelectiveStep(
            IDeviceShell device)
        {
            Device = device;
        }
        #endregion

        #region Public Methods

        public override bool Execute()
        {
            ExecutionLogMessage = new LocalizedString(() => { return Resources.LssSwitchStateSelectiveStep_Description; });

            AutoResetEvent resetEvent = new AutoResetEvent(false);

            // Each lookup goes through an as cast, so a result that is null or not an
            // IntegerDeviceParameter leaves the variable null, and the Value read below then
            // throws NullReferenceException.
            IntegerDeviceParameter vendorIdParameter = Device.DeviceParameterList.Find(0x1018, 0x01) as IntegerDeviceParameter;
            IntegerDeviceParameter productCodeParameter = Device.DeviceParameterList.Find(0x1018, 0x02) as IntegerDeviceParameter;
            IntegerDeviceParameter revisionNumberParameter = Device.DeviceParameterList.Find(0x1018, 0x03) as IntegerDeviceParameter;
            IntegerDeviceParameter serialNumberParameter = Device.DeviceParameterList.Find(0x1018, 0x04) as IntegerDeviceParameter;

            // The identity values are passed in vendor id, product code, revision number, serial
            // number order.
            LayerSettingSwitchStateSelectiveTransmission _layerSettingSwitchStateSelectiveTransmission =
                new LayerSettingSwitchStateSelectiveTransmission(
                    (uint)vendorIdParameter.Value,
                    (uint)productCodeParameter.Value,
                    (uint)revisionNumberParameter.Value,
                    (uint)serialNumberParameter.Value,
                    CanOpenInterface.CobIdConfiguration.LayerSettingMasterCobId,
                    CanOpenInterface.CobIdConfiguration.LayerSettingSlaveCobId,
                    x =>
                    {
                        // Set throws ObjectDisposedException if the callback comes after Execute
                        // disposed the event, and the empty catch swallows it.
                        try
                        {
                            resetEvent.Set();
                        }
                        catch { }
                    })
                {
                    TimeOutPeriod = TimeSpan.FromMilliseconds(1000)
                };

            //do action
            CanOpenInterface.Add(_layerSettingSwitchStateSelectiveTransmission);

            //wait for the request to be completed
            resetEvent.WaitOne(1000);
            // The wait's result is not used, and completion alone decides success.
            if (_layerSettingSwitchStateSelectiveTransmission.IsComplete)
            {
                //Transmission completed
                ExecutionLogMessage = new LocalizedString(() => { return (Resources.LssSwitchStateSelectiveStep_Description + " " + Resources.ChangeStep_DoneMessage); });
                MessageLog = _layerSettingSwitchStateSelectiveTransmission.MessageLog;

                // Delays the success return by 100 ms.
                Thread.Sleep(100);

                resetEvent.Dispose();


                return true;
            }
            else
            {
                //Transmission failed
                ExecutionLogMessage = new LocalizedString(() => { return (Resources.LssSwitchStateSelectiveStep_Description + " " + Resources.ChangeStep_FailedMessage); });
                MessageLog = _layerSettingSwitchStateSelectiveTransmission.MessageLog;

                resetEvent.Dispose();

                return false;
            }
        }

        #endregion

        #region Private Properties

        private IDeviceShell Device { get; }

        /// <summary>
        /// Null unless the field bus interface is a CanOpenInterface, and Execute then throws
        /// NullReferenceException.
        /// </summary>
        private CanOpenInterface CanOpenInterface { get => Device.FieldBusInterface as CanOpenInterface; }

        #endregion
    }
}
