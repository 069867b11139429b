/*
 * A log line with warning and error flags that raises property change notifications, so views
 * bound to it refresh when an existing entry is rewritten in place.
 */
using Valrolor.Common;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    public class LogMessage : NotifyPropertyChangedItem
    {
        public LogMessage(string message, bool isWarningMessage = false, bool isErrorMessage = false)
        {
            Message = message;
            IsWarningMessage = isWarningMessage;
            IsErrorMessage = isErrorMessage;
        }

        public bool IsWarningMessage { get; private set; }
        public bool IsErrorMessage { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Each of the three values is assigned only when it differs, with one notification per
        /// changed property and none otherwise. The flags default to false, so a call that omits
        /// them clears any warning or error state.
        /// </summary>
        internal void UpdateMessage(string message, bool isWarningMessage = false, bool isErrorMessage = false)
        {
            if (message != Message)
            {
                Message = message;
                OnPropertyChanged<LogMessage>(x => x.Message);
            }

            if (isWarningMessage != IsWarningMessage)
            {
                IsWarningMessage = isWarningMessage;
                OnPropertyChanged<LogMessage>(x => x.IsWarningMessage);
            }

            if (isErrorMessage != IsErrorMessage)
            {
                IsErrorMessage = isErrorMessage;
                OnPropertyChanged<LogMessage>(x => x.IsErrorMessage);
            }
        }

        /// <summary>
        /// Returns the message text, so the entry shows as plain text wherever it is converted to a
        /// string.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }
    }
}
