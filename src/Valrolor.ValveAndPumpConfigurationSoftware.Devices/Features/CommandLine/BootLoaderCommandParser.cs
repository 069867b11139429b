/*
 * Turns a command line into a BootLoaderCommand when its first word is one of nine lowercase
 * bootloader keywords. Otherwise it returns false with a null command. The full original text is
 * kept on the created command for echoing.
 */
using System;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class BootLoaderCommandParser : ICommandParser
    {
        public BootLoaderCommandParser(IDeviceShell deviceShell, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }
        
        private IDeviceShell DeviceShell { get; }
        
        public bool IsRemoteControlCommand { get; }

        public bool Parse(string command, out ICommandLineCommand commandLineCommand)
        {
            // TrimStart with an empty char array strips all leading whitespace. Splitting on space
            // and tab with empty entries removed then leaves the first word. A null command gives
            // null, which matches no case. Example: "  stop now" gives "stop".
            var first = command?.TrimStart(new char[] { }).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            BootLoaderCommandSpecifier? commandSpecifier = null;
            // Matching is case-sensitive, so "Stop" or "STOP" is not recognised.
            switch(first)
            {
                case "init": commandSpecifier = BootLoaderCommandSpecifier.Init; break;
                case "copy": commandSpecifier = BootLoaderCommandSpecifier.Copy; break;
                case "save": commandSpecifier = BootLoaderCommandSpecifier.Save; break;
                case "stop": commandSpecifier = BootLoaderCommandSpecifier.Stop; break;
                case "load": commandSpecifier = BootLoaderCommandSpecifier.Load; break;
                case "clrd": commandSpecifier = BootLoaderCommandSpecifier.Clrd; break;
                case "clre": commandSpecifier = BootLoaderCommandSpecifier.Clre; break;
                case "ccus": commandSpecifier = BootLoaderCommandSpecifier.Ccus; break;
                case "rcus": commandSpecifier = BootLoaderCommandSpecifier.Rcus; break;
            }
            if(commandSpecifier != null)
            {
                // The untrimmed command is passed as originalCommand, so the echoed text is
                // exactly what was typed.
                commandLineCommand = new BootLoaderCommand(this.DeviceShell, commandSpecifier.Value, command, this.IsRemoteControlCommand);
                return true;
            }
            commandLineCommand = null;
            return false;
        }
    }
}
