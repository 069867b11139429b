using System.Collections.ObjectModel;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    /// <summary>
    /// One step of a node id or bit rate change. Execute runs the step on the calling thread and
    /// returns false when it failed. The log text, the bus messages and the flags are shown while
    /// and after the steps run, so each change is signaled.
    /// </summary>
    public abstract class ChangeStep : NotifyPropertyChangedItem
    {
        #region private fields

        private LocalizedString _executionLogMessage;
        private ReadOnlyCollection<FieldBusMessageLogEntry> _messageLog;
        private bool _isHeadlineMessage;
        private bool _isErrorMessage;
        private bool _isDoneMessage;

        #endregion

        #region Properties

        public LocalizedString ExecutionLogMessage
        {
            get => _executionLogMessage;
            protected set
            {
                _executionLogMessage = value;
                OnPropertyChanged(nameof(ExecutionLogMessage));
            }
        }

        public ReadOnlyCollection<FieldBusMessageLogEntry> MessageLog
        {
            get => _messageLog;
            protected set
            {
                _messageLog = value;
                OnPropertyChanged(nameof(MessageLog));
            }
        }

        /// <summary>
        /// When true, the step still runs after an earlier step of the same run failed.
        /// </summary>
        public bool ExecuteOnFail { get; set; }

        public bool IsHeadlineMessage
        {
            get => _isHeadlineMessage;
            set
            {
                _isHeadlineMessage = value;
                OnPropertyChanged(nameof(IsHeadlineMessage));
            }
        }

        public bool IsErrorMessage
        {
            get => _isErrorMessage;
            set
            {
                _isErrorMessage = value;
                OnPropertyChanged(nameof(IsErrorMessage));
            }
        }

        public bool IsDoneMessage
        {
            get => _isDoneMessage;
            set
            {
                _isDoneMessage = value;
                OnPropertyChanged(nameof(IsDoneMessage));
            }
        }

        #endregion

        #region Public Methods

        public abstract bool Execute();

        #endregion
    }
}
