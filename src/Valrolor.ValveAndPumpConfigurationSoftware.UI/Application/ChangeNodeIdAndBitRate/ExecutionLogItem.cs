/*
 * An immutable log entry that pairs a localized message with a flag marking it as an error; the
 * private setters fix both at construction.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeNodeIdAndBitRate
{
    public class ExecutionLogItem
    {
        public LocalizedString Message { get; private set; }

        public bool IsErrorMessage { get; private set; }

        /// <summary>
        /// The error flag defaults to false, so a normal entry needs only its message.
        /// </summary>
        public ExecutionLogItem(LocalizedString message, bool isErrorMessage = false)
        {
            Message = message;
            IsErrorMessage = isErrorMessage;
        }
    }
}
