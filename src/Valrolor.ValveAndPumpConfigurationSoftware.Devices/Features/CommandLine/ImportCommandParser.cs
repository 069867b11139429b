/*
 * Recognises an import request and turns it into an ImportCommand that carries the trimmed path
 * text, the original command and the remote-control flag.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Linq;

    /// <summary>
    /// Recognises "import &lt;path&gt;" case-insensitively; input without a path is not accepted.
    /// </summary>
    public class ImportCommandParser : ICommandParser
    {
        public ImportCommandParser(IDeviceShell deviceShell, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        private IDeviceShell DeviceShell { get; }

        public bool IsRemoteControlCommand { get; }

        public bool Parse(string command, out ICommandLineCommand commandLineCommand)
        {
            // Takes the first token after leading whitespace, split on spaces and tabs, so
            // "importx" does not match. A null command leaves cmd null and falls through to the
            // failure exit.
            var cmd = command?.TrimStart().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (cmd?.ToLowerInvariant() == "import")
            {
                // Everything after the keyword, trimmed, becomes the path, so inner spaces
                // survive: "  import  my file.par " gives "my file.par".
                var commandParameter = command.TrimStart().Substring(cmd.Length).Trim();

                if (!string.IsNullOrEmpty(commandParameter))
                {
                    commandLineCommand = new ImportCommand(this.DeviceShell, commandParameter, command, this.IsRemoteControlCommand);
                    return true;
                }
            }

            // The out value is null on every failure path.
            commandLineCommand = null;
            return false;
        }
    }
}
