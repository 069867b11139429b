/*
 * Creates collections through the replaceable ICollectionFactory held in Current. The static
 * helpers use a new default factory when Current is null. When the factory returns null, they fall
 * back to a DataCollection or to a read-only view over a new Collection.
 */
using System.Collections.ObjectModel;

namespace Valrolor.Common
{
    public class CollectionFactory : ICollectionFactory
    {
        public static ICollectionFactory Current { get; set; } = new CollectionFactory();

        private CollectionFactory()
        {

        }

        public static IDataCollection<T> Create<T>()
        {
            return (Current ?? new CollectionFactory()).Create<T>() ?? new DataCollection<T>();
        }

        public static ReadOnlyCollection<T> Create<T>(out Collection<T> collection)
        {
            var returnValue = (Current ?? new CollectionFactory()).Create(out collection);
            if (returnValue == null)
            {
                // The out collection is the writable list behind the returned read-only view, so
                // changes made through it show in the view.
                returnValue = new ReadOnlyCollection<T>(collection = new Collection<T>());
            }

            return returnValue;
        }

        IDataCollection<T> ICollectionFactory.Create<T>()
        {
            return new DataCollection<T>();
        }

        ReadOnlyCollection<T> ICollectionFactory.Create<T>(out Collection<T> collection)
        {
            return new ReadOnlyCollection<T>(collection = new Collection<T>());
        }
    }
}
