namespace telrotia.DataStorage
{
  #region Using

  #endregion

  /// <summary>
  /// SqlServerDataStorage
  /// </summary>
  public sealed class SqlServerDataStorage : DataStorageBase
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerDataStorage"/> class.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="connectionString">The connection string.</param>
    public SqlServerDataStorage(string applicationKey, string connectionString)
      : base(applicationKey, new GenericEntitySqlServerDataStorage(connectionString))
    {
    }

    #endregion
  }
}
