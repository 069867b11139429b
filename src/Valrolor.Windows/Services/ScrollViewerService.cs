/*
 * Keeps a ListBox scrolled to its last item while its INotifyCollectionChanged items source grows.
 * Setting AutoScrollToBottom to true subscribes one collection handler per ListBox to the current
 * source and starts watching ItemsSource. Each later ItemsSource change moves that same handler
 * from the recorded source to the new one, and setting the property to false undoes both. The
 * handler scrolls on additions or Reset, throttled per ListBox through a shared dictionary of next
 * allowed times, and hands the scroll to the ListBox's dispatcher. The recorded source, the
 * handler table and the throttle dictionary have to stay in step, or detaching cannot find what
 * was attached.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Valrolor.Windows.Services
{
    /// <summary>
    /// Attached behavior for ListBox. When AutoScrollToBottom is true, items added to an
    /// INotifyCollectionChanged ItemsSource scroll the list to its last item, at most once per
    /// second.
    /// </summary>
    public class ScrollViewerService : DependencyObject
    {
        /// <summary>
        /// Auto scroll the ListBox to the last item when new items have been added to it.
        /// </summary>
        public static readonly DependencyProperty AutoScrollToBottomProperty = DependencyProperty.RegisterAttached
                                                                               (
                                                                                "AutoScrollToBottom",
                                                                                typeof(bool), 
                                                                                typeof(ScrollViewerService), 
                                                                                new PropertyMetadata(false, handleAutoScrollToBottomChanged)
                                                                               );

        /// <summary>
        /// Holds the collection the change handler was attached to, so it can be detached when
        /// ItemsSource is replaced.
        /// </summary>
        internal static readonly DependencyProperty NotifyCollectionChangedItemsSourceProperty = DependencyProperty.RegisterAttached
                                                                                                 (
                                                                                                   "NotifyCollectionChangedItemsSource",
                                                                                                   typeof(INotifyCollectionChanged), 
                                                                                                   typeof(ScrollViewerService), 
                                                                                                   new PropertyMetadata(null)
                                                                                                 );

        /// <summary>
        /// A single static delegate serves every list box, so the same instance reaches both
        /// AddValueChanged and RemoveValueChanged. It runs when ItemsSource changes and moves the
        /// collection subscription from the old source to the new one.
        /// </summary>
        private static readonly EventHandler _onItemsSourceChangedEventHandler = (s, a) =>
                                                                                 {
                                                                                   // The watcher is registered only from
                                                                                   // handleAutoScrollToBottomChanged, and only for a
                                                                                   // ListBox, so this cast holds for every sender it
                                                                                   // receives. The captured listBox is what the inner
                                                                                   // handler scrolls, whichever collection raises the
                                                                                   // event.
                                                                                   ListBox listBox = ((ListBox )(s));
                                                                                   // Reacts only to additions and Reset; removals,
                                                                                   // moves and replacements without new items do not
                                                                                   // scroll.
                                                                                   NotifyCollectionChangedEventHandler collectionChangedHandler = (s1, a1) =>
                                                                                                                                                 {
                                                                                                                                                   // An exception thrown anywhere in the check, the
                                                                                                                                                   // dictionary access or the dispatch call is caught
                                                                                                                                                   // and dropped here. A failure therefore never
                                                                                                                                                   // reaches the code that changed the collection.
                                                                                                                                                   try
                                                                                                                                                   {
                                                                                                                                                     ListBox innerListBox = listBox;
                                                                                                                                                     // Reset is included because Clear or a full reload
                                                                                                                                                     // reports no NewItems.
                                                                                                                                                     if (((a1.NewItems?.Count > 0)
                                                                                                                                                                 || (a1.Action == NotifyCollectionChangedAction.Reset)))
                                                                                                                                                     {
                                                                                                                                                       // A list box seen for the first time starts at
                                                                                                                                                       // MinValue, so its first addition always scrolls.
                                                                                                                                                       if (!NextScrollToEndTimes.ContainsKey(innerListBox))
                                                                                                                                                       {
                                                                                                                                                         NextScrollToEndTimes.Add(innerListBox, DateTime.MinValue);
                                                                                                                                                       }
                                                                                                                                                       
                                                                                                                                                       // Throttle. After a scroll, additions within the
                                                                                                                                                       // next 1000 ms do not scroll. Example: scroll at
                                                                                                                                                       // t=0, items at 0.4 s and 0.9 s are ignored, an item
                                                                                                                                                       // at 1.2 s scrolls. If the last additions fall
                                                                                                                                                       // inside the window, the list stays put until a
                                                                                                                                                       // later addition.
                                                                                                                                                       if ((NextScrollToEndTimes[innerListBox] <= DateTime.UtcNow))
                                                                                                                                                       {
                                                                                                                                                         // CollectionChanged may be raised on a worker
                                                                                                                                                         // thread. The scroll itself is routed to the list's
                                                                                                                                                         // own dispatcher.
                                                                                                                                                         invokeInDispatcherThread(innerListBox.Dispatcher, () =>
                                                                                                                                                                                                           {
                                                                                                                                                                                                             // This catch runs on the dispatcher side. An
                                                                                                                                                                                                             // exception from MoveCurrentToLast or ScrollIntoView
                                                                                                                                                                                                             // ends this one scroll silently. The next allowed
                                                                                                                                                                                                             // time that the caller already stamped still holds.
                                                                                                                                                                                                             try
                                                                                                                                                                                                             {
                                                                                                                                                                                                               // After Clear, the Reset event arrives with an empty
                                                                                                                                                                                                               // list, so this guard skips the scroll. The caller
                                                                                                                                                                                                               // still stamps the throttle time. Example: Clear at
                                                                                                                                                                                                               // t=0 stamps t=1.0 s, so an item added at 0.5 s does
                                                                                                                                                                                                               // not scroll.
                                                                                                                                                                                                               if ((innerListBox.Items.Count > 0))
                                                                                                                                                                                                               {
                                                                                                                                                                                                                 // MoveCurrentToLast also changes the current item of
                                                                                                                                                                                                                 // the items view, not just the scroll position.
                                                                                                                                                                                                                 innerListBox.Items.MoveCurrentToLast();
                                                                                                                                                                                                                 // Enumerating Items walks the items view to its end,
                                                                                                                                                                                                                 // so the target is the last item in view order. With
                                                                                                                                                                                                                 // sorting or filtering applied, that can differ from
                                                                                                                                                                                                                 // the last element of the source collection.
                                                                                                                                                                                                                 innerListBox.ScrollIntoView(innerListBox.Items.OfType<object>().LastOrDefault());
                                                                                                                                                                                                               }
                                                                                                                                                                                                             }
                                                                                                                                                                                                             catch
                                                                                                                                                                                                             {
                                                                                                                                                                                                             }
                                                                                                                                                                                                           });
                                                                                                                                                         // The next allowed time is stamped when the scroll
                                                                                                                                                         // is queued, not when it runs on the dispatcher.
                                                                                                                                                         NextScrollToEndTimes[innerListBox] = (DateTime.UtcNow + TimeSpan.FromMilliseconds(1000));
                                                                                                                                                       }
                                                                                                                                                     }
                                                                                                                                                   }
                                                                                                                                                   catch
                                                                                                                                                   {
                                                                                                                                                   }
                                                                                                                                                 };
                                                                                   // GetValue returns the handler already stored for
                                                                                   // this ListBox and calls the factory only when there
                                                                                   // is none. Enabling the behaviour stores a handler
                                                                                   // before any ItemsSource change can reach this
                                                                                   // watcher, so the stored handler is reused and the
                                                                                   // lambda just built is discarded. That reuse lets
                                                                                   // the -= below remove the exact delegate that was
                                                                                   // added earlier.
                                                                                   collectionChangedHandler = CollectionChangedHandlers.GetValue(listBox, k => collectionChangedHandler);
                                                                                   // prevItemsSource first holds the collection
                                                                                   // recorded last time, then is reused for the new
                                                                                   // one.
                                                                                   INotifyCollectionChanged prevItemsSource = GetNotifyCollectionChangedItemsSource(listBox);
                                                                                   // The recorded source is null when the previous
                                                                                   // ItemsSource was null or did not implement
                                                                                   // INotifyCollectionChanged, so there is nothing to
                                                                                   // detach.
                                                                                   if ((prevItemsSource != null))
                                                                                   {
                                                                                     // Without this detach, additions to the replaced
                                                                                     // collection would still scroll this ListBox. It
                                                                                     // keeps each ListBox subscribed to at most one
                                                                                     // collection.
                                                                                     prevItemsSource.CollectionChanged -= collectionChangedHandler;
                                                                                   }
                                                                                   
                                                                                   // An ItemsSource that raises no change events, such
                                                                                   // as an array or a List, gives null here. It is
                                                                                   // recorded as null and nothing is attached, so that
                                                                                   // ListBox does not auto-scroll until a notifying
                                                                                   // source is set.
                                                                                   prevItemsSource = (listBox.ItemsSource as INotifyCollectionChanged);
                                                                                   // The recorded value is what the next ItemsSource
                                                                                   // change and the disable path read to find the
                                                                                   // collection to detach from.
                                                                                   SetNotifyCollectionChangedItemsSource(listBox, prevItemsSource);
                                                                                   if ((prevItemsSource != null))
                                                                                   {
                                                                                     prevItemsSource.CollectionChanged += collectionChangedHandler;
                                                                                   }
                                                                                 };

        /// <summary>
        /// Next time at which each list box may scroll again, in UTC. It is keyed by the ListBox
        /// instance and shared by both handlers.
        /// </summary>
        private static Dictionary<ListBox, DateTime> NextScrollToEndTimes = new Dictionary<ListBox, DateTime>();

        /// <summary>
        /// The collection change handler used for each list box, so the same instance is attached and detached.
        /// </summary>
        private static readonly ConditionalWeakTable<ListBox, NotifyCollectionChangedEventHandler> CollectionChangedHandlers = new ConditionalWeakTable<ListBox, NotifyCollectionChangedEventHandler>();

        /// <summary>
        /// When the property is unset, this returns the registered default of false. Any element
        /// can carry the value, but only a ListBox reacts to it.
        /// </summary>
        public static bool GetAutoScrollToBottom(DependencyObject obj)
        {
            return ((bool )(obj.GetValue(AutoScrollToBottomProperty)));
        }

        public static void SetAutoScrollToBottom(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToBottomProperty, value);
        }

        /// <summary>
        /// The recorded value is written only by this class: on enable, on each ItemsSource change
        /// while enabled, and cleared to null on disable.
        /// </summary>
        internal static INotifyCollectionChanged GetNotifyCollectionChangedItemsSource(DependencyObject obj)
        {
            return ((INotifyCollectionChanged )(obj.GetValue(NotifyCollectionChangedItemsSourceProperty)));
        }

        internal static void SetNotifyCollectionChangedItemsSource(DependencyObject obj, INotifyCollectionChanged value)
        {
            obj.SetValue(NotifyCollectionChangedItemsSourceProperty, value);
        }

        /// <summary>
        /// Turning the behavior off detaches the ItemsSource watcher and the collection handler. Turning it on attaches
        /// the watcher and also subscribes to the current collection straight away. The watcher
        /// fires only on later ItemsSource changes.
        /// </summary>
        private static void handleAutoScrollToBottomChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Setting the property on an element that is not a ListBox has no effect.
            ListBox listBox = (sender as ListBox);
            if ((listBox != null))
            {
                // The callback runs only when the value actually changes, so false here means the
                // behaviour was on just before.
                if (!(GetAutoScrollToBottom(sender)))
                {
                    // Unregistering the watcher first means a later ItemsSource change cannot
                    // re-attach the handler after the detach below.
                    unregisterItemsSourceChangedHandler(listBox);
                    NotifyCollectionChangedEventHandler attachedHandler;
                    INotifyCollectionChanged attachedSource = GetNotifyCollectionChangedItemsSource(listBox);
                    // TryGetValue finds the handler stored on enable. The table entry is not
                    // removed, so enabling again reuses the same delegate through GetValue.
                    if ((attachedSource != null) && CollectionChangedHandlers.TryGetValue(listBox, out attachedHandler))
                    {
                        attachedSource.CollectionChanged -= attachedHandler;
                    }
                    // Clearing the record keeps it from naming a collection that the ListBox is no
                    // longer attached to.
                    SetNotifyCollectionChangedItemsSource(listBox, null);
                    listBox.Unloaded -= onListBoxUnloaded;
                    // Dropping the entry means the first addition after re-enabling scrolls at
                    // once, because a missing entry restarts at MinValue.
                    NextScrollToEndTimes.Remove(listBox);
                    return;
                }
                
                // The same static delegate is registered for every ListBox. The descriptor keeps a
                // separate registration per element, so unregistering one ListBox leaves the
                // others watched.
                registerItemsSourceChangedHandler(listBox);
                // Each enable adds one Unloaded handler and each disable removes one. Two enables
                // never come in a row, because the callback runs only on a change of value.
                listBox.Unloaded += onListBoxUnloaded;
                // Same additions/Reset and one-second throttle logic as the handler inside
                // _onItemsSourceChangedEventHandler.
                NotifyCollectionChangedEventHandler collectionChangedHandler = (s1, a1) =>
                                                                               {
                                                                                 // Like the watcher's handler, this catches and drops
                                                                                 // any exception from the check or the dispatch.
                                                                                 try
                                                                                 {
                                                                                   ListBox innerListBox = listBox;
                                                                                   if (((a1.NewItems?.Count > 0)
                                                                                               || (a1.Action == NotifyCollectionChangedAction.Reset)))
                                                                                   {
                                                                                     if (!NextScrollToEndTimes.ContainsKey(innerListBox))
                                                                                     {
                                                                                       NextScrollToEndTimes.Add(innerListBox, DateTime.MinValue);
                                                                                     }
                                                                                     
                                                                                     if ((NextScrollToEndTimes[innerListBox] <= DateTime.UtcNow))
                                                                                     {
                                                                                       // On the UI thread the scroll finishes before the
                                                                                       // collection's CollectionChanged call returns. On
                                                                                       // any other thread it runs later on the ListBox's
                                                                                       // dispatcher.
                                                                                       invokeInDispatcherThread(innerListBox.Dispatcher, () =>
                                                                                                                                         {
                                                                                                                                           try
                                                                                                                                           {
                                                                                                                                             if ((innerListBox.Items.Count > 0))
                                                                                                                                             {
                                                                                                                                               innerListBox.Items.MoveCurrentToLast();
                                                                                                                                                   innerListBox.ScrollIntoView(innerListBox.Items.OfType<object>().LastOrDefault());
                                                                                                                                             }
                                                                                                                                           }
                                                                                                                                           catch
                                                                                                                                           {
                                                                                                                                           }
                                                                                                                                         });
                                                                                       // The time is stamped even when the dispatched
                                                                                       // action later finds no items or throws. Every
                                                                                       // change that passes the check starts a new
                                                                                       // one-second window.
                                                                                       NextScrollToEndTimes[innerListBox] = (DateTime.UtcNow + TimeSpan.FromMilliseconds(1000));
                                                                                     }
                                                                                   }
                                                                                 }
                                                                                 catch
                                                                                 {
                                                                                 }
                                                                               };
                // On the first enable for a ListBox the table has no entry and stores this lambda.
                // On a later enable after a disable, the stored handler is returned and this
                // lambda is discarded, so the delegate detached on disable is the one attached
                // again. ConditionalWeakTable holds the entry without keeping the ListBox alive,
                // even though the handler captures it.
                collectionChangedHandler = CollectionChangedHandlers.GetValue(listBox, k => collectionChangedHandler);
                // Recorded so the ItemsSource watcher knows which collection was attached before
                // it.
                INotifyCollectionChanged itemsSource = (listBox.ItemsSource as INotifyCollectionChanged);
                // Unlike the watcher, this path does not detach anything first. The disable path
                // has already detached the handler and cleared the record, and on a first enable
                // nothing is attached yet.
                SetNotifyCollectionChangedItemsSource(listBox, itemsSource);
                if ((itemsSource != null))
                {
                    itemsSource.CollectionChanged += collectionChangedHandler;
                }
            }
        }
        
        private static void registerItemsSourceChangedHandler(UIElement element)
        {
            // AddValueChanged gives ItemsSource change notification without subclassing ListBox.
            // FromProperty can return null, hence the null-conditional call.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl));
            // The descriptor is looked up on ItemsControl, which owns ItemsSourceProperty, so it
            // serves ListBox and its subclasses alike.
            dpd?.AddValueChanged(element, _onItemsSourceChangedEventHandler);
        }
        
        private static void unregisterItemsSourceChangedHandler(UIElement element)
        {
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl));
            // RemoveValueChanged matches on the same element and delegate that were added, and the
            // static field supplies that same delegate.
            dpd?.RemoveValueChanged(element, _onItemsSourceChangedEventHandler);
        }

        private static void onListBoxUnloaded(object sender, RoutedEventArgs e)
        {
            // Only the throttle entry is dropped here. The collection subscription and the
            // ItemsSource watcher stay in place, so a ListBox that is loaded again keeps
            // auto-scrolling, and its first addition scrolls at once.
            NextScrollToEndTimes.Remove((ListBox)sender);
        }
        
        /// <summary>
        /// On the dispatcher thread the action runs inline, synchronously with the change. From
        /// other threads it is queued with BeginInvoke, so the caller does not wait. A null action
        /// does nothing.
        /// </summary>
        private static void invokeInDispatcherThread(Dispatcher dispatcher, Action action)
        {
            // CheckAccess is true only on the thread that owns the ListBox's dispatcher.
            if (dispatcher.CheckAccess())
            {
                if ((action != null))
                {
                    action.Invoke();
                }
            }
            else
            {
                // BeginInvoke queues at Normal priority and returns at once. Because the throttle
                // is stamped when the scroll is queued, a burst of changes from a worker thread
                // queues at most about one scroll per second per ListBox.
                dispatcher.BeginInvoke((Action)(() =>
                                                {
                                                  if ((action != null))
                                                  {
                                                    action.Invoke();
                                                  }
                                                }));
            }
        }
    }
}
