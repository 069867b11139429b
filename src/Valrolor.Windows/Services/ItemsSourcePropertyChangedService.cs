/*
 * Mirrors a change-notifying collection into a private ObservableCollection that an ItemsControl
 * displays, so the control never binds to the source itself. When the attached ItemsSource is set,
 * the previous handlers are detached and the source is copied under its SyncRoot lock, which is
 * also handed to WPF's collection synchronization. The copy is then reconciled with the source on
 * each Changed event while the control is visible, and again whenever it becomes visible.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valrolor.Windows.Services
{
	public class ItemsSourcePropertyChangedService : DependencyObject
	{
		public static INotifyChangeCollection GetItemsSource(DependencyObject obj) { return (INotifyChangeCollection)obj.GetValue(ItemsSourceProperty); }
		public static void SetItemsSource(DependencyObject obj, INotifyChangeCollection value) { obj.SetValue(ItemsSourceProperty, value); }
		private static INotifyChangeCollection GetOriginalItemsSource(DependencyObject obj) { return (INotifyChangeCollection)obj.GetValue(OriginalItemsSourceProperty); }
		private static void SetOriginalItemsSource(DependencyObject obj, INotifyChangeCollection value) { obj.SetValue(OriginalItemsSourceProperty, value); }

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached("ItemsSource", typeof(INotifyChangeCollection), typeof(ItemsSourcePropertyChangedService), new PropertyMetadata(default(INotifyChangeCollection), handleItemsSourceChanged));

		/// <summary>
		/// Remembers the source last processed for a control, so setting the same one again doesn't
		/// rebuild the copy.
		/// </summary>
		private static readonly DependencyProperty OriginalItemsSourceProperty = DependencyProperty.RegisterAttached("OriginalItemsSource", typeof(INotifyChangeCollection), typeof(ItemsSourcePropertyChangedService));

		/// <summary>
		/// Holds, per control, the Action that unhooks the handlers wired for the current source;
		/// it is invoked and cleared before a new source is wired.
		/// </summary>
		private static readonly DependencyProperty DetachItemsSourceProperty = DependencyProperty.RegisterAttached("DetachItemsSource", typeof(Action), typeof(ItemsSourcePropertyChangedService));

		private static void handleItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			if (sender is ItemsControl itemsControl)
			{
				if (args.NewValue == GetOriginalItemsSource(sender))
				{
					return;
				}
				SetOriginalItemsSource(sender, args.NewValue as INotifyChangeCollection);
				// The previous collection's handlers are removed, so it neither keeps this control
				// alive nor updates an old copy.
				(sender.GetValue(DetachItemsSourceProperty) as Action)?.Invoke();
				sender.ClearValue(DetachItemsSourceProperty);
				// The property only admits INotifyChangeCollection, so this branch is the null
				// case and clears the control's ItemsSource.
				if (!(args.NewValue is INotifyChangeCollection))
				{
					itemsControl.ItemsSource = args.NewValue as System.Collections.IEnumerable;
				}
				else
				{
					ObservableCollection<object> collection;
					// Copying and assigning under the source's SyncRoot stops writers that take
					// the same lock from changing it mid-copy; passing that lock to
					// EnableCollectionSynchronization makes WPF take it too when reading the copy.
					lock ((args.NewValue as System.Collections.ICollection)!.SyncRoot)
					{
						collection = new ObservableCollection<object>((args.NewValue as INotifyChangeCollection)!.Cast<object>());
						BindingOperations.EnableCollectionSynchronization(collection, (args.NewValue as System.Collections.ICollection)!.SyncRoot);
						itemsControl.ItemsSource = collection;
					}
					var sourceCollection = args.NewValue as INotifyChangeCollection;
					// Changed events are ignored while the control is hidden, so becoming visible
					// runs the same reconciliation to catch up.
					DependencyPropertyChangedEventHandler visibleChanged = (s, a) =>
					{
						if (itemsControl.IsVisible)
						{
							try
							{
								var sourceItems = sourceCollection!.Cast<object>().ToList();
								// Removes items missing from the source, then inserts new ones at
								// their source index; items in both keep their place in the copy.
								// Example: copy [a,b,c] and source [a,c,d] give [a,c] after
								// removal, then d is inserted at index 2, giving [a,c,d].
								collection.Where(x => !sourceItems.Contains(x)).ToList().ForEach(x => collection.Remove(x));
								sourceItems.Where(x => !collection.Contains(x)).ToList().ForEach(x => collection.Insert(sourceItems.IndexOf(x), x));
							}
							catch
							{
								// Any exception during reconciliation falls back to rebuilding the
								// copy from a fresh snapshot of the source.
								collection.Clear();
								sourceCollection!.Cast<object>().ToList().ForEach(x => collection.Add(x));
							}
						}
					};
					itemsControl.IsVisibleChanged += visibleChanged;
					EventHandler changed = null;
					if (sourceCollection != null)
					{
						changed = (s, a) =>
						{
							try
							{
								if (!itemsControl.IsVisible)
								{
									return;
								}
								var sourceItems = sourceCollection!.Cast<object>().ToList();
								collection.Where(x => !sourceItems.Contains(x)).ToList().ForEach(x => collection.Remove(x));
								sourceItems.Where(x => !collection.Contains(x)).ToList().ForEach(x => collection.Insert(sourceItems.IndexOf(x), x));
							}
							catch
							{
								collection.Clear();
								sourceCollection!.Cast<object>().ToList().ForEach(x => collection.Add(x));
							}
						};
						sourceCollection.Changed += changed;
					}
					// The next change of the attached value invokes this to unhook both handlers.
					sender.SetValue(DetachItemsSourceProperty, (Action)(() =>
					{
						itemsControl.IsVisibleChanged -= visibleChanged;
						if (sourceCollection != null)
						{
							sourceCollection.Changed -= changed;
						}
					}));
				}
			}
		}
	}
}
