/*
 * View model for an engineering console that sends text commands to the device in DeviceModel and
 * shows each command and its results in Commands. Typed text lives in NewCommandResult.Message.
 * ExecuteCommand starts a worker thread that takes and clears that text, splits it into lines and
 * records them in History. Each line is parsed by the help and changed prefixes first, then by a
 * chain of parsers, and inserted into Commands ahead of the input entry, which always stays last.
 * Commands start in batches of 50, and the thread waits for each batch to finish before starting
 * the next. The Up, Down, Tab and drag-and-drop commands edit the input through CurrentTextBox,
 * which they expect to be set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Controls;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.EngineeringInterface.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.EngineeringInterface
{
    public class EngineeringInterfaceViewModel : ViewModelBase
    {
        /// <summary>
        /// Every executed line, oldest first, excluding blank and ';' lines; read from the end
        /// using CurrentHistoryIndex.
        /// </summary>
        private List<string> History = new List<string>();
        /// <summary>
        /// Kept until the delayed focus restore clears it, so the setter's equality check ignores a
        /// second drop of the same parameter within that second.
        /// </summary>
        private DeviceParameter _droppedDeviceParameter;
        private IDataCollection<ICommandLineCommand> _commands;
        /// <summary>
        /// Only the change notification matters; its value just grows by one each time a command
        /// reports back.
        /// </summary>
        private int _scrollToBottomMarker;

        public EngineeringInterfaceViewModel(IDeviceModel deviceModel)
        {
            this.DeviceModel = deviceModel;
            this.NewCommandResult = new NewCommandResult(this.DeviceModel);

            // A drop is accepted only for integer or double parameters, and only while a text box
            // is known to insert into; handling it is done by the DroppedDeviceParameter setter.
            this.DropDeviceParameterCommand = new DelegateCommand<DragDropServiceDropEventArgs>(
                                                    x => (x.DragItem is IntegerDeviceParameter || x.DragItem is DoubleDeviceParameter) && this.CurrentTextBox != null,
                                                    x =>
                                                    {
                                                        if (x.DragItem is DeviceParameter deviceParameter)
                                                            this.DroppedDeviceParameter = deviceParameter;

                                                        return;
                                                    });

            // Enabled only while the input text is not an empty string.
            this.ExecuteCommand = new DelegateCommand(() => this.NewCommandResult.Message != "",
                                                      () =>
                                                      {
                                                          this.executeCommand();
                                                          return;
                                                      });

            // +1 steps one entry further back in history; Down's -1 steps toward the saved draft.
            this.UpCommand = new DelegateCommand(() =>
                                                 {
                                                     this.executeUpDown(1);
                                                     return;
                                                 });

            this.DownCommand = new DelegateCommand(() =>
                                                   {
                                                       this.executeUpDown(-1);
                                                       return;
                                                   });

            // After the suggestion replaces the input text, the caret is moved to its end so
            // typing continues after it.
            this.TabCommand = new DelegateCommand(() =>
                                                  {
                                                      this.NewCommandResult.ShowNextSuggestion();
                                                      this.CurrentTextBox.CaretIndex = this.NewCommandResult.Message.Length;
                                                      return;
                                                  });

            this.BackTabCommand = new DelegateCommand(() =>
                                                      {
                                                          this.NewCommandResult.ShowPreviousSuggestion();
                                                          this.CurrentTextBox.CaretIndex = this.NewCommandResult.Message.Length;
                                                          return;
                                                      });
        }

        public DelegateCommand<DragDropServiceDropEventArgs> DropDeviceParameterCommand { get; private set; }

        public DelegateCommand ExecuteCommand { get; private set; }

        public DelegateCommand UpCommand { get; private set; }

        public DelegateCommand DownCommand { get; private set; }

        public DelegateCommand TabCommand { get; private set; }

        public DelegateCommand BackTabCommand { get; private set; }

        public int ScrollToBottomMarker
        {
            get => this._scrollToBottomMarker;
            // Notifies only on a real change, so a repeated value raises nothing.
            private set
            {
                if (value != this._scrollToBottomMarker)
                {
                    this._scrollToBottomMarker = value;
                    this.OnPropertyChanged(nameof(this.ScrollToBottomMarker));
                }
            }
        }

        public IDeviceModel DeviceModel { get; private set; }

        public NewCommandResult NewCommandResult { get; }

        public bool ShowCanMessages
        {
            // Persisted in ApplicationSettings under this view model type and property name, with
            // false as the default; the setter raises the change through the callback it passes to
            // Set.
            get =>
                ApplicationSettings.Get<EngineeringInterfaceViewModel, bool>(false, nameof(this.ShowCanMessages));
            set => ApplicationSettings.Set<EngineeringInterfaceViewModel, bool>(value,
                                                                                () => this.OnPropertyChanged<EngineeringInterfaceViewModel>(vm => vm.ShowCanMessages),
                                                                                nameof(this.ShowCanMessages));
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public IDataCollection<ICommandLineCommand> Commands => this._commands ?? (this._commands = this.CreateCommands());

        private IDataCollection<ICommandLineCommand> CreateCommands()
        {
            IDataCollection<ICommandLineCommand> commands = CollectionFactory.Create<ICommandLineCommand>();
            // Starts with exactly one entry, the MessageCommand that holds the input line; inserts
            // at Count - 1 and the cls handling keep that entry last.
            commands.AddRange(this.ensureCommands());

            return commands;
        }

        /// <summary>
        /// Write-only: storing a new non-null parameter inserts its InternalName at the caret and
        /// schedules the focus to return.
        /// </summary>
        private DeviceParameter DroppedDeviceParameter
        {
            set
            {
                if (value != this._droppedDeviceParameter)
                {
                    this._droppedDeviceParameter = value;

                    if (this._droppedDeviceParameter == null)
                        return;

                    // Example: text "rd " with the caret at 3 and the name "ABC" gives "rd ABC"
                    // with the caret at 6, right after the inserted name.
                    int caretIndex = this.CurrentTextBox.CaretIndex;
                    this.CurrentTextBox.Text = this.CurrentTextBox.Text.Insert(caretIndex,
                                                                               this._droppedDeviceParameter.InternalName);
                    this.CurrentTextBox.CaretIndex = caretIndex + this._droppedDeviceParameter.InternalName.Length;


                    // The worker sleeps one second off the UI thread, then its completion handler
                    // gives focus back to the text box and clears the stored parameter so it can
                    // be dropped again; if the box is gone or not loaded, the parameter stays
                    // stored.
                    using (System.ComponentModel.BackgroundWorker backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += (s, a) =>
                                                   {
                                                       Thread.Sleep(1000);
                                                       return;
                                                   };
                        backgroundWorker.RunWorkerCompleted += (s, a) =>
                                                               {
                                                                   if (this.CurrentTextBox != null && this.CurrentTextBox.IsLoaded)
                                                                   {
                                                                       this.CurrentTextBox.Focus();
                                                                       this._droppedDeviceParameter = null;
                                                                   }

                                                                   return;
                                                               };

                        backgroundWorker.RunWorkerAsync();
                    }
                }
            }
        }

        public TextBox CurrentTextBox { get; set; }

        /// <summary>
        /// 0 means the live draft; n means the nth most recent History entry.
        /// </summary>
        private int CurrentHistoryIndex { get; set; }

        /// <summary>
        /// The draft saved when leaving index 0, shown again when navigation returns to 0.
        /// </summary>
        private string CurrentCommand { get; set; }

        /// <summary>
        /// Runs on the caller's thread and returns only after every started command in every batch
        /// has signalled completion, giving back all parsed commands, including unknown and help
        /// ones.
        /// </summary>
        public IEnumerable<ICommandLineCommand> AddRemoteControlCommand(string message)
        {
            IEnumerable<ICommandLineCommand> commandLineCommands = this.executeCommand(message, true);

            return commandLineCommands;
        }

        /// <summary>
        /// Example with History [a, b, c]: Up from 0 saves the draft and moves to index 1, showing
        /// History[2] = "c". Another Up shows "b". The index is clamped at 3, which shows "a". Down
        /// steps back until 0 shows the saved draft. Empty history does nothing.
        /// </summary>
        private void executeUpDown(int offset)
        {
            if (this.History.Count == 0)
                return;

            if (this.CurrentHistoryIndex == 0)
                this.CurrentCommand = this.NewCommandResult.Message;

            this.CurrentHistoryIndex += offset;
            // Keeps the index within 0 to History.Count, so it never points past the oldest entry.
            this.CurrentHistoryIndex = Math.Min(Math.Max(this.CurrentHistoryIndex, 0), this.History.Count);
            this.NewCommandResult.Message = this.CurrentHistoryIndex != 0
                                                ? this.History[this.History.Count - this.CurrentHistoryIndex]
                                                : this.CurrentCommand ?? "";
            this.CurrentTextBox.CaretIndex = this.NewCommandResult.Message.Length;
        }

        private void executeCommand()
        {
            // Running on a new thread keeps the batch waits off the caller; the input is read and
            // cleared on that thread.
            Thread commandLineExecutionThread = new Thread(
                () =>
                {
                    string message = this.NewCommandResult.Message;
                    this.NewCommandResult.Message = "";

                    this.executeCommand(message, false);
                    return;
                });
            commandLineExecutionThread.Start();
        }

        private IEnumerable<ICommandLineCommand> executeCommand(string message, bool isRemoteControlExecution)
        {
            List<ICommandLineCommand> commandLineCommands = new List<ICommandLineCommand>();

            // Lines are split only on "\r\n", and empty lines are dropped. A line whose first
            // non-blank character is ';' is a comment and is neither run nor added to History.
            IEnumerable<string> messageLines = message.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                                      .Where(x => !x.TrimStart().StartsWith(";"));

            // Any new execution ends history navigation and discards the saved draft.
            this.CurrentHistoryIndex = 0;
            this.CurrentCommand = null;
            this.History.AddRange(messageLines);

            // Within a batch, commands are started one after another without waiting; the thread
            // then blocks until every started command in the batch has signalled.
            foreach (var commandList in this.Split<string>(messageLines.ToList(), 50))
            {
                List<AutoResetEvent> autoResetEvents = new List<AutoResetEvent>();
                foreach (string messageLine in commandList)
                {
                    AutoResetEvent resetEvent;
                    // cls clears the console but keeps the last entry, the input line; it is not
                    // recorded as a command and is not returned.
                    if (messageLine.Trim().ToLowerInvariant() == "cls")
                    {
                        lock (((System.Collections.ICollection)this.Commands).SyncRoot)
                        {
                            // Last() needs a non-empty collection, which holds because the input
                            // entry is never removed.
                            ICommandLineCommand lastCommand = this.Commands.Last();
                            this.Commands.Clear();
                            this.Commands.Add(lastCommand);
                        }

                        continue;
                    }

                    ICommandLineCommand commandLineCommand = this.parseCommand(messageLine, isRemoteControlExecution);
                    if (commandLineCommand is WriteParameterCommand writeParameters)
                    {
                        // A write whose parameter is missing or has no CANopen address is delayed
                        // 500 ms before it is started.
                        if (writeParameters.DeviceParameter?.CanOpenAddress == null)
                            Thread.Sleep(500);
                    }

                    // Unknown and help commands run at once with no callbacks, so their results
                    // exist before display; they get no wait event, so the batch never waits on
                    // them.
                    if (commandLineCommand is UnknownCommand || commandLineCommand is HelpCommand)
                    {
                        MessageCommand errorCommand = new MessageCommand();
                        commandLineCommand.Execute(null, null, null);
                        commandLineCommand.Results.ToList().ForEach(x => errorCommand.Add(x));
                    }

                    commandLineCommands.Add(commandLineCommand);
                    lock (((System.Collections.ICollection)this.Commands).SyncRoot)
                    {
                        // Inserting at Count - 1 places the command just above the input line.
                        this.Commands.Insert(this.Commands.Count - 1, commandLineCommand);
                    }

                    if (!(commandLineCommand is UnknownCommand) && !(commandLineCommand is HelpCommand))
                    {
                        resetEvent = new AutoResetEvent(false);
                        autoResetEvents.Add(resetEvent);

                        // For remote execution the first callback only scrolls, and the wait ends
                        // when either of the other two callbacks fires. For local execution the
                        // first callback both ends the wait and scrolls.
                        if (isRemoteControlExecution)
                        {
                            commandLineCommand.Execute(() =>
                                                       {
                                                           this.ScrollToBottomMarker++;
                                                           return;
                                                       }, 
                                                       x => resetEvent.Set(), 
                                                       x => resetEvent.Set());
                        }
                        else
                        {
                            commandLineCommand.Execute(() =>
                                                       {
                                                           resetEvent.Set();
                                                           this.ScrollToBottomMarker++;
                                                           return;
                                                       }, null, null);
                        }
                    }
                }

                if (autoResetEvents.Any())
                {
                    WaitHandle[] autoResetEventArray = autoResetEvents.ToArray();
                    // WaitHandle.WaitAll accepts at most 64 handles, and batches of 50 stay under
                    // that limit.
                    WaitHandle.WaitAll(autoResetEventArray);
                }
            }

            return commandLineCommands;
        }

        /// <summary>
        /// Lazily yields consecutive slices, the last one shorter when needed: 120 items with size
        /// 50 give slices of 50, 50 and 20. An empty list yields nothing.
        /// </summary>
        private IEnumerable<IList<T>> Split<T>(List<T> listToSplit, int maxSplitSize)
        {
            for (int i = 0; i < listToSplit.Count; i += maxSplitSize)
                yield return listToSplit.GetRange(i, Math.Min(maxSplitSize, listToSplit.Count - i));
        }

        private List<ICommandLineCommand> ensureCommands()
        {
            // Builds the initial console content, a single MessageCommand holding the live input
            // line.
            List<ICommandLineCommand> commandLineCommands = new List<ICommandLineCommand>();

            MessageCommand messageCommand = new MessageCommand();
            messageCommand.Add(this.NewCommandResult);
            commandLineCommands.Add(messageCommand);

            return commandLineCommands;
        }

        private ICommandLineCommand parseCommand(string messageLine, bool isRemoteControlExecution)
        {
            // Help and changed are prefix matches on the trimmed, lower-cased line, so any line
            // starting with those letters is taken by them. All other lines go through the parsers
            // in order, the first parser that accepts the line wins, and an UnknownCommand is
            // returned if none accepts it.
            if (messageLine.Trim().ToLowerInvariant().StartsWith("help"))
            {
                return new HelpCommand(this.DeviceModel?.DeviceShell, messageLine, isRemoteControlExecution);
            }

            if (messageLine.Trim().ToLowerInvariant().StartsWith("changed"))
            {
                MessageCommand changedCommand = new MessageCommand();
                // The first result echoes the typed line.
                changedCommand.Add(new ExecutionMessageCommandResult(new LocalizedString(() => messageLine), isRemoteControlExecution));

                // Lists parameters that change the configuration and hold a changed value, leaving
                // out integer data blocks, in FirmwareXmlIndex order.
                List<DeviceParameter> changedParameters =
                    this.DeviceModel.DeviceShell.DeviceParameterList.GetAll()
                        .Where(x => x.IsConfigurationChanging && x.ValueState == DeviceParameterValueState.ChangedValue &&
                                    !(x is IntegerDataBlockDeviceParameter))
                        .OrderBy(x => x.FirmwareXmlIndex)
                        .ToList();

                if (!changedParameters.Any())
                {
                    string message = Resources.EngineeringInterfaceViewModel_NoConfigurationChanges;
                    // The result type follows the connection type: Virtual, Offline, or a plain
                    // success result for any other type or a null shell.
                    changedCommand.Add(
                                       this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                                           ? (CommandResult)new VirtualSuccessMessageCommandResult(new LocalizedString(() => message))
                                           : this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                                               ? new OfflineSuccessMessageCommandResult(new LocalizedString(() => message))
                                               : new SuccessMessageCommandResult(new LocalizedString(() => message)));
                }
                else
                {
                    // Each changed parameter adds three lines: name with its CANopen addresses and
                    // parameter name, then the old value from RevisionedObjectValue, then the new
                    // value from ObjectValue.
                    changedParameters.ForEach(x =>
                                              {
                                                  string message1
                                                      = $"{x.InternalName} ({x.AllCanOpenAddressesString}) - {x.ParameterName}";
                                                  changedCommand.Add
                                                      (this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                                                           ? (CommandResult)new VirtualSuccessMessageCommandResult(new LocalizedString(() => message1))
                                                           : this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                                                               ? new OfflineSuccessMessageCommandResult(new LocalizedString(() => message1))
                                                               : new SuccessMessageCommandResult(new LocalizedString(() => message1)));

                                                  // Both values are formatted with the parameter's
                                                  // SelectedValueNotation and indented by two spaces
                                                  // under the header line.
                                                  string message2 = $"  {string.Format(Resources.EngineeringInterfaceViewModel_OldValue, x.SelectedValueNotation.ConvertToString(x.RevisionedObjectValue))}";
                                                  changedCommand.Add
                                                      (this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                                                           ? (CommandResult)new VirtualSuccessMessageCommandResult(new LocalizedString(() => message2))
                                                           : this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                                                               ? new OfflineSuccessMessageCommandResult(new LocalizedString(() => message2))
                                                               : new SuccessMessageCommandResult(new LocalizedString(() => message2))
                                                  );

                                                  string message3 = $"  {string.Format(Resources.EngineeringInterfaceViewModel_NewValue, x.SelectedValueNotation.ConvertToString(x.ObjectValue))}";
                                                  changedCommand.Add
                                                      (this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual
                                                           ? (CommandResult)new VirtualSuccessMessageCommandResult(new LocalizedString(() => message3))
                                                           : this.DeviceModel?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                                                               ? new OfflineSuccessMessageCommandResult(new LocalizedString(() => message3))
                                                               : new SuccessMessageCommandResult(new LocalizedString(() => message3)));
                                              });
                }
                return changedCommand;
            }

            // The parsers are built fresh for each line, so each one uses the current DeviceShell
            // and execution mode.
            List<ICommandParser> commandParsers = new List<ICommandParser>();

            commandParsers.Add(new ReadParameterCommandParser(this.DeviceModel.DeviceShell, false, isRemoteControlExecution));
            commandParsers.Add(new WriteParameterCommandParser(this.DeviceModel.DeviceShell, false, isRemoteControlExecution));
            commandParsers.Add(new NetworkManagementCommandParser(this.DeviceModel.DeviceShell, true, isRemoteControlExecution));
            commandParsers.Add(new BootLoaderCommandParser(this.DeviceModel.DeviceShell, isRemoteControlExecution));
            commandParsers.Add(new ContinuousCommandParser(this.DeviceModel.DeviceShell, isRemoteControlExecution));
            commandParsers.Add(new WaitCommandParser(this.DeviceModel.DeviceShell, isRemoteControlExecution));
            commandParsers.Add(new ImportCommandParser(this.DeviceModel.DeviceShell, isRemoteControlExecution));
            commandParsers.Add(new ExportCommandParser(this.DeviceModel.DeviceShell, isRemoteControlExecution));

            foreach (ICommandParser parser in commandParsers)
            {
                ICommandLineCommand commandLineCommand = null;

                if (parser.Parse(messageLine, out commandLineCommand))
                    return commandLineCommand;
            }

            // Returned when no parser accepts the line; it is then run at once like help, to
            // produce its messages.
            return new UnknownCommand(messageLine, isRemoteControlExecution);
        }
    }
}
