/*
 * Turns an "nmt" request into a NetworkManagementCommand. The bus and connection type are checked
 * first, then the keyword, then the state word is mapped to a NetworkManagementCommandSpecifier.
 * The pause flag and the remote-control flag given to the constructor are passed on unchanged to
 * each command that is built. Every rejected input sets the out value to null and returns false.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Linq;
    using Valrolor.FieldBusCommunication.CanOpen;
    using Valrolor.FieldBusCommunication.FieldBusInterfaces;

    /// <summary>
    /// Parses "nmt &lt;state&gt;" into a CANopen network management command.
    /// </summary>
    public class NetworkManagementCommandParser : ICommandParser
    {
        public NetworkManagementCommandParser(IDeviceShell deviceShell, bool pauseCommunication, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.PauseCommunication = pauseCommunication;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        private bool PauseCommunication { get; }

        private IDeviceShell DeviceShell { get; }

        public bool IsRemoteControlCommand { get; }

        public bool Parse(string command, out ICommandLineCommand commandLineCommand)
        {
            // Rejected unless the bus is CANopen or the connection is virtual; this differs from
            // the help text, which hides NMT on virtual connections.
            if (!(this.DeviceShell.FieldBusInterface is CanOpenInterface) && this.DeviceShell.DeviceConnectionType != DeviceConnectionType.Virtual)
            {
                commandLineCommand = null;
                return false;
            }

            // Uses the same tokenising as the other parsers: the first space- or tab-separated
            // word after leading whitespace.
            var cmd = command?.TrimStart().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (cmd?.ToLowerInvariant() == "nmt")
            {
                // Lower-casing makes the state word case-insensitive. For example, "nmt  PreOp "
                // becomes "preop" and maps to EnterPreOperational, while "nmt start now" becomes
                // "start now" and matches no case.
                var commandParameter = command.TrimStart().Substring(cmd.Length).Trim().ToLowerInvariant();
                // Nullable so that "no recognised state" can be told apart from any real specifier
                // value.
                NetworkManagementCommandSpecifier? specifier = null;
                // Only these exact lower-case words are accepted; anything else leaves the
                // specifier null and the parse fails.
                switch (commandParameter)
                {
                    case "start":
                        specifier = NetworkManagementCommandSpecifier.Start;
                        break;

                    case "stop":
                        specifier = NetworkManagementCommandSpecifier.Stop;
                        break;

                    case "preop":
                        specifier = NetworkManagementCommandSpecifier.EnterPreOperational;
                        break;

                    // The word "resetapp" maps to ResetNode, not to a specifier named after the
                    // application.
                    case "resetapp":
                        specifier = NetworkManagementCommandSpecifier.ResetNode;
                        break;

                    case "resetcom":
                        specifier = NetworkManagementCommandSpecifier.ResetCommunication;
                        break;

                    default:
                        // Nothing to do here
                        break;
                } // switch (commandParameter)

                if (specifier.HasValue)
                {
                    // The full original command string is kept so that the command can echo
                    // exactly what was typed.
                    commandLineCommand = new NetworkManagementCommand(this.DeviceShell, this.PauseCommunication, specifier.Value, command, this.IsRemoteControlCommand);
                    return true;
                }
            }

            // Reached both when the first word is not "nmt" and when the state word is
            // unrecognised.
            commandLineCommand = null;
            return false;
        }
    }
}
