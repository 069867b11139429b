/*
 * Exposes one replaceable process-wide IDataStorage, which starts as an in-memory store named with
 * a fresh GUID.
 */
using telrotia.DataStorage;

namespace Valrolor.Common
{
    public static class ApplicationDataStorage
    {
        static ApplicationDataStorage()
        {
            Current = new MemoryDataStorage(Guid.NewGuid().ToString());
        }

        public static IDataStorage Current { get; set; }
    }
}
