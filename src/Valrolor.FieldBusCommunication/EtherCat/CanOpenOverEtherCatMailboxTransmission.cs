/*
 * Carries one CANopen transmission over an EtherCAT mailbox to a single device address. The
 * wrapper holds the inner CanOpenTransmission and points its ExecutedTransmission back at itself.
 * Timeout, timestamps, completion state and the completion callback are forwarded to the inner
 * transmission. SendMessages asks the inner transmission for its CANopen messages, packs them into
 * EtherCAT frames using the subclass's Convert, hands the frames to the caller and then logs each
 * mailbox datagram. Subclasses supply Convert in both directions and ProcessMessage for received
 * datagrams, and record accepted traffic with the protected log helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.EtherCat
{
    public abstract class CanOpenOverEtherCatMailboxTransmission<T> : IEtherCatTransmission, IFieldBusTransmission
            where T : CanOpenTransmission
    {
        protected CanOpenOverEtherCatMailboxTransmission(int deviceAddress,
                                                         T canOpenTransmission,
                                                         int mailBoxSize)
        {
            DeviceAddress = deviceAddress;
            CanOpenTransmission = canOpenTransmission;
            // Back-reference so the inner transmission reports this wrapper as the one being
            // executed.
            CanOpenTransmission.ExecutedTransmission = this;
            // Overrides any timeout already on the inner transmission with 5000 ms; TimeOutPeriod
            // can change it afterwards.
            CanOpenTransmission.TimeOutPeriod = new TimeSpan(0, 0, 0, 0, 5000);
            MailBoxSize = mailBoxSize;
            // Read-only view over _messageLog, so entries added later appear in it.
            MessageLog = new ReadOnlyCollection<FieldBusMessageLogEntry>(_messageLog);
        }

        public int DeviceAddress { get; private set; }

        public int MailBoxSize { get; private set; }

        public string UniqueId { get; set; }

        public string Session { get; set; }

        public T CanOpenTransmission { get; private set; }

        public virtual TimeSpan TimeOutPeriod
        {
            get { return CanOpenTransmission.TimeOutPeriod; }
            set { CanOpenTransmission.TimeOutPeriod = value; }
        }

        public virtual DateTime LastCommunicationTimeStamp { get; set; }

        /// <summary>
        /// Each timestamp setter writes only while the inner value is still DateTime.MinValue, so
        /// the first recorded time is kept and later sets are ignored.
        /// </summary>
        public virtual DateTime EnqueueTimeStamp
        {
            get { return CanOpenTransmission.EnqueueTimeStamp; }
            set { if (CanOpenTransmission.EnqueueTimeStamp == DateTime.MinValue) { CanOpenTransmission.EnqueueTimeStamp = value; } }
        }

        public virtual DateTime StartTimeStamp
        {
            get { return CanOpenTransmission.StartTimeStamp; }
            set { if (CanOpenTransmission.StartTimeStamp == DateTime.MinValue) { CanOpenTransmission.StartTimeStamp = value; } }
        }

        public virtual DateTime EndTimeStamp
        {
            get { return CanOpenTransmission.EndTimeStamp; }
            set { if (CanOpenTransmission.EndTimeStamp == DateTime.MinValue) { CanOpenTransmission.EndTimeStamp = value; } }
        }

        public virtual DateTime CompleteTimeStamp
        {
            get { return CanOpenTransmission.CompleteTimeStamp; }
            set { if (CanOpenTransmission.CompleteTimeStamp == DateTime.MinValue) { CanOpenTransmission.CompleteTimeStamp = value; } }
        }

        public IFieldBusTransmission ExecutedTransmission
        {
            get { return this; }
        }

        public ReadOnlyCollection<FieldBusMessageLogEntry> MessageLog { get; private set; }

        internal bool IsDetectDeviceTransmission { get; set; }

        /// <summary>
        /// By default a timeout counts as handled; subclasses may defer to the inner transmission
        /// instead.
        /// </summary>
        public virtual bool HandleTimeOut()
        {
            return true;
        }

        readonly Collection<FieldBusMessageLogEntry> _messageLog = new Collection<FieldBusMessageLogEntry>();

        protected abstract EtherCatMailboxDatagram Convert(CanOpenMessage canOpenMessage);

        protected abstract CanOpenMessage Convert(IEtherCatDatagram etherCatDatagram);

        public abstract bool ProcessMessage(IEtherCatDatagram datagram);

        protected void AddSendMessageToLog(EtherCatMailboxDatagram etherCatFrame)
        {
            // A null datagram, such as Convert returns for an unmapped message, is not logged.
            if (etherCatFrame != null)
            {
                _messageLog.Add(new FieldBusMessageLogEntry(etherCatFrame, FieldBusMessageLogEntryType.SendMessage));
            }
        }

        protected void AddReceivedMessageToLog(EtherCatMailboxDatagram etherCatFrame)
        {
            if (etherCatFrame != null)
            {
                _messageLog.Add(new FieldBusMessageLogEntry(etherCatFrame, FieldBusMessageLogEntryType.ReceivedMessage));
            }
        }

        #region IFieldBusTransmission Impl.

        int? IFieldBusTransmission.InvolvedAddress
        {
            get { return DeviceAddress; }
        }

        bool IFieldBusTransmission.IsDetectDeviceTransmission
        {
            get { return (CanOpenTransmission).IsDetectDeviceTransmission; }
        }

        Action<IFieldBusTransmission> IFieldBusTransmission.CompleteAction
        {
            get
            {
                // The lambda ignores its argument and passes the inner transmission to that
                // transmission's own completion action, so callbacks receive the CANopen
                // transmission rather than this wrapper.
                return (x) =>
                {
                    if (CanOpenTransmission.CompleteAction != null)
                    {
                        CanOpenTransmission.CompleteAction(CanOpenTransmission);
                    }
                };
            }
        }

        public bool IsComplete
        {
            get { return CanOpenTransmission.IsComplete; }
        }

        public bool IsTimedOut
        {
            get { return CanOpenTransmission.IsTimedOut; }
        }

        public void SendMessages(Action<EtherCatFrame> sendAction)
        {
            var canOpenMessages = new List<CanOpenMessage>();
            // Gathers every message first, so nothing is sent until all of them are packed into
            // frames.
            CanOpenTransmission.SendMessages(x => canOpenMessages.Add(x));
            var etherCatFrames = new List<EtherCatFrame>();
            while (canOpenMessages.Any())
            {
                var etherCatFrame = new EtherCatFrame(EtherCatProtocolType.MailboxCommunication)
                {
                    Description = CanOpenTransmission?.Description
                };

                // Each frame takes up to MailBoxSize messages from the front, but at least one, so
                // a MailBoxSize of zero or less still drains the list one per frame; 5 messages
                // with MailBoxSize 2 give frames of 2, 2 and 1.
                canOpenMessages.Take(Math.Max(1, Math.Min(MailBoxSize, canOpenMessages.Count))).ToList().ForEach(x =>
                {
                    canOpenMessages.Remove(x);
                    etherCatFrame.Add(Convert(x));
                });
                etherCatFrames.Add(etherCatFrame);
            }
            // Logging runs only after every frame has been passed to sendAction.
            etherCatFrames.ForEach(x => sendAction(x));
            // OfType yields no null entries, so datagrams that Convert could not map are not
            // logged.
            etherCatFrames.ForEach(x => x.Telegram.OfType<EtherCatMailboxDatagram>().ToList().ForEach(y => AddSendMessageToLog(y)));
        }
        #endregion
    }
}
