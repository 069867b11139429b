/*
 * Collects device communication log entries from any thread into pending lists. One worker thread
 * moves them in batches into two public collections, one for all traffic and one for failed
 * traffic, and trims each to 1000 entries. Add queues an entity and signals the worker. An entity
 * that still expects transmissions stays in an incomplete list until UpdateCommunicationLog has
 * passed it every one, and it can be queued as failed at that point. The worker wakes on the
 * signal or every 500 ms and moves each pending list at most once per second. Dispose ends the
 * loop and waits for the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// This class is an optimized logging structure for device communication.
    /// The logging is accumulated and updated every second with short locking time for the collections.
    /// This class is thread safe.
    /// </summary>
    public class CommunicationLog : NotifyPropertyChangedItem, IDisposable
    {
        #region static fields

        // The maximum number of entries in the log
        private static int _maxLogSize = 1000;

        #endregion static fields

        #region private fields

        /// <summary>
        /// Set by Add and Dispose so the worker does not wait out its full 500 ms. It stays
        /// registered with AutoResetEventMonitor until Dispose removes it.
        /// </summary>
        private readonly AutoResetEvent _resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Earliest time the next batch may move into the matching public collection. MinValue lets
        /// the first batch go at once. The value only advances after a non-empty batch, so an idle
        /// log moves the next entry without delay.
        /// </summary>
        private DateTime _nextAddAllTimeStamp = DateTime.MinValue;
        private DateTime _nextAddFailedTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Pending lists are guarded by their own SyncRoot. The same entity can sit in both lists
        /// when it is already an error on Add.
        /// </summary>
        private readonly List<CommunicationLogEntity> _pendingAllCommunications = new List<CommunicationLogEntity>();
        private readonly List<CommunicationLogEntity> _pendingFailedCommunications = new List<CommunicationLogEntity>();
        /// <summary>
        /// Entities with outstanding transmission ids. UpdateCommunicationLog searches this list
        /// and removes each entity once all its ids are resolved.
        /// </summary>
        private readonly List<CommunicationLogEntity> _incompleteLogEntries = new List<CommunicationLogEntity>();
        private bool _isDisposing;
        private Thread _addThread;
        /// <summary>
        /// Both collections are created lazily through their properties, never through these fields
        /// directly.
        /// </summary>
        private IDataCollection<CommunicationLogEntity> _allCommunications;
        private IDataCollection<CommunicationLogEntity> _failedCommunications;

        #endregion private fields

        #region constructors

        public CommunicationLog()
        {
            Valrolor.Common.AutoResetEventMonitor.Current.Add(_resetEvent);
            _addThread = new Thread(() =>
            {
                Thread.CurrentThread.Name = "CommunicationLog.CommunicationLog";
                // The exit condition is checked once per pass. A pass can spend about 1.5 s in its
                // two sleeps and its wait, so the loop may stop that long after the flag is set.
                while (!_isDisposing && !ApplicationContext.IsApplicationClosed)
                {
                    #region all communications
                    if ((DateTime.Now >= _nextAddAllTimeStamp) == true)
                    {
                        var entitiesToAdd = new List<CommunicationLogEntity>();
                        // Copy and clear happen under the pending lock only, so Add is blocked
                        // just for the copy. The public collection is locked afterwards on its
                        // own, and the two locks are never held together here.
                        lock (((ICollection)_pendingAllCommunications).SyncRoot)
                        {
                            if (_pendingAllCommunications.Count > 0)
                            {
                                entitiesToAdd.AddRange(_pendingAllCommunications);
                            }
                            _pendingAllCommunications.Clear();
                        }

                        if (entitiesToAdd.Any() == true)
                        {
                            lock (((ICollection)AllCommunications).SyncRoot)
                            {
                                AllCommunications.AddRange(entitiesToAdd);
                            }
                            // Throttle: after a batch moves at time t, the next batch waits until
                            // t + 1 s. Entries added in between pile up in the pending list and
                            // move as one batch.
                            _nextAddAllTimeStamp = DateTime.Now + TimeSpan.FromMilliseconds(1000);
                            Thread.Sleep(500);

                            // Reduce the number of elements to the max size.
                            lock (((ICollection)AllCommunications).SyncRoot)
                            {
                                // Drops the oldest surplus from the front. Example: 1004 entries
                                // with a limit of 1000 gives Take(4), so the first four entries
                                // added are removed.
                                if (AllCommunications.Count > _maxLogSize)
                                {
                                    AllCommunications.RemoveRange(AllCommunications.Take(AllCommunications.Count - _maxLogSize).ToList());
                                }
                            }
                        }
                    }
                    #endregion all

                    #region failed communications
                    if ((DateTime.Now >= _nextAddFailedTimeStamp) == true)
                    {
                        var entitiesToAdd = new List<CommunicationLogEntity>();
                        lock (((ICollection)_pendingFailedCommunications).SyncRoot)
                        {
                            // The filter reads IsError when the batch moves. An entry queued by
                            // UpdateCommunicationLog because it has an ErrorMessage, but whose
                            // IsError is false, is cleared here without being added.
                            entitiesToAdd.AddRange(_pendingFailedCommunications.Where(x => x.IsError == true));
                            _pendingFailedCommunications.Clear();
                        }

                        if (entitiesToAdd.Any() == true)
                        {
                            lock (((ICollection)FailedCommunications).SyncRoot)
                            {
                                FailedCommunications.AddRange(entitiesToAdd);
                            }
                            _nextAddFailedTimeStamp = DateTime.Now + TimeSpan.FromMilliseconds(1000);
                            Thread.Sleep(500);

                            // Reduce the number of elements to the max size.
                            lock (((ICollection)FailedCommunications).SyncRoot)
                            {
                                if (FailedCommunications.Count > _maxLogSize)
                                {
                                    FailedCommunications.RemoveRange(FailedCommunications.Take(FailedCommunications.Count - _maxLogSize).ToList());
                                }
                            }
                        }
                    }
                    #endregion
                    // Returns early when the event is set, otherwise after 500 ms. This bounds how
                    // long queued entries wait when nothing signals.
                    _resetEvent.WaitOne(500);
                }
            });
            // The thread is not marked as background. It runs until Dispose or the
            // application-closed flag ends the loop.
            _addThread.Start();
        }

        #endregion constructors

        #region public properties

        /// <summary>
        /// Readers that enumerate this collection should lock its SyncRoot, as the worker does,
        /// because batches are added and trimmed from the worker thread.
        /// </summary>
        public IDataCollection<CommunicationLogEntity> AllCommunications
        {
            get { return _allCommunications ?? (_allCommunications = CollectionFactory.Create<CommunicationLogEntity>()); }
        }

        public IDataCollection<CommunicationLogEntity> FailedCommunications
        {
            get { return _failedCommunications ?? (_failedCommunications = CollectionFactory.Create<CommunicationLogEntity>()); }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Null is ignored. Every entity goes to the pending all-list. It also goes to the
        /// incomplete list if it has transmission ids, and to the pending failed list if it is
        /// already an error. The worker is then signalled.
        /// </summary>
        public void Add(CommunicationLogEntity entity)
        {
            if (entity != null)
            {
                lock (((ICollection)_pendingAllCommunications).SyncRoot)
                {
                    _pendingAllCommunications.Add(entity);
                }

                if (entity.UniqueTransmissionIds.Any() == true)
                {
                    lock (((ICollection)_incompleteLogEntries).SyncRoot)
                    {
                        _incompleteLogEntries.Add(entity);
                    }
                }

                if (entity.IsError == true)
                {
                    lock (((ICollection)_pendingFailedCommunications).SyncRoot)
                    {
                        _pendingFailedCommunications.Add(entity);
                    }
                }
                _resetEvent.Set();
            }
        }

        /// <summary>
        /// Hands the transmission to the first incomplete entry expecting its UniqueId. The entry
        /// is dropped from tracking once its id list is empty, and queued as failed, only once, as
        /// soon as it has an ErrorMessage. The pending-failed lock is taken while the incomplete
        /// lock is held, so keep that nesting order. No signal is sent here, so the worker picks
        /// the entry up within 500 ms.
        /// </summary>
        public void UpdateCommunicationLog(IFieldBusTransmission fieldBusTransmission)
        {
            lock (((ICollection)_incompleteLogEntries).SyncRoot)
            {
                var incompleteLogEntry = _incompleteLogEntries.FirstOrDefault(x => x.UniqueTransmissionIds.Contains(fieldBusTransmission.UniqueId));
                if (incompleteLogEntry != null)
                {
                    incompleteLogEntry.Update(fieldBusTransmission);
                    if (incompleteLogEntry.UniqueTransmissionIds.Any() == false)
                    {
                        _incompleteLogEntries.Remove(incompleteLogEntry);
                    }
                    if (incompleteLogEntry.ErrorMessage != null)
                    {
                        lock (((ICollection)_pendingFailedCommunications).SyncRoot)
                        {
                            if (_pendingFailedCommunications.Contains(incompleteLogEntry) == false)
                            {
                                _pendingFailedCommunications.Add(incompleteLogEntry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties only the public collections. Pending entries stay queued and appear after the
        /// next batch moves.
        /// </summary>
        public void Clear()
        {
            lock (((ICollection)AllCommunications).SyncRoot)
            {
                AllCommunications.Clear();
            }
            lock (((ICollection)FailedCommunications).SyncRoot)
            {
                FailedCommunications.Clear();
            }
        }

        #endregion public methods

        #region IDisposable members

        public bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// IsDisposed makes repeated calls do nothing. With disposing false, the object is only
        /// marked as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed == false)
            {
                if (disposing == true)
                {
                    Valrolor.Common.AutoResetEventMonitor.Current.Remove(_resetEvent);
                    // The flag is set before the event so that the woken loop sees it and exits.
                    _isDisposing = true;
                    _resetEvent.Set();
                    // Waits at most one second for the worker; the event is disposed only once the
                    // thread has ended.
                    if (_addThread.Join(1000) == true)
                    {
                        _resetEvent.Dispose();
                    }
                }
                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
