/*
 * Informational entry whose message may be null. UpdateMessage replaces the message and raises a
 * change notification for Message, so bound views can show the new text.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class InfoMessageCommandResult : CommandResult
    {
        public InfoMessageCommandResult(LocalizedString? message)
        {
            this.Message = message;
        }

        public LocalizedString? Message { get; private set; }

        public void UpdateMessage(LocalizedString message)
        {
            this.Message = message;
            this.OnPropertyChanged<InfoMessageCommandResult>(x => x.Message);
        }

        public override string ToString() => "  " + this.Message.ToString();
    }
}
