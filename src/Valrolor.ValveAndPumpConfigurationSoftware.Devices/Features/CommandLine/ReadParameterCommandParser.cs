/*
 * Turns a typed command line into a read request for device parameters, or returns false so the
 * command is left to other parsers. The first token is looked up by name in the device shell's
 * parameter list, and a hit with no value after it gives a one-parameter ReadParameterCommand.
 * Otherwise the trimmed text serves as a prefix for element names ending in "[" or CanOpenAddress
 * strings ending in "#". The readable matches, or the whole array they all share, are read
 * instead.
 */
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class ReadParameterCommandParser : ICommandParser
    {
        public ReadParameterCommandParser(IDeviceShell deviceShell, bool parseInternalParameter = false, bool isRemoteControlCommand = false)
        {
            DeviceShell = deviceShell;
            ParseInternalParameter = parseInternalParameter;
            IsRemoteControlCommand = isRemoteControlCommand;
        }

        private IDeviceShell DeviceShell { get; }

        /// <summary>
        /// When false, an exact name hit on an internal parameter makes Parse return false at once;
        /// the prefix searches further down do not look at IsInternal.
        /// </summary>
        private bool ParseInternalParameter { get; }

        public bool IsRemoteControlCommand { get; }

        public bool Parse(string command, out ICommandLineCommand commandLineCommand)
        {
            // Only the first token counts here: "  Speed 12" gives "Speed", and a blank or
            // whitespace-only command gives null.
            var trimmedCommand = command?.TrimStart().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            var deviceParameter = DeviceShell?.DeviceParameterList.Find(trimmedCommand);

            if (trimmedCommand != null && deviceParameter?.IsInternal == true && !ParseInternalParameter)
            {
                commandLineCommand = null;
                return false;
            }

            // A hit is read only when nothing follows the name. For non-string parameters trailing
            // whitespace is ignored, so "Speed  " reads Speed. For a StringDeviceParameter, "Label
            // " differs from "Label" after TrimStart, so the command falls through to the prefix
            // searches.
            if (trimmedCommand == command.TrimStart() || !(deviceParameter is StringDeviceParameter) && trimmedCommand == command.Trim())
            {
                if (deviceParameter != null)
                {
                    commandLineCommand = new ReadParameterCommand(new[] { deviceParameter }, trimmedCommand, true, command, IsRemoteControlCommand);
                    return true;
                }
            }

            // coarse search only on "NameSpace[" or "Index#"
            var deviceParameterList = DeviceShell?.DeviceParameterList.GetAll();
            // Both prefixes come from the same trimmed text: "Drive.Register" yields
            // "Drive.Register[" and "Drive.Register#", and matching ignores case.
            var internalNameCommandWithOpen = command.Trim() + "["; //like Drive.Register["
            var canOpenAddressCommandWithOpen = command.Trim() + "#";  // like 1#

            // Gathers the distinct parent arrays of readable array elements whose name or address
            // starts with either prefix; elements without a parent array are skipped here.
            var parentArrayDeviceParameterList = deviceParameterList?.Where(x => x.IsReadable && x.ParentArrayDeviceParameter != null &&
                                                                                 (x.InternalName.StartsWith(internalNameCommandWithOpen,
                                                                                      StringComparison.OrdinalIgnoreCase) ||
                                                                                  (x.CanOpenAddress?.ToString()
                                                                                      .StartsWith(canOpenAddressCommandWithOpen,
                                                                                          StringComparison.OrdinalIgnoreCase) ??
                                                                                   false))).Select(x => x.ParentArrayDeviceParameter)
                .Distinct()
                .ToList();

            // When every match belongs to one array, that array's whole child list is read, not
            // just the matched elements; zero or several arrays fall through to the flat search.
            if (parentArrayDeviceParameterList.Count == 1)
            {
                commandLineCommand = new ReadParameterCommand(parentArrayDeviceParameterList.First().ChildDeviceParameterList.GetAll(),
                    trimmedCommand,
                    true,
                    command,
                    IsRemoteControlCommand);
                return true;
            }

            // coarse search only on "NameSpace[" or "Index#" for all device parameters
            var deviceParameterCoarseList = deviceParameterList?.Where(x => x.IsReadable && (x.InternalName.StartsWith(internalNameCommandWithOpen,
                                                                                                 StringComparison.OrdinalIgnoreCase) ||
                                                                                             (x.CanOpenAddress?.ToString()
                                                                                                 .StartsWith(canOpenAddressCommandWithOpen,
                                                                                                     StringComparison.OrdinalIgnoreCase) ??
                                                                                              false))).OrderBy(x => x.FirmwareXmlIndex)
                .ToList();

            // The flat search keeps any readable parameter matching a prefix, with or without a
            // parent array, ordered by FirmwareXmlIndex; no match means the command is not a read.
            if (deviceParameterCoarseList.Any())
            {
                commandLineCommand = new ReadParameterCommand(deviceParameterCoarseList, trimmedCommand, true, command, IsRemoteControlCommand);
                return true;
            }

            commandLineCommand = null;
            return false;
        }
    }
}
