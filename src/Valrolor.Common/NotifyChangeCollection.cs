/*
 * Provides a Collection<T> that reports each insert, removal, replacement and clear through an
 * optional callback and the Changed event. Every mutation ends in OnChange, which allows at most
 * one notification per 100 ms and folds changes inside that window into one delayed notification
 * raised on a background thread. DisabledChangeNotification and EnabledChangeNotification bracket
 * bulk work so that it ends in at most one notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Valrolor.Common
{
	public class NotifyChangeCollection<T> : Collection<T>, INotifyChangeCollection, INotifyPropertyChanged
	{
		public NotifyChangeCollection(Action changeAction = null)
		{
			ChangeAction = changeAction;
		}
		public NotifyChangeCollection(List<T> list, Action changeAction) : base(list)
		{
			ChangeAction = changeAction;
		}

		public event EventHandler Changed;

		protected Action ChangeAction { get; set; }

		public object SyncRoot => ((ICollection)Items).SyncRoot;

		#region Suspending change notifications

		private bool IsChangeNotificationSuspended { get; set; }
		private bool _isSupsendedChangeOccurred;

		/// <summary>
		/// Clears the pending flag first, so a later enable reports only changes made after this
		/// call.
		/// </summary>
		public void DisabledChangeNotification()
		{
			_isSupsendedChangeOccurred = false;
			IsChangeNotificationSuspended = true;
		}

		public void EnabledChangeNotification()
		{
			IsChangeNotificationSuspended = false;
			if (_isSupsendedChangeOccurred)
			{
				_isSupsendedChangeOccurred = false;
				OnChange();
			}
		}

		#endregion

		//--------------------- User methods for performance optimization -----------------------------------------

		public void Replace(T oldItem, T newItem)
		{
			// Swaps the first occurrence in place through the base methods, so one notification is
			// raised instead of two; an absent oldItem changes nothing.
			if (Contains(oldItem))
			{
				var index = IndexOf(oldItem);
				base.RemoveItem(index);
				base.InsertItem(index, newItem);
				OnChange();
			}
		}

		//--------------------- Standard collection methods override ----------------------------------------------

		protected override void ClearItems()
		{
			base.ClearItems();
			OnChange();
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			OnChange();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			OnChange();
		}

		public void Remove(IEnumerable<T> items)
		{
			// Each Remove(x) goes through RemoveItem, whose notification is held back here, so
			// removing several items raises at most one notification.
			DisabledChangeNotification();
			items.ToList().ForEach(x => Remove(x));
			EnabledChangeNotification();
		}

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, item);
			OnChange();
		}

		//-------------------------------------------------------------------------------------------------------

		private DateTime _lastChangeEventTimeStamp = DateTime.MinValue;
		private object _delayedChangeEventLock = new object();
		private bool _isDelayThreadStarted;

		protected void OnChange(bool callFromDelayThread = false)
		{
			if (IsChangeNotificationSuspended)
			{
				// A delayed call that finds notifications suspended frees the delay slot and
				// leaves the change pending for EnabledChangeNotification.
				if (callFromDelayThread)
					lock (_delayedChangeEventLock) { _isDelayThreadStarted = false; }
				_isSupsendedChangeOccurred = true;
				return;
			}

			lock (_delayedChangeEventLock)
			{
				if (callFromDelayThread)
				{ _isDelayThreadStarted = false;  }
				// If the last notification went out less than 100 ms ago, at most one delay thread
				// is started and the call returns. Example: a notification fires at t=0, and
				// changes at t=30 and t=60 start one thread; near t=130 that thread calls
				// OnChange(true), the window has passed, and one notification fires.
				if (_lastChangeEventTimeStamp.AddMilliseconds(100) > DateTime.UtcNow)
				{
					if (!_isDelayThreadStarted)
					{
						_isDelayThreadStarted = true;
						new Thread(() => { Thread.Sleep(100); OnChange(true); }).Start();
					}
					return;
				}
			}

			_lastChangeEventTimeStamp = DateTime.UtcNow;

			// Handlers run under the lock on the collection's ICollection sync root, and a delayed
			// notification runs them on the background thread rather than the caller's.
			lock (((ICollection)this).SyncRoot)
			{
				ChangeAction?.Invoke();
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		//-------------- INotifyPropertyChanged ----------------------------------

		private event PropertyChangedEventHandler _propertyChanged;
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				_propertyChanged += value;
			}
			remove
			{
				_propertyChanged -= value;
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			if (_propertyChanged != null && propertyName != null)
				_propertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged<P>(Expression<Func<P, object>> property)
		{
			if (_propertyChanged != null && property != null)
			{
				MemberExpression memberExpression = null;
				if (property.Body.NodeType == ExpressionType.Convert)
					memberExpression = ((UnaryExpression)property.Body).Operand as MemberExpression;
				else if (property.Body.NodeType == ExpressionType.MemberAccess)
					memberExpression = property.Body as MemberExpression;
				if (memberExpression != null)
					_propertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
			}
		}
    }
}
