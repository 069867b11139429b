/*
 * Runs one bootloader command by writing the specifier's integer value into the device's "botcmd"
 * integer parameter, and reports its progress as a list of CommandResult entries. Execute checks,
 * in order, that the parameter exists and is writable. A virtual connection is then handled by
 * setting the value locally. Stop is refused unless the hydraulic state machine is in one of four
 * allowed states. Otherwise the value is sent through the shell's waiting write. The success,
 * failure and communication-log callbacks add entries to Results and raise change notifications;
 * the log callback also replaces the "executing" placeholder with the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class BootLoaderCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        /// <summary>
        /// Backing field for Results, created on first access.
        /// </summary>
        private IDataCollection<CommandResult> _results;

        /// <summary>
        /// When originalCommand is given, ToString shows it instead of the lowercased specifier
        /// name. isRemoteControlCommand is only passed on to the echoed execution entry.
        /// </summary>
        public BootLoaderCommand(IDeviceShell deviceShell, BootLoaderCommandSpecifier commandSpecifier, string originalCommand = null, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.CommandSpecifier = commandSpecifier;
            this.OriginalCommand = originalCommand;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }
        
        /// <summary>
        /// Set only by the write's communication-log callback, so it stays null on every early-exit
        /// path and until that callback runs.
        /// </summary>
        public CommunicationLogEntity CommunicationLogEntity { get; private set; } = null;

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        /// <summary>
        /// Created lazily through CollectionFactory, so it exists even before Execute runs. Execute
        /// clears it on every run, so it holds only the entries of the latest run.
        /// </summary>
        public IDataCollection<CommandResult> Results => _results ?? (_results = CollectionFactory.Create<CommandResult>());
                
        /// <summary>
        /// Replaced at each Execute. Status is set only on the no-write-access, not-deactivatable
        /// and failed paths; the success paths leave it at its default.
        /// </summary>
        public BootLoaderCommandResponse CommandResponse { get; private set; } = null;
                
        private BootLoaderCommandSpecifier CommandSpecifier { get; }
        
        private IDeviceShell DeviceShell { get; }
                
        public void Execute(System.Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            // Clearing first keeps a previous run's entries out. The echo entry wraps ToString in
            // a lambda, so its text is produced when the entry is rendered.
            this.Results.Clear();
            this.Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => this.ToString()), this.IsRemoteControlCommand));
            this.CommandResponse = new BootLoaderCommandResponse();
            // The "as" cast gives null when the shell is null, the parameter is missing, or it is
            // not an IntegerDeviceParameter. The guard below treats all of these the same as a
            // read-only parameter.
            var deviceParameter = this.DeviceShell?.DeviceParameterList.Find("botcmd") as IntegerDeviceParameter;
            if (deviceParameter?.IsWritable != true)
            {
                this.CommandResponse.Status = BootLoaderResultStatus.NoWriteAccess;
                LocalizedString message = new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_NotWritableErrorMessage);
                this.Results.Add(new ErrorMessageCommandResult(message));
                failAction?.Invoke(new[] { message.ToString() });
                completeAction?.Invoke();
                return;
            }
            // On a virtual connection the value is only assigned to the local parameter object,
            // nothing is transmitted, and a virtual-success entry is added; CommandResponse.Status
            // is left unset.
            if (deviceParameter?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual)
            {
                deviceParameter.Value = (int)this.CommandSpecifier;
                LocalizedString message = new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_NotConnectedDoneMessage);
                this.Results.Add(new VirtualSuccessMessageCommandResult(message));
                successAction?.Invoke(new[] { message.ToString() });
                completeAction?.Invoke();
                return;
            }
            // Stop is allowed only while the state machine is NotReady, Init, Fault or FaultHold.
            // If the model is not an IHydraulicDeviceModel or has no state machine, the chain
            // yields null. Null differs from all four states, so Stop is then refused as
            // NotDeactivatable. Other specifiers skip this check.
            if (this.CommandSpecifier == BootLoaderCommandSpecifier.Stop && (deviceParameter?.DeviceShell?.DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != Features.StateMachine.StateMachineState.NotReady
                && (deviceParameter?.DeviceShell?.DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != Features.StateMachine.StateMachineState.Init
                && (deviceParameter?.DeviceShell?.DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != Features.StateMachine.StateMachineState.Fault
                && (deviceParameter?.DeviceShell?.DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != Features.StateMachine.StateMachineState.FaultHold)
            {
                this.CommandResponse.Status = BootLoaderResultStatus.NotDeactivatable;
                LocalizedString message = new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_StopNotExecutableErrorMessage);
                this.Results.Add(new ErrorMessageCommandResult(message));
                failAction?.Invoke(new[] { message.ToString() });
                completeAction?.Invoke();
                return;
            }
            // Placeholder entry for the pending write; the log callback removes the most recent
            // one.
            this.Results.Add(new ExecutingMessageCommandResult());
            // The same integer, the specifier's enum value, goes to SetWriteLock and to
            // ToByteArray for the write, so both refer to one value.
            deviceParameter?.SetWriteLock((int)this.CommandSpecifier);
            // After the flags come three callbacks in order: success, failure, and communication
            // log. Success adds an offline-success entry when the connection type is Offline, and
            // a normal success entry otherwise.
            this.DeviceShell?.WriteWaiting(deviceParameter, deviceParameter?.ToByteArray((int)this.CommandSpecifier), true, true, true, true, true, null,
                x => 
                {   
                    LocalizedString message = new LocalizedString(() => getDoneMessage());
                    this.Results.Add(deviceParameter?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline ? new OfflineSuccessMessageCommandResult(message) : new SuccessMessageCommandResult(message));
                    this.OnPropertyChanged("Results");
                    successAction?.Invoke(new[] { message.ToString() }); 
                },
                x =>
                {   
                    this.CommandResponse.Status = BootLoaderResultStatus.Failed;
                    // If the last download transmission or its abort code is null, the literal
                    // "NULL" is stored. The same fallback is used in the error message, together
                    // with the parameter's internal name.
                    this.CommandResponse.AbortCodeAsString = x.LastDownloadTransmission?.AbortCode?.ToString() ?? "NULL";
                    LocalizedString message = new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_UnableToExecuteErrorMessage, x?.InternalName ?? "NULL", x.LastDownloadTransmission?.AbortCode?.ToString() ?? "NULL");
                    this.Results.Add(new ErrorMessageCommandResult(message));
                    this.OnPropertyChanged("Results");
                    failAction?.Invoke(new[] { message.ToString() }); 
                },
                x => 
                {   
                    #pragma warning disable 612, 618
                    // LastOrDefault picks the most recent placeholder, or null when none is left.
                    this.Results.Remove(this.Results.OfType<ExecutingMessageCommandResult>().LastOrDefault());
                    #pragma warning restore 612, 618
                    this.Results.Add(new CommunicationLogEntityCommandResult(x)); 
                    this.OnPropertyChanged("Results"); 
                    this.CommunicationLogEntity = x;
                });
            // For Stop, the current field bus device is removed from the field bus interface once
            // WriteWaiting returns; the code does not check the write's outcome first.
            if (this.CommandSpecifier == BootLoaderCommandSpecifier.Stop)
            {
                if (this.DeviceShell?.CurrentFieldBusDevice != null)
                {
                    this.DeviceShell?.FieldBusInterface?.Remove(this.DeviceShell.CurrentFieldBusDevice);
                }
            }
            // completeAction is called once on every path; here it follows WriteWaiting's return,
            // whatever its callbacks have done by then.
            completeAction?.Invoke();
        }
        
        public override string ToString() => this.ToString(null);

        /// <summary>
        /// Example: with no original text and specifier Clrd the result is "clrd", because format
        /// "g" yields the member name.
        /// </summary>
        public string ToString(IFormatProvider formatProvider) =>
            this.OriginalCommand ?? this.CommandSpecifier.ToString("g").ToLowerInvariant();
        
        /// <summary>
        /// Maps each of the nine specifiers to its own done-message resource; any other value falls
        /// back to the generic done message. It is called from a LocalizedString lambda, so the
        /// text is looked up each time the message is rendered.
        /// </summary>
        private string getDoneMessage()
        {
            switch (this.CommandSpecifier)
            {
                case Features.CommandLine.BootLoaderCommandSpecifier.Init: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_InitDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Copy: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_CopyDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Save: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_SaveDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Stop: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_StopDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Load: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_LoadDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Clrd: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_ClrdDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Clre: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_ClreDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Ccus: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_CcusDoneMessage;
                case Features.CommandLine.BootLoaderCommandSpecifier.Rcus: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_RcusDoneMessage;
             
                default: return Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties.Resources.BootLoaderCommand_DoneMessage;
            }
        }
    }
}
