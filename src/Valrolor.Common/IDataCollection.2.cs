using System.Collections.Generic;

namespace Valrolor.Common
{
    /// <summary>
    /// This interface is the base interface for all dynamic collections.
    /// Dynamic collections are (hardware) dependent collections, which can span over multiple
    /// sources, which can be (additionally) unavailable, when certain conditions are not met.
    /// </summary>
    /// <typeparam name="T">type of contained items</typeparam>
    public interface IDataCollection<T> : ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable
        {
            /// <summary>
            /// Declared here because ICollection&lt;T&gt; has no SyncRoot and the non-generic
            /// ICollection is not inherited.
            /// </summary>
            object SyncRoot { get; }
        /// <summary>
        /// List-style positional and bulk operations that ICollection&lt;T&gt; lacks.
        /// </summary>
        void Insert(int index, T item);
        void RemoveAt(int index);
        void AddRange(IEnumerable<T> collection);
        void RemoveRange(IEnumerable<T> collection);
        void Reset(IEnumerable<T> collection);

    }
}
