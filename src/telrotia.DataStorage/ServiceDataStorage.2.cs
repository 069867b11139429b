namespace telrotia.DataStorage
{
  #region Using

  #endregion

  /// <summary>
  /// ServiceDataStorage
  /// </summary>
  public sealed class ServiceDataStorage : DataStorageBase
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceDataStorage"/> class.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
    /// <param name="serviceUserName">Name of the service user.</param>
    /// <param name="servicePassword">The service password.</param>
    public ServiceDataStorage(string applicationKey, string endpointConfigurationName, string serviceUserName, string servicePassword)
      : this(applicationKey, endpointConfigurationName, serviceUserName, servicePassword, null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceDataStorage"/> class.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
    /// <param name="serviceUserName">Name of the service user.</param>
    /// <param name="servicePassword">The service password.</param>
    /// <param name="administratorUserName">Name of the administrator user.</param>
    /// <param name="administratorPassword">The administrator password.</param>
    public ServiceDataStorage(string applicationKey, string endpointConfigurationName, string serviceUserName, string servicePassword, string administratorUserName, string administratorPassword)
      : base(applicationKey, new GenericEntityServiceDataStorage(applicationKey, endpointConfigurationName, serviceUserName, servicePassword, administratorUserName, administratorPassword))
    {
    }

    #endregion
  }
}
