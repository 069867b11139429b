/*
 * Echo entry that starts a command's results. It renders the message after a "> " prompt and
 * records whether the command came through remote control.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class ExecutionMessageCommandResult : CommandResult
    {
        public ExecutionMessageCommandResult(LocalizedString message, bool isRemoteControlExecution = false)
        {
            this.Message = message;
            this.IsRemoteControlExecution = isRemoteControlExecution;
        }

        public LocalizedString Message { get; }

        public bool IsRemoteControlExecution { get; }

        public override string ToString() => "> " + this.Message.ToString();
    }
}
