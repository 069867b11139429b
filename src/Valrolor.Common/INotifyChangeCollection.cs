/*
 * A non-generic collection that raises Changed, with plain EventArgs, to notify listeners.
 */
using System.Collections;

namespace Valrolor.Common
{
    public interface INotifyChangeCollection : ICollection
    {
        event EventHandler Changed;
    }
}
