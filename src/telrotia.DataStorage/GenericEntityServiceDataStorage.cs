/*
 * Implements the entity storage interface by forwarding each call to a remote service channel that
 * the constructor builds once. The service user name and password are set on the channel factory,
 * so they go with the ordinary save, find, select and delete calls. The optional administrator
 * credentials are kept in fields and are passed explicitly only when application keys are listed.
 * The shorter constructor leaves the administrator credentials null.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace telrotia.DataStorage
{
  public class GenericEntityServiceDataStorage : IGenericEntityDataStorage
  {
    /// <summary>
    /// Read only by FindApplicationKeys. It is null when the five-argument constructor was used.
    /// </summary>
    private string _administratorUserName;

    private string _administratorPassword;

    /// <summary>
    /// Proxy created in the constructor and used by every operation. It is never replaced after
    /// construction.
    /// </summary>
    private IDataStorageService DataStorageService { get; set; }

    /// <summary>
    /// Chains to the full constructor with null administrator credentials, so FindApplicationKeys
    /// then sends a credentials object whose user name and password are null.
    /// </summary>
    public GenericEntityServiceDataStorage(string applicationKey,
                                           Binding binding,
                                           EndpointAddress endpointAddress,
                                           string serviceUserName,
                                           string servicePassword
                                           )
      : this(applicationKey,
             binding,
             endpointAddress,
             serviceUserName,
             servicePassword,
             null,
             null
             )
    {
    }

    public GenericEntityServiceDataStorage(string applicationKey,
                                           Binding binding,
                                           EndpointAddress endpointAddress,
                                           string serviceUserName,
                                           string servicePassword,
                                           string administratorUserName,
                                           string administratorPassword
                                           )
    {
      this._administratorUserName = administratorUserName;
      this._administratorPassword = administratorPassword;

      // Any failure while building the factory or the channel is rethrown as ArgumentException.
      // Only the original message is kept.
      try
      {
        ChannelFactory<IDataStorageService> channelFactory = new ChannelFactory<IDataStorageService>(binding, endpointAddress);
        // These are set before CreateChannel, which opens the factory; the channel then sends
        // these credentials with each call.
        channelFactory.Credentials.UserName.UserName = serviceUserName;
        channelFactory.Credentials.UserName.Password = servicePassword;
        DataStorageService = channelFactory.CreateChannel();
      }
      catch (Exception e)
      {
        throw new ArgumentException(e.Message, "endpointConfigurationName");
      }
    }

    public void Save(GenericEntity genericEntity)
    {
      DataStorageService.Save(genericEntity);
    }

    public void Save(IList<GenericEntity> genericEntities)
    {
      DataStorageService.Save(genericEntities);
    }

    public GenericEntity Find(string id, string applicationKey, string fullClassName)
    {
      return DataStorageService.Find(id, applicationKey, fullClassName);
    }

    public IList<GenericEntity> Select(string applicationKey, string fullClassName)
    {
      return DataStorageService.Select(applicationKey, fullClassName);
    }

    public void Delete(GenericEntity genericEntity)
    {
      DataStorageService.Delete(genericEntity);
    }

    public void Delete(IList<GenericEntity> genericEntities)
    {
      DataStorageService.Delete(genericEntities);
    }

    public void Delete(string applicationKey, string fullClassName)
    {
      DataStorageService.Delete(applicationKey, fullClassName);
    }

    public void Delete(string applicationKey)
    {
      DataStorageService.Delete(applicationKey);
    }

    public IList<string> FindFullClassNames(string applicationKey)
    {
      return DataStorageService.FindFullClassNames(applicationKey);
    }

    public IList<string> FindApplicationKeys()
    {
      // A new credentials object is built on each call from the stored administrator fields. It
      // goes to the service as a call argument, separate from the service credentials already on
      // the channel.
      System.ServiceModel.Description.ClientCredentials clientCredentials = new System.ServiceModel.Description.ClientCredentials();
      clientCredentials.UserName.UserName = _administratorUserName;
      clientCredentials.UserName.Password = _administratorPassword;

      return DataStorageService.FindApplicationKeys(clientCredentials);
    }
  }
}
