/*
 * Exposes the desktop application to remote clients over gRPC: each call checks a password against
 * a configured value, then acts on the device selected in the main window, the field bus
 * interfaces held by the gateway, or the device shells found by the detector. Read and write calls
 * build the same command objects the command-line parser produces and start them. They then block
 * the calling thread on wait handles until the commands' callbacks fire, and fold the
 * per-parameter results into one status. Device selection and bit-rate changes are pushed into the
 * UI or the interface, then awaited through PropertyChanged handlers that give up after 20
 * seconds. Anything that reads or changes window state goes through the WPF dispatcher.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.EngineeringInterface;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList;
using System.ComponentModel;
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.GrpcServices
{
    /// <summary>
    /// Every override returns an already completed task. The work, including any blocking wait,
    /// runs synchronously on the thread that invoked the handler, so a slow device holds that gRPC
    /// call until it finishes.
    /// </summary>
    internal class RemoteControlService : Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.RemoteControl.RemoteControlBase
    {
        /// <summary>
        /// Needs neither a password nor a selected device, so it answers even when nothing else
        /// would.
        /// </summary>
        public override Task<Empty> Ping(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new Empty());
        }

        public override Task<ReadCommandResponse> ReadCommand(ReadCommandRequest request, ServerCallContext context)
        {
            var response = new ReadCommandResponse();
            // The identifier is echoed back on every path, including the early error returns, so a
            // client can pair replies with requests.
            response.Identifier = request.Identifier;

            var deviceModel = GetSelectedDeviceModel();
            // The password is checked before the null-device test, so a wrong password yields
            // GrpcPasswordIsMissingOrWrong even when no device is selected.
            if(IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            if (deviceModel == null)
            {
                response.Status = ResultStatus.DeviceIsNotSelected;
                return Task.FromResult(response);
            }

            ICommandLineCommand commandLineCommand;
            // The identifier is parsed as if typed on the command line, against the selected
            // device's shell. Only the out command is used afterwards, not the returned flag.
            var isParsed = new ReadParameterCommandParser(deviceModel.DeviceShell, false, true).Parse(request.Identifier, out commandLineCommand);

            // Anything other than a ReadParameterCommand, including a null out value, is answered
            // as InvalidRequest. Status keeps its default here, and only ReadStatus carries the
            // failure.
            if (commandLineCommand is not ReadParameterCommand)
            {
                response.ReadStatus = ReadResultStatus.InvalidRequest;
                return Task.FromResult(response);
            }

            var command = (ReadParameterCommand)commandLineCommand;
            var resetEvent = new AutoResetEvent(false);
            // Of the three callbacks, the first does nothing, and the second and third both signal
            // the event, so the wait below is released by either outcome. WaitOne has no timeout,
            // so this call returns only after one of those two callbacks has run.
            command.Execute(
                () =>
                {
                },
                x =>
                {
                    resetEvent.Set();
                },
                x =>
                {
                    resetEvent.Set();
                });
            resetEvent.WaitOne();

            // One read can produce several responses. Any Abort among them takes precedence over
            // the other statuses, and its abort code is taken from the first aborted entry.
            if (command.CommandResponses.Any(x => x.Status == ReadResultStatus.Abort))
            {
                response.ReadStatus = ReadResultStatus.Abort;
                response.AbortCodeAsString =command.CommandResponses.First(x => x.Status == ReadResultStatus.Abort).AbortCodeAsString;
            }
            else
            {
                // Without an abort, the status is that of the first response, or Unknown when the
                // list is empty.
                response.ReadStatus = command.CommandResponses.FirstOrDefault()?.Status ?? ReadResultStatus.Unknown;
                // A single response is returned as a scalar value. Any other count is packed into
                // an array of the responses whose Identifier starts with the requested one, kept
                // in response order. For "Gain" with responses "Gain[0]" and "Gain[1]", the array
                // holds two values. Zero responses give an empty array value.
                if(command.CommandResponses.Count == 1)
                {
                    response.Value = command.CommandResponses.First().Value;
                }
                else
                {
                    var arrayResult = new ArrayParameterValue();
                    foreach (var item in command.CommandResponses.Where(x => x.Identifier.StartsWith(request.Identifier)))
                    {
                        arrayResult.Array.Add(item.Value);
                    }
                    response.Value = new ParameterValue() { ArrayValue = arrayResult };
                }
            }

            return Task.FromResult(response);
        }

        public override Task<WriteCommandResponse> WriteCommand(WriteCommandRequest request, ServerCallContext context)
        {
            var response = new WriteCommandResponse();
            response.Identifier = request.Identifier;

            var deviceModel = GetSelectedDeviceModel();
            if (IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            if (deviceModel == null)
            {
                response.Status = ResultStatus.DeviceIsNotSelected;
                return Task.FromResult(response);
            }

            // The wildcard search can also return longer names that share the prefix. The filter
            // keeps only an exact case-insensitive match, or indexed elements whose names begin
            // with the identifier plus "[". For "Gain" this keeps "Gain" and "Gain[0]" but drops
            // "GainLimit". The element test uses a plain StartsWith, which is case-sensitive.
            // Integer data block parameters are always excluded.
            var foundIdentifiers = deviceModel.DeviceShell.DeviceParameterList.FindAllByInternalNameSearchPattern(request.Identifier + "*");
            foundIdentifiers = foundIdentifiers.Where(x => ((x is IntegerDataBlockDeviceParameter) == false)).Where(x => x.InternalName.ToLowerInvariant() == request.Identifier.ToLowerInvariant() || x.InternalName.StartsWith(request.Identifier + "[")).ToList();

            // Values are split on commas, trimmed, and paired with the found parameters by
            // position. With two parameters and "1, 2, 3", only "1" and "2" are kept. With fewer
            // values than parameters, only the leading parameters are written. An empty string
            // still yields one empty value.
            var valuesAsStrings = request.ValuesAsCommaSeperatedString.Split(',').Select(x => x.Trim()).ToList();
            if (valuesAsStrings.Count > foundIdentifiers.Count)
            {
                valuesAsStrings = valuesAsStrings.Take(foundIdentifiers.Count).ToList();
            }

            var writeCommands = new List<WriteParameterCommand>();
            int index = 0;
            foreach (var valueAsString in valuesAsStrings)
            {
                // Each write is rebuilt as a "name value" command line so the ordinary write
                // parser validates and converts the value. ToString with a culture on a string
                // returns the same text.
                string command = $"{foundIdentifiers[index++].InternalName} {valueAsString.ToString(System.Globalization.CultureInfo.CurrentCulture)}";

                ICommandLineCommand commandLineCommand;
                var isParsed = new WriteParameterCommandParser(deviceModel.DeviceShell, false, true).Parse(command, out commandLineCommand);
                // Lines that don't parse into a WriteParameterCommand are skipped without a reply
                // entry, so the remaining values are still written.
                if (commandLineCommand is WriteParameterCommand)
                {
                    writeCommands.Add((WriteParameterCommand)commandLineCommand);
                }
            }

            // InvalidRequest is returned only when not one value produced a command.
            if(writeCommands.Any() == false)
            {
                response.WriteStatus = WriteResultStatus.InvalidRequest;
                return Task.FromResult(response);
            }

            // All writes are started before any wait, so they run concurrently. Each event is
            // waited on in turn, so the number of values one call can write is not capped.
            var resetEvents = new List<AutoResetEvent>();
            foreach (var writeCommand in writeCommands)
            {
                // Each command gets its own event, captured by its own callbacks, so one command
                // finishing cannot release the wait on another.
                var resetEvent = new AutoResetEvent(false);
                resetEvents.Add(resetEvent);
                writeCommand.Execute(
                    () =>
                    {
                    },
                    x =>
                    {
                        resetEvent.Set();
                    },
                    x =>
                    {
                        resetEvent.Set();
                    });
            }
            if (resetEvents.Any())
            {
                foreach (var waitHandle in resetEvents)
                {
                    waitHandle.WaitOne();
                }
            }

            // As with reads, any abort decides the result and its code comes from the first
            // aborted command. Otherwise the reply carries the first command's status, in the
            // order of the found parameters.
            if(writeCommands.Select(x => x.CommandResponse).Any(x => x.Status == WriteResultStatus.Abort))
            {
                response.WriteStatus = WriteResultStatus.Abort;
                response.AbortCodeAsString = writeCommands.Select(x => x.CommandResponse).First(x => x.Status == WriteResultStatus.Abort).AbortCodeAsString;
            }
            else
            {
                response.WriteStatus = writeCommands.Select(x => x.CommandResponse).FirstOrDefault()?.Status ?? WriteResultStatus.Unknown;
            }

            return Task.FromResult(response);
        }

        public override Task<EngineeringInterfaceCommandResponse> EngineeringInterfaceCommand(EngineeringInterfaceCommandRequest request, ServerCallContext context)
        {
            var response = new EngineeringInterfaceCommandResponse();
            var deviceModel = GetSelectedDeviceModel();
            // The view model is produced through its converter. A null result covers both a
            // missing device and a converter result that is not an EngineeringInterfaceViewModel,
            // because of the as cast.
            var viewModel = GetEngineeringInterfaceViewModel(deviceModel);
            if (IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            if (viewModel == null)
            {
                response.Status = ResultStatus.DeviceIsNotSelected;
                return Task.FromResult(response);
            }

            // The raw message goes to the view model, which returns the commands it produced. Each
            // known kind fills its own response field, and a read command adds one entry per
            // response. Command types not listed in this chain add nothing to the reply, and the
            // entries keep the order in which the commands were returned.
            foreach (var item in viewModel.AddRemoteControlCommand(request.Message))
            {
                if(item is UnknownCommand)
                {
                    var unknownCommand = (UnknownCommand)item;
                    response.CommandRespondInfos.Add(new CommandResponseInfo()
                    {
                        UnknownCommandResponse = unknownCommand.CommandResponse
                    });
                }
                else if (item is HelpCommand)
                {
                    var helpCommand = (HelpCommand)item;
                    response.CommandRespondInfos.Add(new CommandResponseInfo()
                    {
                        HelpCommandResponse = helpCommand.CommandResponse
                    });
                }
                else if (item is ReadParameterCommand)
                {
                    var readParameterCommand = (ReadParameterCommand)item;
                    foreach (var result in readParameterCommand.CommandResponses)
                    {
                        response.CommandRespondInfos.Add(new CommandResponseInfo()
                        {
                            ReadParameterCommandResponse = result
                        });
                    }
                }
                else if (item is WriteParameterCommand)
                {
                    var writeParameterCommand = (WriteParameterCommand)item;
                    response.CommandRespondInfos.Add(new CommandResponseInfo()
                    {
                        WriteParameterCommandResponse = writeParameterCommand.CommandResponse
                    });
                }
                else if (item is BootLoaderCommand)
                {
                    var bootLoaderCommand = (BootLoaderCommand)item;
                    response.CommandRespondInfos.Add(new CommandResponseInfo()
                    {
                        BootLoaderCommandResponse = bootLoaderCommand.CommandResponse
                    });
                }
                else if (item is NetworkManagementCommand)
                {
                    var networkManagementCommand = (NetworkManagementCommand)item;
                    response.CommandRespondInfos.Add(new CommandResponseInfo()
                    {
                        NetworkManagementCommandResponse = networkManagementCommand.CommandResponse
                    });
                }
                else if (item is ImportCommand)
                {
                    var importCommand = (ImportCommand)item;
                    response.CommandRespondInfos.Add(new CommandResponseInfo()
                    {
                        ImportCommandResponse = importCommand.CommandResponse
                    });
                }
                else if (item is ExportCommand)
                {
                    var exportCommand = (ExportCommand)item;
                    response.CommandRespondInfos.Add(new CommandResponseInfo()
                    {
                        ExportCommandResponse = exportCommand.CommandResponse
                    });
                }
            }

            return Task.FromResult(response);
        }

        /// <summary>
        /// Calls the converter directly with no parameter and the invariant culture. The result is
        /// null whenever the converter returns anything other than an
        /// EngineeringInterfaceViewModel.
        /// </summary>
        private EngineeringInterfaceViewModel GetEngineeringInterfaceViewModel(IDeviceModel deviceModel)
        {
            var converter = new EngineeringInterfaceViewModelConverter();
            return converter.Convert(deviceModel, typeof(EngineeringInterfaceViewModel), null, System.Globalization.CultureInfo.InvariantCulture) as EngineeringInterfaceViewModel;
        }

        /// <summary>
        /// The main window and its DataContext belong to the UI thread, so the lookup runs
        /// synchronously through the dispatcher and the gRPC thread waits for it. The
        /// null-conditionals turn a missing window, view model, selection or model into a null
        /// result instead of an exception.
        /// </summary>
        private IDeviceModel GetSelectedDeviceModel()
        {
            IDeviceModel result = null;
            App.CurrentApp.Dispatcher.Invoke(() =>
            {
                result = (App.CurrentApp?.MainWindow?.DataContext as MainViewModel)?.SelectedDeviceShell?.DeviceModel;
            });
            return result;
        }

        public override Task<GetFieldBusInterfacesResponse> GetFieldBusInterfaces(GetFieldBusInterfacesRequest request, ServerCallContext context)
        {
            var response = new GetFieldBusInterfacesResponse();
            if(IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            // Lists each interface the gateway holds, by UniqueId, whether or not a device is
            // selected.
            foreach (var fieldBusInterface in FieldBusGateway.Current.FieldBusInterfaces)
            {
                response.FieldBusInterfaces.Add(new ValveAndPumpConfigurationSoftware.Services.Generated.FieldBusInterface()
                {
                    Identifier = fieldBusInterface.UniqueId
                });
            }
            return Task.FromResult(response);
        }

        public override Task<GetFieldBusInterfaceStatusResponse> GetFieldBusInterfaceStatus(GetFieldBusInterfaceStatusRequest request, ServerCallContext context)
        {
            var response = new GetFieldBusInterfaceStatusResponse();
            if (IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            // Any interface type can match here, but only a CanOpenInterface fills
            // CanOpenInterfaceStatus. For other types the reply carries neither a status error nor
            // interface details.
            var canOpenInterface = FieldBusGateway.Current.FieldBusInterfaces.FirstOrDefault(x => x.UniqueId == request.FieldBusInterface.Identifier);
            if (canOpenInterface == null)
            {
                response.Status = ResultStatus.FieldBusInterfaceNotFound;
                return Task.FromResult(response);
            }
            if (canOpenInterface is CanOpenInterface)
            {
                var canOpenInterfaceCasted = (CanOpenInterface)canOpenInterface;
                response.CanOpenInterfaceStatus = new ValveAndPumpConfigurationSoftware.Services.Generated.CanOpenInterfaceStatus()
                {
                    CanOpenBitRate = Convert(canOpenInterfaceCasted.BitRate)
                };
            }

            return Task.FromResult(response);
        }

        public override Task<SetCanOpenInterfaceBitrateResponse> SetCanOpenInterfaceBitrate(SetCanOpenInterfaceBitrateRequest request, ServerCallContext context)
        {
            var response = new SetCanOpenInterfaceBitrateResponse();
            if (IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            var canOpenInterfaces = FieldBusGateway.Current.FieldBusInterfaces;
            var canOpenInterface = canOpenInterfaces.OfType<CanOpenInterface>().FirstOrDefault(x => x.UniqueId == request.FieldBusInterface.Identifier);
            // An Unknown requested rate is reported as FieldBusInterfaceNotFound, the same as an
            // unmatched identifier. Interfaces that are not CanOpenInterface are also treated as
            // not found.
            if (canOpenInterface == null || request.BitRate == CanOpenBitrate.Unknown)
            {
                response.Status = ResultStatus.FieldBusInterfaceNotFound;
                return Task.FromResult(response);
            }
            if (canOpenInterface.HasControl == false)
            {
                response.Status = ResultStatus.FieldBusInterfaceAlreadyInUseChangeNotSuccessful;
                // Continue: There is still the chance that the user will have control
            }

            var newBitRate = Convert(request.BitRate);
            // The wait is subscribed before BitRate is assigned, so an IsStarted change raised
            // while the setter runs is not missed. When the rate is already the requested one, no
            // wait is made. If the 20-second limit cancels the wait, Wait throws an
            // AggregateException out of this handler.
            var waitTask = canOpenInterface.BitRate != newBitRate ? WaitForBitRateIsChanged(canOpenInterface) : Task.CompletedTask;
            canOpenInterface.BitRate = newBitRate;
            waitTask.Wait();
            // The reply carries the rate read back from the interface rather than the requested
            // one. For example, if 250 kb was requested but the interface still reports 125 kb,
            // the status becomes FieldBusInterfaceAlreadyInUseChangeNotSuccessful even when
            // HasControl was true.
            response.BitRate = Convert(canOpenInterface.BitRate);
            if(response.BitRate != request.BitRate)
            {
                response.Status = ResultStatus.FieldBusInterfaceAlreadyInUseChangeNotSuccessful;
            }
            return Task.FromResult(response);
        }

        public override Task<GetDevicesResponse> GetDevices(GetDevicesRequest request, ServerCallContext context)
        {
            var response = new GetDevicesResponse();
            if (IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            // With no interface in the request, every detected device is listed. With one, the
            // interface must exist in the gateway, and only devices whose own interface has that
            // UniqueId are returned. A device with no interface is then skipped.
            if(request.FieldBusInterface != null)
            {
                if(FieldBusGateway.Current.FieldBusInterfaces.Any(x => x.UniqueId == request.FieldBusInterface.Identifier) == false)
                {
                    response.Status = ResultStatus.FieldBusInterfaceNotFound;
                    return Task.FromResult(response);
                }
            }
            foreach (var deviceShell in DeviceShellDetector.Current.DeviceShells)
            {
                if(request.FieldBusInterface != null && deviceShell.FieldBusInterface?.UniqueId != request.FieldBusInterface.Identifier)
                {
                    continue;
                }
                response.Devices.Add(new ValveAndPumpConfigurationSoftware.Services.Generated.Device()
                {
                    Identifier = deviceShell.UniqueId
                });
            }
            return Task.FromResult(response);
        }

        public override Task<SelectDeviceResponse> SelectDevice(SelectDeviceRequest request, ServerCallContext context)
        {
            var response = new SelectDeviceResponse();
            if (IsGrpcPasswordCorrect(request.Password) == false)
            {
                response.Status = ResultStatus.GrpcPasswordIsMissingOrWrong;
                return Task.FromResult(response);
            }
            // When the request has no Device, null is compared with each UniqueId, and the result
            // is usually no match. An unmatched device is reported as FieldBusInterfaceNotFound.
            var device = DeviceShellDetector.Current.DeviceShells.FirstOrDefault(x => x.UniqueId == request.Device?.Identifier);
            if(device == null)
            {
                response.Status = ResultStatus.FieldBusInterfaceNotFound;
                return Task.FromResult(response);
            }
            // Selection goes through the device list view model's command on the UI thread, so the
            // window reacts exactly as it does to its own selection.
            App.CurrentApp.Dispatcher.Invoke(() =>
            {
                DeviceListViewModel.SelectDeviceShellCommand.Execute(device);
            });

            // Blocks until the device is Uninitialized or Initialized. If that takes more than 20 seconds,
            // the task is cancelled and Wait throws.
            WaitForDeviceIsInitialized(device.DeviceModel).Wait();

            return Task.FromResult(response);
        }

        /// <summary>
        /// A device already Uninitialized or Initialized completes at once with no subscription. Otherwise the
        /// handler removes itself on success.
        /// </summary>
        private Task WaitForDeviceIsInitialized(IDeviceModel deviceModel)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            if (deviceModel.State == DeviceModelState.Uninitialized || deviceModel.State == DeviceModelState.Initialized)
            {
                tcs.SetResult(true);
            }
            else
            {
                PropertyChangedEventHandler handler = null;
                handler = (object s, PropertyChangedEventArgs e) =>
                {
                    if(e.PropertyName == nameof(deviceModel.State))
                    {
                        // Other properties changing, or State moving to any value besides these
                        // two, leave the task pending.
                        if (deviceModel.State == DeviceModelState.Uninitialized || deviceModel.State == DeviceModelState.Initialized)
                        {
                            tcs.SetResult(true);
                            deviceModel.PropertyChanged -= handler;
                        }
                    }
                };
                deviceModel.PropertyChanged += handler;

                // Set a timeout to avoid waiting indefinitely
                Task.Delay(TimeSpan.FromSeconds(20)).ContinueWith(_ =>
                {
                    // TrySetCanceled does nothing when the handler has already completed the task,
                    // and removing a handler that is already gone has no effect, so this timer can
                    // run after every call without harm.
                    tcs.TrySetCanceled();
                    deviceModel.PropertyChanged -= handler;
                });
            }
            return tcs.Task;
        }

        /// <summary>
        /// Unlike the device wait, there is no initial check. The task completes only on a later
        /// PropertyChanged for IsStarted that finds IsStarted true, or is cancelled after 20
        /// seconds. Callers must subscribe before changing the rate and skip the wait when the rate
        /// is unchanged, as SetCanOpenInterfaceBitrate does.
        /// </summary>
        private Task WaitForBitRateIsChanged(CanOpenInterface canOpenInterface)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            PropertyChangedEventHandler handler = null;
            handler = (object s, PropertyChangedEventArgs e) =>
            {
                // The handler ignores the bit rate itself and treats the interface reporting
                // itself started again as the sign that the new rate is in effect.
                if (e.PropertyName == nameof(canOpenInterface.IsStarted))
                {
                    if(canOpenInterface.IsStarted)
                    {
                        tcs.SetResult(true);
                        canOpenInterface.PropertyChanged -= handler;
                    }                    
                }
            };
            canOpenInterface.PropertyChanged += handler;

            // Set a timeout to avoid waiting indefinitely
            Task.Delay(TimeSpan.FromSeconds(20)).ContinueWith(_ =>
            {
                tcs.TrySetCanceled();
                canOpenInterface.PropertyChanged -= handler;
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Maps the gRPC enum to the field bus enum. Unknown and any unlisted value become the raw
        /// value -1. SetCanOpenInterfaceBitrate rejects Unknown before calling this method, so only
        /// unlisted values reach the default branch.
        /// </summary>
        private static CanOpenBitRate Convert(CanOpenBitrate canOpenBitrate)
        {
            switch (canOpenBitrate)
            {
                case CanOpenBitrate.Bitrate125Kb:
                    return CanOpenBitRate.BitRate125KBit;
                case CanOpenBitrate.Bitrate250Kb:
                    return CanOpenBitRate.BitRate250KBit;
                case CanOpenBitrate.Bitrate500Kb:
                    return CanOpenBitRate.BitRate500KBit;
                case CanOpenBitrate.Bitrate1Mb:
                    return CanOpenBitRate.BitRate1000KBit;
                case CanOpenBitrate.Bitrate50Kb:
                    return CanOpenBitRate.BitRate50KBit;
                case CanOpenBitrate.Bitrate20Kb:
                    return CanOpenBitRate.BitRate20KBit;
                case CanOpenBitrate.Bitrate10Kb:
                    return CanOpenBitRate.BitRate10KBit;
                case CanOpenBitrate.AutomaticBitrateDetection:
                    return CanOpenBitRate.AutoActive;
                default:
                    return (CanOpenBitRate)(-1);
            }
        }

        /// <summary>
        /// The reverse map. Names differ only in unit, so BitRate1000KBit pairs with Bitrate1Mb,
        /// and AutoActive pairs with AutomaticBitrateDetection. Any other value, including the -1
        /// fallback above, comes back as Unknown.
        /// </summary>
        private static CanOpenBitrate Convert(CanOpenBitRate canOpenBitrate)
        {
            switch (canOpenBitrate)
            {
                case CanOpenBitRate.BitRate125KBit:
                    return CanOpenBitrate.Bitrate125Kb;
                case CanOpenBitRate.BitRate250KBit:
                    return CanOpenBitrate.Bitrate250Kb;
                case CanOpenBitRate.BitRate500KBit:
                    return CanOpenBitrate.Bitrate500Kb;
                case CanOpenBitRate.BitRate1000KBit:
                    return CanOpenBitrate.Bitrate1Mb;
                case CanOpenBitRate.BitRate50KBit:
                    return CanOpenBitrate.Bitrate50Kb;
                case CanOpenBitRate.BitRate20KBit:
                    return CanOpenBitrate.Bitrate20Kb;
                case CanOpenBitRate.BitRate10KBit:
                    return CanOpenBitrate.Bitrate10Kb;
                case CanOpenBitRate.AutoActive:
                    return CanOpenBitrate.AutomaticBitrateDetection;
                default:
                    return CanOpenBitrate.Unknown;
            }
        }

        /// <summary>
        /// The configured value is read on each call. A null caller password returns false through
        /// the ?? fallback. Otherwise string.Equals compares ordinally and case-sensitively, and a
        /// null configured value matches nothing.
        /// </summary>
        private bool IsGrpcPasswordCorrect(string pw)
        {
            var grpcPasswordFromConfig = Common.ApplicationSettings.Get<MainViewModel, string>("MoVaPuCo", "GrpcPassword");
            return pw?.Equals(grpcPasswordFromConfig) ?? false;
        }
    }
}
