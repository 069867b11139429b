/*
 * Adds a device parameter to the custom parameter list of a hydraulic device model and reports the
 * outcome both as result entries and through callbacks. Execute first clears the results and
 * echoes the command text. If no custom list or parameter is available, it records an error and
 * calls the fail callback, then the complete callback. Otherwise it adds the parameter, records a
 * success entry whose type follows the connection type, and calls the success callback, then the
 * complete callback.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Collections.Generic;

    using Valrolor.Common;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;

    /// <summary>
    /// Adds one parameter to the custom parameter list of a hydraulic device model for continuous
    /// monitoring.
    /// </summary>
    public class ContinuousCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        /// <summary>
        /// Backing field for Results, left null until the property is first read.
        /// </summary>
        private IDataCollection<CommandResult> _results;

        /// <summary>
        /// When originalCommand is null, ToString falls back to text built from the parameter name.
        /// </summary>
        public ContinuousCommand(IDeviceShell deviceShell, DeviceParameter deviceParameter, string originalCommand = null, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.DeviceParameter = deviceParameter;
            this.OriginalCommand = originalCommand;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        /// <summary>
        /// The collection is built by CollectionFactory on first access, and every later read
        /// returns that same instance.
        /// </summary>
        public IDataCollection<CommandResult> Results => this._results ?? (this._results = CollectionFactory.Create<CommandResult>());

        private DeviceParameter DeviceParameter { get; }

        private IDeviceShell DeviceShell { get; }

        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            // Clearing first means the results hold only the latest run, so calling Execute again
            // does not pile up entries.
            this.Results.Clear();
            // The lambda defers building the echo text until the string is read.
            this.Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => this.ToString()), this.IsRemoteControlCommand));

            // A device model that is not an IHydraulicDeviceModel, or a null shell, makes the cast
            // yield null and this check fail.
            if ((this.DeviceShell?.DeviceModel as IHydraulicDeviceModel)?.CustomDeviceParameterList == null || this.DeviceParameter == null)
            {
                // With a null parameter, the message gets a null name.
                var message = new LocalizedString(() => Resources.ContinuousCommand_UnableToExecuteErrorMessage, this.DeviceParameter?.InternalName);
                // The error entry is added before the callbacks run, so a callback reading Results
                // already sees it.
                this.Results.Add(new ErrorMessageCommandResult(message));

                if (failAction != null)
                {
                    // The fail callback receives a one-element list holding the message text.
                    failAction(new[] { message.ToString() });
                }

                if (completeAction != null)
                {
                    completeAction();
                }

                // Returns early after calling both callbacks, so the success path below is
                // skipped.
                return;
            }

            (this.DeviceShell?.DeviceModel as IHydraulicDeviceModel).CustomDeviceParameterList.Add(this.DeviceParameter);

            // The same localized message feeds both the result entry and the text passed to the
            // success callback.
            var messageCommandResult = new LocalizedString(() => Resources.ContinuousCommand_DoneMessage);
            // Virtual gives a virtual result and Offline an offline one; any other connection type
            // gives a plain success result.
            this.Results.Add(this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                ? new VirtualSuccessMessageCommandResult(messageCommandResult)
                : this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                    ? new OfflineSuccessMessageCommandResult(messageCommandResult)
                    : new SuccessMessageCommandResult(messageCommandResult));

            if (successAction != null)
            {
                successAction(new[] { messageCommandResult.ToString() });
            }

            if (completeAction != null)
            {
                // The complete callback always runs after the success callback on this path.
                completeAction();
            }
        }

        public override string ToString() => this.ToString(null);

        /// <summary>
        /// For example, a null OriginalCommand and a parameter named P1 give "cont P1". The
        /// formatProvider argument is not used.
        /// </summary>
        public string ToString(IFormatProvider formatProvider) => $"{this.OriginalCommand ?? string.Format(@"cont {0}", this.DeviceParameter?.InternalName)}";
    }
}
