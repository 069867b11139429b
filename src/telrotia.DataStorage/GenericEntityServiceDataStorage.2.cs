using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace telrotia.DataStorage {
  /// <summary>
  /// Implementation of IGenericEntityDataStorage which performs service calls based
  /// on WCF/IDataStorageService.
  /// </summary>
  public class GenericEntityServiceDataStorage : IGenericEntityDataStorage {
    /// <summary>
    /// User name of administrator.
    /// </summary>
    private string _administratorUserName;

    /// <summary>
    /// Password of administrator.
    /// </summary>
    private string _administratorPassword;

    /// <summary>
    /// Constructor called from client/other server components.
    /// </summary>
    /// <param name="applicationKey"> Application key </param>
    /// <param name="endpointConfigurationName"> Identifier of the endpoint used to access the service </param>
    /// <param name="serviceUserName"> User name for the service </param>
    /// <param name="servicePassword"> Password for the service </param>
    public GenericEntityServiceDataStorage(
      string applicationKey,
      string endpointConfigurationName,
      string serviceUserName,
      string servicePassword)
      : this(applicationKey, endpointConfigurationName, serviceUserName, servicePassword, null, null) {
    }

    /// <summary>
    /// Constructor called from admin tools such as application specific 
    /// management tools, IIS managers or control panels.
    /// </summary>
    /// <param name="applicationKey"> Application key </param>
    /// <param name="endpointConfigurationName"> Identifier of the endpoint used to access the service </param>
    /// <param name="serviceUserName"> User name for the service </param>
    /// <param name="servicePassword"> Password for the service </param>
    /// <param name="administratorUserName"> User name for the administrator</param>
    /// <param name="administratorPassword"> Password for the administrator</param>
    public GenericEntityServiceDataStorage(
      string applicationKey,
      string endpointConfigurationName,
      string serviceUserName,
      string servicePassword,
      string administratorUserName,
      string administratorPassword) {
      _administratorUserName = administratorUserName;
      _administratorPassword = administratorPassword;
      try {
        var factory = new ChannelFactory<IDataStorageService>(endpointConfigurationName);
        factory.Credentials.UserName.UserName = serviceUserName;
        factory.Credentials.UserName.Password = servicePassword;
        DataStorageService = factory.CreateChannel();
      }
      catch (Exception ex) {
        throw new ArgumentException(ex.Message, "endpointConfigurationName");
      }
    }

    /// <summary>
    /// Connection proxy to the service.
    /// </summary>
    private IDataStorageService DataStorageService { get; set; }

    /// <summary>
    /// Save a GenericEntity.
    /// </summary>
    /// <param name="genericEntity"> GenericEntity to save </param>
    public void Save(GenericEntity genericEntity) {
      DataStorageService.Save(genericEntity);
    }

    /// <summary>
    /// Save a list of GenericEntities.
    /// </summary>
    /// <param name="genericEntities"> List of GenericEntities to save/update</param>
    public void Save(IList<GenericEntity> genericEntities) {
      DataStorageService.Save(genericEntities);
    }

    /// <summary>
    /// Find a GenericEntity.
    /// </summary>
    /// <param name="id"> EntityId of the GenericEntity to find </param>
    /// <param name="applicationKey"> ApplicationKey of the GenericEntity to find </param>
    /// <param name="fullClassName"> FullClassName of the GenericEntity to find </param>
    public GenericEntity Find(string id, string applicationKey, string fullClassName) {
      return DataStorageService.Find(id, applicationKey, fullClassName);
    }

    /// <summary>
    /// Select all GenericEntities.
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of the GenericEntities to select</param>
    /// <param name="fullClassName"> FullClassName of the GenericEntities to select</param>
    public IList<GenericEntity> Select(string applicationKey, string fullClassName) {
      return DataStorageService.Select(applicationKey, fullClassName);
    }

    /// <summary>
    /// Delete a GenericEntity.
    /// </summary>
    /// <param name="genericEntity"> GenericEntity to delete </param>
    public void Delete(GenericEntity genericEntity) {
      DataStorageService.Delete(genericEntity);
    }

    /// <summary>
    /// Delete a list of GenericEntities.
    /// </summary>
    /// <param name="genericEntities"> List of GenericEntities to delete </param>
    public void Delete(IList<GenericEntity> genericEntities) {
      DataStorageService.Delete(genericEntities);
    }

    /// <summary>
    /// Delete all GenericEntities with a specific ApplicationKey and FullClassName.
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of GenericEntity to delete </param>
    /// <param name="fullClassName"> FullClassName of GenericEntity to delete </param>
    public void Delete(string applicationKey, string fullClassName) {
      DataStorageService.Delete(applicationKey, fullClassName);
    }

    /// <summary>
    /// Delete all GenericEntities with a specific ApplicationKey
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of GenericEntity to delete </param>
    public void Delete(string applicationKey) {
      DataStorageService.Delete(applicationKey);
    }

    /// <summary>
    /// Find all distinct FullClassNames.
    /// </summary>
    /// <param name="applicationKey"> ApplicationKey of GenericEntity </param>
    public IList<string> FindFullClassNames(string applicationKey) {
      return DataStorageService.FindFullClassNames(applicationKey);
    }

    /// <summary>
    /// Find all distinct ApplicationKeys.
    /// </summary>
    public IList<string> FindApplicationKeys() {
      var administratorCredentials = new ClientCredentials();
      administratorCredentials.UserName.UserName = _administratorUserName;
      administratorCredentials.UserName.Password = _administratorPassword;
      return DataStorageService.FindApplicationKeys(administratorCredentials);
    }
  }
}
