/*
 * Base class for objects that raise PropertyChanged, either by name, by a property lambda, or
 * through Set, which writes a backing field and notifies only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Valrolor.Common
{
	public abstract class NotifyPropertyChangedItem : INotifyPropertyChanged
	{
		#region INotifyPropertyChanged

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

		protected void OnPropertyChanged<T>(Expression<Func<T, object>> property)
		{
			if (_propertyChanged != null && property != null)
			{
				MemberExpression memberExpression = null;
				// A lambda that returns a value-type property as object has a Convert node around
				// the member access, so both shapes are unwrapped; x => x.Name yields "Name", and
				// other bodies raise nothing.
				if (property.Body.NodeType == ExpressionType.Convert)
					memberExpression = ((UnaryExpression)property.Body).Operand as MemberExpression;
				else if (property.Body.NodeType == ExpressionType.MemberAccess)
					memberExpression = property.Body as MemberExpression;
				if (memberExpression != null)
					_propertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
			}
		}

		#endregion

		/// <summary>
		/// Returns false and raises nothing when the default equality comparer finds the old and
		/// new values equal.
		/// </summary>
		protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
    }
}
