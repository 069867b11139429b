/*
 * Two success result subtypes that mark whether the message came from a virtual or an offline
 * device connection. Both pass the message to the base type unchanged.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using Valrolor.Common;

    public class VirtualSuccessMessageCommandResult : SuccessMessageCommandResult
    {
        public VirtualSuccessMessageCommandResult(LocalizedString message)
            : base(message)
        {
        }
    }

    public class OfflineSuccessMessageCommandResult : SuccessMessageCommandResult
    {
        public OfflineSuccessMessageCommandResult(LocalizedString message) : base(message)
        {
        }
    }
}
