using System;
using System.Collections.Generic;
using System.Linq;

namespace telrotia.DataStorage {
  /// <summary>
  /// Basic class for data storage of any generic object.
  /// Depends on specific implementation of the IGenericEntityDataStorage in
  /// order to connect to the data source.
  /// </summary>
  public abstract class DataStorageBase : IDataStorage {
    /// <summary>
    /// Constructor initializing the storage with the application key and an
    /// instance of the generic entity storage connection provider. 
    /// </summary>
    /// <param name="applicationKey"> Key for the client application </param>
    /// <param name="genericEntityDataStorage"> Instance of connection provider implementing IGenericEntityDataStorage </param>
    public DataStorageBase(string applicationKey, IGenericEntityDataStorage genericEntityDataStorage) {
      if (string.IsNullOrEmpty(applicationKey)) {
        throw new ArgumentException("Invalid application key", "applicationKey");
      }
      if (genericEntityDataStorage == null) {
        throw new ArgumentNullException("genericEntityDataStorage");
      }
      ApplicationKey = applicationKey;
      GenericEntityDataStorage = genericEntityDataStorage;
    }

    /// <summary>
    /// Unique key that identifies the data set.
    /// </summary>
    public string ApplicationKey { get; private set; }

    /// <summary>
    /// Connection provider instance for the data source. 
    /// </summary>
    private IGenericEntityDataStorage GenericEntityDataStorage { get; set; }

    /// <summary>
    /// Save as single generic object.
    /// </summary>
    /// <typeparam name="T"> Type of object to save </typeparam>
    /// <param name="genericObject"> Object to save </param>
    public void Save<T>(T genericObject) where T : IGenericObject {
      if (genericObject == null) {
        return;
      }
      var entity = new GenericEntity(genericObject, ApplicationKey);
      if (entity.XmlSerialization != null) {
        GenericEntityDataStorage.Save(entity);
      }
    }

    /// <summary>
    /// Save as a list of generic objects.
    /// </summary>
    /// <typeparam name="T"> Type of objects to save </typeparam>
    /// <param name="genericObjects"> List of objects to save </param>
    public void Save<T>(IList<T> genericObjects) where T : IGenericObject {
      if (genericObjects == null || genericObjects.Count == 0) {
        return;
      }
      IList<GenericEntity> entities = new List<GenericEntity>();
      foreach (var genericObject in genericObjects) {
        if (genericObject != null) {
          var entity = new GenericEntity(genericObject, ApplicationKey);
          if (entity.XmlSerialization != null) {
            entities.Add(entity);
          }
        }
      }
      GenericEntityDataStorage.Save(entities);
    }

    /// <summary>
    /// Find single generic object of specific class with specific ID.
    /// </summary>
    /// <typeparam name="T"> Type of object to return </typeparam>
    /// <param name="id"> Unique object identifier </param>
    public T Find<T>(string id) where T : IGenericObject {
      if (string.IsNullOrEmpty(id)) {
        return default(T);
      }
      var entity = GenericEntityDataStorage.Find(id, ApplicationKey, GetFullName(typeof(T)));
      return entity != null ? (T)entity.CreateGenericObject(typeof(T)) : default(T);
    }

    /// <summary>
    /// Find collection of generic objects of specific class.
    /// </summary>
    /// <typeparam name="T"> Type of objects to return </typeparam>
    public IList<T> Select<T>() where T : IGenericObject {
      var result = new List<T>();
      var entities = GenericEntityDataStorage.Select(ApplicationKey, GetFullName(typeof(T)));
      if (entities != null) {
        foreach (var entity in entities) {
          if (entity != null) {
            var genericObject = (T)entity.CreateGenericObject(typeof(T));
            if (genericObject != null) {
              result.Add(genericObject);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Delete specific generic object.
    /// </summary>
    /// <typeparam name="T"> Type of object to delete </typeparam>
    /// <param name="genericObject"> Object to delete </param>
    public void Delete<T>(T genericObject) where T : IGenericObject {
      if (genericObject == null) {
        return;
      }
      GenericEntityDataStorage.Delete(new GenericEntity(genericObject, ApplicationKey));
    }

    /// <summary>
    /// Delete specific collection of generic objects.
    /// </summary>
    /// <typeparam name="T"> Type of objects to delete </typeparam>
    /// <param name="genericObjects"> Objects to delete </param>
    public void Delete<T>(IList<T> genericObjects) where T : IGenericObject {
      if (genericObjects == null || genericObjects.Count == 0) {
        return;
      }
      IList<GenericEntity> entities = new List<GenericEntity>();
      foreach (var genericObject in genericObjects) {
        if (genericObject != null) {
          entities.Add(new GenericEntity(genericObject, ApplicationKey));
        }
      }
      GenericEntityDataStorage.Delete(entities);
    }

    /// <summary>
    /// Delete collection of generic objects of specific class.
    /// </summary>
    /// <typeparam name="T"> Type of objects to delete </typeparam>
    public void Delete<T>() where T : IGenericObject {
      GenericEntityDataStorage.Delete(ApplicationKey, GetFullName(typeof(T)));
    }

    /// <summary>
    /// Delete all generic objects. 
    /// </summary>
    public void DeleteAll() {
      GenericEntityDataStorage.Delete(ApplicationKey);
    }

    /// <summary>
    /// Reads the custom attribute from a generic object class to determine the full name of that class. 
    /// </summary>
    /// <param name="type"> Generic object class </param>
    /// <returns> Full name </returns>
    internal static string GetFullName(Type type) {
      if (!type.GetCustomAttributes(typeof(FullNameProvidingGenericObjectAttribute), false).OfType<FullNameProvidingGenericObjectAttribute>().Any()) {
        return type.FullName;
      }
      return type.GetCustomAttributes(typeof(FullNameProvidingGenericObjectAttribute), false).OfType<FullNameProvidingGenericObjectAttribute>().First().FullName;
    }
  }
}
