namespace telrotia.DataStorage
{
  #region Using

  #endregion

  /// <summary>
  /// XmlFileDataStorage
  /// </summary>
  public sealed class XmlFileDataStorage : DataStorageBase
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlFileDataStorage"/> class.
    /// </summary>
    /// <param name="applicationKey">The application key.  This makes the DataStorage unique in the case that
    /// The same DataStorage is used by more than one application running on the same computer.  For example,
    /// if the DataStorage contains a database of employees, then multiple applications requiring access to that
    /// database can have the same DataStorage accessing the same file.  If different applications require different
    /// databases of employees, then given each DataStorage an applicationKey will insure the integrity of the
    /// employee database.</param>
    /// <param name="fileName">The name of the file that contains the data in XML.</param>
    /// <param name="enableEncryption">if set to true the data file will be encrypted..</param>
    public XmlFileDataStorage(string applicationKey, string fileName, bool enableEncryption)
      : base(applicationKey, new GenericEntityXmlFileDataStorage(fileName, enableEncryption))
    {
    }

    #endregion
  }
}
