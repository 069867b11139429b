using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    /// <summary>
    /// Makes the collections of the device and field bus layers observable (INotifyCollectionChanged)
    /// and safe to bind although background threads change them: each collection is registered for
    /// WPF collection synchronization under its SyncRoot, the lock its writers and readers take.
    /// </summary>
    public class BindableObservableCollectionFactory : ICollectionFactory
    {
        private readonly Dispatcher _dispatcher;

        public BindableObservableCollectionFactory(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IDataCollection<T> Create<T>()
        {
            var collection = new BindableObservableCollection<T>();
            EnableSynchronization(collection);
            return collection;
        }

        public ReadOnlyCollection<T> Create<T>(out Collection<T> collection)
        {
            var observableCollection = new BindableObservableCollection<T>();
            EnableSynchronization(observableCollection);
            collection = observableCollection;
            return new ReadOnlyObservableCollection<T>(observableCollection);
        }

        /// <summary>
        /// The registration belongs to the dispatcher's thread. From another thread it is queued
        /// (not waited for), so a creator holding a lock the UI thread waits on cannot deadlock.
        /// </summary>
        private void EnableSynchronization(ICollection collection)
        {
            if (_dispatcher.CheckAccess())
            {
                BindingOperations.EnableCollectionSynchronization(collection, collection.SyncRoot);
            }
            else
            {
                _dispatcher.BeginInvoke(new Action(() => BindingOperations.EnableCollectionSynchronization(collection, collection.SyncRoot)));
            }
        }

        private class BindableObservableCollection<T> : ObservableCollection<T>, IDataCollection<T>
        {
            public object SyncRoot => ((ICollection)Items).SyncRoot;

            public void AddRange(IEnumerable<T> collection) => collection?.ToList().ForEach(Add);

            public void RemoveRange(IEnumerable<T> collection) => collection?.ToList().ForEach(x => Remove(x));

            public void Reset(IEnumerable<T> collection)
            {
                Clear();
                AddRange(collection);
            }
        }
    }
}
