/*
 * Contract for turning a command string into a command-line command, with the bool result
 * reporting whether parsing succeeded.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public interface ICommandParser
    {
        bool Parse(string command, out ICommandLineCommand commandLineCommand);
    }
}
