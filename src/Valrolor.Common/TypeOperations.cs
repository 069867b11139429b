/*
 * Lists a type's interfaces, then its base types up to object; types without a base type, such as
 * object itself and interfaces, yield nothing.
 */
using System;
using System.Collections.Generic;

namespace Valrolor.Common
{
	public static class TypeOperations
	{
		public static IEnumerable<Type> GetParentTypes(this Type type)
		{
			if (type == null || type.BaseType == null)
				yield break;

			foreach (var interfaceType in type.GetInterfaces())
				yield return interfaceType;

			var currentBaseType = type.BaseType;
			while (currentBaseType != null)
			{
				yield return currentBaseType;
				currentBaseType = currentBaseType.BaseType;
			}
		}
	}
}
