using System;
using System.Collections.Generic;
using System.ServiceModel.Description;

namespace telrotia.DataStorage {
  /// <summary>
  /// Implementation of IDataStorageService for WCF based calls.
  /// </summary>
  public abstract class DataStorageService : IDataStorageService {
    /// <summary>
    /// Constructor initializing all required properties.
    /// </summary>
    /// <param name="genericEntityDataStorage"> Connection provider to data source </param>
    protected DataStorageService(IGenericEntityDataStorage genericEntityDataStorage) {
      if (genericEntityDataStorage == null) {
        throw new ArgumentNullException("genericEntityDataStorage");
      }
      GenericEntityDataStorage = genericEntityDataStorage;
    }

    /// <summary>
    /// Connection provider instance.
    /// </summary>
    private IGenericEntityDataStorage GenericEntityDataStorage { get; set; }

    /// <summary>
    /// Saves a GenericEntity via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="genericEntity"> GenericEntity to save </param>
    public void Save(GenericEntity genericEntity) {
      GenericEntityDataStorage.Save(genericEntity);
    }

    /// <summary>
    /// Saves a list of GenericEntities via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="genericEntities"> List of GenericEntities to save/update </param>
    public void Save(IList<GenericEntity> genericEntities) {
      GenericEntityDataStorage.Save(genericEntities);
    }

    /// <summary>
    /// Finds a GenericEntity via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="id"> EntityId of the GenericEntity to find </param>
    /// <param name="applicationKey"> ApplicationKey of the GenericEntity to find </param>
    /// <param name="fullClassName"> FullClassName of the GenericEntity to find </param>
    /// <returns> GenericEntity found or null </returns>
    public GenericEntity Find(string id, string applicationKey, string fullClassName) {
      return GenericEntityDataStorage.Find(id, applicationKey, fullClassName);
    }

    /// <summary>
    /// Selects all GenericEntities via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of the GenericEntities to select </param>
    /// <param name="fullClassName"> FullClassName of the GenericEntities to select </param>
    public IList<GenericEntity> Select(string applicationKey, string fullClassName) {
      return GenericEntityDataStorage.Select(applicationKey, fullClassName);
    }

    /// <summary>
    /// Deletes a GenericEntity via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="genericEntity"> GenericEntity to delete </param>
    public void Delete(GenericEntity genericEntity) {
      GenericEntityDataStorage.Delete(genericEntity);
    }

    /// <summary>
    /// Deletes a list of GenericEntities via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="genericEntities"> List of GenericEntities to delete </param>
    public void Delete(IList<GenericEntity> genericEntities) {
      GenericEntityDataStorage.Delete(genericEntities);
    }

    /// <summary>
    /// Deletes all GenericEntities with a specific ApplicationKey and FullClassName
    /// via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of the GenericEntities to delete </param>
    /// <param name="fullClassName"> FullClassName of the GenericEntities to delete </param>
    public void Delete(string applicationKey, string fullClassName) {
      GenericEntityDataStorage.Delete(applicationKey, fullClassName);
    }

    /// <summary>
    /// Deletes all GenericEntities with a specific ApplicationKey
    /// via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of the GenericEntities to delete </param>
    public void Delete(string applicationKey) {
      GenericEntityDataStorage.Delete(applicationKey);
    }

    /// <summary>
    /// Finds all distinct FullClassNames via the GenericEntityDataStorage provider.
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of the GenericEntities to find FullClassNames of </param>
    public IList<string> FindFullClassNames(string applicationKey) {
      return GenericEntityDataStorage.FindFullClassNames(applicationKey);
    }

    /// <summary>
    /// Finds all distinct ApplicationKeys via the GenericEntityDataStorage provider.
    /// Administrator credentials are required. Unauthorized users (i.e. provide wrong credentials)
    /// will get an empty key list returned. 
    /// </summary>
    /// <param name="administratorCredentials"> Administrator credentials used for authorization </param>
    public IList<string> FindApplicationKeys(ClientCredentials administratorCredentials) {
      if(administratorCredentials == null || administratorCredentials.UserName == null) {
        return new List<string>();
      }
      var currentAdministratorUserName = ServiceAdministratorCredentials != null && ServiceAdministratorCredentials.UserName != null ? ServiceAdministratorCredentials.UserName.UserName : null;
      var currentAdministratorPassWord = ServiceAdministratorCredentials != null && ServiceAdministratorCredentials.UserName != null ? ServiceAdministratorCredentials.UserName.Password : null;
      if(currentAdministratorUserName != null && administratorCredentials.UserName.UserName == currentAdministratorUserName && administratorCredentials.UserName.Password == currentAdministratorPassWord) {
        return GenericEntityDataStorage.FindApplicationKeys(); 
      }
      return new List<string>();
    }

    /// <summary>
    /// Property needs to by overwritten by the implementing class in order for it to work.  
    /// </summary>
    protected abstract ClientCredentials ServiceAdministratorCredentials { get; }
  }
}
