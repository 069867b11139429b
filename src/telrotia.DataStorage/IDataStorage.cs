/*
 * Typed storage contract scoped to one ApplicationKey: it saves, finds by id, lists and deletes
 * objects implementing IGenericObject, one at a time, as lists, per type or all at once.
 */
using System.Collections.Generic;

namespace telrotia.DataStorage
{
    public interface IDataStorage
    {
        string ApplicationKey { get; }
        void Save<T>(T genericObject) where T : IGenericObject;
        void Save<T>(IList<T> genericObjects) where T : IGenericObject;
        T Find<T>(string id) where T : IGenericObject;
        IList<T> Select<T>() where T : IGenericObject;
        void Delete<T>(T genericObject) where T : IGenericObject;
        void Delete<T>(IList<T> genericObjects) where T : IGenericObject;
        void Delete<T>() where T : IGenericObject;
        void DeleteAll();
    }
}
