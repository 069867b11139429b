/*
 * Produces the console help text, choosing sections by the device's field bus, its connection type
 * and the user's access level. The text is reported twice: as one console result per line and as a
 * single response string. Each run clears earlier results and begins with an echo of the typed
 * command.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Valrolor.Common;
    using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;
    using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;
    using Valrolor.FieldBusCommunication.FieldBusInterfaces;

    public class HelpCommand : ICommandLineCommand
    {
        /// <summary>
        /// Created lazily by Results on first access.
        /// </summary>
        private IDataCollection<CommandResult> _results;

        public HelpCommand(IDeviceShell deviceShell, string originalCommand, bool isRemoteControlCommand = false)
        {
            this.DeviceShell = deviceShell;
            this.OriginalCommand = originalCommand;
            this.IsRemoteControlCommand = isRemoteControlCommand;
        }

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        public IDataCollection<CommandResult> Results => this._results ?? (this._results = CollectionFactory.Create<CommandResult>());

        public HelpCommandResponse CommandResponse { get; private set; }

        private IDeviceShell DeviceShell { get; }

        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            this.Results.Clear();
            this.Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => this.ToString()), this.IsRemoteControlCommand));

            StringBuilder s = new StringBuilder();

            s.AppendLine(Resources.HelpCommand_HelpMessageCommon);
            // The NMT section is shown only for a CANopen interface on a non-virtual connection.
            // Every other case gets the no-NMT text.
            if (this.DeviceShell.FieldBusInterface is CanOpenInterface && this.DeviceShell.DeviceConnectionType != DeviceConnectionType.Virtual)
            {
                s.AppendLine(Resources.HelpCommand_HelpMessageNmt);
            }
            else
            {
                s.AppendLine(Resources.HelpCommand_HelpMessageNoNmt);
            }
            s.AppendLine(Resources.HelpCommand_HelpMessageBootLoader);
            // Users below Level4 see the restricted import/export text. Level4 and above see the
            // full import/export text.
            if (this.DeviceShell.DeviceModel.AccessLevelMonitor.CurrentAccessLevel < AccessLevel.Level4)
            {
                s.AppendLine(Resources.HelpCommand_HelpMessageImportExport);
            }
            else
            {
                s.AppendLine(Resources.HelpCommand_HelpMessageImportExportAll);
            }
            s.AppendLine(Resources.HelpCommand_HelpMessageOthers);

            // The built text is split on CRLF, so each help line becomes its own result. The
            // result type follows the connection: virtual, offline, or otherwise the plain success
            // result. On Windows, AppendLine ends the text with CRLF, so the split also yields a
            // trailing empty line.
            s.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None).ToList().ForEach(x => Results.Add(this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                ? new VirtualSuccessMessageCommandResult(new LocalizedString(() => { return x; }))
                : this.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                    ? new OfflineSuccessMessageCommandResult(new LocalizedString(() => { return x; }))
                    : new SuccessMessageCommandResult(new LocalizedString(() => { return x; }))));

            // The response keeps the whole text, unsplit.
            this.CommandResponse = new HelpCommandResponse { HelpMessage = s.ToString() };
        }
        public override string ToString() => this.ToString(null);

        /// <summary>
        /// The echo is the command exactly as typed.
        /// </summary>
        public string ToString(IFormatProvider formatProvider) => this.OriginalCommand;
    }
}
