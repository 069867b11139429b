/*
 * Drives asynchronous start and stop of field bus communication and publishes each
 * CommunicationState change through logging and property-change notification. StartCommunication
 * and StopCommunication each check the state and their own pending flag under their own lock, then
 * take a shared single-slot semaphore, so only one start or stop runs its background work at a
 * time. The background thread, holding StartStopThreadLock, runs the derived work, releases the
 * semaphore and sets the final state unless the opposite operation has already changed it. Stop
 * disposes the semaphore once stopped with no start pending, and start recreates it.
 */
using Valrolor.Common;
using Valrolor.Common.Logging;
using System;
using System.Linq.Expressions;
using System.Threading;

namespace Valrolor.FieldBusCommunication
{
    public abstract class FieldBusItemBase : NotifyPropertyChangedItem
    {
        private CommunicationState _communicationState;

        protected abstract LockItem StartLock { get; }
        protected abstract LockItem StopLock { get; }
        protected abstract LockItem StartStopThreadLock { get; }

        protected abstract void StartCommunicationInBackground(Action exitAction = null);
        protected abstract void StopCommunicationInBackground(Action exitAction = null);

        /// <summary>
        /// Setting the same value does nothing; only a real change is logged and raises
        /// PropertyChanged.
        /// </summary>
        public virtual CommunicationState CommunicationState
        {
            get => _communicationState;
            private set
            { 
                if (value != _communicationState)
                {
                    Logger.Add(new LogEntry(GetType(), $"## switch state from {_communicationState} to {value}"));
                    _communicationState = value;
                    OnPropertyChanged((Expression<Func<FieldBusItemBase, object>>) (x => x.CommunicationState));
                }
            }
        }

        /// <summary>
        /// True from the moment a start passes its checks until it holds the semaphore. A second
        /// start in that window is ignored, and stop's thread will not dispose the semaphore while
        /// this is set.
        /// </summary>
        protected bool IsStartCommunicationPending { get; private set; }

        protected bool IsStopCommunicationPending { get; private set; }

        /// <summary>
        /// Created only by StartCommunication, with one slot, and disposed and set to null by the
        /// stop thread.
        /// </summary>
        private Semaphore Semaphore { get; set; }

        /// <summary>
        /// Accepted only from Stopped with no start pending. A rejected call runs exitAction at
        /// once, while an accepted call passes it on to the background work.
        /// </summary>
        public virtual void StartCommunication(Action exitAction = null)
        {
            Logger.Add(new LogEntry(GetType(), $">> Start communication"));
            lock (StartLock)
            {
                if (CommunicationState != CommunicationState.Stopped)
                {
                    exitAction?.Invoke();
                    Logger.Add(new LogEntry(GetType(), $"<< Start ignored (state = {CommunicationState})"));
                    return;
                }

                if (IsStartCommunicationPending)
                {
                    exitAction?.Invoke();
                    Logger.Add(new LogEntry(GetType(), $"<< Start ignored (start communication is pending)"));
                    return;
                }
                IsStartCommunicationPending = true;

                // Creation happens under StartLock, the same lock the stop thread holds while
                // disposing, so the two cannot interleave.
                if (Semaphore == null)
                {
                    Logger.AddDetail(new LogEntry(GetType(), $"Semaphore in start created"));
                    Semaphore = new Semaphore(1, 1);
                }
            }

            Logger.AddDetail(new LogEntry(GetType(), "Wait in start for Semaphore"));
            // Blocks the caller until any earlier start or stop has finished its background work;
            // the state becomes Starting only after this.
            Semaphore.WaitOne();
            Logger.AddDetail(new LogEntry(GetType(), "Semaphore in start passed"));
            CommunicationState = CommunicationState.Starting;

            lock (StartLock)
            {
                IsStartCommunicationPending = false;
            }

            new System.Threading.Thread(() =>
            {
                Thread.CurrentThread.Name = "FieldBusItemBase.StartCommunicationThread";
                lock (StartStopThreadLock)
                {
                    Logger.AddDetail(new LogEntry(GetType(), ">> Enter background process"));
                    StartCommunicationInBackground(exitAction);
                    // The semaphore is released before the final state is set, so a waiting stop
                    // can already switch to Stopping. The check below then avoids overwriting
                    // Stopping with Started.
                    Semaphore.Release();
                    if (CommunicationState != CommunicationState.Stopping)
                    {
                        CommunicationState = CommunicationState.Started;
                    }

                    Logger.AddDetail(new LogEntry(GetType(), "<< Exit background process"));
                }
            }).Start();
            Logger.Add(new LogEntry(GetType(), $"<< Start communication"));
        }

        /// <summary>
        /// Accepted from any state except Stopping or Stopped, including Starting. A stop called
        /// during Starting waits on the semaphore until the start's background work releases it.
        /// </summary>
        public virtual void StopCommunication(Action exitAction = null)
        {
            Logger.Add(new LogEntry(GetType(), $">> Stop communication"));
            lock (StopLock)
            {
                if ((CommunicationState == CommunicationState.Stopping) || (CommunicationState == CommunicationState.Stopped))
                {
                    exitAction?.Invoke();
                    Logger.Add(new LogEntry(GetType(), $"<< Stop ignored (state = {CommunicationState})"));
                    return;
                }

                if (IsStopCommunicationPending)
                {
                    exitAction?.Invoke();
                    Logger.Add(new LogEntry(GetType(), $"<< Stop ignored (stop communication is pending)"));
                    return;
                }

                IsStopCommunicationPending = true;
            }

            Logger.AddDetail(new LogEntry(GetType(), "Wait in stop for Semaphore"));
            Semaphore.WaitOne();
            Logger.AddDetail(new LogEntry(GetType(), "Semaphore in stop passed"));
            CommunicationState = CommunicationState.Stopping;

            lock (StopLock)
            {
                IsStopCommunicationPending = false;
            }

            new System.Threading.Thread(() =>
            {
                lock (StartStopThreadLock)
                {
                    Logger.AddDetail(new LogEntry(GetType(), ">> Enter background process"));
                    StopCommunicationInBackground(exitAction);
                    Semaphore.Release();
                    // A start that has taken the semaphore and set Starting in the meantime keeps
                    // its state.
                    if (CommunicationState != CommunicationState.Starting)
                    {
                        CommunicationState = CommunicationState.Stopped;
                    }
                    lock (StartLock)
                    {
                        // The semaphore is disposed only if nothing needs it: the item is Stopped
                        // and no start is between its checks and its wait.
                        if (CommunicationState == CommunicationState.Stopped && !IsStartCommunicationPending)
                        {
                            Logger.AddDetail(new LogEntry(GetType(), $"Semaphore in stop disposed (state = {CommunicationState})"));
                            Semaphore.Dispose();
                            Semaphore = null;
                        }
                        else
                        {
                            Logger.Add(new LogEntry(GetType(), $"Semaphore in stop NOT disposed (state = {CommunicationState})"));
                        }
                    }
                    Logger.AddDetail(new LogEntry(GetType(), "<< Exit background process"));
                }
            }).Start();
            Logger.Add(new LogEntry(GetType(), $"<< Stop communication"));
        }
    }
}
