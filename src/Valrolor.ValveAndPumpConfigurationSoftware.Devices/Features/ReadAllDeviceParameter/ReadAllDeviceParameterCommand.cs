/*
 * Reads a filtered list of device parameters on a BackgroundWorker and reports each per-parameter
 * read command into Commands for display, along with a percentage in ExecutionProgress. Execute
 * pauses the parameter monitor and the device detector, then builds one ReadParameterCommand per
 * list entry and starts each read. It hands finished commands to the UI thread in batches through
 * ReportProgress and waits until every read callback has arrived or a cancel is seen. On
 * completion it resumes monitoring, appends one summary command (success, error count, worker
 * error or cancel) and invokes the optional callback. Cancel only sets a flag that the loop, the
 * read callbacks and the progress handler check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ReadAllDeviceParameter
{
    public class ReadAllDeviceParameterCommand : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Set by Cancel and read by the worker loop, the read callbacks and the progress handler;
        /// once true, the remaining reads are skipped and later batches are dropped.
        /// </summary>
        private bool _isCanceled;
        private bool _isComplete;
        /// <summary>
        /// Percentage from 0 to 100, recomputed in each read callback from the callbacks received
        /// so far.
        /// </summary>
        private double _executionProgress;
        private IDataCollection<ICommandLineCommand> _commands;

        /// <summary>
        /// DeviceShell is dereferenced directly here, so deviceModel must not be null for this
        /// overload, although the rest of the class tolerates a null DeviceModel.
        /// </summary>
        public ReadAllDeviceParameterCommand(IDeviceModel deviceModel, bool readOnlyUninitialized, bool readHighAccessLevel)
            : this(deviceModel, deviceModel.DeviceShell.DeviceParameterList, readOnlyUninitialized, readHighAccessLevel)
        {
        }

        public ReadAllDeviceParameterCommand(IDeviceModel deviceModel, IDeviceParameterList deviceParameterList,
            bool readOnlyUninitialized = false, bool readHighAccessLevel = true)
        {
            DeviceModel = deviceModel;
            ReadAllDeviceParameterList = new ReadAllDeviceParameterList(deviceParameterList, readOnlyUninitialized, readHighAccessLevel, true);
        }

        public bool IsCanceled
        {
            get { return _isCanceled; }
            private set
            {
                if (value != _isCanceled)
                {
                    _isCanceled = value;
                    OnPropertyChanged<ReadAllDeviceParameterCommand>(x => x.IsCanceled);
                }
            }
        }

        public bool IsComplete
        {
            get { return _isComplete; }
            private set
            {
                if (value != _isComplete)
                {
                    _isComplete = value;
                    OnPropertyChanged<ReadAllDeviceParameterCommand>(x => x.IsComplete);
                }
            }
        }

        public double ExecutionProgress
        {
            get { return _executionProgress; }
            private set
            {
                if (value != _executionProgress)
                {
                    _executionProgress = value;
                    OnPropertyChanged<ReadAllDeviceParameterCommand>(x => x.ExecutionProgress);
                }
            }
        }

        public IDeviceModel DeviceModel { get; }

        /// <summary>
        /// Created lazily on first use. Its ICollection.SyncRoot is the lock for every write from
        /// the progress and completion handlers, so the factory's collection must implement
        /// ICollection or those locks throw.
        /// </summary>
        public IDataCollection<ICommandLineCommand> Commands
        {
            get { return _commands ?? (_commands = CollectionFactory.Create<ICommandLineCommand>()); }
        }

        /// <summary>
        /// Number of read commands built in the current run, set on the worker thread and used as
        /// the total in the summary messages.
        /// </summary>
        private int Count { get; set; }

        private ReadAllDeviceParameterList ReadAllDeviceParameterList { get; }

        public IList<DeviceParameter> GetUninitializedHighAccessLevelDeviceParameter()
        {
            return ReadAllDeviceParameterList.GetUninitializedHighAccessLevelDeviceParameter();
        }

        public void Execute(Action completeAction = null)
        {
            // Clears output and state from any earlier run, so the same instance can be executed
            // again.
            Commands.Clear();
            ExecutionProgress = 0;
            IsCanceled = false;
            IsComplete = false;

            // Both pauses are lifted in RunWorkerCompleted, which BackgroundWorker raises even
            // when DoWork throws; a missing detector anywhere in the null-conditional chain simply
            // skips registration.
            DeviceParameterMonitor.Current.IsPausedTemporarily = true;
            DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.AddPauseRequester(this);

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;

                // Start the background task
                worker.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    // Pool threads may already carry a name, so a name is assigned only when none
                    // is set.
                    Thread.CurrentThread.Name ??= $"{nameof(ReadAllDeviceParameterCommand)}.Execute";

                    var loadingCommand = new ReadAllCommand();

                    var loadingStatus = new InfoMessageCommandResult(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_Loading));
                    loadingCommand.Add(loadingStatus);
                    // The percentage argument is used as a tag: 0 means a single command, 1 means
                    // a list batch; the handler below branches on it.
                    worker.ReportProgress(0, loadingCommand);

                    var executionList = ReadAllDeviceParameterList.Select(x => new ReadParameterCommand(x)).ToList();
                    Count = executionList.Count;

                    // The loading command was already handed to the UI, so this updates the shown
                    // message in place with the total.
                    loadingStatus.UpdateMessage(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_LoadingDone, Count));
                    Thread.Sleep(250);

                    // counter is advanced in the read callbacks. With 200 reads, each callback
                    // adds 0.5 to ExecutionProgress, and the 200th sets it to 100 and signals
                    // completeEvent.
                    int counter = 0;
                    AutoResetEvent completeEvent = new AutoResetEvent(false);

                    List<ICommandLineCommand> commands = new List<ICommandLineCommand>();

                    executionList.ForEach(x =>
                    {
                        // Returning here skips only this element; ForEach still visits the rest,
                        // and each one is skipped the same way.
                        if (IsCanceled)
                        {
                            return;
                        }

                        x.Execute(() =>
                        {
                            counter++;
                            ExecutionProgress = (counter * 100.0) / executionList.Count;

                            if (counter == executionList.Count || IsCanceled)
                            {
                                completeEvent.Set();
                            }
                        }, null, null, LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture);

                        Thread.Sleep(5);

                        // Commands are added right after their read is started and forwarded in
                        // copies, because the list is cleared next. For 120 reads, two batches of
                        // 50 go out here and the last 20 go out after the wait.
                        lock (((System.Collections.ICollection)commands).SyncRoot)
                        {
                            commands.Add(x);
                            if(commands.Count >= 50)
                            {
                                worker.ReportProgress(1, new List<ICommandLineCommand>(commands));
                                commands.Clear();
                            }
                        }
                    });

                    // Waiting in 100 ms slices lets a cancel end the loop within about 100 ms even
                    // when no callback sets the event.
                    while (counter < executionList.Count && !IsCanceled)
                    {
                        completeEvent.WaitOne(100);
                    }

                    // Flushes whatever is left from the batching, which may be an empty list.
                    lock (((System.Collections.ICollection)commands).SyncRoot)
                    {
                        worker.ReportProgress(1, new List<ICommandLineCommand>(commands));

                        commands.Clear();
                    }

                    // RunWorkerCompleted, and with it IsComplete and the summary, follows only
                    // after this two-second pause.
                    Thread.Sleep(2000);
                };

                // Notify the UI about the progress
                worker.ProgressChanged += delegate (object s, ProgressChangedEventArgs args)
                {
                    // Batches that arrive after a cancel are dropped; the summary added in
                    // RunWorkerCompleted is not affected.
                    if (IsCanceled)
                    {
                        return;
                    }

                    lock ((Commands as System.Collections.ICollection).SyncRoot)
                    {
                        if (args.ProgressPercentage == 0)
                        {
                            Commands.Add(args.UserState as ICommandLineCommand);
                            return;
                        }

                        (args.UserState as IList<ICommandLineCommand>).ToList().ForEach(x => Commands.Add(x));
                    }
                };

                worker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
                {
                    // Set before the summary is appended, so an observer reacting to IsComplete
                    // can still see Commands without the final entry.
                    IsComplete = true;

                    DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.RemovePauseRequester(this);
                    DeviceParameterMonitor.Current.IsPausedTemporarily = false;

                    // args.Error is set when DoWork threw; only its message is shown, and no count
                    // summary is built.
                    if (args.Error != null)
                    {
                        var errorCommand = new ReadAllCommand();

                        errorCommand.Add(new ErrorMessageCommandResult(new LocalizedString(() => args.Error.Message)));

                        lock ((Commands as System.Collections.ICollection).SyncRoot)
                        {
                            Commands.Add(errorCommand);
                        }
                    }
                    else if (!IsCanceled)
                    {
                        var readAllCommand = new ReadAllCommand();

                        // Counts error results across every entry in Commands. With Count 100 and
                        // 5 error results, the message receives 95 and 5.
                        var count = Commands.SelectMany(x => x.Results).OfType<ErrorMessageCommandResult>().Count();

                        if (count > 0)
                        {
                            readAllCommand.Add(
                                new ErrorMessageCommandResult(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_FinishedWithError, Count - count, count)));
                            // Integer division, and Commands also holds the loading entry. With
                            // 101 entries and 5 errors, 101/5 = 20 and the detailed list is shown;
                            // with 40 errors, 101/40 = 2 and it is not.
                            if (Commands.Count() > 20 && Commands.Count() / count >= 3)
                            {
                                readAllCommand.Add(new InfoMessageCommandResult(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_BeginListOfOccurredErrors)));
                                // Copies every result of each failing command, including non-error
                                // results, then repeats the summary after the list.
                                foreach (var cwe in Commands.Where(cmd => cmd.Results.OfType<ErrorMessageCommandResult>().Any()).ToList())
                                {
                                    foreach (var error in cwe.Results)
                                    {
                                        readAllCommand.Add(error);
                                    }
                                }
                                readAllCommand.Add(new InfoMessageCommandResult(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_EndListOfOccurredErrors)));
                                readAllCommand.Add(
                                    new ErrorMessageCommandResult(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_FinishedWithError, Count - count, count)));
                            }
                        }
                        else
                        {
                            readAllCommand.Add(new SuccessMessageCommandResult(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_FinishedWithNoError, Count)));
                        }

                        lock ((Commands as System.Collections.ICollection).SyncRoot)
                        {
                            Commands.Add(readAllCommand);
                        }
                    }
                    else
                    {
                        // Canceled run: only a cancel message is added, without counts.
                        var readAllCommand = new ReadAllCommand();

                        readAllCommand.Add(new ErrorMessageCommandResult(new LocalizedString(() => Properties.Resources.ReadAllDeviceParameterCommand_CancelMessage)));

                        lock ((Commands as System.Collections.ICollection).SyncRoot)
                        {
                            Commands.Add(readAllCommand);
                        }
                    }

                    // Runs after the summary has been appended, on the thread that raises
                    // RunWorkerCompleted.
                    completeAction?.Invoke();
                };

                // Kick off the asynchronous worker
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reads already started are not stopped; the worker notices the flag between reads or
        /// within one wait slice, flushes the remaining batch and still waits two seconds before
        /// completing.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
        }
    }
}
