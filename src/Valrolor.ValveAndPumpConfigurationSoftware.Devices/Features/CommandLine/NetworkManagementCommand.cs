/*
 * Sends one CANopen NMT node-control command through the device shell and reports progress as
 * CommandResult entries. Virtual connections succeed at once without sending anything. When
 * PauseCommunication is set, parameter monitoring is paused and this command is registered as a
 * device-detector pause requester before sending. The first callback undoes both on a background
 * thread, restoring the earlier pause state. The remaining callbacks handle success, failure and
 * the communication log in the same way as the bootloader command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class NetworkManagementCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        private IDataCollection<CommandResult> _results;

        public NetworkManagementCommand(IDeviceShell deviceShell, bool pauseCommunication, NetworkManagementCommandSpecifier commandSpecifier, string originalCommand = null, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.PauseCommunication = pauseCommunication;
            this.CommandSpecifier = commandSpecifier;
            this.OriginalCommand = originalCommand;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }
        
        /// <summary>
        /// Chooses whether monitoring and device detection are paused around the transmission.
        /// </summary>
        private bool PauseCommunication { get; }
        
        public CommunicationLogEntity CommunicationLogEntity { get; private set; } = null;

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        public IDataCollection<CommandResult> Results => _results ?? (_results = CollectionFactory.Create<CommandResult>());
                
        public NetworkManagementCommandResponse CommandResponse { get; private set; } = null;
                
        private NetworkManagementCommandSpecifier CommandSpecifier { get; }
        
        private IDeviceShell DeviceShell { get; }
                
        public void Execute(System.Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            this.Results.Clear();
            this.Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => this.ToString()), this.IsRemoteControlCommand));
            this.CommandResponse = new NetworkManagementCommandResponse();
            // On a virtual connection nothing is sent and CommandResponse.Status is left unset.
            if (this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual)
            {
                LocalizedString message = new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.NetworkManagementCommand_NotConnectedDoneMessage);
                this.Results.Add(new VirtualSuccessMessageCommandResult(message));
                successAction?.Invoke(new[] { message.ToString() });
                completeAction?.Invoke();
                return;
            }
            this.Results.Add(new ExecutingMessageCommandResult());
            // The earlier pause state is captured so the undo step restores exactly that value
            // instead of forcing monitoring back on.
            bool isPaused = DeviceParameterMonitor.Current.IsPausedTemporarily;
            if (this.PauseCommunication)
            {
                // Pausing blocks the calling thread for 500 ms after the pause is set and before
                // the transmission is requested.
                DeviceParameterMonitor.Current.IsPausedTemporarily = true;
                this.DeviceShell?.FieldBusInterface?.DeviceDetector?.AddPauseRequester(this);
                System.Threading.Thread.Sleep(500);
            }                                
            this.DeviceShell?.SendNetworkManagementNodeControlTransmission(this.CommandSpecifier, true,
                () => 
                {
                    // The undo runs on a new thread that waits 2000 ms, so the thread running this
                    // callback is not blocked. Without PauseCommunication nothing was paused, so
                    // nothing is undone.
                    if (this.PauseCommunication) 
                    {
                        var t = new System.Threading.Thread(() => 
                        {
                            System.Threading.Thread.Sleep(2000);
                            this.DeviceShell?.FieldBusInterface?.DeviceDetector?.RemovePauseRequester(this);
                            DeviceParameterMonitor.Current.IsPausedTemporarily = isPaused; 
                        });
                        t.Start();
                    }
                },
                () => 
                {  
                    LocalizedString message = new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.NetworkManagementCommand_DoneMessage);
                    this.Results.Add(this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline ? new OfflineSuccessMessageCommandResult(message) : new SuccessMessageCommandResult(message));
                    this.OnPropertyChanged("Results");
                    successAction?.Invoke(new[] { message.ToString() }); 
                },
                () =>
                {   
                    this.CommandResponse.Status = NetworkManagementResultStatus.Failed;
                    // The failure message includes the command's own text from ToString.
                    LocalizedString message = new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.NetworkManagementCommand_UnableToExecuteErrorMessage, this.ToString());
                    this.Results.Add(new ErrorMessageCommandResult(message));
                    this.OnPropertyChanged("Results");
                    failAction?.Invoke(new[] { message.ToString() }); 
                },
                x => 
                {   
                    #pragma warning disable 612, 618
                    this.Results.Remove(this.Results.OfType<ExecutingMessageCommandResult>().LastOrDefault());
                    #pragma warning restore 612, 618
                    this.Results.Add(new CommunicationLogEntityCommandResult(x)); 
                    this.OnPropertyChanged("Results"); 
                    this.CommunicationLogEntity = x;
                });
            // For Stop, the current field bus device is removed from the interface once the send
            // call returns, without checking its outcome.
            if (this.CommandSpecifier == NetworkManagementCommandSpecifier.Stop)
            {
                if (this.DeviceShell?.CurrentFieldBusDevice != null)
                {
                    this.DeviceShell?.FieldBusInterface?.Remove(this.DeviceShell.CurrentFieldBusDevice);
                }
            }
            // completeAction is called once on both paths, here after the send call returns.
            completeAction?.Invoke();
        }

        public override string ToString() => this.ToString(null);

        /// <summary>
        /// The original text wins when present. Otherwise the five known specifiers map to fixed
        /// "nmt ..." strings, and any other specifier gives "nmt" followed directly, with no space,
        /// by its lowercased member name.
        /// </summary>
        public string ToString(IFormatProvider formatProvider)
        {
            if (this.OriginalCommand != null)
            {
                return this.OriginalCommand;
            }
            switch (this.CommandSpecifier)
            {
                case NetworkManagementCommandSpecifier.Start: return "nmt start";
                case NetworkManagementCommandSpecifier.Stop: return "nmt stop";
                case NetworkManagementCommandSpecifier.EnterPreOperational: return "nmt preop";
                case NetworkManagementCommandSpecifier.ResetNode: return "nmt resetapp";
                case NetworkManagementCommandSpecifier.ResetCommunication: return "nmt resetcom";
                default: return "nmt" + this.CommandSpecifier.ToString("g").ToLowerInvariant(); 
            }
        }
    }
}
