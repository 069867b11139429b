namespace telrotia.DataStorage
{
  #region Using

  using System;
  using System.Collections.Generic;

  #endregion

  /// <summary>
  /// This interface signals that the object can be saved into a DataStorage generically without knowing the actual type.
  /// </summary>
  public interface IDataStorage
  {
    #region IDataStorage Members

    /// <summary>
    /// Gets the application key.
    /// </summary>
    string ApplicationKey { get; }

    #region Save

    /// <summary>
    /// Save the GenericObject to the DataStorage.
    /// </summary>
    /// <typeparam name="T">Any type that implements IGenericObject.</typeparam>
    /// <param name="genericObject">The GenericObject to save.</param>
    void Save<T>(T genericObject) where T : IGenericObject;

    /// <summary>
    /// Saves the GenericObjects in a list to the DataStorage.
    /// </summary>
    /// <typeparam name="T">Any type implementing the GenericObject interface.</typeparam>
    /// <param name="genericObjects">The GenericObjects to save.</param>
    void Save<T>(IList<T> genericObjects) where T : IGenericObject;

    #endregion

    #region Find

    /// <summary>
    /// Gets the GenericObject with a given ID from the DataStorage.
    /// </summary>
    /// <typeparam name="T">Any type that implements IGenericObject.</typeparam>
    /// <param name="id">The unique identifier for the GenericObject.</param>
    /// <returns>The requested GenericObject, or null if it can not be found.</returns>
    T Find<T>(string id) where T : IGenericObject;

    /// <summary>
    /// Gets a list of all stored GenericObject of Type T.
    /// </summary>
    /// <typeparam name="T">Any type that implements IGenericObject.</typeparam>
    /// <returns>A list of all GenericObjects of Type T that have been stored.</returns>
    IList<T> Select<T>() where T : IGenericObject;
    #endregion

    #region Delete

    /// <summary>
    /// Delete the GenericObject from the DataStorage.
    /// </summary>
    /// <typeparam name="T">Any type that implements IGenericObject.</typeparam>
    /// <param name="genericObject">The GenericObject to be deleted.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    void Delete<T>(T genericObject) where T : IGenericObject;

    /// <summary>
    /// Deletes the GenericObjects in a list from the DataStorage.
    /// </summary>
    /// <typeparam name="T">Any type that implements the IGenericObject interface.</typeparam>
    /// <param name="genericObjects">The list of GenericObjects to be deleted.</param>
    /// <remarks>Nothing is deleted if the object is not found.</remarks>
    void Delete<T>(IList<T> genericObjects) where T : IGenericObject;

    /// <summary>
    /// Deletes the GenericObjects anywhere in the file with the given fullClassName from the DataStorage.
    /// </summary>
    /// <typeparam name="T">Any type that implements the IGenericObject interface.</typeparam>
    void Delete<T>() where T : IGenericObject;

    /// <summary>
    /// Deletes Visible DataStorage from DataStorage.
    /// </summary>
    void DeleteAll();

    #endregion

    #endregion
  }
}
