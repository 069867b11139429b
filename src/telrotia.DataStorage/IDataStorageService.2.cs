namespace telrotia.DataStorage
{
  #region Using

  using System.Collections.Generic;
  using System.ServiceModel;
  using System.ServiceModel.Description;

  #endregion

  /// <summary>
  /// The service contract for DataStorage providing methods to add, save, update, and delete Visible DataStorage.
  /// </summary>
  [ServiceContract]
  public interface IDataStorageService
  {
    #region Save

    /// <summary>
    /// Save the GenericEntity.
    /// </summary>
    /// <param name="genericEntity">The Item to save.</param>
    [OperationContract(Name = "SaveItem")]
    void Save(GenericEntity genericEntity);

    /// <summary>
    /// Save a list of GenericEntity.
    /// </summary>
    /// <param name="genericEntities">The list of GenericEntity.</param>
    [OperationContract(Name = "SaveList")]
    void Save(IList<GenericEntity> genericEntities);

    #endregion

    #region Find

    /// <summary>
    /// Gets the GenericEntity of Type T with a given ID for a given application deserialized from a file.
    /// </summary>
    /// <param name="id">The unique identifier for the GenericEntity.</param>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericEntity to be obtained from file.</param>
    /// <returns>The requested GenericEntity, or null if it can not be found.</returns>
    [OperationContract(Name = "FindItem")]
    GenericEntity Find(string id, string applicationKey, string fullClassName);

    /// <summary>
    /// Gets a list of all stored GenericObject of type fullClassName.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericObject to be obtained from file.</param>
    /// <returns>A list of all GenericObjects of type T that have been stored.</returns>
    [OperationContract(Name = "SelectList")]
    IList<GenericEntity> Select(string applicationKey, string fullClassName);

    #endregion

    #region Delete

    /// <summary>
    /// Delete the GenericEntity from the file.
    /// </summary>
    /// <param name="genericEntity">The GenericEntity to be deleted.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    [OperationContract(Name = "DeleteItem")]
    void Delete(GenericEntity genericEntity);

    /// <summary>
    /// Deletes the GenericEntities from the file.
    /// </summary>
    /// <param name="genericEntities">The GenericEntities to be deleted.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    [OperationContract(Name = "DeleteList")]
    void Delete(IList<GenericEntity> genericEntities);

    /// <summary>
    /// Deletes GenericEntities of fullClassName from a given application from the file.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericObject to be deleted from file.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    [OperationContract(Name = "DeleteAllOfType")]
    void Delete(string applicationKey, string fullClassName);

    /// <summary>
    /// Deletes GenericEntities of a given application from the file.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <remarks>Other applications will be unaffected.</remarks>
    [OperationContract(Name = "DeleteAllOfApplication")]
    void Delete(string applicationKey);

    #endregion

    #region Properties and settings

    /// <summary>
    /// Finds the full class names.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <returns>A list of all full class names saved for a given application.</returns>
    [OperationContract(Name = "FindFullClassNames")]
    IList<string> FindFullClassNames(string applicationKey);

    /// <summary>
    /// Finds the application keys that has data stored.
    /// </summary>
    /// <returns>A list of all application keys saved.</returns>
    /// <param name="administratorCredentials">The administrator credentials.</param>
    [OperationContract(Name = "FindApplicationKeys")]
    IList<string> FindApplicationKeys(ClientCredentials administratorCredentials);

    #endregion
  }
}
