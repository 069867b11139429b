/*
 * Keeps a process-wide list of weakly referenced wait handles, so that one SignalAll call can set
 * every handle that is still alive and wake its waiters. Add, Remove and SignalAll each lock the
 * list's SyncRoot, and getExisting depends on its callers holding that lock. Weak references let a
 * registered handle be collected; the emptied entry stays in the list.
 */
namespace Valrolor.Common;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

public class AutoResetEventMonitor
{
    public static AutoResetEventMonitor Current = new AutoResetEventMonitor();

    private readonly List<WeakReference<EventWaitHandle>> MonitoredItems = [];

    private AutoResetEventMonitor()
    {

    }

    /// <summary>
    /// Handles are matched by reference, so adding the same handle twice keeps a single entry.
    /// </summary>
    public void Add(EventWaitHandle autoResetEvent)
    {
        lock (((ICollection)MonitoredItems).SyncRoot)
        {
            if (getExisting(autoResetEvent) == null)
            {
                MonitoredItems.Add(new WeakReference<EventWaitHandle>(autoResetEvent));
            }
        }
    }

    public void Remove(EventWaitHandle autoResetEvent)
    {
        lock (((ICollection)MonitoredItems).SyncRoot)
        {
            var weakRef = getExisting(autoResetEvent);
            if (weakRef != null)
            {
                MonitoredItems.Remove(weakRef);
            }
        }
    }

    public void SignalAll()
    {
        lock (((ICollection)MonitoredItems).SyncRoot)
        {
            foreach (WeakReference<EventWaitHandle> weakRef in MonitoredItems)
            {
                // Collected handles are skipped. A Set that throws, such as on a disposed handle,
                // is ignored so the remaining handles are still signaled.
                if (weakRef.TryGetTarget(out EventWaitHandle? autoResetEvent))
                {
                    try
                    {
                        autoResetEvent.Set();
                    }
                    catch { }
                }
            }
        }
    }

    private WeakReference<EventWaitHandle>? getExisting(EventWaitHandle autoResetEvent)
    {
        foreach (WeakReference<EventWaitHandle> weakRef in MonitoredItems)
        {
            if (weakRef.TryGetTarget(out EventWaitHandle? autoResetEventInList))
            {
                if (autoResetEventInList == autoResetEvent)
                {
                    return weakRef;
                }
            }
        }

        return null;
    }
}
