/*
 * Turns "wait" or "timeout" input, in any case, into a WaitCommand. The number is read as seconds
 * unless it ends in "ms".
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Linq;

    public class WaitCommandParser : ICommandParser
    {
        public WaitCommandParser(IDeviceShell deviceShell, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        private IDeviceShell DeviceShell { get; }

        public bool IsRemoteControlCommand { get; }

        public bool Parse(string command, out ICommandLineCommand commandLineCommand)
        {
            // Null input leaves cmd null, so the parser returns false.
            var cmd = command?.TrimStart().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (cmd?.ToLowerInvariant() == "timeout" || cmd?.ToLowerInvariant() == "wait")
            {
                var commandParameter = command.TrimStart().Substring(cmd.Length).Trim().ToLowerInvariant();

                var ms = commandParameter.EndsWith("ms");
                int milliseconds = 0;
                // Every "ms" and then every "s" is removed before parsing. So "500ms" gives 500
                // ms, "2s" gives 2000 ms, and a bare "3" gives 3000 ms. "1.5s" or an empty
                // parameter fails TryParse, and the parser returns false.
                if (Int32.TryParse(commandParameter.Replace("ms", "").Replace("s", "").Trim(), out milliseconds))
                {
                    commandLineCommand = new WaitCommand(this.DeviceShell, ms ? milliseconds : milliseconds * 1000, command, this.IsRemoteControlCommand);    // default unit is seconds
                    return true;
                }
            }

            commandLineCommand = null;
            return false;
        }
    }
}
