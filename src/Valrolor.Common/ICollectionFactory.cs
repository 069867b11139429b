using System.Collections.ObjectModel;

namespace Valrolor.Common
{
    /// <summary>
    /// Interface for collection factory which is used to create a collection and provides thread-safe read-only access.
    /// </summary>
    public interface ICollectionFactory
    {
        /// <summary>
        /// Creates new collection.
        /// </summary>
        /// <typeparam name="T">The type of the elements of the collection.</typeparam>
        IDataCollection<T> Create<T>();

        /// <summary>
        /// List is a writable collection and cannot provide thread-safe access.
        /// Furthermore, we wouldn't want any changes to the List through the IReadOnlyList interface anyway.
        /// So this method returns a ReadOnlyCollection which is the read-only collection and can therefore provide thread-safe read-only access.
        /// We must not return the ReadOnlyCollection from the Create function because the Collection object is read/write.
        /// This method returns the read/write Collection through the out parameter.
        /// </summary>
        /// <typeparam name="T">The type of the elements of the collection.</typeparam>
        ReadOnlyCollection<T> Create<T>(out Collection<T> collection);
    }
}
