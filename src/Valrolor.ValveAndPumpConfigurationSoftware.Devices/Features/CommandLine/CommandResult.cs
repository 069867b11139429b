/*
 * Abstract base for command-line output entries, inheriting property-change notification.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using Valrolor.Common;

    public abstract class CommandResult : NotifyPropertyChangedItem
    {
        protected CommandResult()
        {
        }
    }
}
