/*
 * Creates data collections; the second overload also hands back a Collection<T> through an out
 * parameter.
 */
using System.Collections.ObjectModel;

namespace Valrolor.Common
{
    public interface ICollectionFactory
        {
            IDataCollection<T> Create<T>();
            ReadOnlyCollection<T> Create<T>(out Collection<T> collection);
        }
}
