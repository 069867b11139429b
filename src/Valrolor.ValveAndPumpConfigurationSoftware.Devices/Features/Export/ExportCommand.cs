/*
 * Exports a device's parameter list to a text file. A background worker reads each parameter
 * through its own ReadParameterCommand, one at a time, and then writes the collected result lines
 * in list order. The four export flags each rebuild ExportDeviceParameterList and rerun analyze,
 * which replaces Commands with a single loading message and sets Count. Execute keeps that first
 * message, pauses the parameter monitor and device detector, and appends finished commands to
 * Commands in batches. It then writes the file as UTF-8 with a byte order mark, writes back the
 * "fauhis" parameter if its value changed during the run, and finally appends a summary message
 * and resumes monitoring. Cancel only sets a flag that the read loop checks between commands.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export
{
    /// <summary>
    /// Holds the export settings, the live progress state and the Commands collection that is shown
    /// as a command-line log of the run.
    /// </summary>
    public class ExportCommand : NotifyPropertyChangedItem
    {
        #region Member fields

        /// <summary>
        /// Set only through Cancel and cleared at the start of each Execute; the read loop and the
        /// completion handler both test it.
        /// </summary>
        private bool _isCanceled;
        private bool _isComplete;
        private double _executionProgress;
        /// <summary>
        /// Created on first access to Commands; use the property, not this field.
        /// </summary>
        private IDataCollection<ICommandLineCommand> _commands;

        private object _lock = new object();

        /// <summary>
        /// Each flag starts true, so a new instance exports every category and reads values from
        /// the device.
        /// </summary>
        private bool _updateParameter = true;
        private bool _exportAllParameter = true;
        private bool _exportApplicationParameter = true;
        private bool _exportCommunicationParameter = true;
        private bool _exportManufacturerParameter = true;

        // Parameters to the end of the file
        public static string ParameterMovedToEndString { get; } = ";------------ parameters moved to the end ------------";

        #endregion
        
        #region Constructors

        /// <summary>
        /// Builds the export list from the device's parameter list and starts a background count;
        /// Count stays 0 until that worker has run.
        /// </summary>
        public ExportCommand(IDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            // The flags are read through their properties here, so all four are true at
            // construction.
            ExportDeviceParameterList = new ExportDeviceParameterList(deviceModel.DeviceShell.DeviceParameterList, ExportAllParameter, ExportApplicationParameter, ExportCommunicationParameter, ExportManufacturerParameter);
            analyze();
        }

        #endregion

        #region Properties

        /// <summary>
        /// When false, Execute does not read any parameter from the device and writes the values
        /// already held.
        /// </summary>
        public bool UpdateParameter
        {
            get => _updateParameter;
            set
            {
                if (value != _updateParameter)
                {
                    _updateParameter = value;
                    OnPropertyChanged<ExportCommand>(x => x.UpdateParameter);
                }
            }
        }

        /// <summary>
        /// Also raises change notifications for the three category flags, because their getters OR
        /// in this field and can flip when it changes.
        /// </summary>
        public bool ExportAllParameter
        {
            get => _exportAllParameter;
            set
            {
                if (value != _exportAllParameter)
                {
                    _exportAllParameter = value;
                    OnPropertyChanged<ExportCommand>(x => x.ExportAllParameter);
                    OnPropertyChanged<ExportCommand>(x => x.ExportApplicationParameter);
                    OnPropertyChanged<ExportCommand>(x => x.ExportCommunicationParameter);
                    OnPropertyChanged<ExportCommand>(x => x.ExportManufacturerParameter);

                    // Rebuilding the list and calling analyze replaces Commands with a fresh
                    // loading message and recomputes Count.
                    ExportDeviceParameterList = new ExportDeviceParameterList(DeviceModel.DeviceShell.DeviceParameterList, ExportAllParameter, ExportApplicationParameter, ExportCommunicationParameter, ExportManufacturerParameter);
                    analyze();
                }
            }
        }

        /// <summary>
        /// The getter reports true whenever ExportAllParameter is set, and the setter compares
        /// against that effective value. Example: with All true, setting this to true does nothing,
        /// while setting it to false clears All first, then this field, and so rebuilds the list
        /// twice.
        /// </summary>
        public bool ExportApplicationParameter
        {
            get => _exportApplicationParameter || _exportAllParameter;
            set
            {
                if (value != ExportApplicationParameter)
                {
                    if (!value)
                    {
                        // All must be cleared before this field, otherwise the getter would still
                        // report true through the OR.
                        ExportAllParameter = false;
                    }
                    _exportApplicationParameter = value;
                    OnPropertyChanged<ExportCommand>(x => x.ExportApplicationParameter);

                    ExportDeviceParameterList = new ExportDeviceParameterList(DeviceModel.DeviceShell.DeviceParameterList, ExportAllParameter, ExportApplicationParameter, ExportCommunicationParameter, ExportManufacturerParameter);
                    analyze();
                }
            }
        }

        /// <summary>
        /// Behaves like ExportApplicationParameter: the getter is ORed with ExportAllParameter, and
        /// clearing this flag also clears ExportAllParameter.
        /// </summary>
        public bool ExportCommunicationParameter
        {
            get => _exportCommunicationParameter || _exportAllParameter;
            set
            {
                if (value != ExportCommunicationParameter)
                {
                    if (!value)
                    {
                        ExportAllParameter = false;
                    }
                    _exportCommunicationParameter = value;
                    OnPropertyChanged<ExportCommand>(x => x.ExportCommunicationParameter);

                    ExportDeviceParameterList = new ExportDeviceParameterList(DeviceModel.DeviceShell.DeviceParameterList, ExportAllParameter, ExportApplicationParameter, ExportCommunicationParameter, ExportManufacturerParameter);
                    analyze();
                }
            }
        }

        /// <summary>
        /// Behaves like the other category flags: the getter is ORed with ExportAllParameter, and
        /// clearing this flag also clears ExportAllParameter.
        /// </summary>
        public bool ExportManufacturerParameter
        {
            get => _exportManufacturerParameter || _exportAllParameter;
            set
            {
                if (value != ExportManufacturerParameter)
                {
                    if (!value)
                    {
                        ExportAllParameter = false;
                    }
                    _exportManufacturerParameter = value;
                    OnPropertyChanged<ExportCommand>(x => x.ExportManufacturerParameter);

                    ExportDeviceParameterList = new ExportDeviceParameterList(DeviceModel.DeviceShell.DeviceParameterList, ExportAllParameter, ExportApplicationParameter, ExportCommunicationParameter, ExportManufacturerParameter);
                    analyze();
                }
            }
        }

        public bool IsCanceled
        {
            get => _isCanceled;
            private set
            {
                if (value != _isCanceled)
                {
                    _isCanceled = value;
                    OnPropertyChanged<ExportCommand>(x => x.IsCanceled);
                }
            }
        }

        public bool IsComplete
        {
            get => _isComplete;
            private set
            {
                if (value != _isComplete)
                {
                    _isComplete = value;
                    OnPropertyChanged<ExportCommand>(x => x.IsComplete);
                }
            }
        }

        /// <summary>
        /// A percentage from 0 to 100. Callbacks update it on the application synchronization
        /// context when one exists.
        /// </summary>
        public double ExecutionProgress
        {
            get => _executionProgress;
            private set
            {
                if (value != _executionProgress)
                {
                    _executionProgress = value;
                    OnPropertyChanged<ExportCommand>(x => x.ExecutionProgress);
                }
            }
        }

        public IDeviceModel DeviceModel { get; }
        
        public ExportDeviceParameterList ExportDeviceParameterList { get; private set; }

        /// <summary>
        /// Shared between the UI and the worker; every change made in this class runs under a lock
        /// on the collection's ICollection.SyncRoot.
        /// </summary>
        public IDataCollection<ICommandLineCommand> Commands
        {
            get
            {
                if (_commands == null)
                {
                    _commands = CollectionFactory.Create<ICommandLineCommand>();
                }
                return _commands;
            }
        }

        /// <summary>
        /// The full exported text, built only after all reads have finished.
        /// </summary>
        public string FileContent { get; private set; }

        /// <summary>
        /// The number of ErrorMessageCommandResult entries across all Commands, counted when an
        /// uncanceled run completes without an exception.
        /// </summary>
        public int ErrorCount { get; private set; }

        public Exception Exception { get; private set; }
        
        /// <summary>
        /// The number of parameters in the export list, set by analyze and used in the summary
        /// messages.
        /// </summary>
        private int Count { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns as soon as the worker has started. Completion, error and cancel are all handled
        /// in RunWorkerCompleted, which calls completeAction last.
        /// </summary>
        public void Execute(string filePath, Action completeAction = null)
        {
            IsComplete = false;
            IsCanceled = false;
            ExecutionProgress = 0;
            Exception = null;
            
            // Both pauses are undone in RunWorkerCompleted, whether the run succeeds, fails or is
            // canceled.
            DeviceParameterMonitor.Current.IsPausedTemporarily = true;
            DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.AddPauseRequester(this);
            // Keeps only the loading message that analyze placed first, so a repeated Execute does
            // not pile up results from earlier runs.
            lock (((ICollection)Commands).SyncRoot)
            {
                if (Commands.Count > 0)
                {
                    ICommandLineCommand firstCmd = Commands.FirstOrDefault();
                    Commands.Clear();
                    Commands.Add(firstCmd);
                }
            }
            using (var backgroundWorker = new BackgroundWorker())
            {
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.DoWork += (s, a) =>
                {
                    try
                    {
                        // Names the thread only if it has no name yet.
                        Thread.CurrentThread.Name ??= "ExportCommand.ExecuteThread";
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        }

                        // Creates one read command per parameter. Transducer structure parameters
                        // are never read from the device, and no parameter is read when
                        // UpdateParameter is false.
                        List<ReadParameterCommand> executionList = ExportDeviceParameterList.Select(x => new ReadParameterCommand(x, null, true, null, false) { ReadValueFromDevice = UpdateParameter && !TransducerStructure.IsTransducerStructureParameter(x) }).ToList();
                        int progressCounter = 0;

                        // Captures the "fauhis" value before any read so it can be written back at
                        // the end if the export changed it.
                        var transducerStructureNameParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("fauhis") as IntegerDeviceParameter;
                        long? transducerStructureNameValue = transducerStructureNameParameter?.Value;

                        Dictionary<ReadParameterCommand, string> commandResults = new Dictionary<ReadParameterCommand, string>();
                        // Finished commands collect here and are pushed to Commands in batches of
                        // 150, so the shared collection is locked far less often.
                        List<ReadParameterCommand> commandResultsToAdd = new List<ReadParameterCommand>();   // Use this variable to reduce locks to ICollection<ICommandLineCommand>
                        AutoResetEvent completeEvent = new AutoResetEvent(false);
                        // Counted down by the result and error callbacks; the wait after the loop
                        // relies on it reaching zero.
                        int uncompletedCounter = executionList.Count;
                        // Progress is published only when the rounded percentage reaches this
                        // threshold. Example with 300 parameters: 2 results give 0.67, which
                        // rounds to 1 and is reported, raising the threshold to 2; the next report
                        // comes at 5 results (1.67 rounds to 2).
                        int nextProgressReport = 1;

                        Thread.Sleep(500);

                        foreach (var command in executionList)
                        {
                            // Cancel takes effect only between commands; a read already running is
                            // not interrupted.
                            if (IsCanceled)
                            {
                                break;
                            }

                            // The first callback signals completion, the second receives the
                            // result lines and the third receives error lines. Values are
                            // formatted with the invariant culture.
                            command.Execute(
                                () =>
                                {
                                    completeEvent.Set();
                                },
                                (y) =>
                                {
                                    // Each result line gets a comment prefix from attachComment,
                                    // based on the command's first parameter, and the lines are
                                    // joined with CRLF.
                                    commandResults.Add(command, String.Join("\r\n", y.Select(z =>
                                        attachComment(command.DeviceParameterList.FirstOrDefault(), z))));
                                    uncompletedCounter--;
                                    progressCounter++;

                                    int executionProgress = (int)Math.Round(progressCounter * 100.0 / executionList.Count);
                                    if (executionProgress >= nextProgressReport)
                                    {
                                        if (ApplicationContext.SynchronizationContext == null)
                                            ExecutionProgress = executionProgress;
                                        else
                                            ApplicationContext.SynchronizationContext.Send(z =>
                                            {
                                                ExecutionProgress = executionProgress;
                                            }, null);
                                        nextProgressReport = executionProgress + 1;
                                    }
                                },
                                (err) =>
                                {
                                    // Error text is written to the file as comment lines prefixed
                                    // with ";".
                                    commandResults.Add(command, String.Join("\r\n", err.Select(z => ";" + z)));
                                    uncompletedCounter--;
                                    progressCounter++;

                                    int executionProgress = (int)Math.Round(progressCounter * 100.0 / executionList.Count);
                                    if (executionProgress >= nextProgressReport)
                                    {
                                        if (ApplicationContext.SynchronizationContext == null)
                                            ExecutionProgress = executionProgress;
                                        else
                                            ApplicationContext.SynchronizationContext.Send(z =>
                                            {
                                                ExecutionProgress = executionProgress;
                                            }, null);
                                        nextProgressReport = executionProgress + 1;
                                    }
                                },
                                CultureInfo.InvariantCulture);

                            // Blocks the worker until this command signals completion, so only one
                            // read is in flight at a time.
                            completeEvent.WaitOne();

                            commandResultsToAdd.Add(command);
                            // Every 150 finished commands are added to Commands in one step, on
                            // the UI context when one exists. The worker then pauses 100 ms for a
                            // virtual connection and 1000 ms otherwise.
                            if (commandResultsToAdd.Count >= 150)
                            {
                                if (ApplicationContext.SynchronizationContext == null)
                                    lock (((ICollection)Commands).SyncRoot)
                                    {
                                        Commands.AddRange(commandResultsToAdd);
                                    }
                                else
                                    ApplicationContext.SynchronizationContext.Send(z =>
                                    {
                                        lock (((ICollection)Commands).SyncRoot)
                                        {
                                            Commands.AddRange(commandResultsToAdd);
                                        }
                                    }, null);

                                // Send is synchronous, so the AddRange above has already finished
                                // before the buffer is cleared.
                                commandResultsToAdd.Clear();
                                if (DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual)
                                {
                                    Thread.Sleep(100);
                                }
                                else
                                {
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                        
                        // Waits until every started command has delivered a result or an error,
                        // unless the run was canceled.
                        while (!IsCanceled && uncompletedCounter > 0)
                        {
                            Thread.Sleep(100);
                        }

                        // Flushes the remaining commands, fewer than 150, that never filled a
                        // whole batch.
                        if (ApplicationContext.SynchronizationContext == null)
                            lock (((ICollection)Commands).SyncRoot)
                            {
                                Commands.AddRange(commandResultsToAdd);
                            }
                        else
                            ApplicationContext.SynchronizationContext.Send(z =>
                            {
                                lock (((ICollection)Commands).SyncRoot)
                                {
                                    Commands.AddRange(commandResultsToAdd);
                                }
                            }, null);

                        ExecutionProgress = 100;
                        completeEvent.Dispose();

                        // Text is built in list order, not completion order. A command with no
                        // stored result, for example one skipped after Cancel, produces an
                        // "unknown" line.
                        FileContent = "";
                        foreach (var command in executionList)
                        {
                            // Inserts the marker line once, just before the first parameter that
                            // the list moves to the end.
                            if (ExportDeviceParameterList.IsFirstMoveToTheEndParameter(command.DeviceParameterList.FirstOrDefault()))
                            {
                                FileContent += ParameterMovedToEndString + "\r\n";
                            }
                            if (commandResults.ContainsKey(command))
                            {
                                FileContent += commandResults[command] + "\r\n";
                            }
                            else
                            {
                                FileContent += "Command result " + command + " unknown\r\n";
                            }
                        }
                        // The file is written even on cancel; the completion handler then deletes
                        // it.
                        using (var fs = new FileStream(filePath, FileMode.Create))
                        {
                            // UTF8Encoding(true) writes a byte order mark at the start of the
                            // file.
                            using (var sw = new StreamWriter(fs, new UTF8Encoding(true)))
                            {
                                sw.Write(FileContent);
                            }
                        }

                        if (!IsCanceled)
                        {
                            Thread.Sleep(2000);
                        }

                        // If the "fauhis" value differs from the one captured before the reads,
                        // the original value is locked and written back to the device.
                        if (transducerStructureNameParameter != null && transducerStructureNameValue != transducerStructureNameParameter.Value)
                        {
                            transducerStructureNameParameter.SetWriteLock(transducerStructureNameValue.Value);
                            DeviceModel.DeviceShell.Write(transducerStructureNameParameter, transducerStructureNameParameter.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Storing the exception as the result lets RunWorkerCompleted report it
                        // instead of having the worker fault.
                        a.Result = ex;
                    }
                };
                // BackgroundWorker raises this on the synchronization context that was current
                // when RunWorkerAsync was called. It handles three outcomes: exception, finished
                // and canceled.
                backgroundWorker.RunWorkerCompleted += (s, a) =>
                {
                    IsComplete = true;
                    DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.RemovePauseRequester(this);
                    DeviceParameterMonitor.Current.IsPausedTemporarily = false;
                    var exception = a.Result as Exception;
                    if (exception != null)
                    {
                        Exception = exception;
                        var msgCmd = new MessageCommand();
                        // An UnauthorizedAccessException gets the file-access message; every other
                        // exception gets the generic message. Both include the exception text.
                        msgCmd.Add(new ErrorMessageCommandResult(new LocalizedString(
                            () => exception is UnauthorizedAccessException
                                ? Resources.ExportCommand_FileAccessErrorMessage
                                : Resources.ExportCommand_GenericErrorMessage,
                            exception.Message)));
                        lock (((ICollection)Commands).SyncRoot)
                        {
                            Commands.Add(msgCmd);
                        }
                    }
                    else if (!IsCanceled)
                    {
                        var msgCmd = new MessageCommand();
                        // Counts error results over all entries in Commands. The summary reports
                        // Count minus errors as successes, so Count 500 with 20 errors gives 480
                        // and 20.
                        ErrorCount = Commands.SelectMany(x => x.Results).OfType<ErrorMessageCommandResult>().Count();
                        if (ErrorCount > 0)
                        {
                            msgCmd.Add(new ErrorMessageCommandResult(new LocalizedString(
                                () => Resources.ExportCommand_FinishedWithError, Count - ErrorCount, ErrorCount)));
                            // The detailed list is added only when Commands has more than 20
                            // entries and, by integer division, at most about a third of them
                            // failed. Example: 101 entries with 30 errors gives 3, so the list is
                            // shown; with 40 errors it gives 2, so it is not.
                            if (Commands.Count() > 20 && (Commands.Count() / ErrorCount) >= 3)
                            {
                                //add all errors and command to it
                                msgCmd.Add(new InfoMessageCommandResult(new LocalizedString(() =>
                                    Resources.ExportCommand_BeginListOfOccurredErrors)));
                                // Copies every result of each failing command, then repeats the
                                // summary so it also appears after the list.
                                foreach (var command in Commands.Where(cmd =>
                                    cmd.Results.OfType<ErrorMessageCommandResult>().Any()).ToList())
                                {
                                    foreach (var result in command.Results)
                                    {
                                        msgCmd.Add(result);
                                    }
                                }

                                msgCmd.Add(new InfoMessageCommandResult(new LocalizedString(() =>
                                    Resources.ExportCommand_EndListOfOccurredErrors)));
                                msgCmd.Add(new ErrorMessageCommandResult(new LocalizedString(
                                    () => Resources.ExportCommand_FinishedWithError, Count - ErrorCount, ErrorCount)));
                            }
                        }
                        else
                        {
                            // Success is reported with Count, the number of parameters in the
                            // export list.
                            msgCmd.Add(new SuccessMessageCommandResult(new LocalizedString(
                                () => Resources.ExportCommand_FinishedWithNoError, Count)));
                        }
                        lock (((ICollection)Commands).SyncRoot)
                        {
                            Commands.Add(msgCmd);
                        }
                    }
                    else
                    {
                        var msgCmd = new MessageCommand();
                        msgCmd.Add(new ErrorMessageCommandResult(
                            new LocalizedString(() => Resources.ExportCommand_CancelMessage)));
                        lock (((ICollection)Commands).SyncRoot)
                        {
                            Commands.Add(msgCmd);
                        }
                        // A canceled run removes the partial file, trims Commands back to the
                        // loading message and resets progress, leaving the state as it was before
                        // Execute.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                        lock (((ICollection)Commands).SyncRoot)
                        {
                            if (Commands.Count > 0)
                            {
                                ICommandLineCommand firstCmd = Commands.FirstOrDefault();
                                Commands.Clear();
                                Commands.Add(firstCmd);
                            }
                        }
                        ExecutionProgress = 0;
                    }

                    // execute completeAction
                    completeAction?.Invoke();
                };
                // Starts the worker and returns at once; the rest of the run happens in the two
                // handlers above.
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Recounts the export list and clears progress; IsComplete and IsCanceled are left as they
        /// are.
        /// </summary>
        public void Reset()
        {
            analyze();
            ExecutionProgress = 0;
        }

        /// <summary>
        /// Only sets the flag; the worker stops at its next check, and the completion handler does
        /// the cleanup.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
        }

        /// <summary>
        /// Resets Count to 0 and counts again on a worker thread. ProgressChanged replaces Commands
        /// with a single loading message, which is later updated in place with the count.
        /// </summary>
        private void analyze()
        {
            Count = 0;

            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                worker.DoWork += (s, a) =>
                {
                    Thread.CurrentThread.Name ??= "ExportCommand.AnalyzeThread";
                    MessageCommand cmd = new MessageCommand();
                    InfoMessageCommandResult info = new InfoMessageCommandResult(new LocalizedString(() => Resources.ExportCommand_Loading));
                    cmd.Add(info);
                    // The message is reported before counting, so the loading text appears first
                    // and is updated once Count is known.
                    worker.ReportProgress(0, cmd);
                    Count = ExportDeviceParameterList.Count;
                    info.UpdateMessage(new LocalizedString(() => Resources.ExportCommand_LoadingDone, Count));
                };
                worker.ProgressChanged += (s, a) =>
                {
                    lock (((ICollection)Commands).SyncRoot)
                    {
                        Commands.Clear();
                        Commands.Add(a.UserState as ICommandLineCommand);
                    }
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Chooses a comment prefix by checking in order: a parameter with a precondition gets
        /// ";;;", a read-only one gets ";;", the two listed internal names get ";", and anything
        /// else stays plain. A read-only parameter that has a precondition therefore still gets
        /// ";;;".
        /// </summary>
        private string attachComment(DeviceParameter deviceParameter, string line)
        {
            if (deviceParameter.PreConditionDeviceParameter != null)
            {
                return ";;;" + line;
            }
            if (!deviceParameter.IsWritable)
            {
                return ";;" + line;
            }
            if (new List<string>() { "locbdr", "botcmd" }.Contains(deviceParameter.InternalName))
            {
                return ";" + line;
            }
            return line;
        }

        #endregion
    }
}
