/*
 * Turns a command-line script file into a list of device commands and runs them against the device
 * model, reporting progress and results through observable properties and the Commands collection.
 * Analyze reads the file on a background worker and parses each line with a fixed chain of
 * parsers. It drops write commands that fail the group filter, the writability check or the ignore
 * list, and commits the result to ExecutionList only if no newer Analyze call has started
 * meanwhile. Execute runs ExecutionList on another worker, re-analyzing first when the committed
 * path differs from the last requested one, and keeps parameter monitoring and device detection
 * paused until it completes. Results are batched into Commands and followed by a summary message,
 * while DirectImport and ReadOptionsRevisionNumberFromFile read a file synchronously with a
 * narrower parser set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.IO;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Import.Properties;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Import
{
    /// <summary>
    /// The import command analyzes and converts a set of potential commands of a command line script into a list of real commands.
    /// </summary>
    public class ImportCommand : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Gets or sets a value that determines if all parameters or 
        /// specific groups should be imported.
        /// </summary>
        public bool ImportAllParameter { get; set; }

        /// <summary>
        /// Gets or sets a value that determines if the application group
        /// parameter should be imported.
        /// </summary>
        public bool ImportApplicationParameter { get; set; }

        /// <summary>
        /// Gets or sets a value that determines if the communication group
        /// parameter should be imported.
        /// </summary>
        public bool ImportCommunicationParameter { get; set; }

        /// <summary>
        /// Gets or sets a value that determines if the manufacturer group
        /// parameter should be imported.
        /// </summary>
        public bool ImportManufacturerParameter { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating to ignore write refuse flag.
        /// </summary>
        public bool IgnoreRefuseWriteFlag { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating to write the parameter even if write protected.
        /// </summary>
        public bool IgnoreWriteProtection { get; set; }

        /// <summary>
        /// The canceled flag indicates a cancelation request sent by the user. (e.g. user presses Cancel button)
        /// </summary>
        public bool IsCanceled
        {
            get { return _isCanceled; }
            // Raises PropertyChanged only when the value actually changes, so repeated Cancel
            // calls notify once; Execute resets it to false at its start, so a Cancel issued
            // before Execute has no effect on that run.
            private set { if (value != _isCanceled) { _isCanceled = value; OnPropertyChanged<ImportCommand>(x => x.IsCanceled); } }
        }
        private bool _isCanceled;

        /// <summary>
        /// The complete flag indicates, that execution finished. Whenever the value is set to true, the flag SuccessfullyFinished must be set to either true or false.
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            // Set to true only in Execute's completion handler, whether the run finished, was
            // canceled or its worker caught an exception; Execute resets it to false when it
            // starts.
            private set { if (value != _isComplete) { _isComplete = value; OnPropertyChanged<ImportCommand>(x => x.IsComplete); } }
        }
        private bool _isComplete;

        /// <summary>
        /// The file valid flag indicates, that the script file contains valid commands.
        /// </summary>
        public bool IsFileValid
        {
            get { return _isFileValid; }
            // Set to true only when Analyze read the whole file without an exception and was not
            // superseded by a newer Analyze call; a missing file or a read error leaves it false.
            private set { if (value != _isFileValid) { _isFileValid = value; OnPropertyChanged<ImportCommand>(x => x.IsFileValid); } }
        }
        private bool _isFileValid;

        /// <summary>
        /// The progress during execution [%].
        /// </summary>
        public double ExecutionProgress
        {
            get { return _executionProgress; }
            // Holds whole percentages from 0 to 100 during Execute; worker-side updates go through
            // ApplicationContext.SynchronizationContext when one exists, so PropertyChanged fires
            // on that context. Analyze and Execute both reset it to 0.
            private set { if (value != _executionProgress) { _executionProgress = value; OnPropertyChanged<ImportCommand>(x => x.ExecutionProgress); } }
        }
        private double _executionProgress;

        /// <summary>
        /// A reference to the device model.
        /// </summary>
        public IDeviceModel DeviceModel { get; }

        /// <summary>
        /// Gets the commands of the script.
        /// </summary>
        public IDataCollection<ICommandLineCommand> Commands { get { return _commands ?? (_commands = CollectionFactory.Create<ICommandLineCommand>()); } }
        /// <summary>
        /// Created lazily on first access. After Analyze its first entry is the loading status
        /// message; Execute keeps that entry, appends executed commands in batches and ends with a
        /// summary. Writes in this class lock its SyncRoot, which requires the collection to
        /// implement ICollection.
        /// </summary>
        private IDataCollection<ICommandLineCommand> _commands;

        /// <summary>
        /// Commands committed by the latest Analyze that was not superseded; Execute iterates it in
        /// order and uses its Count as the total for progress and completion.
        /// </summary>
        public List<ICommandLineCommand> ExecutionList { get; private set; }

        /// <summary>
        /// Raw text of the file last read by Analyze, each line followed by Environment.NewLine,
        /// including comment lines and the moved-to-end marker line; it is reset to empty at the
        /// start of each read.
        /// </summary>
        public string FileContent { get; private set; }

        /// <summary>
        /// Number of ErrorMessageCommandResult entries across all Commands results, computed when a
        /// non-canceled Execute completes; it can include an error added while the file was read.
        /// </summary>
        public int ErrorCount { get; private set; }
        /// <summary>
        /// Path whose analysis was committed; Execute compares it with FilePath to decide whether
        /// to run Analyze again first. A null or empty path counts as committed at once.
        /// </summary>
        private string AnalyzedFilePath { get; set; }

        /// <summary>
        /// Number of commands accepted by the last committed analysis; used as the total in the
        /// final summary message.
        /// </summary>
        private int Count { get; set; }

        /// <summary>
        /// Number of write commands dropped by the filters in the last committed analysis.
        /// </summary>
        private int IgnoreCount { get; set; }

        /// <summary>
        /// Path passed to the most recent Analyze call, even while that call's analysis is not yet
        /// committed.
        /// </summary>
        private string FilePath { get; set; }

        /// <summary>
        /// A fresh GUID string per Analyze call; a running analysis compares its captured copy with
        /// this value and stops reading or skips committing as soon as a newer call replaces it.
        /// </summary>
        private string CurrentAnalyzeContext { get; set; }

        /// <summary>
        /// Internal names of parameters whose write commands Analyze always drops, regardless of
        /// group and writability; a new list is built on every access.
        /// </summary>
        private List<string> IgnoreUniqueIds
        {
            get
            {
                return new List<string>
                    {
                        "locbdr"
                    };
            }
        }

        /// <summary>
        /// Analyze and DirectImport read DeviceModel.DeviceShell without a null check, so they need
        /// a non-null deviceModel. ImportAllParameter starts true, so matchGroupFilter accepts
        /// every parameter until a caller changes it.
        /// </summary>
        public ImportCommand(IDeviceModel deviceModel, bool ignoreRefuseWriteFlag = false, bool ignoreWriteProtection = false)
        {
            DeviceModel = deviceModel;
            IgnoreRefuseWriteFlag = ignoreRefuseWriteFlag;
            IgnoreWriteProtection = ignoreWriteProtection;
            ExecutionList = new List<ICommandLineCommand>();
            ImportAllParameter = true;
            ImportApplicationParameter = true;
            ImportCommunicationParameter = true;
            ImportManufacturerParameter = true;
        }
        /// <summary>
        /// Returns right after starting a background worker; the parsed list reaches ExecutionList
        /// only in the worker's completion handler, which then invokes completeAction. For a null
        /// or empty path it returns at once, starts no worker and does not invoke completeAction.
        /// The ignoreWriteProtection argument overwrites the IgnoreWriteProtection property for
        /// this and later parses.
        /// </summary>
        public void Analyze(string filePath, Action completeAction = null, bool ignoreWriteProtection = false)
        {
            // Each call claims a new context token; an earlier analysis still running sees the
            // mismatch, stops reading and skips committing its results.
            CurrentAnalyzeContext = Guid.NewGuid().ToString();
            var analyseContecxt = CurrentAnalyzeContext;

            // The instance counters are cleared now, while the local counters collect this run's
            // totals and reach the properties only on commit.
            IgnoreCount = 0;
            Count = 0;
            int ignoreCount = 0;
            int importCount = 0;
            int commentsCount = 0;

            FilePath = filePath;
            IsFileValid = false;
            ExecutionProgress = 0;
            IgnoreWriteProtection = ignoreWriteProtection;

            // Clearing both lists up front leaves Commands and ExecutionList empty while the
            // worker runs, even if a previous analysis had filled them.
            lock (((System.Collections.ICollection)Commands).SyncRoot)
            {
                Commands.Clear();
            }

            lock (((System.Collections.ICollection)ExecutionList).SyncRoot)
            {
                ExecutionList.Clear();
            }

            if (string.IsNullOrEmpty(FilePath))
            {
                // Marks the empty path as analyzed, so Execute does not re-analyze it and runs the
                // empty ExecutionList.
                AnalyzedFilePath = FilePath;
                return;
            }

            // Filled on the worker thread and copied into ExecutionList only by the completion
            // handler, so a superseded analysis never touches the shared list.
            List<ICommandLineCommand> executionList = new List<ICommandLineCommand>();
            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                worker.DoWork += delegate
                    {
                        // Names the pool thread only if it has no name yet.
                        Thread.CurrentThread.Name ??= "ImportCommand.Analyze";
                        // A missing file adds no message and leaves IsFileValid false; the
                        // completion handler still commits an empty list for this path and calls
                        // completeAction.
                        if (File.Exists(FilePath) == false)
                        {
                            return;
                        }

                        // This loading message becomes the first entry of Commands; its text is
                        // replaced with the import and ignore counts once the read finishes.
                        MessageCommand info = new MessageCommand();
                        InfoMessageCommandResult infoCmd = new InfoMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_Loading));
                        info.Add(infoCmd);
                        lock (((System.Collections.ICollection)Commands).SyncRoot)
                        {
                            Commands.Add(info);
                        }

                        try
                        {
                            FileContent = "";
                            using (FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                            {
                                // Uses the system default encoding unless the file starts with a
                                // byte order mark, which then selects the encoding.
                                using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.Default, true))
                                {
                                    while (!sr.EndOfStream)
                                    {
                                        // Checked before every line, so a newer Analyze call stops
                                        // this read within one line.
                                        if (analyseContecxt != CurrentAnalyzeContext)
                                        {
                                            // Cancel analyse
                                            break;
                                        }

                                        var line = sr.ReadLine();
                                        FileContent += line + System.Environment.NewLine;

                                        // The marker line written by ExportCommand stays in
                                        // FileContent but is never parsed or counted.
                                        if (line == Export.ExportCommand.ParameterMovedToEndString)
                                        {
                                            continue;
                                        }

                                        // trimComments strips leading semicolons, so a
                                        // commented-out command is still parsed; lines that no
                                        // parser accepts are dropped without being counted
                                        // anywhere.
                                        var cmd = parseCommand(trimComments(line));
                                        if (cmd != null)
                                        {
                                            // This test skips leading whitespace, so a semicolon
                                            // after any indentation makes a line count as a
                                            // comment.
                                            if (line.TrimStart().StartsWith(";"))
                                            {
                                                // Commented-out commands that parse are only counted
                                                // here and never reach the execution list.
                                                commentsCount++;
                                            }
                                            else
                                            {
                                                // A write command is dropped when its parameter
                                                // fails the group filter, is not writable under the
                                                // two ignore flags, or is on the fixed ignore list;
                                                // failing any one of the three is enough.
                                                if (cmd is WriteParameterCommand)
                                                {
                                                    if (!matchGroupFilter(((WriteParameterCommand)cmd).DeviceParameter)
                                                        || !FilteredDeviceParameterList.IsWritable(((WriteParameterCommand)cmd).DeviceParameter, IgnoreRefuseWriteFlag, IgnoreWriteProtection)
                                                        || IgnoreUniqueIds.Contains(((WriteParameterCommand)cmd).DeviceParameter.InternalName))
                                                    {
                                                        ignoreCount++; 
                                                        continue;
                                                    }
                                                }

                                                // importCount includes every accepted command type,
                                                // not only writes, and feeds both the loading
                                                // message and Count.
                                                importCount++;

                                                if (cmd is WriteParameterCommand)
                                                {
                                                    // For consecutive elements of one data block, only
                                                    // the last write keeps WriteValueToDevice set.
                                                    // Siblings share the InternalName text before the
                                                    // first '['. When the current element has no
                                                    // CanOpenAddress and the previous accepted entry is
                                                    // a sibling, that previous entry is switched off.
                                                    // Example: blk[0], blk[1], blk[2] in a row leave
                                                    // only blk[2] writing, if blk[1] and blk[2] have no
                                                    // CanOpenAddress. An accepted command of another
                                                    // kind in between ends the run, while dropped lines
                                                    // do not.
                                                    if (FilteredDeviceParameterList.IsDataBlockChild((cmd as WriteParameterCommand).DeviceParameter))
                                                    {
                                                        if (((cmd as WriteParameterCommand).DeviceParameter).CanOpenAddress == null && executionList.LastOrDefault() is WriteParameterCommand)
                                                        {
                                                            if (FilteredDeviceParameterList.IsDataBlockChild((executionList.Last() as WriteParameterCommand).DeviceParameter))
                                                            {
                                                                if (((cmd as WriteParameterCommand).DeviceParameter).InternalName.Split('[').First() ==
                                                                    (executionList.Last() as WriteParameterCommand).DeviceParameter.InternalName.Split('[').First())
                                                                {
                                                                    (executionList.Last() as WriteParameterCommand).WriteValueToDevice = false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Accepted commands keep their file order.
                                                executionList.Add(cmd);
                                            }
                                        }
                                    }
                                }
                            }

                            // Only a read that was not superseded updates the loading message and
                            // marks the file valid.
                            if (analyseContecxt == CurrentAnalyzeContext)
                            {
                                infoCmd.UpdateMessage(new LocalizedString(() => Resources.ImportCommand_LoadingDone, importCount, ignoreCount));
                                IsFileValid = true;
                            }
                        }
                        catch
                        {
                            // Any exception while opening, reading or parsing adds an error
                            // message and leaves IsFileValid false; commands parsed before the
                            // failure are still committed by the completion handler.
                            MessageCommand errorInfo = new MessageCommand();
                            ErrorMessageCommandResult cmd = new ErrorMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_ErrorReadingFile));
                            errorInfo.Add(cmd);
                            lock (((System.Collections.ICollection)Commands).SyncRoot)
                            {
                                Commands.Add(errorInfo);
                            }
                        }
                    };
                // Runs after DoWork, including after a caught exception, through the
                // synchronization context captured by RunWorkerAsync, if any. Only a run that is
                // still current commits its list and counters; completeAction is invoked either
                // way, including for a superseded run.
                worker.RunWorkerCompleted += delegate
                {
                    if (analyseContecxt == CurrentAnalyzeContext)
                    {
                        // ExecutionList is refilled in place rather than reassigned, so references
                        // held elsewhere see the new contents.
                        lock (((System.Collections.ICollection)ExecutionList).SyncRoot)
                        {
                            ExecutionList.Clear();
                            executionList.ForEach(x => ExecutionList.Add(x));
                        }

                        IgnoreCount = ignoreCount;
                        Count = importCount;
                        AnalyzedFilePath = FilePath;
                    }

                    if (completeAction != null)
                    {
                        completeAction();
                    }
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs ExecutionList asynchronously and returns at once; completeAction is invoked from
        /// the completion handler after the summary or cancel message is added. Device detection
        /// and the parameter monitor stay paused from here until that handler runs.
        /// </summary>
        public void Execute(Action completeAction = null)
        {
            IsComplete = false;
            IsCanceled = false;
            ExecutionProgress = 0;

            // Pauses parameter polling and registers this instance as a pause requester on the
            // device detector; the completion handler undoes both.
            DeviceParameterMonitor.Current.IsPausedTemporarily = true;
            DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.AddPauseRequester(this);

            lock (((System.Collections.ICollection)Commands).SyncRoot)
            {
                // Keeps only the first entry, the analysis status message, discarding the results
                // of a previous run.
                if (Commands.Count > 1)
                {
                    var cmdInfo = Commands.FirstOrDefault();
                    Commands.Clear();
                    Commands.Add(cmdInfo);
                }
            }
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                worker.DoWork += (s, a) =>
                    {
                        try
                        {
                            Thread.CurrentThread.Name ??= "ImportCommand.ExecuteThread";

                            System.Threading.AutoResetEvent resetEvent = new AutoResetEvent(false);
                            // If the latest committed analysis is not for FilePath, analyzes again
                            // and blocks this worker until the completion callback signals the
                            // event. This call passes no ignoreWriteProtection, so
                            // IgnoreWriteProtection is reset to false for the re-analysis, and
                            // Analyze rebuilds Commands with a new status message.
                            if (AnalyzedFilePath != FilePath)
                            {
                                Analyze(FilePath, () => resetEvent.Set());
                                resetEvent.WaitOne();
                            }

                            // counter is shared by every completion path below; nextProgressReport
                            // holds the next whole percentage worth reporting, so each percentage
                            // raises PropertyChanged at most once.
                            int counter = 0;
                            System.Threading.AutoResetEvent completeEvent = new AutoResetEvent(false);
                            var commands = new List<ICommandLineCommand>();
                            // Maps each started command to whether its callback or exception has
                            // been seen; hasUncompleted reads it to serialize commands.
                            var commandStates = new Dictionary<ICommandLineCommand, bool>();
                            int nextProgressReport = 1;

                            // delay -> otherwise the file information may not be done yet
                            Thread.Sleep(500);

                            // Returning from the lambda skips only the current command, so once
                            // IsCanceled is set every remaining command is skipped without
                            // executing.
                            ExecutionList.ForEach(x =>
                                {
                                    if (IsCanceled)
                                    {
                                        return;
                                    }

                                    // Commands whose original text starts with the same first
                                    // token run one after another; once the wait times out the
                                    // command runs anyway.
                                    string cmdPart = getCommandPart(x.OriginalCommand);
                                    // wait till read or write of cmdPart is done, max. 5 sec
                                    int i = 0;
                                    while (hasUncompleted(commandStates, cmdPart) && i++ < 50)
                                    {
                                        Thread.Sleep(100);
                                    }
                                    lock (((System.Collections.ICollection)commandStates).SyncRoot)
                                    {
                                        // Registered as pending before Execute starts, so a
                                        // callback that fires synchronously already finds its
                                        // entry.
                                        commandStates.Add(x, false);
                                    }
                                    try
                                    {
                                        // The success and failure callbacks share the same
                                        // bookkeeping: mark the command done, count it, report
                                        // progress, and signal completeEvent on the last command
                                        // or after cancellation.
                                        x.Execute(null,
                                            y =>
                                            {
                                                try
                                                {
                                                    lock (((System.Collections.ICollection)commandStates).SyncRoot)
                                                    {
                                                        commandStates[x] = true;
                                                    }
                                                    counter++;
                                                    // Rounds to a whole percentage of
                                                    // ExecutionList.Count. Example with 200 commands:
                                                    // the first completion gives Math.Round(0.5) = 0 and
                                                    // reports nothing; the second gives 1, reports it
                                                    // and sets nextProgressReport to 2; the third gives
                                                    // Math.Round(1.5) = 2, which is reported next.
                                                    var executionProgress = (int)Math.Round(counter * 100.0 / ExecutionList.Count);
                                                    if (executionProgress >= nextProgressReport)
                                                    {
                                                        if (ApplicationContext.SynchronizationContext == null)
                                                        {
                                                            ExecutionProgress = executionProgress;
                                                        }
                                                        else
                                                        {
                                                            // Send blocks this thread until the update has run
                                                            // on the application context, so PropertyChanged is
                                                            // raised there.
                                                            ApplicationContext.SynchronizationContext.Send(delegate { ExecutionProgress = executionProgress; }, null);
                                                        }

                                                        nextProgressReport = executionProgress + 1;
                                                    }
                                                    // completeEvent only shortens the 100 ms waits of
                                                    // the loop below, which exits on counter or
                                                    // IsCanceled.
                                                    if (counter == ExecutionList.Count || IsCanceled)
                                                    {
                                                        completeEvent.Set();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged to the device shell status and not
                                                    // rethrown.
                                                    DeviceModel?.DeviceShell?.Status.AddMessage("Import Command Errors", ex, "Exception during single execute success action");
                                                }
                                            },
                                            y =>
                                            {
                                                try
                                                {
                                                    lock (((System.Collections.ICollection)commandStates).SyncRoot)
                                                    {
                                                        commandStates[x] = true;
                                                    }
                                                    counter++;
                                                    var executionProgress = (int)Math.Round(counter * 100.0 / ExecutionList.Count);
                                                    if (executionProgress >= nextProgressReport)
                                                    {
                                                        if (ApplicationContext.SynchronizationContext == null)
                                                        {
                                                            ExecutionProgress = executionProgress;
                                                        }
                                                        else
                                                        {
                                                            ApplicationContext.SynchronizationContext.Send(
                                                                delegate
                                                                {
                                                                    ExecutionProgress = executionProgress;
                                                                },
                                                                null);
                                                        }

                                                        nextProgressReport = executionProgress + 1;
                                                    }
                                                    if (counter == ExecutionList.Count || IsCanceled)
                                                    {
                                                        completeEvent.Set();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    DeviceModel?.DeviceShell?.Status.AddMessage("Import Command Errors", ex, "Exception during single execute fail action");
                                                }
                                            },
                                            System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A synchronous exception from Execute counts the command
                                        // as finished, so the final wait does not depend on a
                                        // callback for it.
                                        DeviceModel?.DeviceShell?.Status.AddMessage("Import Command Errors", ex, "Exception during single execute");
                                        try
                                        {
                                            lock (((System.Collections.ICollection)commandStates).SyncRoot)
                                            {
                                                commandStates[x] = true;
                                            }
                                            counter++;
                                            var executionProgress = (int)Math.Round(counter * 100.0 / ExecutionList.Count);
                                            if (executionProgress >= nextProgressReport)
                                            {
                                                if (ApplicationContext.SynchronizationContext == null)
                                                {
                                                    ExecutionProgress = executionProgress;
                                                }
                                                else
                                                {
                                                    ApplicationContext.SynchronizationContext.Send(delegate { ExecutionProgress = executionProgress; }, null);
                                                }

                                                nextProgressReport = executionProgress + 1;
                                            }
                                            if (counter == ExecutionList.Count || IsCanceled)
                                            {
                                                completeEvent.Set();
                                            }
                                        }
                                        catch (Exception exI)
                                        {
                                            DeviceModel?.DeviceShell?.Status.AddMessage("Import Command Errors", exI, "Exception during single execute exception handling");
                                        }
                                    }
                                    // Executed commands are collected locally and flushed into
                                    // Commands every 150, followed by a pause of 100 ms for a
                                    // virtual connection and 1 s otherwise.
                                    commands.Add(x);
                                    if (commands.Count >= 150)
                                    {
                                        lock (((System.Collections.ICollection)Commands).SyncRoot)
                                        {
                                            // Without a synchronization context the range is added
                                            // on this thread; otherwise Send marshals the add and
                                            // blocks until done, all while the Commands lock is
                                            // held.
                                            if (ApplicationContext.SynchronizationContext == null)
                                            {
                                                Commands.AddRange(commands);
                                            }
                                            else
                                            {
                                                ApplicationContext.SynchronizationContext.Send(delegate { Commands.AddRange(commands); }, null);
                                            }
                                        }
                                        // Cleared only after the add has returned, so the batch is
                                        // not changed while being copied.
                                        commands.Clear();
                                        if (DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual)
                                        {
                                            Thread.Sleep(100);
                                        }
                                        else
                                        {
                                            Thread.Sleep(1000);
                                        }
                                    }
                                });

                            // Waits until every command has reported or the run is canceled; with
                            // an empty ExecutionList the loop does not run.
                            while (counter < ExecutionList.Count && IsCanceled == false)
                            {
                                completeEvent.WaitOne(100);
                            }

                            // Flushes the last partial batch, which also holds commands run before
                            // a cancellation.
                            lock (((System.Collections.ICollection)Commands).SyncRoot)
                            {
                                if (ApplicationContext.SynchronizationContext == null)
                                {
                                    Commands.AddRange(commands);
                                }
                                else
                                {
                                    ApplicationContext.SynchronizationContext.Send(delegate { Commands.AddRange(commands); }, null);
                                }
                            }

                            // Delays the completion handler, and with it IsComplete and the
                            // summary, by one second.
                            Thread.Sleep(1000);
                        }
                        catch (Exception ex)
                        {
                            // Any other exception ends the worker; the completion handler still
                            // runs, releases the pauses and writes a summary.
                            DeviceModel?.DeviceShell?.Status.AddMessage("Import Command Errors", ex, "Exception in execute thread");
                        }
                    };

                // Runs through the synchronization context captured by RunWorkerAsync, if any.
                // Releases the pauses taken at the start, then adds either a summary or a cancel
                // message before invoking completeAction.
                worker.RunWorkerCompleted += (s, a) =>
                    {
                        IsComplete = true;

                        DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.RemovePauseRequester(this);
                        DeviceParameterMonitor.Current.IsPausedTemporarily = false;

                        if (IsCanceled == false)
                        {
                            MessageCommand endInfo = new MessageCommand();

                            // Counts error results across every entry of Commands, including the
                            // analysis status entry and any error added while reading the file.
                            ErrorCount = Commands
                                .SelectMany(x => x.Results)
                                .OfType<ErrorMessageCommandResult>()
                                .Count();
                            if (ErrorCount > 0)
                            {
                                // Count - ErrorCount is reported as the number of successful
                                // commands, with Count taken from the committed analysis.
                                endInfo.Add(new ErrorMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_FinishedWithError, Count - ErrorCount, ErrorCount)));
                                // Add for a larger file more result for analysing
                                if (Commands.Count() > 20 && Commands.Count() / ErrorCount >= 3)
                                {
                                    // The list is added only when Commands has more than 20
                                    // entries and the integer quotient of entries by errors is at
                                    // least 3. Example: 30 entries with 10 errors gives 3 and
                                    // lists them; 11 errors gives 2 and leaves only the one-line
                                    // summary.
                                    endInfo.Add(new InfoMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_BeginListOfOccurredErrors)));
                                    // Copies every result of each failing command, not only its
                                    // error results, and repeats the summary after the list.
                                    foreach (var x in Commands.Where(cmd => cmd.Results.OfType<ErrorMessageCommandResult>().Any()).ToList())
                                    {
                                        foreach (var y in x.Results)
                                        {
                                            endInfo.Add(y);
                                        }
                                    }
                                    endInfo.Add(new InfoMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_EndListOfOccurredErrors)));
                                    endInfo.Add(new ErrorMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_FinishedWithError, Count - ErrorCount, ErrorCount)));
                                }
                            }
                            else
                            {
                                // Reports Count as the number of imported commands.
                                endInfo.Add(new SuccessMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_FinishedWithNoError, Count)));
                            }

                            lock (((System.Collections.ICollection)Commands).SyncRoot)
                            {
                                Commands.Add(endInfo);
                            }
                        }
                        else
                        {
                            // Canceled
                            MessageCommand endInfo = new MessageCommand();
                            // After a cancel no error count is computed, so ErrorCount keeps its
                            // previous value.
                            endInfo.Add(new ErrorMessageCommandResult(new LocalizedString(() => Resources.ImportCommand_CancelMessage)));
                            lock (((System.Collections.ICollection)Commands).SyncRoot)
                            {
                                Commands.Add(endInfo);
                            }
                        }

                        if (completeAction != null)
                        {
                            completeAction();
                        }
                    };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Synchronous import without group, writability or ignore-list filters: reads the whole
        /// file, parses each non-comment line with the internal read and write parsers, then
        /// executes each command with empty callbacks. Unlike Analyze, the reader uses UTF-8 unless
        /// a byte order mark says otherwise. Exceptions propagate to the caller, and Commands,
        /// ExecutionList and progress are not touched.
        /// </summary>
        public void DirectImport(string filePath)
        {
            List<ICommandLineCommand> executionList = new List<ICommandLineCommand>();

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        // Commented lines are skipped outright here rather than parsed and
                        // counted.
                        if (line.TrimStart().StartsWith(";"))
                        {
                            continue;
                        }
                        var cmd = parseInternalCommand(trimComments(line));
                        if (cmd != null)
                        {
                            executionList.Add(cmd);
                        }
                    }
                }
            }

            // Reading finishes before the first command executes, so an exception while reading
            // aborts before anything runs.
            foreach (var cmd in executionList)
            {
                cmd.Execute(() => { }, x => { }, x => { }, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the low six bits of the hexadecimal value written to element [0] of the named
        /// options parameter, or null when the file is missing, no line matches, the first matching
        /// line does not parse, or any exception occurs.
        /// </summary>
        public int? ReadOptionsRevisionNumberFromFile(string optionsName, string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            while (!sr.EndOfStream)
                            {
                                var line = sr.ReadLine();

                                // Only the first line starting with the name followed by "[0]" is
                                // examined; if it does not parse, the search ends rather than
                                // moving on to later lines.
                                if (line.StartsWith($"{optionsName}[0]"))
                                {
                                    var cmd = parseInternalCommand(trimComments(line)) as WriteParameterCommand;
                                    // Every "0x" in the parameter text is removed before parsing
                                    // it as hexadecimal with the invariant culture.
                                    if (cmd == null || !int.TryParse(cmd.CommandParameter.Replace("0x", ""), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var revisionNumber))
                                    {
                                        break;
                                    }

                                    // Casting to uint before masking keeps the six bits right for
                                    // values parsed as negative. Example: "0x1C5" is 453 and 453 &
                                    // 0x3F is 5; "FFFFFFFF" parses as -1 and yields 63.
                                    return (int)((uint)revisionNumber & 0x3F);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// True when any registered command with the same first token is still pending; each key's
        /// token is recomputed under the lock.
        /// </summary>
        private static bool hasUncompleted(Dictionary<ICommandLineCommand, bool> commandStates, string commandPart)
        {
            lock (((System.Collections.ICollection)commandStates).SyncRoot)
            {
                return commandStates.Any(x => getCommandPart(x.Key.OriginalCommand) == commandPart && x.Value == false);
            }
        }

        /// <summary>
        /// Returns the first space- or tab-separated token, for example "cmd" for "  cmd a 1". Null
        /// text, or text that is empty or all blanks, yields null, and null tokens compare equal in
        /// hasUncompleted.
        /// </summary>
        private static string getCommandPart(string command)
        {
            if (command == null)
            {
                return null;
            }
            else
            {
                return command.TrimStart().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            }
        }

        /// <summary>
        /// Only sets the flag polled by Execute's loop and callbacks; it does not stop a running
        /// Analyze, which only another Analyze call supersedes.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
        }

        /// <summary>
        /// With ImportAllParameter true every parameter passes. Otherwise a parameter passes only
        /// if its "grp" attribute is "app", "com" or "man" and the matching flag is set; a
        /// parameter without that attribute is rejected.
        /// </summary>
        private bool matchGroupFilter(DeviceParameter deviceParameter)
        {
            if (ImportAllParameter == false)
            {
                if (ImportApplicationParameter && deviceParameter.Attributes.ContainsKey("grp") && deviceParameter.Attributes["grp"] == "app")
                {
                    return true;
                }
                if (ImportCommunicationParameter && deviceParameter.Attributes.ContainsKey("grp") && deviceParameter.Attributes["grp"] == "com")
                {
                    return true;
                }
                if (ImportManufacturerParameter && deviceParameter.Attributes.ContainsKey("grp") && deviceParameter.Attributes["grp"] == "man")
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the six parsers anew for every line and returns the first successful parse, so
        /// their order decides the command type when more than one could accept the text; null
        /// means none accepted it. Write commands get IgnoreWriteProtection only when it is true,
        /// otherwise the parser's own setting stays.
        /// </summary>
        private ICommandLineCommand parseCommand(string lineWithoutComments)
        {
            List<ICommandParser> commandParsers = new List<ICommandParser>();
            commandParsers.Add(new ReadParameterCommandParser(DeviceModel.DeviceShell, false, false));
            commandParsers.Add(new WriteParameterCommandParser(DeviceModel.DeviceShell, false, false));
            commandParsers.Add(new NetworkManagementCommandParser(DeviceModel.DeviceShell, false, false));
            commandParsers.Add(new BootLoaderCommandParser(DeviceModel.DeviceShell, false));
            commandParsers.Add(new ContinuousCommandParser(DeviceModel.DeviceShell, false));
            commandParsers.Add(new WaitCommandParser(DeviceModel.DeviceShell, false));

            foreach (var parser in commandParsers)
            {
                ICommandLineCommand cmd = null;
                if (parser.Parse(lineWithoutComments, out cmd))
                {
                    var writeCmd = cmd as WriteParameterCommand;
                    if (writeCmd != null && IgnoreWriteProtection == true)
                    {
                        writeCmd.IgnoreWriteProtection = true;
                    }
                    return cmd;
                }
            }

            return null;
        }

        /// <summary>
        /// A narrower chain of only the read and write parsers, each built with its first flag set
        /// to true, used by DirectImport and ReadOptionsRevisionNumberFromFile; it does not apply
        /// IgnoreWriteProtection.
        /// </summary>
        private ICommandLineCommand parseInternalCommand(string lineWithoutComments)
        {
            List<ICommandParser> commandParsers = new List<ICommandParser>();
            commandParsers.Add(new ReadParameterCommandParser(DeviceModel.DeviceShell, true, false));
            commandParsers.Add(new WriteParameterCommandParser(DeviceModel.DeviceShell, true, false));

            foreach (var parser in commandParsers)
            {
                ICommandLineCommand cmd = null;
                if (parser.Parse(lineWithoutComments, out cmd))
                {
                    return cmd;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes leading semicolons one character at a time, dropping any whitespace before each
        /// one too. Example: "  ;;x" becomes " ;;x", then ";;x", ";x" and finally "x"; a line
        /// without a leading semicolon comes back unchanged.
        /// </summary>
        private static string trimComments(string line)
        {
            if (line.TrimStart().StartsWith(";"))
            {
                return trimComments(line.Substring(1));
            }
            return line;
        }
    }
}
