/*
 * Recognises console input whose first word is "cont" and turns it into a ContinuousCommand bound
 * to a device parameter. Parse returns false for anything else, so another parser can try the same
 * text.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Linq;

    public class ContinuousCommandParser : ICommandParser
    {
        public ContinuousCommandParser(IDeviceShell deviceShell, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        private IDeviceShell DeviceShell { get; }

        public bool IsRemoteControlCommand { get; }

        public bool Parse(string command, out ICommandLineCommand commandLineCommand)
        {
            // Takes the first space- or tab-separated word. A null command leaves cmd null, so the
            // comparison below fails without throwing.
            var cmd = command?.TrimStart().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (cmd?.ToLowerInvariant() == "cont")
            {
                // Everything after the keyword, trimmed and lowercased, is the parameter name: "
                // CONT Pressure " gives "pressure". If DeviceShell is null or the name is not
                // found, the parser returns false.
                var paramName = command.TrimStart().Substring(cmd.Length).Trim().ToLowerInvariant();
                var deviceParameter = this.DeviceShell?.DeviceParameterList.Find(paramName);

                if (deviceParameter != null)
                {
                    commandLineCommand = new ContinuousCommand(this.DeviceShell, deviceParameter, command, this.IsRemoteControlCommand);
                    return true;
                }
            }

            commandLineCommand = null;
            return false;
        }
    }
}
