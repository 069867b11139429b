using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    /// <summary>
    /// Implements functionality for the read command.
    /// </summary>
    /// <remarks>This class is not thread safe and should only be interacted with on a single thread.</remarks>
    public class ReadParameterCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceParameter">The device parameter the command targets.</param>
        /// <param name="deviceParameterString">The string, typed by the user, of the device parameter to target.</param>
        /// <param name="readValueFromDevice">If true the value of the device parameter will be read from the device, if false the last known value will be used.</param>
        /// <param name="originalCommand">The original command as executed by the user.</param>
        /// <param name="isRemoteControlCommand">True if command originates from REST/remote, false otherwise (default).</param>
        public ReadParameterCommand(DeviceParameter deviceParameter, string deviceParameterString = null, bool readValueFromDevice = true, string originalCommand = null, bool isRemoteControlCommand = false)
            : this(new[] { deviceParameter }, deviceParameterString, readValueFromDevice, originalCommand, isRemoteControlCommand)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceParameterList">The device parameters the command targets.</param>
        /// <param name="deviceParameterString">The string, typed by the user, of the device parameter to target.</param>
        /// <param name="readValueFromDevice">If true the value of the device parameter will be read from the device, if false the last known value will be used.</param>
        /// <param name="originalCommand">The original command as executed by the user.</param>
        /// <param name="isRemoteControlCommand">True if command originates from REST/remote, false otherwise (default).</param>
        public ReadParameterCommand(IList<DeviceParameter> deviceParameterList, string deviceParameterString = null, bool readValueFromDevice = true, string originalCommand = null, bool isRemoteControlCommand = false)
        {
            DeviceParameterList = deviceParameterList;
            // When no typed string is given, the first parameter's internal name is used; null or
            // empty lists yield null.
            DeviceParameterString = deviceParameterString ?? DeviceParameterList?.FirstOrDefault()?.InternalName;
            ReadValueFromDevice = readValueFromDevice;
            OriginalCommand = originalCommand;
            IsRemoteControlCommand = isRemoteControlCommand;
        }

        /// <summary>
        /// If true the value of the device parameter will be read from the device, if false the last known value will be used.
        /// </summary>
        public bool ReadValueFromDevice { get; set; }

        /// <summary>
        /// The string, typed by the user, of the device parameter to target.
        /// </summary>
        public string DeviceParameterString { get; }

        /// <summary>
        /// The responses for each command executed.
        /// </summary>
        public List<ReadParameterCommandResponse> CommandResponses { get; } = new List<ReadParameterCommandResponse>();

        /// <summary>
        /// Is <c>true</c> if the execution was offline.
        /// </summary>
        public bool OfflineExecution { get; private set; }

        /// <summary>
        /// The device parameters the command targets.
        /// </summary>
        public IList<DeviceParameter> DeviceParameterList { get; }

        /// <summary>
        /// The communication log entity.
        /// </summary>
        public CommunicationLogEntity CommunicationLogEntity { get; private set; }

        /// <summary>
        /// The original command as executed by the user.
        /// </summary>
        public string OriginalCommand { get; }

        /// <summary>
        /// True if command originates from REST/remote, false otherwise (default).
        /// </summary>
        public bool IsRemoteControlCommand { get; }

        private IDataCollection<CommandResult> _results;

        /// <summary>
        /// The results of executing the command.
        /// </summary>
        /// <remarks>The values within the CommandResult objects will only be valid once execution has completed.</remarks>
        public IDataCollection<CommandResult> Results
        {
            // Created lazily on first access and then reused; Execute clears it on every run.
            get { return _results ?? (_results = CollectionFactory.Create<CommandResult>()); }
        }

        /// <summary>
        /// Executes the command, updates the results, and reports status using the callbacks provided.
        /// </summary>
        /// <param name="completeAction">If set this callback will be called when execution has finished.</param>
        /// <param name="successAction">If set this callback will be called with the messages of the successful reads.</param>
        /// <param name="failAction">If set this callback will be called with the messages of the failed reads.</param>
        /// <param name="formatProvider">Provider to be used when converting values to a string.</param>
        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            CommandResponses.Clear();
            Results.Clear();
            // LocalizedString defers ToString, so the echoed command text is produced when the
            // result is displayed.
            Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => ToString()), IsRemoteControlCommand));

            // Computed up front so the read callbacks can tell which parameter is the last one
            // that really goes to the device; it must apply the same filters as the loop below,
            // otherwise no callback ever sees itself as last and the success/fail callbacks are
            // never invoked for device reads.
            var deviceParameterListToReadFromDevice = DeviceParameterList.Where(x => x.IsReadable && ReadValueFromDevice && x.DeviceShell?.DeviceConnectionType != DeviceConnectionType.Virtual).ToList();
            var failActionParameter = new List<string>();
            var successActionParameter = new List<string>();

            foreach (var deviceParameter in DeviceParameterList)
            {
                var commandResponse = new ReadParameterCommandResponse
                {
                    Identifier = DeviceParameterList.Count == 1 ? DeviceParameterString : deviceParameter.InternalName
                };
                CommandResponses.Add(commandResponse);

                // A parameter without its own CanOpen address is read through the first child of
                // its parent array, cast to an integer data block; if that cast fails, the
                // parameter itself is used.
                var targetDeviceParameter = deviceParameter?.CanOpenAddress != null 
                    ? deviceParameter
                    : (((deviceParameter?.ParentArrayDeviceParameter?.ChildDeviceParameterList.FirstOrDefault()) as IntegerDataBlockDeviceParameter) ?? deviceParameter);

                if (targetDeviceParameter?.IsReadable != true)
                {
                    commandResponse.Status = ReadResultStatus.Invalid;
                    var message = new LocalizedString(() => Resources.ReadParameterCommand_NotReadableErrorMessage, targetDeviceParameter?.InternalName ?? "NULL");
                    Results.Add(new ErrorMessageCommandResult(message));
                    failActionParameter.AddRange(new[] { message.ToString() });
                }
                else
                {
                    // Virtual shells never go to the device, even when ReadValueFromDevice is
                    // true, and are reported with virtual success results.
                    if (ReadValueFromDevice == false || targetDeviceParameter?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual) // If we're not supposed to read from the device use the last known value
                    {
                        SetCommandResponseValue(deviceParameter, commandResponse, deviceParameter.ObjectValue);
                        // Overwritten for every parameter handled here, so it only reflects the
                        // last such parameter, not the command as a whole.
                        OfflineExecution = targetDeviceParameter?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual;
                        var successMessages = toStringList(deviceParameter, DeviceParameterList.Count == 1 ? DeviceParameterString : deviceParameter.InternalName, formatProvider);
                        successMessages.ToList().ForEach(x => Results.Add(new VirtualSuccessMessageCommandResult(new LocalizedString(() => x))));
                        successActionParameter.AddRange(successMessages);
                        // The response status is left untouched on this path; only the value is
                        // filled in.
                        continue; 
                    }

                    // For completion callback only act on last element
                    var isLastToReadFromDevice = deviceParameterListToReadFromDevice.LastOrDefault() == deviceParameter;

                    targetDeviceParameter?.DeviceShell?.Read(
                        targetDeviceParameter,
                        true,
                        true,
                        true,
                        null,
                        (x, b) =>
                        {
                            // A null byte array still counts as a success; the response value
                            // stays unset, because SetCommandResponseValue ignores null.
                            SetCommandResponseValue(deviceParameter, commandResponse, b != null ? deviceParameter.FromByteArray(b) : null);
                            var successMessages = toStringList(deviceParameter, DeviceParameterList.Count == 1 ? DeviceParameterString : deviceParameter.InternalName, formatProvider, b);
                            successMessages.ToList().ForEach(y => Results.Add(x?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline ? 
                                (CommandResult)new OfflineSuccessMessageCommandResult(new LocalizedString(() => y)) :
                                new SuccessMessageCommandResult(new LocalizedString(() => y))));
                            OnPropertyChanged(nameof(Results));
                            successActionParameter.AddRange(successMessages);
                            
                            // Replies can arrive in any order, so the aggregated callbacks fire
                            // when the last-queued parameter answers, not when all have answered;
                            // messages from replies that arrive later are appended to the lists
                            // after the callbacks have run.
                            if (!isLastToReadFromDevice)
                                return;

                            // On the success path the fail callback is only raised if something
                            // failed earlier, while the success callback is always raised with
                            // whatever has accumulated, even if empty.
                            if (failActionParameter.Any())
                                failAction?.Invoke(failActionParameter);
                            successAction?.Invoke(successActionParameter);
                        },
                        x =>
                        {
                            commandResponse.Status = ReadResultStatus.Abort;
                            // A missing abort code is reported as the text "NULL".
                            commandResponse.AbortCodeAsString =
                                x.LastUploadTransmission?.AbortCode?.ToString() ?? "NULL";

                            var errorMessage = new LocalizedString(() => Resources.ReadParameterCommand_UnableToReadErrorMessage,
                                x?.InternalName,
                                x.LastUploadTransmission?.AbortCode?.ToString() ?? "NULL");
                            Results.Add(new ErrorMessageCommandResult(errorMessage));
                            OnPropertyChanged(nameof(Results));
                            failActionParameter.AddRange(new[] { errorMessage.ToString() });

                            if (!isLastToReadFromDevice)
                                return;

                            // Mirror of the success path: the fail callback always fires here, and
                            // the success callback only when at least one read succeeded.
                            failAction?.Invoke(failActionParameter);
                            if (successActionParameter.Any())
                                successAction?.Invoke(successActionParameter);
                        },
                        x =>
                        {
                            try
                            {
                                // Appended at the end so log entries follow the messages added so
                                // far; any exception here is swallowed, so a logging failure never
                                // stops the read callbacks.
                                Results.Insert(Results.Count, new CommunicationLogEntityCommandResult(x));
                                OnPropertyChanged(nameof(Results));
                                CommunicationLogEntity = x;
                            }
                            catch
                            {
                                // Safe to ignore
                            }
                        });
                }
            }

            // When nothing goes to the device (all unreadable, last known values, or
            // virtual shells), no read callback will ever fire, so the aggregated
            // callbacks are raised here synchronously instead.
            if (!deviceParameterListToReadFromDevice.Any())
            {
                if (failActionParameter.Any())
                    failAction?.Invoke(failActionParameter);

                if (successActionParameter.Any())
                    successAction?.Invoke(successActionParameter);
            }

            // Runs as soon as the reads are queued; device replies may still be outstanding, so
            // Results and CommandResponses are not final at this point.
            completeAction?.Invoke();
        }

        /// <summary>
        /// Retrieve a string representation of this command when newly created (i.e can be executed as-is).
        /// </summary>
        /// <returns>The string form.</returns>
        public override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// Retrieve a string representation of this command.
        /// </summary>
        /// <param name="formatProvider">Optional override for date/time conversions.</param>
        /// <returns>The string form.</returns>
        public string ToString(IFormatProvider formatProvider)
        {
            return OriginalCommand ?? DeviceParameterString;
        }

        #region -= private helper methods =-

        /// <summary>
        /// Formats results as write-command text, so the output could be pasted back to set the
        /// same value again.
        /// </summary>
        private static IList<string> toStringList(DeviceParameter deviceParameter, string deviceParameterString, IFormatProvider formatProvider = null, IList<byte> bytes = null)
        {
            if (deviceParameter is IntegerDataBlockDeviceParameter)
            {
                var integerDataBlockDeviceParameter = deviceParameter as IntegerDataBlockDeviceParameter;

                // The type test repeats the outer one; the effective condition is only the null
                // parent check, which returns null, and callers then fail on AddRange or ToList.
                if (!(deviceParameter is IntegerDataBlockDeviceParameter) || integerDataBlockDeviceParameter.ParentArrayDeviceParameter == null)
                    return null;

                // Each remaining child is shown as an equivalent write command; for a block with
                // count plus three values this gives three lines.
                return integerDataBlockDeviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList
                    .Skip(1) // Skip the integer block count parameter
                    .OfType<IntegerDeviceParameter>()
                    .Select(x => new WriteParameterCommand(x, formatProvider: formatProvider).ToString())
                    .ToList();
            }
            else
            {
                // Don't skip the integer block count parameter
                return new[] { new WriteParameterCommand(deviceParameter, deviceParameterString, formatProvider: formatProvider, objectValue: bytes != null ? deviceParameter.FromByteArray(bytes) : null).ToString() };
            }
        }
        
        /// <summary>
        /// Converts the boxed value into the protobuf ParameterValue oneof that matches the
        /// parameter's type; types not listed leave Value unset.
        /// </summary>
        private static void SetCommandResponseValue(DeviceParameter deviceParameter, ReadParameterCommandResponse commandResponse, object objectValue)
        {
            if (objectValue == null)
                return;

            if (deviceParameter is IntegerDeviceParameter integerDeviceParameter)
            {
                switch (integerDeviceParameter.DataType)
                {
                    case IntegerDataType.Integer08:
                    case IntegerDataType.Integer16:
                    case IntegerDataType.Integer32:
                        // Integer values arrive boxed as decimal, so they must be unboxed to
                        // decimal before narrowing; a direct cast to int would throw
                        // InvalidCastException.
                        commandResponse.Value = new ParameterValue { Sint32Value = (int)(decimal)objectValue };
                        break;
                    case IntegerDataType.Integer64:
                        commandResponse.Value = new ParameterValue { Sint64Value = (long)(decimal)objectValue };
                        break;
                    case IntegerDataType.Unsigned08:
                    case IntegerDataType.Unsigned16:
                    case IntegerDataType.Unsigned32:
                        // Explicit decimal-to-uint conversion throws OverflowException for values
                        // outside the uint range.
                        commandResponse.Value = new ParameterValue { Uint32Value = (uint)(decimal)objectValue };
                        break;
                    case IntegerDataType.Unsigned64:
                        commandResponse.Value = new ParameterValue { Uint64Value = (ulong)(decimal)objectValue };
                        break;
                }

                return;
            }

            if (deviceParameter is DoubleDeviceParameter)
            {
                commandResponse.Value = new ParameterValue { DoubleValue = (double)objectValue };
                return;
            }

            if (deviceParameter is StringDeviceParameter)
            {
                commandResponse.Value = new ParameterValue { StringValue = (string)objectValue };
                return;
            }

            // The block's current Value is used rather than objectValue, so after a device read
            // the array reflects whatever the parameter holds at that moment.
            if (deviceParameter is IntegerDataBlockDeviceParameter integerDataBlockDeviceParameter)
            {
                var arrayParameterValue = new ArrayParameterValue();
                foreach (var value in integerDataBlockDeviceParameter.Value)
                {
                    // Every element is stored as signed 64-bit, whatever the block's element type.
                    arrayParameterValue.Array.Add(new ParameterValue { Sint64Value = value });
                }
                commandResponse.Value = new ParameterValue { ArrayValue = arrayParameterValue };
            }
        }

        #endregion -= private helper methods =-
    }
}
