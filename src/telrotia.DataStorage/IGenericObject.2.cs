namespace telrotia.DataStorage
{
  #region Using

  #endregion

  /// <summary>
  /// Interface for data that can be generically stored in a DataStorage.
  /// </summary>
  public interface IGenericObject
  {
    #region IGenericObject Members

    /// <summary>
    /// Gets the generic object identifier.
    /// </summary>
    string GenericObjectId { get; }
    #endregion
  }
}
