/*
 * Keeps per-session settings in memory, keyed by a class type, a property lambda and optionally an
 * IIdentifiable: a value for property Width of class Ns.Foo under UniqueId 7 is stored as
 * "Ns.Foo.Width[7]". _keys caches, per class type, the translation from the lambda text, prefixed
 * with the UniqueId, to that storage key, and _values holds the values. A lookup for an
 * identifiable falls back to the value stored without one. Nothing is persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Valrolor.Common
{
	public static class SessionSettings
	{
		public static ReturnType Get<ClassType, ReturnType>(
			Expression<Func<ClassType, object>> property, ReturnType defaultValue)
		{
			return Get(null, property, defaultValue);
		}
		public static ReturnType Get<ClassType, ReturnType>(IIdentifiable identifiable,
			Expression<Func<ClassType, object>> property, ReturnType defaultValue)
		{
			bool hasValue;
			var value = get(identifiable, property, out hasValue);
			if (!hasValue)
				value = defaultValue;
			// The stored object is cast to ReturnType, so a value set with another type throws
			// here, for example a boxed int read as long.
			return (ReturnType)value;
		}

		public static void Set<ClassType, ReturnType>(Expression<Func<ClassType, object>> property,
			ReturnType value, Action changedAction = null)
		{
			Set(null, property, value, changedAction);
		}
		public static void Set<ClassType, ReturnType>(IIdentifiable identifiable,
			Expression<Func<ClassType, object>> property, ReturnType value, Action changedAction = null)
		{
			var key = getKey(identifiable, property);
			// A lambda whose member name cannot be read yields a null key, and the call then
			// stores nothing.
			if (key != null)
			{
				bool hadValue;
				var oldValue = get(identifiable, property, out hadValue);
				setValue(key, value);
				// changedAction runs only if a value existed before, possibly the type-wide
				// fallback, and differs: Set(x => x.Width, 5) followed by Set(item, x => x.Width,
				// 7) runs it, but the very first Set never does.
				if (hadValue && ((oldValue != null && !oldValue.Equals(value)) ||
					(value != null && !value.Equals(oldValue))))
				{
					if (changedAction != null)
						changedAction();
				}
			}
		}

		public static void Remove<ClassType>(Expression<Func<ClassType, object>> property)
		{
			Remove(null, property);
		}
		public static void Remove<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
		{
			// Without a lambda, every value stored for ClassType is removed, or only those for the
			// given identifiable, matched by the "UniqueId | " prefix of the cached lambda text.
			if (property == null)
			{
				if (_keys.ContainsKey(typeof(ClassType)))
					_keys[typeof(ClassType)].Keys.Where(x => _keys[typeof(ClassType)][x] != null &&
						(identifiable == null || x.StartsWith(identifiable.UniqueId + " | ")))
						.ToList().ForEach(x => remove(_keys[typeof(ClassType)][x]));
			}
			var key = getKey(identifiable, property);
			if (key != null)
				remove(key);
		}

		public static void Clear()
		{
			removeAll();
		}

		private static readonly Dictionary<Type, Dictionary<string, string>> _keys = new Dictionary<Type, Dictionary<string, string>>();
		private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		private static object get<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, out bool hasValue)
		{
			var key = getKey(identifiable, property);
			if (key == null)
			{
				hasValue = false;
				return null;
			}
			var value = getValue(key, out hasValue);
			if (!hasValue && identifiable != null)
			{
				key = getKey<ClassType>(null, property);
				if (key == null)
					return null;
				value = getValue(key, out hasValue);
			}
			return value;
		}

		private static string getKey<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
		{
			var typeKeyName = ensureKey(typeof(ClassType), identifiable, property);
			return _keys[typeof(ClassType)][typeKeyName];
		}
		private static string ensureKey<ClassType>(Type classType, IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
		{
			if (!_keys.ContainsKey(classType))
			{
				_keys.Add(classType, new Dictionary<string, string>());
			}
			// The cache entry is keyed by the lambda's text, so lambdas that differ only in
			// parameter name get separate entries that map to the same storage key.
			var typeKeyName = (identifiable != null ? identifiable.UniqueId + " | " : "") + property;
			if (!_keys[classType].ContainsKey(typeKeyName))
			{
				var propertyName = getPropertyName(property);
				_keys[classType][typeKeyName] = (propertyName != null) ? classType.FullName + "." + propertyName +
					(identifiable != null ? "[" + identifiable.UniqueId + "]" : "") : null;
			}
			return typeKeyName;
		}

		private static string getPropertyName<ClassType>(Expression<Func<ClassType, object>> property)
		{
			if (property != null)
			{
				MemberExpression memberExpression = null;
				if (property.Body.NodeType == ExpressionType.Convert)
					memberExpression = ((UnaryExpression)property.Body).Operand as MemberExpression;
				else if (property.Body.NodeType == ExpressionType.MemberAccess)
					memberExpression = property.Body as MemberExpression;
				if (memberExpression != null)
					return memberExpression.Member.Name;
			}
			return null;
		}

		private static object getValue(string key, out bool hasValue)
		{
			hasValue = _values.ContainsKey(key);
			if (!_values.ContainsKey(key))
				return null;

			return _values[key];
		}

		private static void setValue(string key, object value)
		{
			if (!_values.ContainsKey(key))
				_values.Add(key, value);
			else
				_values[key] = value;
		}

		private static void remove(string key)
		{
			if (_values.ContainsKey(key))
				_values.Remove(key);
		}

		private static void removeAll()
		{
			// Clears only the values; the key cache in _keys is kept.
			_values.Clear();
		}
	}
}
