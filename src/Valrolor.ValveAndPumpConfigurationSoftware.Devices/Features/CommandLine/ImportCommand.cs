/*
 * Runs a file import from the command line by driving the import feature's ImportCommand
 * synchronously. Execute analyzes the file, imports it only if it is valid, blocks the caller
 * until that work signals completion, and then reports the outcome. The outcome goes three ways:
 * entries in Results for the console, an ImportCommandResponse for remote callers, and the success
 * or fail callback followed by the complete callback.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Valrolor.Common;
    using Valrolor.FirmwareXmlParser;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Import;
    using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;

    public class ImportCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        private IDataCollection<CommandResult> _results;

        /// <summary>
        /// commandParameter must not be null. A "-all" flag at either end sets
        /// IgnoreRefuseWriteFlag. "-all C:\data\cfg.xml" and "C:\data\cfg.xml -all" both yield the
        /// path "C:\data\cfg.xml".
        /// </summary>
        public ImportCommand(IDeviceShell deviceShell, string commandParameter, string originalCommand = null, bool isRemoteControlCommand = false)
        {
            if (commandParameter.StartsWith("-all", StringComparison.OrdinalIgnoreCase))
            {
                this.IgnoreRefuseWriteFlag = true;
                this.FilePath = commandParameter.Substring(4).Trim();
            }
            else if (commandParameter.EndsWith("-all", StringComparison.OrdinalIgnoreCase))
            {
                this.IgnoreRefuseWriteFlag = true;
                this.FilePath = commandParameter.Substring(0, commandParameter.Length - 4).Trim();
            }
            else
            {
                this.IgnoreRefuseWriteFlag = false;
                this.FilePath = commandParameter;
            }
            // Quotes are stripped and environment variables expanded, so "%TEMP%\cfg.xml" in
            // quotes becomes the temp folder path plus \cfg.xml.
            this.FilePath = Environment.ExpandEnvironmentVariables(this.FilePath.Replace("\"", "").Trim());
            this.DeviceShell = deviceShell;
            this.OriginalCommand = originalCommand;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        public IDataCollection<CommandResult> Results => this._results ?? (this._results = CollectionFactory.Create<CommandResult>());

        public ImportCommandResponse CommandResponse { get; private set; }

        private string FilePath { get; }

        private bool IgnoreRefuseWriteFlag { get; }

        private IDeviceShell DeviceShell { get; }

        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            this.Results.Clear();
            this.Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => this.ToString()), this.IsRemoteControlCommand));
            this.CommandResponse = new ImportCommandResponse();
            // A placeholder entry is shown while the import runs and is removed once the wait
            // below ends.
            var executionMessageCommandResult = new ExecutingMessageCommandResult();
            this.Results.Add(executionMessageCommandResult);
            // The device model and the -all choice are handed to the import feature.
            var importCommand = new Import.ImportCommand(this.DeviceShell.DeviceModel, this.IgnoreRefuseWriteFlag, false);
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            // The callback sets the event on both paths: after Execute finishes for a valid file,
            // or straight away for an invalid one. An AutoResetEvent keeps a signal set before
            // WaitOne, so an early callback is not lost.
            importCommand.Analyze(this.FilePath, () =>
            {
                if (importCommand.IsFileValid)
                {
                    importCommand.Execute(() =>
                    {
                        resetEvent.Set();
                    });
                }
                else
                {
                    resetEvent.Set();
                }
            },false);

            // Blocks the calling thread until the analysis, and any import, has completed.
            resetEvent.WaitOne();

            // Removes only the most recent placeholder.
            this.Results.Remove(this.Results.OfType<ExecutingMessageCommandResult>().LastOrDefault());
            if (importCommand.IsFileValid)
            {
                // Set CommandResponse
                this.CommandResponse.FileContent = importCommand.FileContent;
                // A valid file can still import with errors. The count goes into the response and
                // into the done message.
                this.CommandResponse.ErrorCount = (UInt32)importCommand.ErrorCount;

                // Set CommandResult
                var messageCommandResult = new LocalizedString(() => string.Format(Resources.ImportCommand_DoneMessage, importCommand.ErrorCount));
                // The success result type follows the connection: virtual, offline, or otherwise
                // plain. A null DeviceShell falls through to the plain result.
                this.Results.Add(this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                    ? new VirtualSuccessMessageCommandResult(messageCommandResult)
                    : this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                        ? new OfflineSuccessMessageCommandResult(messageCommandResult)
                        : new SuccessMessageCommandResult(messageCommandResult));

                // Excute successAction
                if (successAction != null)
                {
                    successAction(new[] { messageCommandResult.ToString() });
                }
            }
            else
            {
                // Set CommandResponse
                this.CommandResponse.Status = ImportResultStatus.Failure;
                // For an invalid file, the response carries Failure status, the invalid-file
                // message and the error count. The console gets an error entry.
                var messageCommandResult = new LocalizedString(() => Resources.ImportCommand_InvalidFileMessage);
                this.CommandResponse.ExceptionMessage = messageCommandResult.ToString();
                this.CommandResponse.ErrorCount = (UInt32)importCommand.ErrorCount;

                // Set CommandResult
                this.Results.Add(new ErrorMessageCommandResult(messageCommandResult));

                // Excute failAction
                if (failAction != null)
                {
                    failAction(new[] { messageCommandResult.ToString() });
                }
            }

            // completeAction runs last, after either the success or the fail callback.
            if(completeAction != null)
            {
                completeAction();
            }
        }

        public override string ToString() => this.ToString(null);

        /// <summary>
        /// Without an original command, the echo is rebuilt, for example "Import C:\data\cfg.xml".
        /// </summary>
        public string ToString(IFormatProvider formatProvider) => $"{this.OriginalCommand ?? string.Format(@"Import {0}", this.FilePath) }";
    }
}
