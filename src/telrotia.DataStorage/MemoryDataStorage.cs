/*
 * Pairs an application key with its own new GenericEntityMemoryDataStorage backend through
 * DataStorageBase.
 */
namespace telrotia.DataStorage
{
    public sealed class MemoryDataStorage : DataStorageBase
    {
        public MemoryDataStorage(string applicationKey) : base(applicationKey, new GenericEntityMemoryDataStorage())
        {
        }
    }
}
