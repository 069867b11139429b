/*
 * Implements AutoScrollToBottom for ListBox: when new items arrive in the bound collection, the
 * list scrolls to its last item, at most once per second per ListBox. Turning the property on does
 * three things: it subscribes a handler to the current ItemsSource when that raises
 * CollectionChanged, it watches the ItemsSource property so the handler moves to each new
 * collection, and it hooks Unloaded. The collection that got the handler is stored in an attached
 * property and the handler in a weak table keyed by ListBox. This lets the handler be removed
 * later from the collection it was actually added to. Turning the property off undoes all of this.
 */
using Valrolor.Windows.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static System.Windows.DependencyProperty;

namespace Valrolor.Windows.Services
{
    public class ScrollViewerService : DependencyObject
    {
        /// <summary>
        /// Runs when a watched ListBox's ItemsSource changes and moves the collection-changed
        /// handler from the old collection to the new one.
        /// </summary>
        private static readonly EventHandler _onItemsSourceChangedEventHandler = (s, a) =>
        {
            var listBox = (ListBox)s;
            // A fresh delegate is made on every call; the one added earlier is kept in
            // CollectionChangedHandlers so the -= below can remove it.
            var handler = new NotifyCollectionChangedEventHandler((s1, a1) =>
            {
                try
                {
                    var innerListBox = listBox;
                    // Any change carrying new items (add, replace or move) or a Reset can scroll;
                    // a plain removal cannot.
                    if (a1.NewItems?.Count > 0 || a1.Action == NotifyCollectionChangedAction.Reset)
                    {
                        // A ListBox with no entry yet starts at DateTime.MinValue, so its first
                        // qualifying change scrolls immediately.
                        if (!NextScrollToEndTimes.ContainsKey(innerListBox))
                        {
                            NextScrollToEndTimes.Add(innerListBox, DateTime.MinValue);
                        }
                        // Throttle: after a scroll, the next is not allowed for 1000 ms. Example:
                        // items added at 0 ms scroll and set the due time to 1000 ms; an add at
                        // 400 ms is skipped, and one at 1200 ms scrolls again. Adds inside the
                        // window leave the list where the last scroll put it.
                        if (NextScrollToEndTimes[innerListBox] <= DateTime.UtcNow)
                        {
                            invokeInDispatcherThread(innerListBox.Dispatcher, () =>
                            {
                                try
                                {
                                    {
                                        //workaround to fix weird scrolling behavior
                                        if (innerListBox.Items.Count > 0)
                                        {
                                            // The Count check skips lists emptied by a Reset; both
                                            // the view's current item and the scroll target become
                                            // the last item.
                                            innerListBox.Items.MoveCurrentToLast();
                                            innerListBox.ScrollIntoView(innerListBox.Items.OfType<object>().LastOrDefault());
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            });
                            // The due time is set right away, even when the scroll was queued to
                            // the dispatcher and has not run yet.
                            NextScrollToEndTimes[innerListBox] = DateTime.UtcNow + TimeSpan.FromMilliseconds(1000);
                        }
                    }
                }
                catch
                {
                }
            });

            var item = GetNotifyCollectionChangedItemsSource(listBox);
            // The old handler is removed from the collection stored on the ListBox, not from the
            // new ItemsSource, which never received it.
            if (item != null && CollectionChangedHandlers.TryGetValue(listBox, out var oldHandler))
            {
                item.CollectionChanged -= oldHandler;
            }
            // The entry is removed first so the Add below succeeds; ConditionalWeakTable.Add
            // throws if the key already exists.
            CollectionChangedHandlers.Remove(listBox);
            item = listBox.ItemsSource as INotifyCollectionChanged;
            SetNotifyCollectionChangedItemsSource(listBox, item);
            if (item != null)
            {
                item.CollectionChanged += handler;
            }
            CollectionChangedHandlers.Add(listBox, handler);
        };

        /// <summary>
        /// Weakly keyed by ListBox, so an entry does not keep its ListBox alive; each ListBox has
        /// at most one entry.
        /// </summary>
        private static readonly ConditionalWeakTable<ListBox, NotifyCollectionChangedEventHandler> CollectionChangedHandlers =
            new ConditionalWeakTable<ListBox, NotifyCollectionChangedEventHandler>();

        private static void detachCollectionChangedHandler(ListBox listBox)
        {
            var item = GetNotifyCollectionChangedItemsSource(listBox);
            if (item != null && CollectionChangedHandlers.TryGetValue(listBox, out var handler))
            {
                item.CollectionChanged -= handler;
            }
            CollectionChangedHandlers.Remove(listBox);
        }

        /// <summary>
        /// Only the throttle entry is dropped on unload; the next qualifying change recreates it at
        /// MinValue and scrolls at once.
        /// </summary>
        private static void onListBoxUnloaded(object sender, RoutedEventArgs e)
        {
            NextScrollToEndTimes.Remove((ListBox)sender);
        }

        /// <summary>
        /// Keyed by ListBox; an entry is removed when its ListBox unloads or auto-scroll is
        /// turned off.
        /// </summary>
        private static Dictionary<ListBox, DateTime> NextScrollToEndTimes = new Dictionary<ListBox, DateTime>();

        public static readonly DependencyProperty AutoScrollToBottomProperty =
            RegisterAttached("AutoScrollToBottom", typeof(bool), typeof(ScrollViewerService), new PropertyMetadata(false, handleAutoScrollToBottomChanged));

        public static bool GetAutoScrollToBottom(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToBottomProperty);
        }

        public static void SetAutoScrollToBottom(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToBottomProperty, value);
        }

        internal static readonly DependencyProperty NotifyCollectionChangedItemsSourceProperty =
            RegisterAttached("NotifyCollectionChangedItemsSource", typeof(INotifyCollectionChanged), typeof(ScrollViewerService), new PropertyMetadata(null));

        internal static INotifyCollectionChanged GetNotifyCollectionChangedItemsSource(DependencyObject obj)
        {
            return (INotifyCollectionChanged)obj.GetValue(NotifyCollectionChangedItemsSourceProperty);
        }

        internal static void SetNotifyCollectionChangedItemsSource(DependencyObject obj, INotifyCollectionChanged value)
        {
            obj.SetValue(NotifyCollectionChangedItemsSourceProperty, value);
        }

        private static void handleAutoScrollToBottomChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is ListBox listBox)
            {
                // Turning the property off stops watching ItemsSource changes and detaches the
                // handler attached to the current collection.
                if (!GetAutoScrollToBottom(sender))
                {
                    unregisterItemsSourceChangedHandler(listBox);
                    detachCollectionChangedHandler(listBox);
                    listBox.Unloaded -= onListBoxUnloaded;
                    NextScrollToEndTimes.Remove(listBox);
                    return;
                }
                registerItemsSourceChangedHandler(listBox);
                // Removing before adding keeps a single Unloaded subscription.
                listBox.Unloaded -= onListBoxUnloaded;
                listBox.Unloaded += onListBoxUnloaded;
                // Same throttled scroll handler as the ItemsSource-change path, built here for the
                // collection bound when the property is turned on.
                var handler = new NotifyCollectionChangedEventHandler((s1, a1) =>
                {
                    try
                    {
                        var innerListBox = listBox;
                        if (a1.NewItems?.Count > 0 || a1.Action == NotifyCollectionChangedAction.Reset)
                        {
                            if (!NextScrollToEndTimes.ContainsKey(innerListBox))
                            {
                                NextScrollToEndTimes.Add(innerListBox, DateTime.MinValue);
                            }
                            if (NextScrollToEndTimes[innerListBox] <= DateTime.UtcNow)
                            {
                                invokeInDispatcherThread(innerListBox.Dispatcher, () =>
                                {
                                    try
                                    {
                                        {
                                            //workaround to fix weird scrolling behavior
                                            if (innerListBox.Items.Count > 0)
                                            {
                                                innerListBox.Items.MoveCurrentToLast();
                                                innerListBox.ScrollIntoView(innerListBox.Items.OfType<object>().LastOrDefault());
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                });
                                NextScrollToEndTimes[innerListBox] = DateTime.UtcNow + TimeSpan.FromMilliseconds(1000);
                            }
                        }
                    }
                    catch
                    {
                    }
                });

                // Clears any handler from an earlier attach so the Add below cannot hit an
                // existing key.
                detachCollectionChangedHandler(listBox);
                var item = listBox.ItemsSource as INotifyCollectionChanged;
                SetNotifyCollectionChangedItemsSource(listBox, item);
                if (item != null)
                {
                    item.CollectionChanged += handler;
                }
                CollectionChangedHandlers.Add(listBox, handler);
            }
        }

        private static void registerItemsSourceChangedHandler(UIElement element)
        {
            // FromProperty may return null, in which case nothing is watched; the single static
            // handler lets add and remove pair up.
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl))?.
                AddValueChanged(element, _onItemsSourceChangedEventHandler);
        }

        private static void unregisterItemsSourceChangedHandler(UIElement element)
        {
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl))?.
                RemoveValueChanged(element, _onItemsSourceChangedEventHandler);
        }

        private static void invokeInDispatcherThread(Dispatcher dispatcher, Action action)
        {
            // On the UI thread the action runs inline; from any other thread it is queued with
            // BeginInvoke, and this method returns before it runs.
            if (dispatcher.CheckAccess())
            {
                action?.Invoke();
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => action?.Invoke()));
            }
        }
    }
}
