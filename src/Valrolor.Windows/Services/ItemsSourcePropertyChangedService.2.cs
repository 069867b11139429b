/*
 * Shows a change-notifying collection in an ItemsControl through a private
 * ObservableCollection<object> copy, which becomes the control's actual ItemsSource. Setting the
 * attached ItemsSource builds the copy under the source's SyncRoot and registers that lock with
 * WPF. The copy is then kept in step by diffing it against the source when the source raises
 * Changed or when the control becomes visible. Changes raised while the control is hidden are
 * skipped and caught up when it shows again. The handlers for each source are kept as a detach
 * action on the control and run before the next source is attached.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Valrolor.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace Valrolor.Windows.Services
{
    public class ItemsSourcePropertyChangedService : DependencyObject
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached("ItemsSource", typeof(INotifyChangeCollection), typeof(ItemsSourcePropertyChangedService), new PropertyMetadata(null, handleItemsSourceChanged));

        public static INotifyChangeCollection GetItemsSource(DependencyObject obj)
        {
            return (INotifyChangeCollection)obj.GetValue(ItemsSourceProperty);
        }

        public static void SetItemsSource(DependencyObject obj, INotifyChangeCollection value)
        {
            obj.SetValue(ItemsSourceProperty, value);
        }

        private static readonly DependencyProperty OriginalItemsSourceProperty =
            DependencyProperty.RegisterAttached("OriginalItemsSource", typeof(INotifyChangeCollection), typeof(ItemsSourcePropertyChangedService));

        /// <summary>
        /// Holds the Action that unsubscribes both handlers of the current source.
        /// </summary>
        private static readonly DependencyProperty DetachItemsSourceProperty =
            DependencyProperty.RegisterAttached("DetachItemsSource", typeof(Action), typeof(ItemsSourcePropertyChangedService));

        private static INotifyChangeCollection GetOriginalItemsSource(DependencyObject obj)
        {
            return (INotifyChangeCollection)obj.GetValue(OriginalItemsSourceProperty);
        }

        private static void SetOriginalItemsSource(DependencyObject obj, INotifyChangeCollection value)
        {
            obj.SetValue(OriginalItemsSourceProperty, value);
        }

        private static void handleItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is ItemsControl itemsControl)
            {
                // A value that is the same instance as the source already mirrored returns early,
                // so the copy and handlers are not rebuilt.
                if (args.NewValue == GetOriginalItemsSource(sender))
                {
                    return;
                }
                SetOriginalItemsSource(sender, args.NewValue as INotifyChangeCollection);
                // The previous collection's handlers are removed, so it neither keeps this control
                // alive nor updates an old copy.
                (sender.GetValue(DetachItemsSourceProperty) as Action)?.Invoke();
                sender.ClearValue(DetachItemsSourceProperty);
                // The property is typed INotifyChangeCollection, so this branch is the null case:
                // the control ends with no items and no handlers.
                if (!(args.NewValue is INotifyChangeCollection))
                {
                    itemsControl.ItemsSource = args.NewValue as IEnumerable;
                    return;
                }
                ObservableCollection<object> targetCollection;
                // The direct cast requires the source to also implement ICollection; holding its
                // SyncRoot while copying keeps out writers that take the same lock until the copy
                // is bound.
                lock (((ICollection)args.NewValue).SyncRoot)
                {
                    targetCollection = new ObservableCollection<object>((args.NewValue as INotifyChangeCollection)?.Cast<object>());
                    BindingOperations.EnableCollectionSynchronization(targetCollection, (args.NewValue as ICollection)?.SyncRoot);
                    itemsControl.ItemsSource = targetCollection;
                }
                var collection = args.NewValue as INotifyChangeCollection;
                // IsVisibleChanged fires on both transitions, but only becoming visible resyncs.
                DependencyPropertyChangedEventHandler visibleChanged = (s, a) =>
                {
                    if (itemsControl.IsVisible)
                    {
                        try
                        {
                            var sourceItems = collection.Cast<object>().ToList();
                            // Remove-then-insert diff by Equals. Example: source [A,B,C] and copy
                            // [A,C,D] drop D to give [A,C], then B is inserted at its source index
                            // 1 to give [A,B,C]. An item equal to one already in the copy is not
                            // added again.
                            var itemsToRemove = targetCollection.Where(x => !sourceItems.Contains(x)).ToList();
                            itemsToRemove.ForEach(x => targetCollection.Remove(x));
                            var itemsToAdd = sourceItems.Where(x => !targetCollection.Contains(x)).ToList();
                            itemsToAdd.ForEach(x => targetCollection.Insert(sourceItems.IndexOf(x), x));
                        }
                        catch
                        {
                            // Any failure in the diff, such as an insert index past the end of the
                            // copy, falls back to a full refill in source order.
                            targetCollection.Clear();
                            collection.Cast<object>().ToList().ForEach(x => targetCollection.Add(x));
                        }
                    }
                };
                itemsControl.IsVisibleChanged += visibleChanged;
                EventHandler changed = null;
                {
                    if (collection != null)
                    {
                        changed = (s, a) =>
                        {
                            try
                            {
                                // Changes while hidden are ignored; the visibility handler resyncs
                                // once the control shows.
                                if (!itemsControl.IsVisible)
                                {
                                    return;
                                }
                                var sourceItems = collection.Cast<object>().ToList();
                                var itemsToRemove = targetCollection.Where(x => !sourceItems.Contains(x)).ToList();
                                itemsToRemove.ForEach(x => targetCollection.Remove(x));
                                var itemsToAdd = sourceItems.Where(x => !targetCollection.Contains(x)).ToList();
                                itemsToAdd.ForEach(x => targetCollection.Insert(sourceItems.IndexOf(x), x));
                            }
                            catch
                            {
                                targetCollection.Clear();
                                collection.Cast<object>().ToList().ForEach(x => targetCollection.Add(x));
                            }
                        };
                        collection.Changed += changed;
                    }
                }
                // Captures this control, the source and both handlers; it is invoked on the next
                // change of the attached value.
                sender.SetValue(DetachItemsSourceProperty, (Action)(() =>
                {
                    itemsControl.IsVisibleChanged -= visibleChanged;
                    if (collection != null)
                    {
                        collection.Changed -= changed;
                    }
                }));
            }
        }
    }
}
