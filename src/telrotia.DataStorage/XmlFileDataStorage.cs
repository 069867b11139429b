/*
 * Pairs an application key with a GenericEntityXmlFileDataStorage for one file, passing on the
 * encryption flag and message callback. Load failures surface here as ArgumentException.
 */
using System;

namespace telrotia.DataStorage
{
    public sealed class XmlFileDataStorage : DataStorageBase
    {
        public XmlFileDataStorage(string applicationKey, string fileName, bool enableEncryption, Action<string, string, string> showMessageBoxAction = null)
            : base(applicationKey, new GenericEntityXmlFileDataStorage(fileName, enableEncryption, showMessageBoxAction))
        {
        }
    }
}
