using System.Collections;
using System.Collections.ObjectModel;

namespace Valrolor.Common
{
    /// <summary>
    /// Interface for collections.
    /// </summary>
    /// <typeparam name="T">Type of collection.</typeparam>
    public interface IDataCollection<T> : ICollection<T>, IEnumerable
    {
        /// <summary>
        /// Gets an object that can be used to synchronize access to the List.
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Nothing-implementation of the Collection.Insert method, because the target class should not use it.
        /// Should be declared only in the derived class for Collection<T>, where the compiler can optimize it,
        /// because the method is not virtual.
        /// </summary>
        void Insert(int index, T item);

        /// <summary>
        /// Nothing-implementation of the Collection.RemoveAt method, because the target class should not use it.
        /// Should be declared only in the derived class for Collection <T>, where the compiler can optimize it,
        /// because the method is not virtual.
        /// </summary>
        void RemoveAt(int index);

        /// <summary>
        /// Adds objects to collection.
        /// </summary>
        /// <param name="collection"></param>
        void AddRange(IEnumerable<T> collection);

        /// <summary>
        /// Removes objects from collection.
        /// </summary>
        /// <param name="collection"></param>
        void RemoveRange(IEnumerable<T> collection);

        /// <summary>
        /// Resets collection.
        /// </summary>
        /// <param name="collection"></param>
        void Reset(IEnumerable<T> collection);
    }
}
