/*
 * Stands in for input that no parser recognised. Execute clears earlier results, echoes the typed
 * command, adds a localized invalid-command error, and stores the same text in the response for
 * remote callers.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Collections.Generic;
    using Valrolor.Common;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;
    using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;

    public class UnknownCommand : ICommandLineCommand
    {
        private IDataCollection<CommandResult> _results;

        /// <summary>
        /// Needs no device shell, because the outcome does not depend on the device.
        /// </summary>
        public UnknownCommand(string originalCommand, bool isRemoteControlCommand = false)
        {
            this.OriginalCommand = originalCommand;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        public IDataCollection<CommandResult> Results => this._results ?? (this._results = CollectionFactory.Create<CommandResult>());

        public UnknownCommandResponse CommandResponse { get; private set; }

        /// <summary>
        /// Reports only through Results and CommandResponse. The callback arguments are not used.
        /// </summary>
        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            this.Results.Clear();
            this.Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => this.ToString()), this.IsRemoteControlCommand));

            var errorMessage = new LocalizedString(() => Resources.UnknownCommand_InvalidCommandMessage);
            this.Results.Add(new ErrorMessageCommandResult(errorMessage));
            // The response carries the same text as the console error entry.
            this.CommandResponse = new UnknownCommandResponse { ErrorMessage = errorMessage.ToString() };
        }
        public override string ToString() => this.ToString(null);

        /// <summary>
        /// The echo is the typed command unchanged, or null if none was given.
        /// </summary>
        public string ToString(IFormatProvider formatProvider) => this.OriginalCommand;
    }
}
