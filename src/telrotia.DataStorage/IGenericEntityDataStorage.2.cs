namespace telrotia.DataStorage
{
  #region Using

  using System.Collections.Generic;

  #endregion

  /// <summary>
  /// The interface for types of DataStorage.
  /// </summary>
  public interface IGenericEntityDataStorage
  {
    /// <summary>
    /// Save the GenericEntity.
    /// </summary>
    /// <param name="genericEntity">The Item to save.</param>
    void Save(GenericEntity genericEntity);

    /// <summary>
    /// Save a list of GenericEntity.
    /// </summary>
    /// <param name="genericEntities">The list of GenericEntity.</param>
    void Save(IList<GenericEntity> genericEntities);

    /// <summary>
    /// Gets the GenericEntity of Type T with a given ID for a given application deserialized from a file.
    /// </summary>
    /// <param name="id">The unique identifier for the GenericEntity.</param>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericEntity to be obtained from file.</param>
    /// <returns>The requested GenericEntity, or null if it can not be found.</returns>
    GenericEntity Find(string id, string applicationKey, string fullClassName);

    /// <summary>
    /// Gets a list of all stored GenericObject of type fullClassName.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericObject to be obtained from file.</param>
    /// <returns>A list of all GenericObjects of type T that have been stored.</returns>
    IList<GenericEntity> Select(string applicationKey, string fullClassName);

    /// <summary>
    /// Delete the GenericEntity from the file.
    /// </summary>
    /// <param name="genericEntity">The GenericEntity to be deleted.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    void Delete(GenericEntity genericEntity);

    /// <summary>
    /// Deletes the GenericEntities from the file.
    /// </summary>
    /// <param name="genericEntities">The GenericEntities to be deleted.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    void Delete(IList<GenericEntity> genericEntities);

    /// <summary>
    /// Deletes GenericEntities of fullClassName from a given application from the file.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericObject to be deleted from file.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    void Delete(string applicationKey, string fullClassName);

    /// <summary>
    /// Deletes GenericEntities of a given application from the file.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <remarks>Other applications will be unaffected.</remarks>
    void Delete(string applicationKey);

    /// <summary>
    /// Finds the full class names.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <returns>A list of all full class names saved for a given application.</returns>
    IList<string> FindFullClassNames(string applicationKey);

    /// <summary>
    /// Finds the application keys.
    /// </summary>
    /// <returns>A list of all application keys saved.</returns>
    IList<string> FindApplicationKeys();
  }
}
