/*
 * Runs an export of the connected device model to a file path as a command line command, blocking
 * until the export finishes. Execute resets the results, adds an echo of the command and an
 * executing placeholder, then waits for the export's completion callback. It then removes the
 * placeholder and fills CommandResponse with the content or the failure details. It adds a
 * matching success or error result and calls the success or fail callback, then the complete
 * callback.
 */
using System.Linq;
using System.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;
using CommandQueues = Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
   public class ExportCommand : NotifyPropertyChangedItem, ICommandLineCommand
   {
      public string OriginalCommand { get; }
      public bool IsRemoteControlCommand { get; }

      public ExportCommand(IDeviceShell deviceShell, string filePath, string originalCommand = null, bool isRemoteControlCommand = false)
      {
         DeviceShell = deviceShell;

         FilePath = filePath;
         OriginalCommand = originalCommand;
         IsRemoteControlCommand = isRemoteControlCommand;
      }

      #region Results

      private IDataCollection<CommandResult> _results;
      /// <summary>
      /// The collection is created lazily on first access and reused afterwards; Execute clears it,
      /// so it only ever holds the results of the latest run.
      /// </summary>
      public IDataCollection<CommandResult> Results => _results ?? (_results = CollectionFactory.Create<CommandResult>());

      public ExportCommandResponse CommandResponse { get; private set; }

      #endregion

      #region Properties

      private string FilePath { get; }
      private IDeviceShell DeviceShell { get; }

      #endregion

      public void Execute(System.Action completeAction, System.Action<System.Collections.Generic.IList<string>> successAction, System.Action<System.Collections.Generic.IList<string>> failAction, System.IFormatProvider formatProvider = null)
      {
         Results.Clear();
         // The echo is evaluated lazily through ToString, so it shows the original command text
         // when one was given.
         Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => { return ToString(); }), IsRemoteControlCommand));

         CommandResponse = new ExportCommandResponse();

         var executingCommandResult = new ExecutingMessageCommandResult();
         Results.Add(executingCommandResult);

         var export = new CommandQueues.ExportCommand(DeviceShell.DeviceModel);
         // The export reports completion through a callback; waiting on the event makes Execute
         // synchronous, so it returns only after that callback has set the event.
         var resetEvent = new AutoResetEvent(false);
         export.Execute(FilePath, () => resetEvent.Set());
         resetEvent.WaitOne();

         // Removes the latest executing placeholder; if none is present, LastOrDefault yields null
         // and nothing matching is removed.
         Results.Remove(Results.OfType<ExecutingMessageCommandResult>().LastOrDefault());

         // A null Exception is taken as success, whatever ErrorCount holds; for example, a run
         // with 3 errors still reports done with 3.
         if(export.Exception == null)
         {
            CommandResponse.FileContent = export.FileContent;
            CommandResponse.ErrorCount = (uint)export.ErrorCount;

            var successMessage = new LocalizedString(() => { return string.Format(Resources.ExportCommand_DoneMessage, export.ErrorCount); });
            // Virtual and offline connections get their own success result type; any other
            // connection type, or a null shell, gets the plain success result.
            Results.Add(DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual ? new VirtualSuccessMessageCommandResult(successMessage) :
                        DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline ? new OfflineSuccessMessageCommandResult(successMessage) :
                        (CommandResult)new SuccessMessageCommandResult(successMessage));

            successAction?.Invoke(new[] { successMessage.ToString() });
         }
         else
         {
            // Status is set only on this path; on success it keeps whatever value the new
            // ExportCommandResponse starts with.
            CommandResponse.Status = ExportResultStatus.Failed;
            CommandResponse.ExceptionMessage = export.Exception.Message;
            CommandResponse.ErrorCount = (uint)export.ErrorCount;

            var errorMessage = new LocalizedString(() => { return Resources.ExportCommand_FailedMessage; });
            Results.Add(new ErrorMessageCommandResult(errorMessage));

            failAction?.Invoke(new[] { errorMessage.ToString() });
         }

         // Runs after either the success or the fail callback, so it is the last callback of every
         // Execute.
         completeAction?.Invoke();
      }

      #region Overrides

      public override string ToString()
      {
         return ToString(null);
      }

      public string ToString(System.IFormatProvider formatProvider)
      {
         // Without original text the description is built from the path, e.g. "Export out.csv".
         return OriginalCommand ?? string.Format("Export {0}", this.FilePath);
      }

      #endregion
   }
}
