using System;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class WriteParameterCommandParser : ICommandParser
    {
        public WriteParameterCommandParser(IDeviceShell deviceShell, bool parseInternalParameter = false, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.ParseInternalParameter = parseInternalParameter;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        private IDeviceShell DeviceShell { get; }
        
        private bool ParseInternalParameter { get; }
        
        public bool IsRemoteControlCommand { get; }

        public bool Parse(string command, out ICommandLineCommand commandLineCommand)
        {
            var first = 
                command?.TrimStart(new char[] {  }).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            // Looked up by the first word after leading whitespace has been stripped; null when
            // the name is not in the list.
            var deviceParameter = this.DeviceShell?.DeviceParameterList.Find(first);
            if(first != null && deviceParameter?.IsInternal == true && !this.ParseInternalParameter)
            {
                commandLineCommand = null;
                return false;
            }
            // Text must follow the name. For non-string parameters it must contain something other
            // than whitespace. For a string parameter, trailing whitespace alone is enough. So
            // "name " is accepted for a string parameter and produces an empty value, since the
            // value is left-trimmed below.
            if(first != command.TrimStart(new char[] {  }) && (deviceParameter is StringDeviceParameter || first != command.Trim()))
            {
                if(deviceParameter != null)
                {
                    // The value passed on is the text after the name, with leading whitespace
                    // removed. The full command is kept as the original text.
                    commandLineCommand = 
                        new WriteParameterCommand(deviceParameter, first, command.TrimStart(new char[] {  }).Substring(first.Length).TrimStart(new char[] {  }), true, null, command, null, this.IsRemoteControlCommand, false);
                    return true;
                }
            }
            commandLineCommand = null;
            return false;
        }
    }
}
