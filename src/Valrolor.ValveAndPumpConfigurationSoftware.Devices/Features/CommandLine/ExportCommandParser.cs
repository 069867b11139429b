/*
 * Recognises an export command line and turns it into an ExportCommand bound to the given device
 * shell.
 */
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
   public class ExportCommandParser : ICommandParser
   {
      public ExportCommandParser(IDeviceShell deviceShell, bool isRemoteControlCommand = false)
      {
         DeviceShell = deviceShell;
         IsRemoteControlCommand = isRemoteControlCommand;
      }

      private IDeviceShell DeviceShell { get; }
      public bool IsRemoteControlCommand { get; }

      public bool Parse(string command, out ICommandLineCommand commandLineCommand)
      {
         // Takes the first space- or tab-separated word; a null or blank command yields a null
         // token and falls through to return false.
         var token = command?.TrimStart().Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

         // The keyword matches in any case, but only as a whole word: "EXPORT  out.csv" matches
         // with argument "out.csv", while "exportout.csv" does not.
         if(token?.ToLowerInvariant() == "export")
         {
            // Everything after the keyword becomes the file path, its case kept. An export command
            // with no argument is not accepted.
            var argument = command.TrimStart().Substring(token.Length).Trim();

            if(!string.IsNullOrEmpty(argument))
            {
               // The untouched command string is stored as OriginalCommand, so echoes show exactly
               // what was typed.
               commandLineCommand = new ExportCommand(DeviceShell, argument, command, IsRemoteControlCommand);
               return true;
            }
         }

         commandLineCommand = null;
         return false;
      }
   }
}
