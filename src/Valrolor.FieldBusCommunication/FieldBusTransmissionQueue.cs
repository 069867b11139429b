using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;

namespace Valrolor.FieldBusCommunication
{
    /// <summary>
    /// The transmissions of one field bus interface that wait to be sent or answered. A
    /// transmission stays pending until it is complete or its time-out is handled. Completed
    /// transmissions are kept as original transmissions for their time-out period, so that a
    /// second device answering on the same node id is still recognised.
    /// </summary>
    public class FieldBusTransmissionQueue
    {
        private readonly List<IFieldBusTransmission> _completedTransmissions = new List<IFieldBusTransmission>();

        public FieldBusTransmissionQueue(FieldBusInterface fieldBusInterface)
        {
            FieldBusInterface = fieldBusInterface;
        }

        public IDataCollection<IFieldBusTransmission> PendingTransmissions { get; } = new DataCollection<IFieldBusTransmission>();

        private FieldBusInterface FieldBusInterface { get; }

        /// <summary>
        /// A transmission started by a received message keeps the session it was received in; any
        /// other gets the current session of the interface, so that its complete action runs.
        /// </summary>
        public void Add(IFieldBusTransmission transmission, bool isReceivedTransmission = false)
        {
            if (transmission == null)
            {
                return;
            }

            if (!isReceivedTransmission)
            {
                transmission.Session = FieldBusInterface.Session;
            }

            transmission.EnqueueTimeStamp = DateTime.UtcNow;
            lock (PendingTransmissions.SyncRoot)
            {
                if (!PendingTransmissions.Contains(transmission))
                {
                    PendingTransmissions.Add(transmission);
                }
            }
        }

        public void Remove(IFieldBusTransmission transmission)
        {
            RemovePendingTransmission(transmission);
        }

        public void RemovePendingTransmission(IFieldBusTransmission transmission)
        {
            lock (PendingTransmissions.SyncRoot)
            {
                PendingTransmissions.Remove(transmission);
                if (transmission.IsComplete && !(transmission is AdditionalCanOpenDeviceTransmission))
                {
                    _completedTransmissions.Add(transmission);
                }
            }
        }

        public void Clear()
        {
            lock (PendingTransmissions.SyncRoot)
            {
                PendingTransmissions.Clear();
                _completedTransmissions.Clear();
            }
        }

        /// <summary>
        /// The pending transmissions and those completed within their time-out period, without the
        /// additional device transmissions made from them.
        /// </summary>
        public IList<IFieldBusTransmission> GetOriginalTransmissions()
        {
            lock (PendingTransmissions.SyncRoot)
            {
                _completedTransmissions.RemoveAll(x => x.EndTimeStamp + x.TimeOutPeriod < DateTime.UtcNow);
                return PendingTransmissions.Where(x => !(x is AdditionalCanOpenDeviceTransmission)).Concat(_completedTransmissions).ToList();
            }
        }

        /// <summary>
        /// A transmission without communication for its time-out period is told so; once it reports
        /// the time-out as handled, it leaves the queue and is completed. One that first has to send
        /// an abort stays pending until that is sent.
        /// </summary>
        public void HandleTimedOutTransmissions()
        {
            List<IFieldBusTransmission> timedOutTransmissions;
            lock (PendingTransmissions.SyncRoot)
            {
                timedOutTransmissions = PendingTransmissions
                    .Where(x => x.LastCommunicationTimeStamp != DateTime.MinValue && x.LastCommunicationTimeStamp + x.TimeOutPeriod < DateTime.UtcNow)
                    .ToList()
                    .Where(x => x.HandleTimeOut())
                    .ToList();
                timedOutTransmissions.ForEach(x =>
                {
                    x.EndTimeStamp = DateTime.UtcNow;
                    PendingTransmissions.Remove(x);
                });
            }

            timedOutTransmissions.ForEach(x => FieldBusInterface.ProcessCompleteTransmission(x));
        }
    }
}
