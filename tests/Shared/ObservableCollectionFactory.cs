/*
 * Supplies tests with collections built on ObservableCollection, which raise change events on add,
 * remove and clear, and with read-only views over a new Collection returned through the out
 * parameter.
 */
using System.Collections;
using System.Collections.ObjectModel;
using Valrolor.Common;

namespace Valrolor.Tests
{
    /// <summary>Collections that report their changes, as the program's collection factory makes them.</summary>
    public class ObservableCollectionFactory : ICollectionFactory
    {
        private class ObservableDataCollection<T> : ObservableCollection<T>, IDataCollection<T>
        {
            public object SyncRoot => ((ICollection)Items).SyncRoot;
            public void AddRange(IEnumerable<T> collection) => collection.ToList().ForEach(Add);
            public void RemoveRange(IEnumerable<T> collection) => collection.ToList().ForEach(x => Remove(x));
            /// <summary>
            /// Clear runs first, and a null sequence counts as empty, so Reset(null) leaves the
            /// collection empty.
            /// </summary>
            public void Reset(IEnumerable<T> collection) { Clear(); AddRange(collection ?? new T[0]); }
        }

        public IDataCollection<T> Create<T>() => new ObservableDataCollection<T>();
        public ReadOnlyCollection<T> Create<T>(out Collection<T> collection) => new ReadOnlyCollection<T>(collection = new Collection<T>());
    }
}
