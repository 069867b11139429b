/*
 * A base for CANopen exchanges. Subclasses queue outgoing frames with AddPendingSendMessage, and a
 * caller later drains them through SendMessages with its own send delegate, which also records
 * each sent frame in the message log. Incoming frames go to ProcessMessage, which subclasses
 * override, and received frames are logged through AddReceivedMessageToLog. Four timestamps are
 * write-once, the completion callback is adapted to the IFieldBusTransmission shape, and
 * AddToDeveloperMessages dumps the log for diagnostics. Only the pending-send list is guarded by a
 * lock; the log and the other state are not.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    using Valrolor.Common;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public abstract class CanOpenTransmission : ICanOpenTransmission, IFieldBusTransmission
    {
        #region Fields

        /// <summary>
        /// DateTime.MinValue means "not yet recorded" for all four timestamps. Their setters rely
        /// on that value to accept only the first real assignment.
        /// </summary>
        private DateTime _enqueueTime = DateTime.MinValue;
        private DateTime _startTime = DateTime.MinValue;
        private DateTime _endTime = DateTime.MinValue;
        private DateTime _completeTime = DateTime.MinValue;
        /// <summary>
        /// The default time-out is 100 ms. Subclasses may override the property.
        /// </summary>
        private TimeSpan _timeOutPeriod = new TimeSpan(0, 0, 0, 0, 100);
        /// <summary>
        /// The mutable backing list for the log. MessageLog wraps it as a read-only view, so
        /// entries added later show through that view.
        /// </summary>
        private readonly Collection<FieldBusMessageLogEntry> _messageLog = new Collection<FieldBusMessageLogEntry>();

        #endregion Fields

        #region Locks

        /// <summary>
        /// Guards only PendingSendMessages. Log additions happen without it.
        /// </summary>
        private object PendingSendMessagesLock { get; } = new object();

        #endregion Locks

        #region Constructors

        protected CanOpenTransmission(Action<ICanOpenTransmission> completeAction = null)
        {
            // Outgoing transmissions count as self-initiated by default. Subclasses that build a
            // transmission from a received frame set this to false in an object initializer.
            this.IsSelfInitiated = true;
            // By default a transmission reports itself as the executed one. A wrapping
            // transmission can point this elsewhere.
            this.ExecutedTransmission = this;
            this.CompleteAction = completeAction;
            this.MessageLog = new ReadOnlyCollection<FieldBusMessageLogEntry>(this._messageLog);
            this.PendingSendMessages = new List<CanOpenMessage>();
        }

        #endregion Constructors

        #region Public Properties

        public string Description { get; set; }

        public virtual byte? InvolvedNodeId { get { return null; } }

        public bool IsSelfInitiated { get; protected internal set; }

        /// <summary>
        /// True only if the transmission had completed and there are no pending responses.
        /// For example, the detect device transmission never has pending responses.
        /// The detect device transmission is always complete after being executed.
        /// </summary>
        public bool IsComplete { get; protected set; }

        public bool IsTimedOut
        {
            get
            {
                // Only service data object transmissions can time out here. Every other type
                // reports false whatever its timestamps say.
                if (!(this is IServiceDataObjectTransmission))
                {
                    return false;
                }

                return ServiceDataObjectAbortCode.SdoProtocolTimedOut.Equals(((IServiceDataObjectTransmission)this).AbortCode);
            }
        }

        public string UniqueId { get; set; }

        public string Session { get; set; }

        public virtual TimeSpan TimeOutPeriod
        {
            get
            {
                return this._timeOutPeriod;
            }
            set
            {
                this._timeOutPeriod = value;
            }
        }

        public virtual DateTime LastCommunicationTimeStamp { get; set; }

        public virtual DateTime EnqueueTimeStamp
        {
            get
            {
                return this._enqueueTime;
            }
            set
            {
                // Write-once: the first non-MinValue value sticks and later values are ignored.
                // Assigning MinValue leaves the field unset, so a later real value is still
                // accepted.
                if (this._enqueueTime == DateTime.MinValue)
                {
                    this._enqueueTime = value;
                }
            }
        }

        public virtual DateTime StartTimeStamp
        {
            get
            {
                return this._startTime;
            }
            set
            {
                if (this._startTime == DateTime.MinValue)
                {
                    this._startTime = value;
                }
            }
        }

        public virtual DateTime EndTimeStamp
        {
            get
            {
                return this._endTime;
            }
            set
            {
                if (this._endTime == DateTime.MinValue)
                {
                    this._endTime = value;
                }
            }
        }

        public virtual DateTime CompleteTimeStamp
        {
            get
            {
                return this._completeTime;
            }
            set
            {
                if (this._completeTime == DateTime.MinValue)
                {
                    this._completeTime = value;
                }
            }
        }

        public IFieldBusTransmission ExecutedTransmission { get; set; }

        public Action<ICanOpenTransmission> CompleteAction { get; protected set; }

        public ReadOnlyCollection<FieldBusMessageLogEntry> MessageLog { get; private set; }

        private List<CanOpenMessage> PendingSendMessages { get; set; }

        internal bool IsDetectDeviceTransmission { get; set; }

        #endregion Public Properties

        #region IFieldBusTransmission

        int? IFieldBusTransmission.InvolvedAddress
        {
            get
            {
                var involvedNodeId = this.InvolvedNodeId;
                // Widens the byte node id to int, keeping null as null.
                return involvedNodeId != null ? (int?)involvedNodeId.Value : null;
            }
        }

        bool IFieldBusTransmission.IsDetectDeviceTransmission
        {
            get
            {
                return this.IsDetectDeviceTransmission;
            }
        }
                
        Action<IFieldBusTransmission> IFieldBusTransmission.CompleteAction
        {
            get
            {
                if (this.CompleteAction != null)
                {
                    // The wrapper casts with "as", so an argument that is not an
                    // ICanOpenTransmission reaches the callback as null.
                    return (x) => { this.CompleteAction(x as ICanOpenTransmission); };
                }
                return null;
            }
        }
        #endregion IFieldBusTransmission

        #region Messages

        public void AddPendingSendMessage(CanOpenMessage canOpenMessage)
        {
            lock (this.PendingSendMessagesLock)
            {
                this.PendingSendMessages.Add(canOpenMessage);
            }
        }

        public int PendingSendMessagesCount()
        {
            lock (this.PendingSendMessagesLock)
            {
                return this.PendingSendMessages.Count;
            }
        }

        public void ClearPendingSendMessages()
        {
            lock (this.PendingSendMessagesLock)
            {
                this.PendingSendMessages.Clear();
            }
        }

        /// <summary>
        /// Every pending frame is passed to sendAction first and only then are all of them logged.
        /// The list is cleared in both cases, so a null sendAction discards the queue without
        /// sending or logging anything. Because the whole step holds the lock, a concurrent
        /// AddPendingSendMessage waits until the queue has been cleared.
        /// </summary>
        public virtual void SendMessages(Action<CanOpenMessage> sendAction)
        {
            lock (this.PendingSendMessagesLock)
            {
                if (sendAction != null)
                {
                    this.PendingSendMessages.ForEach(sendAction);
                    this.PendingSendMessages.ForEach(this.AddSendMessageToLog);
                }
                this.PendingSendMessages.Clear();
            }
        }

        /// <summary>
        /// By default no incoming frame is accepted. Subclasses return true when a frame belongs to
        /// them.
        /// </summary>
        public virtual bool ProcessMessage(CanOpenMessage message)
        {
            return false;
        }

        public virtual bool HandleTimeOut()
        {
            return true;
        }

        protected void AddSendMessageToLog(CanOpenMessage message)
        {
            if (message != null)
            {
                this._messageLog.Add(new FieldBusMessageLogEntry(message, FieldBusMessageLogEntryType.SendMessage));
            }
        }

        protected void AddReceivedMessageToLog(FieldBusMessage message)
        {
            if (message != null)
            {
                this._messageLog.Add(new FieldBusMessageLogEntry(message, FieldBusMessageLogEntryType.ReceivedMessage));
            }
        }
        #endregion Messages

        #region Diagnostics

        public void AddToDeveloperMessages(int deviceAddress)
        {
            if (this.Description != null)
            {
                StatusReporter.Current.AddDeveloperMessage("{0} - {1}:", this.GetType().Name, this.Description);
            }
            // ToList takes a snapshot of the log before iterating. Each entry becomes one
            // developer message stamped with the frame's own transmission time and tagged "r" for
            // a received frame or "s" for a sent one.
            this.MessageLog.ToList().ForEach(y => StatusReporter.Current.AddDeveloperMessage(y.Message.TransmissionTimeStamp, "[{0:D3} {1:D3} {2}]: {3} {4}", deviceAddress, this.InvolvedNodeId, y.Type == FieldBusMessageLogEntryType.ReceivedMessage ? "r" : "s", y.Message, y.Message.Description));
        }
        #endregion Diagnostics
    }
}
