/*
 * Error entry for a command's results; it renders its localized message indented by two spaces.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class ErrorMessageCommandResult : CommandResult
    {
        public ErrorMessageCommandResult(LocalizedString message)
        {
            this.Message = message;
        }

        public LocalizedString Message { get; }

        public override string ToString() => "  " + this.Message.ToString();
    }
}
