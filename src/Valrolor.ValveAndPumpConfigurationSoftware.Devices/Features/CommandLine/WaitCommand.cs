/*
 * Pauses a command script for a fixed time. Execute shows a running placeholder and blocks the
 * calling thread with Thread.Sleep. It then replaces the placeholder with a done message typed by
 * connection, and fires the success and complete callbacks in that order.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Valrolor.Common;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;

    public class WaitCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        private IDataCollection<CommandResult> _results;

        /// <summary>
        /// milliseconds is already converted by the parser. Thread.Sleep below throws
        /// ArgumentOutOfRangeException for negative values other than -1, and -1 waits
        /// indefinitely.
        /// </summary>
        public WaitCommand(IDeviceShell deviceShell, int milliseconds, string originalCommand = null, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.Milliseconds = milliseconds;
            this.OriginalCommand = originalCommand;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        public IDataCollection<CommandResult> Results => this._results ?? (this._results = CollectionFactory.Create<CommandResult>());

        private int Milliseconds { get; }

        private IDeviceShell DeviceShell { get; }

        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            // Clears earlier results, so a repeated run shows only its own output.
            this.Results.Clear();
            this.Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => this.ToString()), this.IsRemoteControlCommand));
            this.Results.Add(new ExecutingMessageCommandResult());

            // Blocks the calling thread for the full duration. Nothing here ends the wait early.
            Thread.Sleep(this.Milliseconds);

            var messageCommandResult = new LocalizedString(() => Resources.WaitCommand_DoneMessage);

            this.Results.Remove(this.Results.OfType<ExecutingMessageCommandResult>().LastOrDefault());     // Remove Executing code line in console
            // A null DeviceShell fails both comparisons and yields the plain success result.
            this.Results.Add(this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                ? new VirtualSuccessMessageCommandResult(messageCommandResult)
                : this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                    ? new OfflineSuccessMessageCommandResult(messageCommandResult)
                    : new SuccessMessageCommandResult(messageCommandResult));

            // successAction gets the done text as a one-element list.
            if (successAction != null)
            {
                successAction(new[] { messageCommandResult.ToString() });
            }

            if (completeAction != null)
            {
                completeAction();
            }
        }

        public override string ToString() => this.ToString(null);

        /// <summary>
        /// Without an original command, the echo is rebuilt from the duration: 1500 gives "wait
        /// 1500ms".
        /// </summary>
        public string ToString(IFormatProvider formatProvider) => $"{this.OriginalCommand ?? string.Format(@"wait {0}ms", this.Milliseconds)}";
    }
}
