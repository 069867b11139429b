/*
 * Writes every parameter that the filtered list accepts on a background worker, then re-reads the
 * readable parameters those writes influence. Execute resets state, pauses the parameter monitor
 * and the device detector, and starts a BackgroundWorker. Its DoWork wraps each parameter in a
 * write command, counts completions through a shared callback, and sends finished commands in
 * batches to ProgressChanged, which appends them to Commands. The Completed handler lifts the
 * pauses, sets IsComplete and appends a summary command or a cancel message. Cancel only sets
 * IsCanceled, which the loops, the wait and the progress handler check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.WriteAllDeviceParameter.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.WriteAllDeviceParameter
{
    /// <summary>
    /// The class <see cref="WriteAllDeviceParameterCommand"/> writes all filtered device parameters to the device.
    /// Afterwards it reads all unique readable influenced device parameters of the written device parameters.
    /// </summary>
    public class WriteAllDeviceParameterCommand : NotifyPropertyChangedItem
    {
        #region constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WriteAllDeviceParameterCommand"/>.
        /// </summary>
        /// <param name="deviceModel">Device model whose parameters get written.</param>
        public WriteAllDeviceParameterCommand(IDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            // The filtered list is built once, here; each Execute call writes whatever this list
            // yields at the time the worker enumerates it.
            WriteAllDeviceParameterList = new WriteAllDeviceParameterList(deviceModel.DeviceShell.DeviceParameterList);
        }

        #endregion


        #region properties
        
        /// <summary>
        /// Only Cancel sets this to true, and Execute resets it to false; change notification is
        /// raised only when the value actually changes.
        /// </summary>
        public bool IsCanceled
        {
            get => this._isCanceled;

            private set
            {
                if (value != this._isCanceled)
                {
                    this._isCanceled = value;
                    OnPropertyChanged<WriteAllDeviceParameterCommand>(x => x.IsCanceled);
                }
            }
        }

        
        public bool IsComplete
        {
            get => this._isComplete;

            private set
            {
                if (value != this._isComplete)
                {
                    this._isComplete = value;
                    OnPropertyChanged<WriteAllDeviceParameterCommand>(x => x.IsComplete);
                }
            }
        }
        
        public IDeviceModel DeviceModel { get; }

        /// <summary>
        /// Ranges from 0 to 100 and is computed as completed writes times 100 divided by the number
        /// of writes.
        /// </summary>
        public double ExecutionProgress
        {
            get => this._executionProgress;

            private set
            {
                if (value != this._executionProgress)
                {
                    this._executionProgress = value;
                    OnPropertyChanged<WriteAllDeviceParameterCommand>(x => x.ExecutionProgress);
                }
            }
        }

        /// <summary>Gets a list with all commands.</summary>
        public IDataCollection<ICommandLineCommand> Commands => this._commands ??= CollectionFactory.Create<ICommandLineCommand>();

        #endregion


        #region methods

        /// <summary>Executes this command.</summary>
        /// <param name="completeAction">Action to perform when this command is complete.</param>
        public void Execute(Action completeAction = null)
        {
            // Resetting before the worker starts means each run begins with an empty command list
            // and zero progress.
            this.Commands.Clear();
            this.ExecutionProgress = 0;
            this.IsCanceled = false;
            this.IsComplete = false;

            DeviceParameterMonitor.Current.IsPausedTemporarily = true;
            // The command instance itself is the pause requester, so Completed must remove this
            // same instance to lift the pause.
            DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.AddPauseRequester(this);

            var worker = new BackgroundWorker();

            try
            {
                worker.WorkerReportsProgress = true;
                worker.DoWork += (s, a) =>
                    {
                        Thread.CurrentThread.Name ??= "WriteAllDeviceParameterCommand.Execute";

                        var progressCmd = new WriteAllCommand();
                        var loadingMsg = new InfoMessageCommandResult(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_Loading));

                        progressCmd.Add(loadingMsg);

                        // Percentage 0 tells ProgressChanged that UserState is a single command,
                        // while batches use percentage 1 with a list.
                        worker.ReportProgress(0, progressCmd);

                        var executionList = this.WriteAllDeviceParameterList.Select(x => new WriteParameterCommand(x)).ToList();
                        // Kept for the summary messages that Completed builds.
                        this.Count = executionList.Count;

                        loadingMsg.UpdateMessage(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_LoadingDone, this.Count));

                        Thread.Sleep(250);

                        var counter = 0;
                        var completeEvent = new AutoResetEvent(false);
                        var commands = new List<ICommandLineCommand>();
                        // Passed to every write command as its completion callback. With 40
                        // writes, the 10th call sets progress to 25.0; the 40th call, or any call
                        // after a cancel, signals completeEvent.
                        var progressAction = new Action(() =>
                            {
                                counter++;
                                this.ExecutionProgress = counter * 100.0 / executionList.Count;

                                if (counter == executionList.Count || this.IsCanceled)
                                    completeEvent.Set();
                            });

                        executionList.ForEach(x =>
                            {
                                if (this.IsCanceled)
                                    return;

                                x.Execute(progressAction, null, null, LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture);
                                Thread.Sleep(5);

                                lock (((ICollection)commands).SyncRoot)
                                {
                                    commands.Add(x);
                                    // Copies are handed over so the local list can be cleared and
                                    // reused. For example, 120 writes give batches of 50 and 50
                                    // here, and the last 20 are sent after the wait.
                                    if (commands.Count >= 50)
                                    {
                                        worker.ReportProgress(1, new List<ICommandLineCommand>(commands));
                                        commands.Clear();
                                    }
                                }
                            });

                        // Waits in 100 ms slices so that a cancel is noticed even when no further
                        // callback arrives. With an empty list, 0 < 0 is false and the loop is
                        // skipped.
                        while (counter < executionList.Count && !this.IsCanceled)
                            _ = completeEvent.WaitOne(100);

                        lock (((ICollection)commands).SyncRoot)
                        {
                            // Flushes whatever is left after the last full batch; the list sent
                            // may be empty.
                            worker.ReportProgress(1, new List<ICommandLineCommand>(commands));
                            commands.Clear();
                        }

                        Thread.Sleep(2000);

                        // Distinct ensures that a parameter influenced by several written
                        // parameters is read only once; parameters that are not readable are
                        // dropped.
                        var cmd = executionList.SelectMany(x => x.DeviceParameter.InfluencedDeviceParameterList).Distinct().Where(x => x.IsReadable).ToList();
                        cmd.ForEach(x =>
                            {
                                if (this.IsCanceled)
                                    return;

                                // The read result is discarded, and cancelling stops the remaining
                                // reads.
                                _ = DeviceModel.DeviceShell.Read(x, true, true, true);
                            });
                    };
                worker.ProgressChanged += (s, a) =>
                    {
                        // Once cancelled, arriving batches are dropped, so Commands keeps only
                        // what came in before the cancel.
                        if (this.IsCanceled)
                            return;

                        lock (((ICollection)this.Commands).SyncRoot)
                            if (a.ProgressPercentage == 0)
                                this.Commands.Add(a.UserState as ICommandLineCommand);
                            else
                                (a.UserState as IList<ICommandLineCommand>).ToList().ForEach(x => this.Commands.Add(x));
                    };
                // Completed is a local function, so it captures completeAction from this call.
                worker.RunWorkerCompleted += Completed;
                worker.RunWorkerAsync();
            }
            finally
            {
                worker.Dispose();
            }

            void Completed(object s, RunWorkerCompletedEventArgs a)
            {
                // Releases the two pauses that Execute set before the worker started.
                DeviceModel?.DeviceShell?.FieldBusInterface?.DeviceDetector?.RemovePauseRequester(this);
                DeviceParameterMonitor.Current.IsPausedTemporarily = false;

                this.IsComplete = true;

                if (!this.IsCanceled)
                {
                    var wac = new WriteAllCommand();

                    // Counts error results across every command in Commands, including the loading
                    // command, and adds one if the worker threw.
                    var errors = Commands.SelectMany(x => x.Results).OfType<ErrorMessageCommandResult>().Count() + (a.Error != null ? 1 : 0);

                    if (errors > 0)
                    {
                        // For example, Count 100 with 4 errors reports 96 successful writes and 4
                        // errors.
                        wac.Add(new ErrorMessageCommandResult(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_FinishedWithError, this.Count - errors, errors)));

                        // The detailed list is only added when there are more than 20 commands and
                        // at most about a third of them failed; the check uses integer division.
                        // With 30 commands, 10 errors gives 3 and the list is shown, while 11
                        // errors gives 2 and it is not.
                        if (Commands.Count() > 20 && (Commands.Count() / errors) >= 3)
                        {
                            wac.Add(new InfoMessageCommandResult(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_BeginListOfOccurredErrors)));
                            foreach (var cwe in Commands.Where(cmd => cmd.Results.OfType<ErrorMessageCommandResult>().Any()).ToList())
                            {
                                foreach (var z in cwe.Results)
                                    wac.Add(z);
                            }
                            wac.Add(new InfoMessageCommandResult(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_EndListOfOccurredErrors)));
                            // The summary is repeated after the error list so that it also appears
                            // at the end.
                            wac.Add(new ErrorMessageCommandResult(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_FinishedWithError, this.Count - errors, errors)));
                        }
                    }
                    else
                        wac.Add(new SuccessMessageCommandResult(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_FinishedWithNoError, this.Count)));

                    lock (((ICollection)this.Commands).SyncRoot)
                        this.Commands.Add(wac);
                }
                else
                {
                    var wac = new WriteAllCommand();
                    // On cancel, only this message is added, with no error count.
                    wac.Add(new ErrorMessageCommandResult(new LocalizedString(() => Resources.WriteAllDeviceParameterCommand_CancelMessage)));
                    lock (((ICollection)this.Commands).SyncRoot)
                        this.Commands.Add(wac);
                }

                // Invoked last in both branches, after the summary or cancel command is already in
                // Commands.
                completeAction?.Invoke();
            }
        }

        /// <summary>Cancels this instance.</summary>
        public void Cancel() => IsCanceled = true;

        #endregion


        #region fields

        /// <summary>
        /// Set in DoWork to the number of writes and read by Completed.
        /// </summary>
        private int Count { get; set; }

        private WriteAllDeviceParameterList WriteAllDeviceParameterList { get; }

        private double _executionProgress;

        private bool _isCanceled;

        private bool _isComplete;

        private IDataCollection<ICommandLineCommand> _commands;

        #endregion
    }
}
