namespace telrotia.DataStorage
{
  #region Using

  #endregion

  /// <summary>
  /// XmlDirectoryDataStorage
  /// </summary>
  public sealed class XmlDirectoryDataStorage : DataStorageBase
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlDirectoryDataStorage"/> class.
    /// </summary>
    /// <param name="applicationKey">The application key.  This makes the DataStorage unique in the case that
    /// The same DataStorage is used by more than one application running on the same computer.  For example,
    /// if the DataStorage contains a database of employees, then multiple applications requiring access to that
    /// database can have the same DataStorage accessing the same file.  If different applications require different
    /// databases of employees, then given each DataStorage an applicationKey will insure the integrity of the
    /// employee database.</param>
    /// <param name="pathName">The path name to the directory that contains XML files of the data will be stored.</param>
    public XmlDirectoryDataStorage(string applicationKey, string pathName)
      : base(applicationKey, new GenericEntityXmlDirectoryDataStorage(pathName))
    {
    }

    #endregion
  }
}
