/*
 * A non-generic collection that raises a plain EventHandler Changed event.
 */
using System;
using System.Collections;

namespace Valrolor.Common
{
    public interface INotifyChangeCollection : ICollection
        {
            event EventHandler Changed;
        }
}
