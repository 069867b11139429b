/*
 * WCF service contract offering the same operations as IGenericEntityDataStorage to remote
 * callers. Each overload gets its own Name because a service contract cannot expose two operations
 * under one name, so clients call SaveItem, SaveList, DeleteItem and so on. Unlike the local
 * interface, FindApplicationKeys takes administrator ClientCredentials, the only operation here
 * that asks for them.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace telrotia.DataStorage
{
    [ServiceContract]
    public interface IDataStorageService
    {
        [OperationContract(Name = "SaveItem")]
        void Save(GenericEntity genericEntity);
        [OperationContract(Name = "SaveList")]
        void Save(IList<GenericEntity> genericEntities);
        [OperationContract(Name = "FindItem")]
        GenericEntity Find(string id, string applicationKey, string fullClassName);
        [OperationContract(Name = "SelectList")]
        IList<GenericEntity> Select(string applicationKey, string fullClassName);
        [OperationContract(Name = "DeleteItem")]
        void Delete(GenericEntity genericEntity);
        [OperationContract(Name = "DeleteList")]
        void Delete(IList<GenericEntity> genericEntities);
        [OperationContract(Name = "DeleteAllOfType")]
        void Delete(string applicationKey, string fullClassName);
        [OperationContract(Name = "DeleteAllOfApplication")]
        void Delete(string applicationKey);
        [OperationContract(Name = "FindFullClassNames")]
        IList<string> FindFullClassNames(string applicationKey);
        [OperationContract(Name = "FindApplicationKeys")]
        IList<string> FindApplicationKeys(ClientCredentials administratorCredentials);
    }
}
