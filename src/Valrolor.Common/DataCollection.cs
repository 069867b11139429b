/*
 * A List exposed through IDataCollection that adds removal of several items, full replacement of
 * contents and a public SyncRoot.
 */
using System.Collections;

namespace Valrolor.Common
{
    public class DataCollection<T> : List<T>, IDataCollection<T>
    {
        public new object SyncRoot
        {
            get
            {
                return ((ICollection)this).SyncRoot;
            }
        }

        public void RemoveRange(IEnumerable<T>? collection)
        {
            if (collection is not null)
            {
                // The input is copied first, so passing this same list works. Each element removes
                // only its first equal match.
                collection.ToList().ForEach(x => base.Remove(x));
            }
        }

        public void Reset(IEnumerable<T>? collection)
        {
            // The list is emptied first, so a null collection just leaves it empty.
            Clear();

            if(collection is not null)
            {
                base.AddRange(collection);
            }
        }

        void IDataCollection<T>.AddRange(IEnumerable<T> collection)
        {
            base.AddRange(collection);
        }
    }
}
