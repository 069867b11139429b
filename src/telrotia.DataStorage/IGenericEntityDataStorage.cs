/*
 * Untyped backend contract in which each entry is a GenericEntity keyed by id, application key and
 * full class name. GenericEntityXmlFileDataStorage implements it, and its list-returning methods
 * never return null.
 */
using System.Collections.Generic;

namespace telrotia.DataStorage
{
    public interface IGenericEntityDataStorage
    {
        void Save(GenericEntity genericEntity);
        void Save(IList<GenericEntity> genericEntities);
        GenericEntity Find(string id, string applicationKey, string fullClassName);
        IList<GenericEntity> Select(string applicationKey, string fullClassName);
        void Delete(GenericEntity genericEntity);
        void Delete(IList<GenericEntity> genericEntities);
        void Delete(string applicationKey, string fullClassName);
        void Delete(string applicationKey);
        IList<string> FindFullClassNames(string applicationKey);
        IList<string> FindApplicationKeys();
    }
}
