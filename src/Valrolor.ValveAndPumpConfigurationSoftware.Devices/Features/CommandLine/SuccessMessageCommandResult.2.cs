using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class SuccessMessageCommandResult : CommandResult
    {
        public SuccessMessageCommandResult(LocalizedString message)
        {
            this.Message = message;
        }

        public LocalizedString Message { get; }

        public override string ToString() => "  " + this.Message.ToString();
    }
}
