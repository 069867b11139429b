/*
 * Runs the program's device layer end to end against one simulated CANopen valve at node 0x20 on a
 * virtual CAN bus. The Valve fixture starts the node, gateway, Ixxat interface and device
 * detection once. It waits for the shell at address 0x20 and for its model to initialise, and
 * DeviceTests shares that shell across every test. Tests change values through
 * Node.SetValue/GetValue and through the shell, so most restore what they change, often in finally
 * blocks. Until polls, Await blocks on a completion callback, and Run executes one command line.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Ixxat.Vci4.Bal.Can;
using Ixxat.Vci4.Simulation;
using SimulatedHydraulicDevice;
using telrotia.DataStorage;
using Valrolor.Common;
using Valrolor.Tests;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ReadAllDeviceParameter;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.WriteAllDeviceParameter;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;
using Xunit;

// The tests share FieldBusGateway.Current, DeviceShellDetector.Current and the one virtual CAN bus.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Tests
{
    /// <summary>
    /// The simulated valve on the virtual bus, the gateway started with the Ixxat provider added below its driver check
    /// (WMI, false under Mono), and device detection started as App.OnStartup does.
    /// </summary>
    public sealed class Valve : IDisposable
    {
        /// <summary>
        /// Runs once for the whole test class and sets things up in dependency order: collections,
        /// bus bitrate, node, gateway, interface, detection, shell, model.
        /// </summary>
        public Valve()
        {
            // The collection factory is set first, before any gateway, shell or parameter list is
            // created.
            CollectionFactory.Current = new ObservableCollectionFactory();
            // The virtual bus and the CAN interface opened below are both set to 500 kbit/s.
            VirtualCanBus.Current.Bitrate = CanBitrate.Cia500KBit;
            Node = new SimulatedCanOpenNode(0x20);
            Node.Start();
            var gateway = FieldBusGateway.Current;
            gateway.StartCommunication();
            Until(() => gateway.CommunicationState == CommunicationState.Started);
            // The provider is added only after the gateway reports Started, through the gateway's
            // non-public Add method.
            typeof(FieldBusGateway).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gateway, new object[] { new IxxatCanInterfaceProvider() });
            // Until waits here until an IxxatCanInterface built by that provider appears in the
            // gateway's list.
            var canInterface = Until(() => gateway.FieldBusInterfaces.OfType<IxxatCanInterface>().FirstOrDefault());
            canInterface.BitRate = CanOpenBitRate.BitRate500KBit;
            DeviceShellDetector.Current.StartDeviceDetection();
            // Detection may take a while to find the node, so this wait is allowed 10 s rather
            // than the default 5 s.
            Shell = Until(() => DeviceShellDetector.Current.InitializedDeviceShells.FirstOrDefault(x => x.Address == 0x20), 10000);
            // As the main view model starts every model
            Shell.DeviceModel.Initialize(UserLevelMonitor.Current.DefaultAccessLevel);
            // The wait also ends on FailedInitialize, so the fixture still completes when
            // initialisation fails. In that case the tests that assert Initialized report the
            // failure themselves.
            Until(() => Shell.DeviceModel.State == DeviceModelState.Initialized || Shell.DeviceModel.State == DeviceModelState.FailedInitialize, 20000);
        }

        public SimulatedCanOpenNode Node { get; }

        public DeviceShell Shell { get; }

        /// <summary>
        /// Detection is stopped before communication, and the simulated node is disposed last.
        /// </summary>
        public void Dispose()
        {
            DeviceShellDetector.Current.StopDeviceDetection();
            FieldBusGateway.Current.StopCommunication();
            Node.Dispose();
        }

        /// <summary>
        /// Calls probe every 20 ms until it returns a non-default value or the time runs out, then
        /// asserts that the value is not default. For a bool probe this means waiting for true; for
        /// a reference it means waiting for non-null.
        /// </summary>
        internal static T Until<T>(Func<T> probe, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            var value = probe();
            // The probe is also evaluated once before the loop, so a value that is already present
            // returns without sleeping.
            while (EqualityComparer<T>.Default.Equals(value, default(T)) && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
                value = probe();
            }
            // A timeout fails the test here rather than returning the default value.
            Assert.NotEqual(default(T), value);
            return value;
        }
    }

    /// <summary>
    /// All tests share one Valve, so one test's writes to the node or to the model remain visible
    /// to the next. xUnit gives no fixed order across tests.
    /// </summary>
    public class DeviceTests : IClassFixture<Valve>
    {
        /// <summary>
        /// This firmware version identifies the simulated device. It ends the shell's UniqueId and
        /// is the key of its firmware entry in the data storage.
        /// </summary>
        private const string FirmwareVersion = "CA56962-000001";
        private readonly Valve _valve;

        public DeviceTests(Valve valve) => _valve = valve;

        private DeviceShell Shell => _valve.Shell;

        private HydraulicDeviceModel Model => (HydraulicDeviceModel)_valve.Shell.DeviceModel;

        private SimulatedCanOpenNode Node => _valve.Node;

        /// <summary>
        /// Fails the test unless the named parameter exists and has type T.
        /// </summary>
        private T Find<T>(string name) where T : DeviceParameter => Assert.IsAssignableFrom<T>(Shell.DeviceParameterList.Find(name));

        /// <summary>
        /// All temporary files go into one devicetests folder under the temp path, created if it is
        /// missing. Files with the same name are overwritten.
        /// </summary>
        private static string TempFile(string name) => Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "devicetests")).FullName, name);

        [Fact]
        public void DetectedNodeGetsTheDigitalControlValveModel()
        {
            Assert.IsType<DigitalControlValveDeviceModel>(Shell.DeviceModel);
            // The UniqueId is made of three parts separated by " | ", and the firmware version is
            // the last part.
            Assert.Equal("40-408-65536-1234567 | 408 | " + FirmwareVersion, Shell.UniqueId);
            Assert.Equal(FieldBusType.CanOpen, Shell.FieldBusType);
            Assert.Equal(DeviceConnectionType.Online, Shell.DeviceConnectionType);
        }

        [Fact]
        public void ModelInitialisesFromTheDescriptionTheDeviceServes()
        {
            Assert.Equal(DeviceModelState.Initialized, Model.State);
            // The flag shows that the firmware description came from the device itself.
            Assert.True(ApplicationDataStorage.Current.Find<DataStorageFirmwareVersion>(FirmwareVersion).HasBeenReadFromPhysicalDevice);
            Assert.Equal("Simulated valve", Find<StringDeviceParameter>("devdsc").Value);
            // The element is looked up by its address-style name, 0x2202#03.
            Assert.Equal(20, Find<IntegerDeviceParameter>("0x2202#03").Value);
            // Looking up by name and by index/subindex returns the same instance. cusarr[2], the
            // third element, sits at subindex 3.
            Assert.Same(Shell.DeviceParameterList.Find("cusarr[2]"), Shell.DeviceParameterList.Find(0x2202, 3));
            Assert.Contains(Shell.DeviceParameterList.Find("stopar[0]"), Model.DeviceParameterGroups.GetAll().Single(x => x.UniqueId == "StoringRestoringParameters").ChildDeviceParameterList);
        }

        [Fact]
        public void OneParameterIsReadAndWrittenWithinTheAccessLevel()
        {
            var cusint = Find<IntegerDeviceParameter>("cusint");
            Node.SetValue(0x2200, 0, 42L);
            Shell.ReadWaiting(cusint);
            Assert.Equal(42, cusint.Value);
            // Write asserts that the download ended without an SDO abort.
            Write(cusint, -7);
            Assert.Equal(-7L, Node.GetValue(0x2200, 0));

            var cusflt = Find<DoubleDeviceParameter>("cusflt");
            // The stored value is taken before the write so the test can show afterwards that the
            // refused write changed nothing.
            var before = Node.GetValue(0x2201, 0);
            try
            {
                // Level0 is entered in the try block so that the finally always returns to Level1.
                // The other tests write with that level.
                ChangeAccessLevel(AccessLevel.Level0);
                Assert.False(cusflt.IsWritable);
                cusflt.SetWriteLock(2.5);
                // IsWritable is false, yet WriteWaiting still sends the write; the device refuses
                // it with an access abort.
                Shell.WriteWaiting(cusflt, cusflt.ToByteArray(2.5));
                Assert.Equal(ServiceDataObjectAbortCode.UnsupportedAccessError, cusflt.LastDownloadTransmission.AbortCode);
                Assert.Equal(before, Node.GetValue(0x2201, 0));
            }
            finally
            {
                ChangeAccessLevel(AccessLevel.Level1);
            }
            Assert.True(cusflt.IsWritable);
            cusflt.SetWriteLock(2.5);
            Shell.WriteWaiting(cusflt, cusflt.ToByteArray(2.5));
            // The node stores cusflt as a 32-bit float, so it holds 2.5f rather than a double.
            Assert.Equal(2.5f, Node.GetValue(0x2201, 0));
        }

        [Fact]
        public void AnAnswerShorterThanTheTypeIsItsLowBytes()
        {
            // The device answers the 16-bit element with a single byte
            var cusarr = Find<IntegerDeviceParameter>("cusarr[0]");
            // One byte instead of the two bytes the element's type takes.
            Node.SetValue(0x2202, 1, new byte[] { 5 });
            try
            {
                Shell.ReadWaiting(cusarr);
                // The single byte 5 becomes the low byte of the value, so the value reads as 5.
                Assert.Equal(5, cusarr.Value);
            }
            finally
            {
                // The element is reset to zero so later tests do not get the one-byte answer.
                Node.SetValue(0x2202, 1, 0L);
            }
        }

        [Fact]
        public void AnElementWrittenThroughItsBlockReportsTheWrite()
        {
            var element = Find<IntegerDeviceParameter>("cusblk[2]");
            // A data block element has no CANopen address of its own, so its write goes through
            // the block at 0x2203.
            Assert.Null(element.CanOpenAddress);
            var reported = false;
            var watch = Stopwatch.StartNew();
            // The completeAction callback must still run for an element written through its block,
            // and within 5 s.
            Shell.WriteWaiting(element, element.ToByteArray(element.Value), completeAction: x => reported = true);
            Assert.True(reported);
            Assert.InRange(watch.ElapsedMilliseconds, 0, 5000);
        }

        [Fact]
        public void AFailingWriteCompleteActionLeavesTheNextOneToRun()
        {
            var cusint = Find<IntegerDeviceParameter>("cusint");
            var reported = new ManualResetEventSlim();
            // The first action throws and the second signals the event.
            Action<DeviceParameter> fails = x => throw new InvalidOperationException(), reports = x => reported.Set();
            Shell.RegisterWriteCompleteAction(cusint, fails);
            Shell.RegisterWriteCompleteAction(cusint, reports);
            try
            {
                Write(cusint, 3);
                // The second action still runs after the first one has thrown.
                Assert.True(reported.Wait(5000));
            }
            finally
            {
                // Both actions are unregistered so that later writes of cusint in other tests do
                // not trigger them.
                Shell.UnregisterWriteCompleteAction(cusint, fails);
                Shell.UnregisterWriteCompleteAction(cusint, reports);
            }
        }

        [Fact]
        public void ASegmentedReadAfterABlockWithLostBytesLeavesNoElementInvalid()
        {
            // An error-tolerant block upload of 4 segments of which segment 2 is lost, as the data logger reads its memory
            var cusblk = Find<IntegerDataBlockDeviceParameter>("cusblk");
            // The SDO client at node 0x20 uses request COB-ID 0x600 and response COB-ID 0x580. The
            // device's answers therefore arrive on 0x580 + 0x20 = 0x5A0.
            var upload = new ServiceDataObjectBlockUploadTransmission(0x20, 0x2203, 0, null, 4, 0, 0x580, 0x600) { ErrorTolerant = true };
            upload.SendMessages(x => { });
            // Block upload initiate response for 0x2203 subindex 0 that announces 28 bytes, which
            // is exactly 4 segments of 7 bytes.
            upload.ProcessMessage(new CanOpenMessage(0x5A0, 0xC2, 0x03, 0x22, 0x00, 28, 0, 0, 0));
            upload.SendMessages(x => { });
            // Sequence numbers 1 and 3 arrive, and 0x84 is sequence 4 with the last-segment bit
            // 0x80 set. Sequence 2 never arrives.
            foreach (byte sequenceNumber in new byte[] { 1, 3, 0x84 })
            {
                upload.ProcessMessage(new CanOpenMessage(0x5A0, sequenceNumber, 1, 2, 3, 4, 5, 6, 7));
            }
            upload.SendMessages(x => { });
            // End-of-block message whose size bits state that no bytes of the last segment are
            // unused.
            upload.ProcessMessage(new CanOpenMessage(0x5A0, 0xC1, 0, 0, 0, 0, 0, 0, 0));
            upload.SendMessages(x => { });
            Assert.True(upload.IsComplete);
            // Bytes from the lost segment leave block elements marked in InvalidIndices.
            cusblk.FromByteArray(upload, true);
            Assert.NotEmpty(cusblk.InvalidIndices);

            // The re-read uses segmented transfer, and the finally puts back Block so later reads
            // use the usual type.
            cusblk.SelectedReadTransferType = ServiceDataObjectTransferType.Segmented;
            try
            {
                Shell.ReadWaiting(cusblk);
            }
            finally
            {
                cusblk.SelectedReadTransferType = ServiceDataObjectTransferType.Block;
            }
            Assert.Null(cusblk.LastUploadTransmission.AbortCode);
            // A complete re-read clears every invalid index.
            Assert.Empty(cusblk.InvalidIndices);
        }

        [Fact]
        public void ReadAllAndWriteAllParameters()
        {
            var cusint = Find<IntegerDeviceParameter>("cusint");
            var cusarr = Find<IntegerDeviceParameter>("cusarr[3]");
            // Values are placed on the node first so the read-all can be seen to bring them into
            // the model.
            Node.SetValue(0x2200, 0, 11L);
            Node.SetValue(0x2202, 4, 44L);
            // Await blocks until the command signals completion, or fails after 20 s.
            Await(done => new ReadAllDeviceParameterCommand(Model, false, false).Execute(done));
            // cusarr[3] sits at 0x2202 subindex 4, so it reads 44.
            Assert.Equal(new[] { 11L, 44L }, new[] { cusint.Value, cusarr.Value });

            cusint.Value = 12;
            cusarr.Value = 45;
            Await(done => new WriteAllDeviceParameterCommand(Model).Execute(done));
            // The node returns boxed longs, which is why an object array is compared.
            Assert.Equal(new object[] { 12L, 45L }, new[] { Node.GetValue(0x2200, 0), Node.GetValue(0x2202, 4) });
        }

        [Fact]
        public void StoredParametersOutlastAResetUntilFactorySettingsAreRestored()
        {
            // cusint is 5 when the save command is written to the first storing entry.
            Write(Find<IntegerDeviceParameter>("cusint"), 5);
            Write(Find<IntegerDeviceParameter>("stopar[0]"), 0x65766173);   // "save"
            // A reset reloads what was stored, so cusint is still 5 afterwards.
            ResetNode();
            Assert.Equal(5L, Node.GetValue(0x2200, 0));

            // After the load command, a reset brings back the factory value, 100.
            Write(Find<IntegerDeviceParameter>("rstpar[0]"), 0x64616F6C);   // "load"
            ResetNode();
            Assert.Equal(100L, Node.GetValue(0x2200, 0));
        }

        [Fact]
        public void ExportedParametersImportIntoAChangedDevice()
        {
            // The model's parameter list is built a second time, as a model initialised again (after a failure, or a new model on the shell) builds it
            typeof(DeviceShell).Assembly.GetType(typeof(DeviceShell).Namespace + ".DeviceParameterFactory").GetMethod("EnsureDeviceParameterList")
                .Invoke(null, new object[] { Shell, Model.FirmwareVersion.GetFirmwareXml(), null, new Action<decimal>(x => { }), null });
            var file = TempFile("export.txt");
            var cusint = Find<IntegerDeviceParameter>("cusint");
            Write(cusint, 77);
            // This snapshot of the device's block, taken before export, is what import has to
            // restore.
            var block = Node.GetValue(0x2203, 0);
            Await(done => new Features.Export.ExportCommand(Model).Execute(file, done));
            // Each exported line begins with the parameter name and ends with a tab and the value.
            Assert.Contains(File.ReadAllLines(file), x => x.StartsWith("cusint ") && x.EndsWith("\t77"));

            Write(cusint, 78);
            // One element is written through its block, then the device's block changes
            Run("cusblk[1] " + Find<IntegerDeviceParameter>("cusblk[1]").Value);
            // The device's block is replaced with 16 zero bytes, and the read below brings that
            // into the model.
            Node.SetValue(0x2203, 0, new byte[16]);
            Shell.ReadWaiting(Find<IntegerDataBlockDeviceParameter>("cusblk"));
            var import = new Features.Import.ImportCommand(Model);
            Await(done => import.Analyze(file, done));
            Assert.True(import.IsFileValid);
            Await(done => import.Execute(done));
            // Import writes the exported 77 over 78.
            Assert.Equal(77L, Node.GetValue(0x2200, 0));
            // Import also writes the block back as it was exported, overwriting the zero bytes and
            // the element written through the block.
            Assert.Equal(block, Node.GetValue(0x2203, 0));
        }

        [Fact]
        public void CommandLineReadsWritesAndControlsTheNode()
        {
            Node.SetValue(0x2200, 0, 21L);
            // Each parser is tried in turn, and a bare name is read.
            Assert.IsType<ReadParameterCommand>(Run("cusint"));
            Assert.Equal(21, Find<IntegerDeviceParameter>("cusint").Value);
            // The hex value 0x16 is written as 22.
            Assert.IsType<WriteParameterCommand>(Run("cusint 0x16"));
            Assert.Equal(22L, Node.GetValue(0x2200, 0));
            // The device refuses a value above its maximum: the SDO abort is the command's result
            var refused = (WriteParameterCommand)Run("cusint 5000");
            Assert.Equal(WriteResultStatus.Abort, refused.CommandResponse.Status);
            Assert.NotEqual("NULL", refused.CommandResponse.AbortCodeAsString);
            // The refused value of 5000 leaves the node at 22.
            Assert.Equal(22L, Node.GetValue(0x2200, 0));

            Assert.IsType<NetworkManagementCommand>(Run("nmt start"));
            // NMT state 0x05 is operational and 0x7F is pre-operational; the command is only sent,
            // so the test polls the node.
            Valve.Until(() => Node.NetworkManagementState == 0x05);
            Run("nmt preop");
            Valve.Until(() => Node.NetworkManagementState == 0x7F);

            Assert.IsType<BootLoaderCommand>(Run("clrd"));
            // The bootloader command writes the four ASCII bytes of its own name, taken as a
            // UInt32, to 0x3010.
            Assert.Equal((long)BitConverter.ToUInt32(Encoding.ASCII.GetBytes("clrd"), 0), Node.GetValue(0x3010, 0));

            Assert.IsType<ContinuousCommand>(Run("cont cusarr[1]"));
            // The cont command adds the element to the custom list.
            Assert.Contains(Model.CustomDeviceParameterList, x => x.DeviceParameter == Shell.DeviceParameterList.Find("cusarr[1]"));
            // The element is removed again because a later test expects that list to be empty at
            // its end.
            Model.CustomDeviceParameterList.Remove(Shell.DeviceParameterList.Find("cusarr[1]"));

            var watch = Stopwatch.StartNew();
            Assert.IsType<WaitCommand>(Run("wait 200ms"));
            // The timeout 0 command adds no delay, so the elapsed time comes from the 200 ms wait
            // alone.
            Run("timeout 0");
            Assert.InRange(watch.ElapsedMilliseconds, 200, 2000);
        }

        [Fact]
        public void CommandLineExportsImportsHelpsAndRefusesUnknownCommands()
        {
            var file = TempFile("command.txt");
            Write(Find<IntegerDeviceParameter>("cusint"), 31);
            // Export through the command line captures cusint at 31.
            Assert.IsType<Features.CommandLine.ExportCommand>(Run("export " + file));
            Write(Find<IntegerDeviceParameter>("cusint"), 32);
            Assert.IsType<Features.CommandLine.ImportCommand>(Run("import " + file));
            // The command-line import puts 31 back over 32.
            Assert.Equal(31L, Node.GetValue(0x2200, 0));

            // "changed" (caught by the engineering interface) lists what changed since the last revision
            Assert.Contains(Shell.DeviceParameterList.Find("cusint"), Changed());
            Model.ConfigurationChangeMonitor.MarkAsRevisionedState();
            // After the current state is marked as revisioned, nothing counts as changed.
            Assert.Empty(Changed());

            var help = new HelpCommand(Shell, "help");
            // Help is executed directly rather than through Run, and it yields more than five
            // success messages.
            help.Execute(null, null, null);
            Assert.True(help.Results.OfType<SuccessMessageCommandResult>().Count() > 5);
            var unknown = Assert.IsType<UnknownCommand>(Run("frobnicate 3"));
            // A line that no parser accepts becomes an UnknownCommand with exactly one error
            // message.
            Assert.Single(unknown.Results.OfType<ErrorMessageCommandResult>());
        }

        [Fact]
        public void AnIndentedCommentedOutLineIsNotImported()
        {
            var file = TempFile("indented.txt");
            // The second line starts with spaces before its semicolon.
            File.WriteAllLines(file, new[] { "cusint 41", "  ;cusint 42" });
            var import = new Features.Import.ImportCommand(Model);
            Await(done => import.Analyze(file, done));
            Await(done => import.Execute(done));
            // Only the first line is applied, so the node holds 41, not 42.
            Assert.Equal(41L, Node.GetValue(0x2200, 0));
        }

        [Fact]
        public void PercentagesAboveTheFirstRangeParseIntoAFraction()
        {
            // 16-bit fraction: 150 % is 48/32 (numerator in the high byte)
            var notation = new FractionPercentageValueNotation(new FractionValueNotation(Find<IntegerDeviceParameter>("prdhrttim")));
            // 48/32 = 1.5, which is 150 %. The numerator 48 goes in the high byte, giving 48 * 256
            // + 32 = 12320.
            Assert.Equal((48m * 256) + 32, notation.ParseString("150"));
        }

        [Fact]
        public void AMappableParameterIsStoredUnderThePressureValveType()
        {
            // Adding a parameter to the mappable list stores an item in the application data
            // storage.
            var list = Model.CanOpenReceiveProcessDataObjects.MappableDeviceParameterList;
            list.AddDeviceParameter(Find<IntegerDeviceParameter>("cusint"));
            // The item is stored under PressureControlValve, even though the model is a
            // DigitalControlValveDeviceModel.
            Assert.Contains(ApplicationDataStorage.Current.Select<MappableDeviceParameterItem>(), x => x.DeviceParameterIndex == 0x2200 && x.DeviceTypeName == "PressureControlValve");
            // Removing the parameter leaves the list as it was for other tests.
            list.RemoveDeviceParameter(Find<IntegerDeviceParameter>("cusint"));
        }

        [Fact]
        public void AHexListParsesBackFromItsShownForm()
        {
            var notation = new HexValueNotation(Find<IntegerDataBlockDeviceParameter>("cusblk"));
            // Converting the list to its shown string and parsing it back must give the same list.
            Assert.Equal(new long[] { 1, 0x1234 }, (IList<long>)notation.ParseString(notation.ConvertToString(new List<long> { 1, 0x1234 })));
        }

        /// <summary>
        /// Returns configuration-changing parameters whose value differs from the revisioned state;
        /// data blocks are left out.
        /// </summary>
        private IList<DeviceParameter> Changed() => Shell.DeviceParameterList.GetAll()
            .Where(x => x.IsConfigurationChanging && x.ValueState == DeviceParameterValueState.ChangedValue && !(x is IntegerDataBlockDeviceParameter)).ToList();

        [Fact]
        public void DataLoggerRecordIsExportedAndImported()
        {
            var dataLogger = Model.DataLogger;
            var cusint = Find<IntegerDeviceParameter>("cusint");
            // Assigning the channel is written to the node, and the test polls for that write at
            // 0x3107 subindex 1.
            dataLogger.Channels[0].ChangeChannelDeviceParameter(cusint);
            Valve.Until(() => (long)Node.GetValue(0x3107, 1) == 1);
            // The device has finished a recording of 3 samples (32-bit channel values in 16-bit memory cells) in a longer memory
            Node.SetValue(0x3104, 0, 3L);
            // 16 bytes hold four 32-bit values, high bytes first: 5, 6, 7 and 8. Only the first
            // three belong to the 3-sample recording.
            Node.SetValue(0x3105, 0, new byte[] { 0, 0, 0, 5, 0, 0, 0, 6, 0, 0, 0, 7, 0, 0, 0, 8 });
            Node.SetValue(0x3101, 0, 3L);
            // Starting the logger lets it read the finished recording into RecordHistory, and the
            // finally stops it again.
            dataLogger.IsStarted = true;
            try
            {
                Valve.Until(() => dataLogger.RecordHistory.Count > 0);
            }
            finally
            {
                dataLogger.IsStarted = false;
            }
            var record = dataLogger.RecordHistory.First();
            // The parsed first channel yields 5, 6 and 7; the fourth value, 8, lies outside the
            // recording.
            Assert.Equal(new double?[] { 5, 6, 7 }, DataLoggerRecordParser.ParseChannelData(record, false, out _)[0].Select(x => x.Value));

            var file = TempFile("records.xml");
            dataLogger.ExportDataLoggerRecords(file);
            // ImportDataLoggerRecords names WPF message box types, which Mono cannot load: the records are read as it reads them
            var imported = new XmlFileDataStorage("Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.DataLogger", file, false).Select<DataLoggerRecord>().Single();
            // The reloaded record must carry the same memory as the exported one.
            Assert.Equal(record.DataLoggerMemory, imported.DataLoggerMemory);
            dataLogger.SelectDataLoggerRecord(imported);
            Assert.Same(imported, dataLogger.CurrentRecord);

            var measurement = TempFile("measurement.txt");
            new DataLoggerDataExport(dataLogger, 1).Export(measurement, record, x => Assert.Fail(x));
            // After the header lines, the file has a column header with units and a first row for
            // 0 ms holding the value 5.
            Assert.Equal(new[] { "[ms]\tcusint\t", "0.000000\t5.000000\t" }, File.ReadAllLines(measurement).Skip(8).Take(2));
        }

        [Fact]
        public void FeaturesDecodeTheDeviceValues()
        {
            // State machine from the status word (STO, SS1, SS2 and SON set: active)
            Node.SetValue(0x6041, 0, 0x000FL);
            // The state machine updates when the status word is read.
            Shell.ReadWaiting(Find<IntegerDeviceParameter>("stswrd"));
            Assert.Equal(StateMachineState.Active, Model.StateMachine.CurrentState);

            // Receive PDO 1: communication parameters at 0x1400, mapping at 0x1600
            var pdo = Assert.IsType<CanOpenProcessDataObject>(Assert.Single(Model.CanOpenReceiveProcessDataObjects));
            // The single receive PDO takes its COB-ID from rpdcob.
            Assert.Same(Find<IntegerDeviceParameter>("rpdcob"), pdo.CobIdDeviceParameter);
            Assert.True(pdo.IsValid);
            // The mapping holds cusint and then cusflt.
            Assert.Equal(new DeviceParameter[] { Find<IntegerDeviceParameter>("cusint"), Find<DoubleDeviceParameter>("cusflt") }, pdo.Mappings.Select(x => x.ApplicationObjectDeviceParameter));
            pdo.Mappings[0].ApplicationObjectDeviceParameter = Find<IntegerDeviceParameter>("cusarr[1]");
            // Changing a mapping is written to 0x1600 subindex 1. The value 0x22020210 is index
            // 0x2202, subindex 02 and 0x10 = 16 bits, which is cusarr[1].
            Valve.Until(() => (long)Node.GetValue(0x1600, 1) == 0x22020210);

            // Valve option word of group 131 (software features), bit 3: event handler available
            Node.SetValue(0x200C, 2, 0x8308L);
            Shell.ReadWaiting(Find<IntegerDeviceParameter>("vlvopt[1]"));
            Assert.Equal(SoftwareOptionsSoftwareFeaturesEventHandler.EventHandlerAvailable, Model.DeviceConfiguration.EventHandlerAvailable);
        }

        [Fact]
        public void CustomParameterListKeepsItsParametersUpToDate()
        {
            var list = Model.CustomDeviceParameterList;
            var cusint = Find<IntegerDeviceParameter>("cusint");
            list.Add(cusint);
            // The monitor polls the list's parameters, so a change on the node reaches cusint
            // without an explicit read.
            DeviceParameterMonitor.Current.Add(list);
            DeviceParameterMonitor.Current.StartMonitoring();
            try
            {
                Node.SetValue(0x2200, 0, 33L);
                Valve.Until(() => cusint.Value == 33);
            }
            finally
            {
                DeviceParameterMonitor.Current.StopMonitoring();
                DeviceParameterMonitor.Current.Remove(list);
                list.Remove(cusint);
            }
            Assert.Empty(list);
        }

        [Fact]
        public void TheFunctionGeneratorMonitorsItsValue()
        {
            var cusint = Find<IntegerDeviceParameter>("cusint");
            Assert.Contains(cusint, ((IDeviceParameterMonitorItem)new FunctionGenerator(Model, cusint)).DeviceParameterMonitorList);
        }

        [Fact]
        public void InternalInputsMonitorTheFaultStatusFromTheStart()
        {
            // fausts[0] is absent from the device's description, so it is offered in the list
            // before InternalInputs is built.
            var fausts = Offer("fausts[0]");
            try
            {
                // The parameter is found in the monitor list of a newly constructed
                // InternalInputs.
                Assert.Contains(fausts, ((IDeviceParameterMonitorItem)new InternalInputs(Model, Model.StateMachine)).DeviceParameterMonitorList);
            }
            finally
            {
                // The offered parameter is removed even if the assertion fails.
                Shell.DeviceParameterList.Remove(fausts);
            }
        }

        [Fact]
        public void EveryInputDroppedInOneRebuildGoesToTheAdditionalInputs()
        {
            // Two references point at two parameters that then vanish together
            var targets = new[] { Offer("target1", 0x2300), Offer("target2", 0x2301) };
            var references = new[] { Offer("vlvtrdpar_1"), Offer("vlvtrdpar_2") };
            try
            {
                // 0x23000020 is index 0x2300, subindex 00, length 0x20 = 32 bits, which is
                // target1; the second value points at target2.
                references[0].Value = 0x23000020;
                references[1].Value = 0x23010020;
                var referenced = new ReferencedInputs(null, Model, Model.ExternalInputs, Model.InternalInputs, Model.CanOpenPDOInputs, Model.LocalCanOpenPDOInputs);
                // Both references resolve, so there are two items.
                Assert.Equal(2, referenced.Items.Count);
                // Register is non-public and is called through reflection, so that dropped inputs
                // go to AdditionalInputs.
                typeof(ReferencedInputs).GetMethod("Register", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(referenced, new object[] { Model.AdditionalInputs });
                targets.ToList().ForEach(x => Shell.DeviceParameterList.Remove(x));
                // Both targets are already gone when this value change triggers one rebuild. Each
                // dropped input must still end up in AdditionalInputs.
                references[0].Value = 0;
                Valve.Until(() => targets.All(x => Model.AdditionalInputs.Items.Any(y => y.ValueDeviceParameter == x)));
            }
            finally
            {
                // Every offered parameter is removed from both lists, whatever the outcome.
                targets.Concat(references).ToList().ForEach(x => { Shell.DeviceParameterList.Remove(x); Model.AdditionalInputs.Remove(x); });
            }
        }

        /// <summary>A parameter the simulated device does not describe, offered in the model's list.</summary>
        private IntegerDeviceParameter Offer(string name, ushort index = 0)
        {
            // An index of 0 means no CANopen address. Any other index gives subindex 0.
            var parameter = new IntegerDeviceParameter(Shell, index == 0 ? null : new CanOpenAddress(index, 0), IntegerDataType.Unsigned32);
            // InternalName is set through reflection.
            typeof(DeviceParameter).GetProperty(nameof(DeviceParameter.InternalName)).SetValue(parameter, name);
            Shell.DeviceParameterList.Add(parameter);
            return parameter;
        }

        private static void Await(Action<Action> start, int milliseconds = 20000)
        {
            var done = new ManualResetEventSlim();
            // done.Set is the completion callback handed to the command.
            start(done.Set);
            // The test fails if the command does not complete within the time limit.
            Assert.True(done.Wait(milliseconds));
        }

        private void Write(IntegerDeviceParameter parameter, long value)
        {
            // The lock is set with the value before the bytes are written.
            parameter.SetWriteLock(value);
            Shell.WriteWaiting(parameter, parameter.ToByteArray(value));
            // Callers may rely on a write that the device accepted.
            Assert.Null(parameter.LastDownloadTransmission.AbortCode);
        }

        private void ChangeAccessLevel(AccessLevel accessLevel)
        {
            // The new level reinitialises the model, which writes the password once more
            Await(done => Model.AccessLevelMonitor.ChangeAccessLevel(accessLevel, done));
            // The test waits for the new level and for the model to be Initialized again, because
            // the change reinitialises the model.
            Valve.Until(() => Model.AccessLevelMonitor.CurrentAccessLevel == accessLevel && Model.State == DeviceModelState.Initialized);
        }

        private void ResetNode()
        {
            // The current device is captured so the wait below can recognise a new one.
            var device = Shell.CurrentFieldBusDevice;
            Shell.SendNetworkManagementNodeControlTransmissionWaiting(NetworkManagementCommandSpecifier.ResetNode);
            // The reset is only sent: the program drops the node on its boot-up message and finds it again where it booted
            Valve.Until(() => Shell.CurrentFieldBusDevice != null && Shell.CurrentFieldBusDevice != device && Model.State == DeviceModelState.Initialized, 20000);
            ChangeAccessLevel(AccessLevel.Level1);     // the reset node is back at its lowest level
        }

        /// <summary>One command line as the engineering interface parses and runs it.</summary>
        private ICommandLineCommand Run(string line)
        {
            var parsers = new ICommandParser[]
            {
                new ReadParameterCommandParser(Shell), new WriteParameterCommandParser(Shell), new NetworkManagementCommandParser(Shell, true),
                new BootLoaderCommandParser(Shell), new ContinuousCommandParser(Shell), new WaitCommandParser(Shell),
                new Features.CommandLine.ImportCommandParser(Shell), new Features.CommandLine.ExportCommandParser(Shell),
            };
            // The first parser that accepts the line supplies the command, so parser order decides
            // overlaps. A line no parser accepts becomes an UnknownCommand.
            var command = parsers.Select(x => x.Parse(line, out var parsed) ? parsed : null).FirstOrDefault(x => x != null) ?? new UnknownCommand(line);
            // The event starts signalled for an UnknownCommand, so the wait returns even if its
            // Execute calls neither callback.
            var done = new ManualResetEventSlim(command is UnknownCommand);
            // Both callbacks set the event, so the wait ends on success and on failure alike.
            command.Execute(null, x => done.Set(), x => done.Set());
            Assert.True(done.Wait(20000));
            return command;
        }
    }
}
