/*
 * Drives a device-side data logger from a background thread. It finds the logger's control,
 * status, divider, offset, sample-count and memory parameters by name, arms a capture, polls the
 * status until the capture is finished, reads the captured memory back and turns it into a
 * DataLoggerRecord. Setting IsStarted to true starts the worker thread, and setting it to false
 * wakes the thread so it exits; the setter, the worker and the read callbacks share
 * _dataLoggerLock and the current AutoResetEvent. Handlers on the trigger and channel parameters
 * set a change flag and an ignore counter, which the analysis step checks before it produces a
 * record. Records go into a history capped at 100, the newest becomes CurrentRecord and is parsed
 * into per-channel data, and the history can be exported to or imported from an XML file, where
 * selecting a record writes its stored trigger and channel settings back to the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using telrotia.DataStorage;
using CommunityToolkit.Mvvm.DependencyInjection;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    /// <summary>
    /// Property changes are raised through the NotifyPropertyChangedItem base with expression
    /// selectors. The IDeviceParameterMonitorItem members are implemented explicitly at the end of
    /// the class.
    /// </summary>
    public class DataLogger : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Backing field for IsStarted. The worker writes it directly to stop after a single
        /// capture, which bypasses the setter so no new thread is started and the event is not
        /// signalled.
        /// </summary>
        private bool _isStarted;
        /// <summary>
        /// Default of 10 ms per division. calcDividerValue multiplies it by 10 to get the time the
        /// whole sample memory should cover, so the default window is 100 ms.
        /// </summary>
        private int _divisionLengthInMilliseconds = 10;
        private DataLoggerState _dataLoggerState;
        private DataLoggerRecord _currentRecord;
        /// <summary>
        /// Filled through the out parameter of DataLoggerRecordParser.ParseChannelData in the
        /// CurrentRecord setter, not through the DivisionTimeStamps setter.
        /// </summary>
        private IList<double> _divisionTimeStamps;
        private NotifyChangeCollection<DataLoggerRecord> _recordHistory;
        /// <summary>
        /// Serves two roles: the maximum number of records kept in RecordHistory, and the timeout
        /// in milliseconds for each wait of the worker thread.
        /// </summary>
        private const int RecordHistorySize = 100;
        /// <summary>
        /// Cache of sample memory values. It stays null until the Values getter first fills it from
        /// the array children, and each completed memory read replaces it.
        /// </summary>
        private IList<long> _values;
        /// <summary>
        /// Null after a cell-by-cell read, in which case the getter derives a gap-free copy from
        /// Values. After a block read it holds the values with null at every invalid index.
        /// </summary>
        private IList<long?> _valuesWithInvalidIndices;
        private bool? _numberOfSamplesComplete;
        private bool? _sampleStarteComplete;
        private bool? _memoryComplete;
        /// <summary>
        /// Guards creation of the worker thread, every Set on DataLoggerResetEvent and the final
        /// Dispose of the event, so a callback cannot signal an event the worker has already
        /// disposed.
        /// </summary>
        private object _dataLoggerLock = new object();
        /// <summary>
        /// The same list instance is returned through the explicit interface member; no member of
        /// this class adds to it.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        /// <summary>
        /// Every logger parameter is looked up by name when the logger is built. The state machine
        /// uses ControlDeviceParameter, StatusDeviceParameter and DividerDeviceParameter directly,
        /// so the device must provide them with the integer type the as casts expect.
        /// </summary>
        public DataLogger(IDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            
            ControlDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgctl") as IntegerDeviceParameter;
            StatusDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgsts") as IntegerDeviceParameter;
            DividerDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgdiv") as IntegerDeviceParameter;
            SampleStartOffsetDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgofs") as NumericDeviceParameter;
            NumberOfSamplesDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgsmp") as NumericDeviceParameter;
            MemoryDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgmem") as IntegerDataBlockDeviceParameter;
            // The array parent is taken from the memory parameter, or else from its first element
            // "dlgmem[0]". If neither is found, the next line throws.
            MemoryArrayDeviceParameter = MemoryDeviceParameter?.ParentArrayDeviceParameter ?? deviceModel.DeviceShell.DeviceParameterList.Find("dlgmem[0]")?.ParentArrayDeviceParameter;
            // The first child of the memory array is skipped; only the following integer children
            // are treated as sample memory. The same Skip(1) rule is used in calcDividerValue,
            // Values and readDataParameter and must stay consistent with them.
            FirstMemoryDeviceParameter = MemoryArrayDeviceParameter.ChildDeviceParameterList.Skip(1).OfType<IntegerDeviceParameter>().First();
            // Both lookups may return null; the ternary below checks each for null and for zero
            // before using it.
            var dataLoggerFrequencyParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgfrq") as NumericDeviceParameter;
            var defaultFrequencyParameter = deviceModel.DeviceShell.DeviceParameterList.Find("lvdfrq") as NumericDeviceParameter;
            // The logger frequency is preferred; if it is missing or zero the "lvdfrq" value is
            // used, and 10000 if both are missing or zero. Only the logger frequency is rounded,
            // the fallback is truncated.
            MaximumSampleFrequency = dataLoggerFrequencyParameter != null && dataLoggerFrequencyParameter.NumericValue != 0 ? (int)Math.Round(dataLoggerFrequencyParameter.NumericValue) : (defaultFrequencyParameter != null && defaultFrequencyParameter.NumericValue != 0 ? (int)defaultFrequencyParameter.NumericValue : 10000);
            TriggerConfiguration = new DataLoggerTriggerConfiguration(deviceModel);
            Channels = new List<DataLoggerChannel>();

            // Four channels are created with numbers 1 to 4, so Channels[i] belongs to channel
            // number i + 1. The CurrentRecord setter indexes the parsed channel data by the same
            // position.
            for (var i = 1; i <= 4; i++)
            {
                var dataLoggerChannel = new DataLoggerChannel(deviceModel, i);
                // Enable, offset and division height changes are forwarded only as a Channels
                // change so bindings on the channel list refresh. Unlike the handlers attached
                // below, they do not mark the configuration as changed.
                dataLoggerChannel.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(DataLoggerChannel.IsEnabled))
                    {
                        OnPropertyChanged<DataLogger>(x => x.Channels);
                    }
                };
                dataLoggerChannel.OffsetParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(SyntheticDecimalParameter.Value))
                    {
                        OnPropertyChanged<DataLogger>(x => x.Channels);
                    }
                };
                dataLoggerChannel.DivisionHeightParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(SyntheticDecimalParameter.Value))
                    {
                        OnPropertyChanged<DataLogger>(x => x.Channels);
                    }
                };
                Channels.Add(dataLoggerChannel);
            }

            // One handler is shared by all trigger and channel device parameters. Only Value
            // notifications count, so other property changes on those parameters leave the
            // recording alone.
            PropertyChangedEventHandler OnConfigurationChanged = (s, a) =>
            {
                if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                {
                    ConfigurationChangeOccurred = true;
                    // Two traces are skipped after a configuration change. The analysis step
                    // decrements this counter and only creates a record once it reaches zero, so
                    // stale captures recorded under the old settings are not shown.
                    IgnoreTracesCounter = 2;
                }
            };
            // Any change to trigger type, reference, level, coupling or slope marks the
            // configuration as changed, so the next analysis restarts recording instead of
            // producing a record.
            TriggerConfiguration.TypeDeviceParameter.PropertyChanged += OnConfigurationChanged;
            TriggerConfiguration.ReferenceDeviceParameter.PropertyChanged += OnConfigurationChanged;
            TriggerConfiguration.LevelDeviceParameter.PropertyChanged += OnConfigurationChanged;
            TriggerConfiguration.CouplingDeviceParameter.PropertyChanged += OnConfigurationChanged;
            TriggerConfiguration.SlopeDeviceParameter.PropertyChanged += OnConfigurationChanged;
            foreach (var channel in Channels)
            {
                // Channel reference and enable changes also restart recording, because they change
                // which data the capture holds and, through SampleByteLength, possibly the
                // divider.
                channel.ReferenceDeviceParameter.PropertyChanged += OnConfigurationChanged;
                channel.EnableDeviceParameter.PropertyChanged += OnConfigurationChanged;
            }

            // When the connection type becomes Offline the logger is stopped through the IsStarted
            // setter, which signals the worker so it leaves its wait and exits.
            DeviceModel.DeviceShell.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(DeviceModel.DeviceShell.DeviceConnectionType) && DeviceModel.DeviceShell.DeviceConnectionType == DeviceConnectionType.Offline)
                {
                    IsStarted = false;
                }
            };
        }

        /// <summary>
        /// Written by the worker thread and by write and read failure callbacks, so the change
        /// notification is raised on whichever thread changed the state.
        /// </summary>
        public DataLoggerState DataLoggerState 
        {
            get 
            {
                return _dataLoggerState;
            }
            private set 
            {
                if(value != _dataLoggerState)
                {
                    _dataLoggerState = value;
                    OnPropertyChanged<DataLogger>(x => x.DataLoggerState);
                }
            }
        }

        public bool IsStarted 
        {
            get 
            {
                return _isStarted;    
            }
            // _isStarted is assigned before the lock is taken, so a worker left over from an
            // earlier start sees the new value at its next loop check.
            set 
            {
                if(value != _isStarted)
                {
                    _isStarted = value;
                    lock(_dataLoggerLock)
                    {
                        if(IsStarted)
                        {
                            // A new event is made for every start. Each worker keeps its own
                            // resetEvent and loops only while DataLoggerResetEvent still refers to
                            // it, so after a quick stop and start the old worker exits even though
                            // IsStarted is true again.
                            var resetEvent = new AutoResetEvent(false);
                            DataLoggerResetEvent = resetEvent;
                            // The worker thread runs a state machine, NotStarted -> Recording ->
                            // ReadingData -> Analyzing, and back to Recording or NotStarted. It
                            // loops until IsStarted is cleared, and any exception restarts the
                            // inner loop with reset flags.
                            DataLoggerThread = new Thread(() =>
                            {
                                // Local to this worker and captured by the status read callback,
                                // so it is reset only by that callback and by the exception
                                // handler below.
                                var readingStatus = false;
                                // Starting at NotStarted makes the first loop pass write the
                                // divider and trigger position and issue the start command.
                                DataLoggerState = DataLoggerState.NotStarted;
                                while(IsStarted && DataLoggerResetEvent == resetEvent)
                                {
                                    try
                                    {
                                        // These are cleared on every restart after an exception,
                                        // so a change flagged before the restart does not force
                                        // another one.
                                        ConfigurationChangeOccurred = false;
                                        IgnoreTracesCounter = 0;
                                        while(IsStarted && DataLoggerResetEvent == resetEvent)
                                        {
                                            // A failed write inside ensureRecordingConfiguration
                                            // or startDataLogger may set the state back to
                                            // NotStarted from its callback after this block has
                                            // already moved on to Recording; the next loop pass
                                            // then repeats the sequence.
                                            if(DataLoggerState == DataLoggerState.NotStarted)
                                            {
                                                ensureRecordingConfiguration();
                                                startDataLogger();
                                                DataLoggerState = DataLoggerState.Recording;
                                            }
                                            if(DataLoggerState == DataLoggerState.Recording)
                                            {
                                                // Status 3 means the capture is finished and memory
                                                // can be read. Status 1 and 2 keep polling. Any
                                                // other value restarts the configuration and start
                                                // sequence.
                                                if(StatusDeviceParameter.Value == 3)
                                                {
                                                    // Null means "read not yet requested".
                                                    // readDataParameter sets each flag to false when it
                                                    // issues the read and to true when the read
                                                    // completes.
                                                    _numberOfSamplesComplete = null;
                                                    _sampleStarteComplete = null;
                                                    _memoryComplete = null;
                                                    DataLoggerState = DataLoggerState.ReadingData;
                                                }
                                                else if (StatusDeviceParameter.Value != 1 && StatusDeviceParameter.Value != 2)
                                                {
                                                    DataLoggerState = DataLoggerState.NotStarted;
                                                }
                                                else if(!readingStatus)
                                                {
                                                    // readingStatus prevents a second status read while
                                                    // one is still pending. The callback wakes the
                                                    // thread so it does not wait for the full timeout.
                                                    readingStatus = true;
                                                    StatusDeviceParameter.DeviceShell.Read(StatusDeviceParameter, true, true, true, x => 
                                                    {
                                                        readingStatus = false;
                                                        lock(_dataLoggerLock)
                                                        {
                                                            if(DataLoggerResetEvent != null)
                                                            {
                                                                DataLoggerResetEvent.Set();
                                                            }
                                                        }
                                                    });
                                                }
                                            }
                                            if(DataLoggerState == DataLoggerState.ReadingData)
                                            {
                                                // The state moves to Analyzing only after all three
                                                // reads have completed. The continue skips the wait
                                                // so analysis runs immediately.
                                                if((_numberOfSamplesComplete ?? false) && (_sampleStarteComplete ?? false) && (_memoryComplete ?? false))
                                                {
                                                    DataLoggerState = DataLoggerState.Analyzing;
                                                    continue;
                                                }
                                                // Only reads whose flag is still null are issued, so
                                                // calling this on every pass does not repeat them.
                                                // The arming step at its end still runs on each pass
                                                // for trigger types 0 and 1.
                                                readDataParameter();
                                            }
                                            if (DataLoggerState == DataLoggerState.Analyzing)
                                            {
                                                // If the configuration changed, or the divider or
                                                // trigger position on the device no longer matches
                                                // the current division length and trigger time, the
                                                // capture is discarded and recording is set up
                                                // again.
                                                if(ConfigurationChangeOccurred || calcDividerValue() != DividerDeviceParameter.Value || calcTiggerPosition() != TriggerConfiguration.PositionDeviceParameter.Value)
                                                {
                                                    DataLoggerState = DataLoggerState.NotStarted;
                                                    ConfigurationChangeOccurred = false;
                                                }
                                                else
                                                {
                                                    // Each accepted capture counts the ignore counter
                                                    // down by one. With 2 set by a configuration change,
                                                    // the first accepted capture after the restart is
                                                    // dropped and the second produces a record.
                                                    IgnoreTracesCounter = Math.Max(0, IgnoreTracesCounter - 1);
                                                    if(IgnoreTracesCounter == 0)
                                                    {
                                                        // Called without waiting, so the history update runs
                                                        // on a separate thread and the worker continues
                                                        // without blocking on SyncRoot.
                                                        CreateDataLoggerRecord();
                                                    }
                                                    // Trigger types other than 0 and 1 stop the logger
                                                    // after one record, like a single-shot capture. The
                                                    // backing field is set directly so the property
                                                    // setter does not signal the reset event or start a
                                                    // thread.
                                                    if(TriggerConfiguration.TypeDeviceParameter.Value != 0 && TriggerConfiguration.TypeDeviceParameter.Value != 1)
                                                    {
                                                        _isStarted = false;
                                                        OnPropertyChanged<DataLogger>(x => x.IsStarted);
                                                    }
                                                    else
                                                    {
                                                        // For continuous trigger types the next capture has
                                                        // already been armed by readDataParameter, so the
                                                        // Recording state only has to poll status again.
                                                        DataLoggerState = DataLoggerState.Recording;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The wait is bounded by RecordHistorySize, so 100
                                                // ms. The thread also wakes earlier when a read
                                                // callback or IsStarted = false sets the event.
                                                resetEvent.WaitOne(RecordHistorySize);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception is traced and the loop retries after one
                                        // wait. DataLoggerState is not reset here, so the retry
                                        // resumes in the state where the failure happened.
                                        System.Diagnostics.Trace.WriteLine(ex);
                                        readingStatus = false;
                                        resetEvent.WaitOne(RecordHistorySize);
                                    }
                                }
                                // The event and the thread reference are released under the same
                                // lock that callbacks use before calling Set, so no callback can
                                // signal an event after it has been disposed.
                                lock(_dataLoggerLock)
                                {
                                    resetEvent.Dispose();
                                    if(DataLoggerResetEvent == resetEvent)
                                    {
                                        DataLoggerResetEvent = null;
                                        DataLoggerThread = null;
                                    }
                                }
                            });
                            DataLoggerThread.Start();
                        }
                        else
                        {
                            // Setting the event wakes the worker so it sees IsStarted = false and
                            // exits, instead of sleeping out the rest of the timeout.
                            if(DataLoggerResetEvent != null)
                            {
                                DataLoggerResetEvent.Set();
                            }
                        }
                    }
                    OnPropertyChanged<DataLogger>(x => x.IsStarted);
                }
            }
        }

        /// <summary>
        /// Changing the division length writes nothing to the device. The Analyzing step then finds
        /// calcDividerValue different from the device divider, restarts recording, and
        /// ensureRecordingConfiguration writes the new divider.
        /// </summary>
        public int DivisionLengthInMilliseconds 
        {
            get 
            {
                return _divisionLengthInMilliseconds;
            }
            set 
            {
                if(value != _divisionLengthInMilliseconds)
                {
                    _divisionLengthInMilliseconds = value;
                    OnPropertyChanged<DataLogger>(x => x.DivisionLengthInMilliseconds);
                }
            }
        }

        /// <summary>
        /// Fixed when the logger is built from the frequency parameters; calcDividerValue and
        /// calcTiggerPosition both divide with it.
        /// </summary>
        public int MaximumSampleFrequency {get; private set;}

        public IntegerDeviceParameter ControlDeviceParameter {get; private set;}

        public IntegerDeviceParameter StatusDeviceParameter {get; private set;}

        public IntegerDeviceParameter DividerDeviceParameter {get; private set;}

        public NumericDeviceParameter SampleStartOffsetDeviceParameter {get; private set;}

        public NumericDeviceParameter NumberOfSamplesDeviceParameter {get; private set;}

        public IntegerDataBlockDeviceParameter MemoryDeviceParameter {get; private set;}

        public ArrayDeviceParameter MemoryArrayDeviceParameter {get; private set;}

        /// <summary>
        /// Its DataType decides in calcDividerValue whether each memory cell counts as one byte or
        /// two.
        /// </summary>
        public IntegerDeviceParameter FirstMemoryDeviceParameter {get; private set;}

        public DataLoggerTriggerConfiguration TriggerConfiguration {get; private set;}

        public IList<DataLoggerChannel> Channels {get; private set;}

        public IList<double> DivisionTimeStamps 
        {
            get 
            {
                return _divisionTimeStamps;
            }
            private set 
            {
                if(value != _divisionTimeStamps)
                {
                    _divisionTimeStamps = value;
                    OnPropertyChanged<DataLogger>(x => x.DivisionTimeStamps);
                }
            }
        }

        public DataLoggerRecord CurrentRecord 
        {
            get 
            {
                return _currentRecord;
            }
            private set 
            {
                // The comparison is by reference, so setting the same record again does nothing;
                // ClearScreen raises the CurrentRecord change itself for that reason.
                if(value != _currentRecord)
                {
                    _currentRecord = value;
                    
                    if(_currentRecord != null)
                    {
                        // ParseChannelData writes the division time stamps straight into the
                        // backing field, so the DivisionTimeStamps change is raised explicitly
                        // below. Empty channel data is stored as null.
                        var channelData = DataLoggerRecordParser.ParseChannelData(_currentRecord, true, out _divisionTimeStamps);
                        // The parsed list is indexed by channel position, so it must hold an entry
                        // for each of the four channels.
                        for(var i = 0; i < Channels.Count; i++)
                        {
                            Channels[i].ChannelData = channelData[i].Count == 0 ? null : channelData[i]; 
                        }
                    }
                    else
                    {
                        // Only the channel data is cleared here; _divisionTimeStamps keeps the
                        // last parsed value, and the notification below is raised for it anyway.
                        for(var  i = 0; i < Channels.Count; i++)
                        {
                            Channels[i].ChannelData = null;
                        }
                    }
                    
                    // Channels and DivisionTimeStamps are raised before CurrentRecord, so
                    // listeners of CurrentRecord find the channel data already in place.
                    OnPropertyChanged<DataLogger>(x => x.Channels);
                    OnPropertyChanged<DataLogger>(x => x.DivisionTimeStamps);
                    OnPropertyChanged<DataLogger>(x => x.CurrentRecord);
                }
            }
        }

        /// <summary>
        /// Empties the history and resets RecordCounter to 0. Setting CurrentRecord to null clears
        /// every channel's data, and the extra notification fires even when the record was already
        /// null and the setter raised nothing.
        /// </summary>
        public void ClearScreen()
        {
            RecordHistory.Clear();
            RecordCounter = 0;
            CurrentRecord = null;
            OnPropertyChanged<DataLogger>(x => x.CurrentRecord);
        }

        public NotifyChangeCollection<DataLoggerRecord> RecordHistory 
        {
            get 
            {
                // Created lazily on first access. The collection calls back into this logger so
                // every change to it is raised as a RecordHistory change, and its SyncRoot is the
                // lock used by record creation, import and export.
                return _recordHistory ?? (_recordHistory = new NotifyChangeCollection<DataLoggerRecord>(() => OnPropertyChanged<DataLogger>(x => x.RecordHistory)));
            }
        }

        /// <summary>
        /// Reset to 0 by ClearScreen; nothing else in this class changes it.
        /// </summary>
        internal int RecordCounter {get; set;}

        public IDeviceModel DeviceModel {get; }

        private bool ConfigurationChangeOccurred {get; set;}

        private int IgnoreTracesCounter {get; set;}

        /// <summary>
        /// Assigned under _dataLoggerLock in the IsStarted setter, and cleared by the worker on
        /// exit only if no newer start has replaced the event.
        /// </summary>
        private Thread DataLoggerThread {get; set;}

        private AutoResetEvent DataLoggerResetEvent {get; set;}

        internal IList<long> Values 
        {
            get
            {
                // Until the first memory read completes, the getter reads the current values of
                // the array children after the first and keeps that list. A later read replaces it
                // through the private setter.
                return _values ?? (_values = MemoryArrayDeviceParameter.ChildDeviceParameterList.Skip(1).OfType<IntegerDeviceParameter>().Select(x => x.Value).ToList());
            }
            private set 
            {
                _values = value;
            }
        }

        internal IList<long?> ValuesWithInvalidIndices
        {
            get 
            {
                // When no list is stored, a new one is built on each call and not cached, with
                // every entry non-null.
                return _valuesWithInvalidIndices ?? Values.Select(x => (long?)x).ToList();
            }
            private set 
            {
                _valuesWithInvalidIndices = value;
            }
        }

        /// <summary>
        /// With waiting set, the record is added on the calling thread. Otherwise it is added on a
        /// new thread. Both paths lock SyncRoot, and the record is built from the current logger
        /// state before either path runs.
        /// </summary>
        public void CreateDataLoggerRecord(bool waiting = false)
        {
            var dataLoggerRecord = new DataLoggerRecord(this);
            if(waiting)
            {
                lock(RecordHistory.SyncRoot)
                {
                    addToRecordHistory(dataLoggerRecord);
                }
            }
            else
            {
                // The record is passed as the thread start argument and cast back inside.
                // Concurrent calls are ordered only by which thread takes SyncRoot first, and
                // CurrentRecord is then set on that thread.
                new Thread(x => 
                {
                    lock(RecordHistory.SyncRoot)
                    {
                        addToRecordHistory(x as DataLoggerRecord);
                    }
                }).Start(dataLoggerRecord);
            }
        }
        /// <summary>
        /// This restores the trigger and channel settings stored in the record. Each setting is
        /// written to the device only when it differs and the stored value is not null. A null
        /// record only clears the current record.
        /// </summary>
        public void SelectDataLoggerRecord(DataLoggerRecord dataLoggerRecord)
        {
            if(dataLoggerRecord != null)
            {
                // The stored trigger time is restored first; calcTiggerPosition turns it into a
                // device position at the next restart of recording.
                TriggerConfiguration.TriggerPositionInMilliseconds = dataLoggerRecord.TriggerPositionInMilliseconds;
                // The device value is compared with a nullable stored value, so a null stored
                // value always counts as different and only the inner null check skips it. The
                // same pattern repeats for type, level, coupling, slope and the channel settings.
                if(TriggerConfiguration.ReferenceDeviceParameter != null && TriggerConfiguration.ReferenceDeviceParameter.Value != dataLoggerRecord.TriggerReferenceParameterValue)
                {
                    if(dataLoggerRecord.TriggerReferenceParameterValue != null)
                    {
                        // If this write changes the parameter's Value, the shared configuration
                        // handler marks the configuration as changed and a running logger restarts
                        // recording with the restored setting.
                        TriggerConfiguration.ReferenceDeviceParameter.SetWriteLock(dataLoggerRecord.TriggerReferenceParameterValue.Value);
                        DeviceModel.DeviceShell.WriteWaiting(TriggerConfiguration.ReferenceDeviceParameter, TriggerConfiguration.ReferenceDeviceParameter.ToByteArray(dataLoggerRecord.TriggerReferenceParameterValue.Value));
                    }
                }
                if(TriggerConfiguration.TypeDeviceParameter != null && TriggerConfiguration.TypeDeviceParameter.Value != dataLoggerRecord.TriggerTypeParameterValue)
                {
                    if(dataLoggerRecord.TriggerTypeParameterValue != null)
                    {
                        TriggerConfiguration.TypeDeviceParameter.SetWriteLock(dataLoggerRecord.TriggerTypeParameterValue.Value);
                        DeviceModel.DeviceShell.WriteWaiting(TriggerConfiguration.TypeDeviceParameter, TriggerConfiguration.TypeDeviceParameter.ToByteArray(dataLoggerRecord.TriggerTypeParameterValue.Value));
                    }
                }
                if(TriggerConfiguration.LevelDeviceParameter != null && TriggerConfiguration.LevelDeviceParameter.Value != dataLoggerRecord.TriggerLevelParameterValue)
                {
                    if(dataLoggerRecord.TriggerLevelParameterValue != null)
                    {
                        TriggerConfiguration.LevelDeviceParameter.SetWriteLock(dataLoggerRecord.TriggerLevelParameterValue.Value);
                        DeviceModel.DeviceShell.WriteWaiting(TriggerConfiguration.LevelDeviceParameter, TriggerConfiguration.LevelDeviceParameter.ToByteArray(dataLoggerRecord.TriggerLevelParameterValue.Value));
                    }
                }
                if(TriggerConfiguration.CouplingDeviceParameter != null && TriggerConfiguration.CouplingDeviceParameter.Value != dataLoggerRecord.TriggerCouplingParameterValue)
                {
                    if(dataLoggerRecord.TriggerCouplingParameterValue != null)
                    {
                        TriggerConfiguration.CouplingDeviceParameter.SetWriteLock(dataLoggerRecord.TriggerCouplingParameterValue.Value);
                        DeviceModel.DeviceShell.WriteWaiting(TriggerConfiguration.CouplingDeviceParameter, TriggerConfiguration.CouplingDeviceParameter.ToByteArray(dataLoggerRecord.TriggerCouplingParameterValue.Value));
                    }
                }
                if(TriggerConfiguration.SlopeDeviceParameter != null && TriggerConfiguration.SlopeDeviceParameter.Value != dataLoggerRecord.TriggerSlopeParameterValue)
                {
                    if(dataLoggerRecord.TriggerSlopeParameterValue != null)
                    {
                        TriggerConfiguration.SlopeDeviceParameter.SetWriteLock(dataLoggerRecord.TriggerSlopeParameterValue.Value);
                        DeviceModel.DeviceShell.WriteWaiting(TriggerConfiguration.SlopeDeviceParameter, TriggerConfiguration.SlopeDeviceParameter.ToByteArray(dataLoggerRecord.TriggerSlopeParameterValue.Value));
                    }
                }
                // Restored without a device write; the divider is brought in line later by the
                // analysis step and ensureRecordingConfiguration.
                DivisionLengthInMilliseconds = dataLoggerRecord.DivisionLengthInMilliseconds;
                for (var i = 0; i < Channels.Count; i++)
                {
                    // A record may hold fewer channel values than there are channels, so the index
                    // is bounds-checked before it is read.
                    if(i < dataLoggerRecord.ChannelReferenceParameterValues.Count && Channels[i].ReferenceDeviceParameter != null && Channels[i].ReferenceDeviceParameter.Value != dataLoggerRecord.ChannelReferenceParameterValues[i])
                    {
                        if(dataLoggerRecord.ChannelReferenceParameterValues[i] != null)
                        {
                            Channels[i].ReferenceDeviceParameter.SetWriteLock(dataLoggerRecord.ChannelReferenceParameterValues[i].Value);
                            DeviceModel.DeviceShell.WriteWaiting(Channels[i].ReferenceDeviceParameter, Channels[i].ReferenceDeviceParameter.ToByteArray(dataLoggerRecord.ChannelReferenceParameterValues[i].Value));
                        }
                    }
                    if(i < dataLoggerRecord.ChannelEnableParameterValues.Count && Channels[i].EnableDeviceParameter != null && Channels[i].EnableDeviceParameter.Value != dataLoggerRecord.ChannelEnableParameterValues[i])
                    {
                        if(dataLoggerRecord.ChannelEnableParameterValues[i] != null)
                        {
                            Channels[i].EnableDeviceParameter.SetWriteLock(dataLoggerRecord.ChannelEnableParameterValues[i].Value);
                            DeviceModel.DeviceShell.WriteWaiting(Channels[i].EnableDeviceParameter, Channels[i].EnableDeviceParameter.ToByteArray(dataLoggerRecord.ChannelEnableParameterValues[i].Value));
                        }
                    }
                }
            }
            // Also runs for a null record, which clears every channel's data through the
            // CurrentRecord setter.
            CurrentRecord = dataLoggerRecord;
        }

        /// <summary>
        /// Does nothing for a null or empty file name. The same storage name is used by
        /// ImportDataLoggerRecords.
        /// </summary>
        public void ExportDataLoggerRecords(string fileName)
        {
            if(!string.IsNullOrEmpty(fileName))
            {
                lock(RecordHistory.SyncRoot)
                {
                    // DeleteAll empties the target file first, so the export contains exactly the
                    // current history.
                    var fileDataStorage = new XmlFileDataStorage("Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.DataLogger", fileName, false);
                    fileDataStorage.DeleteAll();
                    // Records are saved in history order, oldest first, because new records are
                    // appended and the oldest is removed from index 0.
                    foreach (var dataLoggerRecord in RecordHistory)
                    {
                        fileDataStorage.Save(dataLoggerRecord);
                    }
                }
            }
        }

        public void ImportDataLoggerRecords(string fileName)
        {
            if(!string.IsNullOrEmpty(fileName))
            {
                lock(RecordHistory.SyncRoot)
                {
                    var fileDataStorage = new XmlFileDataStorage("Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.DataLogger", fileName, false);
                    RecordHistory.Clear();
                    // Clearing the current record here also empties every channel's data through
                    // the setter, before the file is checked.
                    CurrentRecord = null;
                    var importError = false;
                    foreach(var recordHistoryItem in fileDataStorage.Select<DataLoggerRecord>())
                    {
                        // Before any record is added, every stored reference is checked against
                        // the parameters of the connected device. The first unknown reference
                        // shows an error and cancels the whole import, and the history stays
                        // cleared.
                        if (recordHistoryItem.TriggerReferenceParameterValue != null && DeviceParameter.CalcReferencedParameter(recordHistoryItem.TriggerReferenceParameterValue.Value, DeviceModel.DeviceShell) == null)
                        {
                            importError = true;
                        }
                        // The channel check stops at the first unknown reference; the trigger
                        // check only sets the flag, and the outer loop stops right after.
                        foreach(var referenceParameterValue in recordHistoryItem.ChannelReferenceParameterValues)
                        {
                            if (referenceParameterValue != null && DeviceParameter.CalcReferencedParameter(referenceParameterValue.Value, DeviceModel.DeviceShell) == null)
                            {
                                importError = true;
                                break;
                            }
                        }
                        if(importError)
                        {
                            // The error names the firmware version stored in the failing record,
                            // or a fixed text when the record has none.
                            var recordFirmwareVersion = recordHistoryItem.FirmwareVersion;
                            var errorMessage = new LocalizedString(() => Resources.ImportCommandError_UnknownParameter, recordFirmwareVersion ?? "unknown firmware version").ToString();
                            // The message box comes from the service locator, so an IMsgBoxService
                            // must be registered in Ioc.Default for the error to be shown.
                            Ioc.Default.GetService<IMsgBoxService>().Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                            break;
                        }
                    }
                    if(!importError)
                    {
                        // The file is enumerated a second time. Only the newest 100 records are
                        // kept, and the last one is selected so its configuration is applied.
                        foreach (var dataLoggerRecord in fileDataStorage.Select<DataLoggerRecord>())
                        {
                            RecordHistory.Add(dataLoggerRecord);
                            // Example: a file with 150 records ends with the last 100 of them,
                            // those at positions 50 to 149 in the file.
                            if(RecordHistory.Count > RecordHistorySize)
                            {
                                RecordHistory.RemoveAt(0);
                            }
                        }
                        // An empty file gives null here, which only clears the current record.
                        // Selecting a record writes its settings to the device while SyncRoot is
                        // still held.
                        SelectDataLoggerRecord(RecordHistory.LastOrDefault());
                    }
                }
            }
        }

        /// <summary>
        /// Divider and trigger position are written only when they differ. A failed write while
        /// online sends the state machine back to NotStarted.
        /// </summary>
        private void ensureRecordingConfiguration()
        {
            var divider = calcDividerValue();
            if(divider != DividerDeviceParameter.Value)
            {
                DividerDeviceParameter.SetWriteLock(divider);
                // The failure callback sets NotStarted only while online, so when offline the
                // logger carries on with whatever values the parameters hold.
                DeviceModel.DeviceShell.WriteWaiting(DividerDeviceParameter, DividerDeviceParameter.ToByteArray(divider), true, true, true, true, true, null, null, x => 
                {
                    if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                    {
                        DataLoggerState = DataLoggerState.NotStarted;
                    }
                }); 
            }
            // calcTiggerPosition divides by DividerDeviceParameter.Value, so the position is
            // computed after the divider step. The Analyzing check compares both values with the
            // device again.
            var triggerPosition = calcTiggerPosition();
            if(triggerPosition != TriggerConfiguration.PositionDeviceParameter.Value)
            {
                TriggerConfiguration.PositionDeviceParameter.SetWriteLock(triggerPosition);
                DeviceModel.DeviceShell.WriteWaiting(TriggerConfiguration.PositionDeviceParameter, TriggerConfiguration.PositionDeviceParameter.ToByteArray(triggerPosition), true, true, true, true, true, null, null, x => 
                {
                    if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                    {
                        DataLoggerState = DataLoggerState.NotStarted;
                    }
                }); 
            }
        }

        /// <summary>
        /// The divider is set so that the whole sample memory spans ten divisions. Example: 1000
        /// 16-bit cells give 2000 bytes; with 4 bytes per sample that is 500 samples; at 10 ms per
        /// division dividerCount is 100 ms, so 5000 samples per second; with 10000 Hz maximum the
        /// divider is 2.
        /// </summary>
        private long calcDividerValue()
        {
            // Counts the memory cells after the first. Only Unsigned16 cells are counted as two
            // bytes; every other cell type counts as one.
            var memoryByteCount = (double)MemoryArrayDeviceParameter.ChildDeviceParameterList.Skip(1).OfType<IntegerDeviceParameter>().Count();
            if(FirstMemoryDeviceParameter.DataType == IntegerDataType.Unsigned16)
            {
                memoryByteCount *= 2;
            }
            // Math.Max keeps the window at least 1 ms, so a division length of 0 or less does not
            // divide by zero below.
            var dividerCount = Math.Max(1, DivisionLengthInMilliseconds * 10d);
            var byteLength = 0;
            for(var i = 0; i < Channels.Count; i++)
            {
                // The bytes per sample are the sum over all four channels, so enabling or
                // disabling a channel can change the divider.
                byteLength += Channels[i].SampleByteLength;
            }
            // If every channel has a sample byte length of 0, this division gives infinity, and
            // the derived frequency and divider come out wrong.
            var sampleCount = (long)Math.Floor(memoryByteCount / byteLength);
            var sampleFrequency = 1000d * (double)sampleCount / dividerCount;
            // Rounding up keeps the divided rate at or below the rate that fills memory in ten
            // divisions. Example: at 10000 Hz and a needed 3000 samples per second, 10000 / 3000 =
            // 3.33 becomes a divider of 4.
            return (long)Math.Ceiling(MaximumSampleFrequency / sampleFrequency);
        }

        /// <summary>
        /// Converts the trigger time into a sample index at the divided rate. Example: 10000 Hz / 2
        /// = 5000 Hz, so 0.2 ms per sample, and 3 ms becomes 15.
        /// </summary>
        private long calcTiggerPosition()
        {
            // A divider value of 0 on the device makes this frequency infinite and the sampling
            // time zero.
            var reducedSamplingFrequency = (double)MaximumSampleFrequency / DividerDeviceParameter.Value;
            var samplingTime = (1 / reducedSamplingFrequency) * 1000;
            // The result is rounded up: 3.1 ms at 0.2 ms per sample gives Ceiling(15.5) = 16.
            return (long)Math.Ceiling(TriggerConfiguration.TriggerPositionInMilliseconds / samplingTime);
        }

        /// <summary>
        /// Maps a parameter to its width in bytes: 1, 2, 4 or 8 by integer data type, 4 for a
        /// string parameter, and 1 for any other type or an integer type not listed in the switch.
        /// </summary>
        private static int calcByteLength(DeviceParameter deviceParameter)
        {
            if(deviceParameter is IntegerDeviceParameter)
            {
                switch((deviceParameter as IntegerDeviceParameter).DataType)
                {
                    case IntegerDataType.Unsigned08:
                    case IntegerDataType.Integer08:
                        return 1;
                    case IntegerDataType.Unsigned16:
                    case IntegerDataType.Integer16:
                        return 2;
                    case IntegerDataType.Unsigned32:
                    case IntegerDataType.Integer32:
                        return 4;
                    case IntegerDataType.Unsigned64:
                    case IntegerDataType.Integer64:
                        return 8;
                }
            }
            else if(deviceParameter is StringDeviceParameter)
            {
                return 4;
            }
            return 1;
        }

        private void startDataLogger()
        {
            // Writing 1 and then 0 to the control parameter starts a capture. Status is set to 1
            // locally so the Recording state polls rather than restarting before the device
            // reports back.
            ControlDeviceParameter.SetWriteLock(1);
            // Both failure callbacks set NotStarted while online, so the worker issues the whole
            // configure-and-start sequence again.
            DeviceModel.DeviceShell.WriteWaiting(ControlDeviceParameter, ControlDeviceParameter.ToByteArray(1), true, true, true, true, true, null, null, x => 
            {
                if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                {
                    DataLoggerState = DataLoggerState.NotStarted;
                }
            });
            ControlDeviceParameter.SetWriteLock(0);
            DeviceModel.DeviceShell.WriteWaiting(ControlDeviceParameter, ControlDeviceParameter.ToByteArray(0), true, true, true, true, true, null, null, x => 
            {
                if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                {
                    DataLoggerState = DataLoggerState.NotStarted;
                }
            });
            StatusDeviceParameter.Value = 1;
        }


        private void readDataParameter()
        {
            // Wakes the worker after each completed read. It takes the same lock as the worker's
            // dispose step and skips Set once the event reference has been cleared.
            Action dataLoggerResetAction = () => 
            {
                lock(_dataLoggerLock)
                {
                    if(DataLoggerResetEvent != null)
                    {
                        DataLoggerResetEvent.Set();
                    }
                }
            };
            // Online failures send the state machine back to NotStarted and the worker is woken
            // either way. The pending flags stay false until the next status 3 resets them to
            // null.
            Action readFailAction = () => 
            {
                if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                {
                    DataLoggerState = DataLoggerState.NotStarted;
                }
                dataLoggerResetAction();
            };
            // Each read is issued only once per capture. While offline, a failed read still counts
            // as complete so the state machine can move on with cached values.
            if(_sampleStarteComplete == null)
            {
                _sampleStarteComplete = false;
                SampleStartOffsetDeviceParameter.DeviceShell.Read(SampleStartOffsetDeviceParameter, true, true, true, null, (x, b) => 
                {
                    _sampleStarteComplete = true;
                    dataLoggerResetAction();
                }, x => 
                {
                    if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                    {
                        readFailAction();
                    }
                    else
                    {
                        _sampleStarteComplete = true;
                        dataLoggerResetAction();
                    }
                });
            }
            if(_memoryComplete == null)
            {
                _memoryComplete = false;
                // Without SDO block or segmented transfer, the memory cells that have a CANopen
                // address are read one by one. Completion is signalled by the callback of the last
                // cell in the list, so this relies on reads finishing in the order they were
                // issued.
                if(DeviceModel is IHydraulicDeviceModel && (DeviceModel as IHydraulicDeviceModel).DeviceConfiguration?.IsCanOpenSdoBlockTransferSupported == false && (DeviceModel as IHydraulicDeviceModel).DeviceConfiguration?.IsCanOpenSdoSegmentedSupported == false)
                {
                    // Only cells with a CANopen address are read, so Values may end up shorter
                    // than the full array; it is rebuilt from exactly these cells.
                    var memoryDeviceParameterToRead = MemoryArrayDeviceParameter.ChildDeviceParameterList.Skip(1).OfType<IntegerDeviceParameter>().Where(x => x.CanOpenAddress != null).ToList();
                    if(!memoryDeviceParameterToRead.Any())
                    {
                        _memoryComplete = true;
                        dataLoggerResetAction();
                    }
                    else
                    {
                        memoryDeviceParameterToRead.ForEach(x => 
                        {
                            x.DeviceShell.Read(x, true, true, true, null, (y, b) => 
                            {
                                if(x == memoryDeviceParameterToRead.Last())
                                {
                                    // These values replace the list the Values getter built
                                    // earlier, and clearing ValuesWithInvalidIndices makes its
                                    // getter mirror Values without gaps.
                                    Values = memoryDeviceParameterToRead.Select(z => z.Value).ToList();
                                    ValuesWithInvalidIndices = null;
                                    _memoryComplete = true;
                                    dataLoggerResetAction();
                                }
                            }, y =>
                            {
                                if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                                {
                                    readFailAction();
                                }
                                else if(x == memoryDeviceParameterToRead.Last())
                                {
                                    Values = memoryDeviceParameterToRead.Select(z => z.Value).ToList();
                                    ValuesWithInvalidIndices = null;
                                    _memoryComplete = true;
                                    dataLoggerResetAction();
                                }
                            });
                        });
                    }
                }
                else if(DeviceModel is IHydraulicDeviceModel && (DeviceModel as IHydraulicDeviceModel).DeviceConfiguration?.IsCanOpenSdoBlockTransferSupported == false)
                {
                    var memoryDeviceParameterToRead = MemoryArrayDeviceParameter.ChildDeviceParameterList.Skip(1).OfType<IntegerDeviceParameter>().Where(x => x.CanOpenAddress != null).ToList();
                    if(!memoryDeviceParameterToRead.Any())
                    {
                        // With segmented transfer but no addressed cells, the whole block is read.
                        // Indices the block reports as invalid become null so they can be told
                        // apart from real zero values.
                        MemoryDeviceParameter.DeviceShell.Read(MemoryDeviceParameter, true, true, true, null, (x, b) => 
                        {
                            // Example: with values 5, 7, 9 and index 1 reported invalid,
                            // ValuesWithInvalidIndices becomes 5, null, 9 while Values keeps 5, 7,
                            // 9.
                            Values = MemoryDeviceParameter.Value.ToList();
                            var temp = new List<long?>();
                            for(var i = 0; i < Values.Count; i++)
                            {
                                if(MemoryDeviceParameter.InvalidIndices.Contains(i))
                                {
                                    temp.Add(null);
                                }
                                else
                                {
                                    temp.Add(Values[i]);
                                }
                            }
                            ValuesWithInvalidIndices = temp;
                            _memoryComplete = true;
                            dataLoggerResetAction();
                        }, x => 
                        {
                            if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                            {
                                readFailAction();
                            }
                            else
                            {
                                // While offline, a failed read still builds the lists from the
                                // values the memory parameter already holds.
                                Values = MemoryDeviceParameter.Value.ToList();
                                var temp = new List<long?>();
                                for(var i = 0; i < Values.Count; i++)
                                {
                                    if(MemoryDeviceParameter.InvalidIndices.Contains(i))
                                    {
                                        temp.Add(null);
                                    }
                                    else
                                    {
                                        temp.Add(Values[i]);
                                    }
                                }
                                ValuesWithInvalidIndices = temp;
                                _memoryComplete = true;
                                dataLoggerResetAction();
                            }
                        });
                    }
                    else
                    {
                        // Same cell-by-cell read as in the first branch, used when addressed cells
                        // exist.
                        memoryDeviceParameterToRead.ForEach(x => 
                        {
                            x.DeviceShell.Read(x, true, true, true, null, (y, b) => 
                            {
                                if(x == memoryDeviceParameterToRead.Last())
                                {
                                    Values = memoryDeviceParameterToRead.Select(z => z.Value).ToList();
                                    ValuesWithInvalidIndices = null;
                                    _memoryComplete = true;
                                    dataLoggerResetAction();
                                }
                            }, y =>
                            {
                                if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                                {
                                    readFailAction();
                                }
                                else if(x == memoryDeviceParameterToRead.Last())
                                {
                                    Values = memoryDeviceParameterToRead.Select(z => z.Value).ToList();
                                    ValuesWithInvalidIndices = null;
                                    _memoryComplete = true;
                                    dataLoggerResetAction();
                                }
                            });
                        });
                    }
                }
                else
                {
                    // Reached for models that are not IHydraulicDeviceModel, for a null
                    // DeviceConfiguration, and when block transfer is supported.
                    MemoryDeviceParameter.DeviceShell.Read(MemoryDeviceParameter, true, true, true, null, (x, b) => 
                    {
                        Values = MemoryDeviceParameter.Value.ToList();
                        var temp = new List<long?>();
                        for(var i = 0; i < Values.Count; i++)
                        {
                            if(MemoryDeviceParameter.InvalidIndices.Contains(i))
                            {
                                temp.Add(null);
                            }
                            else
                            {
                                temp.Add(Values[i]);
                            }
                        }
                        ValuesWithInvalidIndices = temp;
                        _memoryComplete = true;
                        dataLoggerResetAction();
                    }, x => 
                    {
                        if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                        {
                            readFailAction();
                        }
                        else
                        {
                            Values = MemoryDeviceParameter.Value.ToList();
                            var temp = new List<long?>();
                            for(var i = 0; i < Values.Count; i++)
                            {
                                if(MemoryDeviceParameter.InvalidIndices.Contains(i))
                                {
                                    temp.Add(null);
                                }
                                else
                                {
                                    temp.Add(Values[i]);
                                }
                            }
                            ValuesWithInvalidIndices = temp;
                            _memoryComplete = true;
                            dataLoggerResetAction();
                        }
                    });
                }
            }
            // Like the offset read, this one only sets its flag; the value stays on the parameter
            // for the record to use.
            if(_numberOfSamplesComplete == null)
            {
                _numberOfSamplesComplete = false;
                NumberOfSamplesDeviceParameter.DeviceShell.Read(NumberOfSamplesDeviceParameter, true, true, true, null, (x, b) => 
                {
                    _numberOfSamplesComplete = true;
                    dataLoggerResetAction();
                }, x => 
                {
                    if(DeviceModel.DeviceShell.DeviceConnectionType != DeviceConnectionType.Offline)
                    {
                        readFailAction();
                    }
                    else
                    {
                        _numberOfSamplesComplete = true;
                        dataLoggerResetAction();
                    }
                });
            }
            // For trigger types 0 and 1, the next capture is armed while the memory is still being
            // read back, so recording continues without a gap.
            if(TriggerConfiguration.TypeDeviceParameter.Value == 0 || TriggerConfiguration.TypeDeviceParameter.Value == 1)
            {
                ensureRecordingConfiguration();
                // The flag is cleared after re-arming, so a change flagged before this point does
                // not discard the capture being read. IgnoreTracesCounter is left as it is, so
                // captures after a change are still skipped until it reaches zero.
                ConfigurationChangeOccurred = false;
                startDataLogger();
            }
        }

        /// <summary>
        /// Keeps at most 100 records by dropping the oldest one, and shows the new record. Callers
        /// must hold SyncRoot.
        /// </summary>
        private void addToRecordHistory(DataLoggerRecord dataLoggerRecord)
        {
            RecordHistory.Add(dataLoggerRecord);
            if(RecordHistory.Count > RecordHistorySize)
            {
                RecordHistory.RemoveAt(0);
            }
            // Setting CurrentRecord parses the record into channel data on the calling thread,
            // which is the record creation thread when not waiting.
            CurrentRecord = dataLoggerRecord;
        }
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => true;

        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
