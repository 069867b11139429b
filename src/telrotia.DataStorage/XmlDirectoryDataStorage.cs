/*
 * Pairs an application key with a GenericEntityXmlDirectoryDataStorage for the given path, through
 * DataStorageBase.
 */
namespace telrotia.DataStorage
{
    public sealed class XmlDirectoryDataStorage : DataStorageBase
    {
        public XmlDirectoryDataStorage(string applicationKey, string pathName)
            : base(applicationKey, new GenericEntityXmlDirectoryDataStorage(pathName))
        {
        }
    }
}
