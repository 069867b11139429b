/*
 * Carries one parameter write, renders it back as command text and runs it against the device
 * shell. The value text is either given or built from the parameter's value notations. Execute
 * parses it into bytes while setting a write lock on the parameter. It then stops with an error,
 * reports a virtual success without contacting the device, or passes the bytes to
 * DeviceShell.Write. Outcome and progress are kept in Results and CommandResponse, which the write
 * callbacks go on updating after Execute has returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class WriteParameterCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        /// <summary>
        /// Created on first access through Results, so a command that is never run or shown holds
        /// no collection.
        /// </summary>
        private IDataCollection<CommandResult> _results;
        private bool _ignoreWriteProtection;

        public WriteParameterCommand(DeviceParameter deviceParameter, string deviceParameterString = null, string commandParameter = null, bool writeValueToDevice = true,
            IFormatProvider formatProvider = null, string originalCommand = null, object objectValue = null, bool isRemoteControlCommand = false, 
            bool ignoreWriteProtection = false)
        {
            DeviceParameter = deviceParameter;
            DeviceParameterString = deviceParameterString ?? DeviceParameter?.InternalName;
            // A given value text loses only its leading whitespace; without one, the text is built
            // from objectValue or, when that is null, from the parameter's current ObjectValue.
            CommandParameter = commandParameter != null
                ? commandParameter.TrimStart()
                : createCommandParameter(objectValue ?? DeviceParameter?.ObjectValue, formatProvider);
            WriteValueToDevice = writeValueToDevice;
            OriginalCommand = originalCommand;
            IsRemoteControlCommand = isRemoteControlCommand;
            IgnoreWriteProtection = ignoreWriteProtection;
        }

        public bool WriteValueToDevice { get; set; }

        public string DeviceParameterString { get; }

        public string CommandParameter { get; }

        public DeviceParameter DeviceParameter { get; }

        public CommunicationLogEntity CommunicationLogEntity { get; private set; }

        public string OriginalCommand { get; }

        public bool IsRemoteControlCommand { get; }

        public IDataCollection<CommandResult> Results => _results ?? (_results = CollectionFactory.Create<CommandResult>());

        public WriteParameterCommandResponse CommandResponse { get; private set; }

        /// <summary>
        /// Picks what is actually sent. A parameter with its own CanOpenAddress is written
        /// directly. One without is written through the first child of its parent array when that
        /// child is an IntegerDataBlockDeviceParameter, and otherwise falls back to itself.
        /// </summary>
        private DeviceParameter WriteDeviceParameter => DeviceParameter?.CanOpenAddress != null
            ? DeviceParameter
            : DeviceParameter?.ParentArrayDeviceParameter?.ChildDeviceParameterList.FirstOrDefault() as IntegerDataBlockDeviceParameter ?? DeviceParameter;

        public bool IgnoreWriteProtection
        {
            get
            {
                // At Level4 or above on a virtual connection, write protection is ignored whatever
                // was stored; a missing access level monitor counts as Level1 and never triggers
                // this.
                if ((DeviceParameter?.DeviceShell?.DeviceModel?.AccessLevelMonitor?.CurrentAccessLevel ?? AccessLevel.Level1) >= AccessLevel.Level4)
                {
                    if (DeviceParameter?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual)
                    {
                        return true;
                    }
                }
                
                return _ignoreWriteProtection;
            }
            set
            {
                if (_ignoreWriteProtection != value)
                {
                    _ignoreWriteProtection = value;
                }
            }
        }

        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
            // Each run starts from a clean result list whose first entry echoes the command text,
            // evaluated lazily through ToString.
            Results.Clear();
            Results.Add(new ExecutionMessageCommandResult(new LocalizedString(() => ToString()), IsRemoteControlCommand));
            CommandResponse = new WriteParameterCommandResponse();
            CommandResponse.Identifier = DeviceParameterString;
            
            // Rejected before parsing, so no write lock has been set yet and none needs releasing
            // on this path.
            if (WriteDeviceParameter == null || !WriteDeviceParameter.IsWritable && !IgnoreWriteProtection)
            {
                CommandResponse.Status = WriteResultStatus.NotWritable;
                var localizedStr = new LocalizedString(() => Properties.Resources.WriteParameterCommand_NotWritableErrorMessage, WriteDeviceParameter?.InternalName ?? "NULL");
                Results.Add(new ErrorMessageCommandResult(localizedStr));
                failAction?.Invoke(new []{localizedStr.ToString()});
                completeAction?.Invoke();
                return;
            }

            IList<byte> byteValue = null;

            // With a null CommandParameter nothing is parsed, no lock is set, and byteValue stays
            // null unless the data block case below fills it.
            if (CommandParameter != null && !parseAndSetValue(out byteValue))
            {
                CommandResponse.Status = WriteResultStatus.WrongCmdParameterFormat;
                DeviceParameter.ReleaseWriteLock();
                var localizedStr = new LocalizedString(() => Properties.Resources.WriteParameterCommand_CommandParameterNotParsableErrorMessage, CommandParameter, WriteDeviceParameter?.InternalName ?? "NULL");
                Results.Add(new ErrorMessageCommandResult(localizedStr));
                failAction?.Invoke(new []{localizedStr.ToString()});
                completeAction?.Invoke();
                return;
            }

            // When writing is switched off or the connection is virtual, the lock set while
            // parsing is released at once and a virtual success is reported without any device
            // traffic.
            if (!WriteValueToDevice || WriteDeviceParameter?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Virtual)
            {
                DeviceParameter.ReleaseWriteLock();
                var localizedStr = new LocalizedString(() => Properties.Resources.WriteParameterCommand_NotConnectedDoneMessage);
                Results.Add(new VirtualSuccessMessageCommandResult(localizedStr));
                successAction?.Invoke(new []{localizedStr.ToString()});
                completeAction?.Invoke();
                return;
            }

            // Placeholder shown while the write runs; the log callback below removes the last one
            // again.
            Results.Add(new ExecutingMessageCommandResult());

            // For a data block, the bytes parsed from the command are replaced by the block
            // parameter's own ToByteArray() result.
            if (WriteDeviceParameter is IntegerDataBlockDeviceParameter)
            {
                var p = WriteDeviceParameter as IntegerDataBlockDeviceParameter;
                byteValue = p.ToByteArray();
            }

            // Completion is reported right after the write is issued. The success and failure
            // callbacks may run later and add their results afterwards. The written parameter's
            // lock is released by the write, a block element's lock when its block is written.
            WriteDeviceParameter?.DeviceShell?.Write(WriteDeviceParameter, byteValue, true, true, false, true, true, x => DeviceParameter.ReleaseWriteLock(), 
            x =>
            {
                var localizedStr = new LocalizedString(() => Properties.Resources.WriteParameterCommand_DoneMessage);
                // An offline connection gets its own success result type, distinct from the one
                // used for every other connection type.
                Results.Add(WriteDeviceParameter?.DeviceShell?.DeviceConnectionType == DeviceConnectionType.Offline
                    ? new OfflineSuccessMessageCommandResult(localizedStr)
                    : new SuccessMessageCommandResult(localizedStr));
                OnPropertyChanged(nameof(Results));
                successAction?.Invoke(new []{localizedStr.ToString()});
            },
            x =>
            {
                // Marks the response as aborted and keeps the abort code of the last download
                // transmission as text, or "NULL" when there is none.
                CommandResponse.Status = WriteResultStatus.Abort;
                CommandResponse.AbortCodeAsString = x.LastDownloadTransmission?.AbortCode?.ToString() ?? "NULL";
                var localizedStr = new LocalizedString(
                    () => Properties.Resources.WriteParameterCommand_UnableToWriteErrorMessage, x?.InternalName,
                        x.LastDownloadTransmission?.AbortCode?.ToString() ?? "NULL");
                Results.Add(new ErrorMessageCommandResult(localizedStr));
                
                OnPropertyChanged(nameof(Results));
                failAction?.Invoke(new []{localizedStr.ToString()});
            },
            x =>
            {
                try
                {
                    // Swaps the executing placeholder for the communication log entry; any
                    // exception during this swap is caught and dropped.
                    Results.Remove(Results.OfType<ExecutingMessageCommandResult>().LastOrDefault());
                    Results.Add(new CommunicationLogEntityCommandResult(x));
                    OnPropertyChanged(nameof(Results));
                }
                catch
                {
                }
            },
            false,
            true);

            completeAction?.Invoke();
        }

        public override string ToString() => ToString(null);

        public string ToString(IFormatProvider formatProvider)
        {
            // Kept original command text takes precedence over any rebuilt form.
            if (OriginalCommand != null) return OriginalCommand;

            if (DeviceParameter is StringDeviceParameter)
            {
                // A CommandParameter built by createCommandParameter for a string parameter
                // already starts with a tab, so no separator is added here.
                return $"{DeviceParameterString}{CommandParameter}";
            }
            
            // Other parameters show the name left-aligned in 20 characters, then a tab and the
            // trimmed value: "Speed" with " 12" gives "Speed", 15 spaces, a tab and "12".
            return $"{DeviceParameterString,-20}\t{CommandParameter.Trim()}";
        }

        private string createCommandParameter(object objectValue, IFormatProvider formatProvider)
        {
            // Only notations with a known rank are used, sorted by rank: reference 0, hex for
            // integers 10, raw 20, hex for doubles 30, percentage 40. Each is rendered by
            // getValueNotationString, and the texts are joined by tabs.
            var valueNotationString = DeviceParameter?.ValueNotations
                .Where(x => getValueNotationIndex(x) != int.MaxValue)
                .OrderBy(getValueNotationIndex)
                .Select(x => getValueNotationString(x, objectValue, formatProvider));
            var s = string.Join("\t", valueNotationString);

            // String values keep their spacing behind a leading tab; other values get a leading
            // space and lose the last column's trailing padding.
            if (DeviceParameter is StringDeviceParameter)
            {
                return "\t" + s;
            }
            else
            {
                return " " + s.TrimEnd();
            }
        }

        private bool parseAndSetValue(out IList<byte> byteValue)
        {
            try
            {
                var value = CommandParameterParser.ParseDeviceParameterObjectValue(DeviceParameter, CommandParameter);
                // A null parse result counts as a failure, just like an exception or an unhandled
                // parameter type.
                if (value == null)
                {
                    byteValue = null;
                    return false;
                }

                // Each branch sets the write lock with the parsed value before producing bytes.
                // The casts expect double, decimal, string or List<long> to match the parameter
                // type, and a mismatch ends in the catch.
                if (DeviceParameter is DoubleDeviceParameter)
                {
                    (DeviceParameter as DoubleDeviceParameter).SetWriteLock((double)value);
                    byteValue = (DeviceParameter as DoubleDeviceParameter).ToByteArray((double)value);
                    return true;
                }
                else if (DeviceParameter is IntegerDeviceParameter)
                {
                    (DeviceParameter as IntegerDeviceParameter).SetWriteLock((decimal)value);
                    byteValue = (DeviceParameter as IntegerDeviceParameter).ToByteArray((decimal)value);
                    return true;
                }
                else if (DeviceParameter is StringDeviceParameter)
                {
                    (DeviceParameter as StringDeviceParameter).SetWriteLock((string)value);
                    byteValue = (DeviceParameter as StringDeviceParameter).ToByteArray((string)value);
                    return true;
                }
                else if (DeviceParameter is IntegerDataBlockDeviceParameter)
                {
                    (DeviceParameter as IntegerDataBlockDeviceParameter).SetWriteLock((List<long>)value);
                    byteValue = (DeviceParameter as IntegerDataBlockDeviceParameter).ToByteArray((List<long>)value);
                    return true;
                }
                else
                {
                    byteValue = null;
                    return false;
                }
            }
            catch
            {
                byteValue = null;
                return false;
            }
        }

        private static int getValueNotationIndex(IValueNotation valueNotation)
        {
            if (valueNotation is RawValueNotation)
            {
                return 20;
            }

            // Raw notation is ranked before this check, so it is kept for any parameter type;
            // every other notation is dropped unless the parameter is an IntegerDeviceParameter or
            // DoubleDeviceParameter.
            if (!(valueNotation?.DeviceParameter is IntegerDeviceParameter) && !(valueNotation?.DeviceParameter is DoubleDeviceParameter))
            {
                return int.MaxValue;
            }

            if (valueNotation is HexValueNotation)
            {
                if (valueNotation?.DeviceParameter is DoubleDeviceParameter)
                {
                    return 30;
                }
                else
                {
                    return 10;
                }
            }

            if (valueNotation is PercentageValueNotation)
            {
                return 40;                
            }

            if (valueNotation is ReferenceValueNotation)
            {
                return 0;
            }

            return int.MaxValue;
        }

        private static string getValueNotationString(IValueNotation valueNotation, object objectValue, IFormatProvider formatProvider = null)
        {
            var valueText = valueNotation?.ConvertToString(objectValue, true, formatProvider, false);

            // Text for string parameters is returned as converted, without padding.
            if (valueNotation.DeviceParameter is StringDeviceParameter)
            {
                return $"{valueText}";
            }

            // For fraction percentage and percentage notations, the text comes from a new instance
            // built with fixed constructor flags rather than from the parameter's own notation.
            if (valueNotation is FractionPercentageValueNotation)
            {
                valueText = new FractionPercentageValueNotation(new FractionValueNotation(valueNotation.DeviceParameter as IntegerDeviceParameter), true).ConvertToString(objectValue, true, formatProvider, false);
            }
            else if (valueNotation is PercentageValueNotation pvn)
            {
                valueText = pvn?.DeviceParameter is DoubleDeviceParameter ? new PercentageValueNotation(valueNotation.DeviceParameter as DoubleDeviceParameter, false).ConvertToString(objectValue, true, formatProvider, false) : 
                new PercentageValueNotation(valueNotation.DeviceParameter as IntegerDeviceParameter, false).ConvertToString(objectValue, true, formatProvider, false);
            }

            // Non-string texts are left-aligned in ten characters, so "12" becomes "12" plus eight
            // spaces, keeping the tab-joined columns even.
            return $"{valueText, -10}";
        }
    }
}
