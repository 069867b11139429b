/*
 * A pair of weak references to a bound object and its property, so tracking a binding target keeps
 * neither of them alive.
 */
using System;

namespace Valrolor.Windows.Localization
{
    internal class LocalizedBindingTarget
    {
        internal LocalizedBindingTarget(WeakReference targetObject, WeakReference targetProperty)
        {
          TargetObject = targetObject;
          TargetProperty = targetProperty;
        }

        internal WeakReference TargetObject { get; private set; }

        internal WeakReference TargetProperty { get; private set; }
    }
}
