namespace telrotia.DataStorage
{
  #region Using

  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.IO;
  using System.Linq;
  using System.Security.Cryptography;
  using System.Text;
  using System.Xml.Linq;

  #endregion

  /// <summary>
  /// The backing store for DataStorage maintained in an XML file.
  /// </summary>
  public class GenericEntityXmlFileDataStorage : IGenericEntityDataStorage
  {
    #region Private Fields and Methods and Properties

    /// <summary>
    /// Lock for synchronizing access to document
    /// </summary>
    private static string _documentLock = "telrotia.DataStorage.GenericEntityXmlFileDataStorage";

    /// <summary>
    /// The pass phrase for encrypting the data.
    /// </summary>
    private static string _globalPassPhrase = "YOUR-PASS-PHRASE";

    /// <summary>
    /// Gets and sets a value indicating whether to enable the encryption.
    /// </summary>
    /// <value>
    /// The enable encryption.
    /// </value>
    private bool EnableEncryption { get; set; }

    /// <summary>
    /// Find the existing GenericEntity node in the document.
    /// </summary>
    /// <param name="entityId">The entity identifier.</param>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">Name of the full class.</param>
    /// <returns>The existing GenericEntity node if the id, applicationKey, and genericObjectTypeName are the same.</returns>
    private XElement findExisting(string entityId, string applicationKey, string fullClassName)
    {
      foreach (var genericEntity in GenericEntitiesNode.Descendants().Where(c => c.Name.LocalName == "GenericEntity" && c.Attribute("EntityId").Value == entityId &&
                                                                                 c.Attribute("ApplicationKey").Value == applicationKey &&
                                                                                 c.Attribute("FullClassName").Value == fullClassName))
      {
        return genericEntity;
      }

      // Not found it
      return null;
    }

    /// <summary>
    /// Encrypts the specified clear text.
    /// </summary>
    /// <param name="clearText">The clear text.</param>
    /// <param name="passphrase">The passphrase.</param>
    /// <returns>The encrypted string.</returns>
    /// <exception cref="System.Exception">Exception occurred during encryption</exception>
    public static string Encrypt(string clearText, string passphrase)
    {
      try
      {
        MD5CryptoServiceProvider hashMD5Provider = new MD5CryptoServiceProvider();
        TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
        tdesProvider.Key = hashMD5Provider.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
        tdesProvider.Mode = CipherMode.ECB;
        tdesProvider.Padding = PaddingMode.PKCS7;
        var bytes = Encoding.UTF8.GetBytes(clearText);
        return Convert.ToBase64String(tdesProvider.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
      }
      catch (Exception e)
      {
        throw new Exception("Exception occurred during encryption of ", e);
      }
    }

    /// <summary>
    /// Decrypts the specified encrypted text.
    /// </summary>
    /// <param name="encryptedText">The encrypted text.</param>
    /// <param name="passphrase">The passphrase.</param>
    /// <returns>The decrypted string.</returns>
    /// <exception cref="System.Exception">Exception occurred during decrypt encryptedText</exception>
    public static string Decrypt(string encryptedText, string passphrase)
    {
      try
      {
        MD5CryptoServiceProvider hashMD5Provider = new MD5CryptoServiceProvider();
        TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
        tdesProvider.Key = hashMD5Provider.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
        tdesProvider.Mode = CipherMode.ECB;
        tdesProvider.Padding = PaddingMode.PKCS7;

        byte[] encryptedData = Convert.FromBase64String(encryptedText);
        ICryptoTransform ct = tdesProvider.CreateDecryptor();
        return Encoding.UTF8.GetString(ct.TransformFinalBlock(encryptedData, 0, encryptedData.Length));
      }
      catch (Exception e)
      {
        throw new Exception("Exception occurred during decrypt", e);
      }
    }

    /// <summary>
    /// Save to file
    /// </summary>
    private void SaveToFile()
    {
      try
      {
        // Encrypt the file
        if (EnableEncryption)
        {
          var root = Document.Root;

          // Stamp the root with a new guid before saving
          string guid = Guid.NewGuid().ToString();
          if (root != null)
          {
            if (root.Attribute("GUID") == null)
            {
              root.Add(new XAttribute("GUID", guid));
            }
            else
            {
              root.SetAttributeValue("GUID", guid);
            }
          }

          string xmlData = Encrypt(Document.ToString(), _globalPassPhrase);
          File.WriteAllText(FileNameDat, xmlData);

          // Delete old one if any
          if (FileNameXml != FileNameDat && File.Exists(FileNameXml))
          {
            File.Delete(FileNameXml);
          }
        }
        else
        {
          Document.Save(FileNameXml);
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Exception occurred during writing ApplicationDataStorage to file " + FileName, ex);
      }
    }

    /// <summary>
    /// Loads data from file.
    /// </summary>
    /// <returns>True if the file was loaded into protected Document field and it is not corrupted.</returns>
    private bool LoadFromFile()
    {
      bool ret = true;

      if (EnableEncryption)
      {
        // Encrypted file doesn't exist, try unencrypted file
        if (!File.Exists(FileNameDat))
        {
          // Nope, create new one if no unencrypted file exists or load from unencrypted file if it exists
          if (!File.Exists(FileNameXml))
          {
            Document = new XDocument(new XElement("GenericEntities", new XAttribute("GUID", Guid.NewGuid().ToString())));
          }
          else
          {
            Document = XDocument.Load(FileNameXml);
          }
        }
        else
        {
          // Load from encrypted file
          try
          {
            using (new MemoryStream())
            {
              string filteredXml = Decrypt(File.ReadAllText(FileNameDat), _globalPassPhrase);

              if (filteredXml == null)
              {
                ret = false;
                return ret;
              }

              Document = new XDocument(XElement.Parse(filteredXml));
            }
          }
          catch (Exception ex)
          {
            ret = false;
            throw new Exception("Exception occurred during reading ApplicationDataStorage from file", ex);
          }
        }
      }
      else
      {
        // File doesn't exist or we have no data.
        if (!File.Exists(FileNameXml))
        {
          Document = new XDocument(new XElement("GenericEntities"));
        }
        else
        {
          Document = XDocument.Load(FileNameXml);
        }
      }

      return ret;
    }

    /// <summary>
    /// Gets or sets the name of the used file.
    /// </summary>
    private string FileNameXml { get; set; }

    /// <summary>
    /// Gets the name of the encrypted file.
    /// </summary>
    private string FileNameDat
    {
      get
      {
        return FileNameXml.Replace(".xml", ".dat");
      }
    }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    private string FileName
    {
      get
      {
        // Encrypted file
        if (EnableEncryption)
        {
          return FileNameDat;
        }

        // Unencrypted file
        return FileNameXml;
      }
    }

    /// <summary>
    /// Gets or sets the document holding this file.
    /// </summary>
    private XDocument Document { get; set; }

    /// <summary>
    /// Gets or sets the data node.
    /// </summary>
    private XElement GenericEntitiesNode { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEntityXmlFileDataStorage"/> class.
    /// </summary>
    /// <param name="fileName">The name of the file that contains all the DataStorage.</param>
    /// <param name="enableEncryption">if set to true encryption is enabled.</param>
    public GenericEntityXmlFileDataStorage(string fileName, bool enableEncryption = false)
    {
      FileNameXml = fileName;
      EnableEncryption = enableEncryption;

      try
      {
        LoadFromFile();

        if (Document == null)
        {
          throw new ArgumentException("Can not create XDocument", "fileName");
        }

        // Find the root of GenericEntities
        foreach (var genericEntitiesNode in Document.Descendants().Where(c => c.Name.LocalName == "GenericEntities"))
        {
          GenericEntitiesNode = genericEntitiesNode;
          break;
        }
      }
      catch (Exception ex)
      {
        throw new ArgumentException(ex.Message, "fileName");
      }
    }

    #endregion

    #region IGenericEntityDataStorage Members

    /// <summary>
    /// Save the GenericEntity.
    /// </summary>
    /// <param name="genericEntity">The Item to save.</param>
    public void Save(GenericEntity genericEntity)
    {
      if (genericEntity == null)
      {
        return;
      }

      lock (_documentLock)
      {
        // Find existing Item
        var existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);

        // Create the new XElement item
        var entity = new XElement("GenericEntity", new XAttribute("EntityId", genericEntity.EntityId), new XAttribute("ApplicationKey", genericEntity.ApplicationKey), new XAttribute("FullClassName", genericEntity.FullClassName), genericEntity.XmlSerialization);
        if (existing == null)
        {
          GenericEntitiesNode.Add(entity);
        }
        else
        {
          existing.ReplaceWith(entity);
        }

        SaveToFile();
      }
    }

    /// <summary>
    /// Save a list of GenericEntity.
    /// </summary>
    /// <param name="genericEntities">The list of GenericEntity.</param>
    public void Save(IList<GenericEntity> genericEntities)
    {
      if (genericEntities == null || genericEntities.Count == 0)
      {
        return;
      }

      lock (_documentLock)
      {
        foreach (var genericEntity in genericEntities)
        {
          // Find existing Item
          var existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);

          // Create the new XElement item
          var entity = new XElement("GenericEntity", new XAttribute("EntityId", genericEntity.EntityId), new XAttribute("ApplicationKey", genericEntity.ApplicationKey), new XAttribute("FullClassName", genericEntity.FullClassName), genericEntity.XmlSerialization);
          if (existing == null)
          {
            GenericEntitiesNode.Add(entity);
          }
          else
          {
            existing.ReplaceWith(entity);
          }
        }

        SaveToFile();
      }
    }

    /// <summary>
    /// Gets the GenericEntity of Type T with a given ID for a given application deserialized from a file.
    /// </summary>
    /// <param name="id">The unique identifier for the GenericEntity.</param>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericEntity to be obtained from file.</param>
    /// <returns>The requested GenericEntity, or null if it can not be found.</returns>
    public GenericEntity Find(string id, string applicationKey, string fullClassName)
    {
      // Check arguments
      if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName))
      {
        return null;
      }

      // Get entities
      foreach (var xmlData in from c in GenericEntitiesNode.Descendants("GenericEntity") let idAttribute = c.Attribute("EntityId") let applicationKeyAttribute = c.Attribute("ApplicationKey") let fullClassNameAttribute = c.Attribute("FullClassName") where idAttribute.Value == id && applicationKeyAttribute.Value == applicationKey && fullClassNameAttribute.Value == fullClassName select new
      {
        EntityId = idAttribute,
        ApplicationKey = applicationKeyAttribute,
        FullClassName = fullClassNameAttribute,
        Xml = c.FirstNode
      })
      {
        // Should never happen
        if (xmlData == null || xmlData.ApplicationKey == null || xmlData.FullClassName == null || xmlData.EntityId == null || xmlData.Xml == null)
        {
          continue;
        }

        return new GenericEntity { ApplicationKey = xmlData.ApplicationKey.Value, FullClassName = xmlData.FullClassName.Value, EntityId = xmlData.EntityId.Value, XmlSerialization = xmlData.Xml as XElement };
      }

      return null;
    }

    /// <summary>
    /// Gets a list of all stored GenericObject of type fullClassName.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericObject to be obtained from file.</param>
    /// <returns>A list of all GenericObjects of type T that have been stored.</returns>
    public IList<GenericEntity> Select(string applicationKey, string fullClassName)
    {
      IList<GenericEntity> entities = new List<GenericEntity>();

      // Check arguments
      if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName))
      {
        return entities;
      }

      // Get entities
      foreach (var xmlData in from c in GenericEntitiesNode.Descendants("GenericEntity") let applicationKeyAttribute = c.Attribute("ApplicationKey") let fullClassNameAttribute = c.Attribute("FullClassName") where applicationKeyAttribute.Value == applicationKey && fullClassNameAttribute.Value == fullClassName select new
      {
        EntityId = c.Attribute("EntityId"),
        ApplicationKey = c.Attribute("ApplicationKey"),
        FullClassName = c.Attribute("FullClassName"),
        Xml = c.FirstNode
      })
      {
        // Should never happen
        if (xmlData == null || xmlData.ApplicationKey == null || xmlData.FullClassName == null || xmlData.EntityId == null || xmlData.Xml == null)
        {
          continue;
        }

        GenericEntity ent = new GenericEntity();
        ent.ApplicationKey = xmlData.ApplicationKey.Value;
        ent.FullClassName = xmlData.FullClassName.Value;
        ent.EntityId = xmlData.EntityId.Value;
        ent.XmlSerialization = xmlData.Xml as XElement;
        entities.Add(ent);
      }

      return entities;
    }

    /// <summary>
    /// Delete the GenericEntity from the file.
    /// </summary>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    /// <param name="genericEntity">The GenericEntity to be deleted.</param>
    public void Delete(GenericEntity genericEntity)
    {
      if (genericEntity == null)
      {
        return;
      }

      lock (_documentLock)
      {
        // Find existing Item
        var existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);

        if (existing != null)
        {
          existing.Remove();
        }

        SaveToFile();
      }
    }

    /// <summary>
    /// Deletes the GenericEntities from the file.
    /// </summary>
    /// <param name="genericEntities">The GenericEntities to be deleted.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    public void Delete(IList<GenericEntity> genericEntities)
    {
      if (genericEntities == null || genericEntities.Count == 0)
      {
        return;
      }

      lock (_documentLock)
      {
        foreach (var genericEntity in genericEntities)
        {
          if (genericEntity != null)
          {
            // Find existing Item
            var existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);

            if (existing != null)
            {
              existing.Remove();
            }
          }
        }

        SaveToFile();
      }
    }

    /// <summary>
    /// Deletes GenericEntities of fullClassName from a given application from the file.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <param name="fullClassName">The full name of the GenericObject to be deleted from file.</param>
    /// <remarks>Nothing is deleted if object is not found.</remarks>
    public void Delete(string applicationKey, string fullClassName)
    {
      // Check arguments
      if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName))
      {
        return;
      }

      lock (_documentLock)
      {
        // Delete entities
        var deleteThese = new Collection<XElement>();
        foreach (var genericEntity in GenericEntitiesNode.Descendants("GenericEntity").Where(c => c.Attribute("ApplicationKey").Value == applicationKey && c.Attribute("FullClassName").Value == fullClassName))
        {
          if (genericEntity != null)
          {
            deleteThese.Add(genericEntity);
          }
        }

        foreach (var genericEntity in deleteThese)
        {
          genericEntity.Remove();
        }

        SaveToFile();
      }
    }

    /// <summary>
    /// Deletes GenericEntities of a given application from the file.
    /// </summary>
    /// <remarks>Other applications will be unaffected.</remarks>
    /// <param name="applicationKey">The application key.</param>
    public void Delete(string applicationKey)
    {
      // Check arguments
      if (string.IsNullOrEmpty(applicationKey))
      {
        return;
      }

      lock (_documentLock)
      {
        // Delete entities
        var deleteThese = new Collection<XElement>();
        foreach (var genericEntity in GenericEntitiesNode.Descendants("GenericEntity").Where(c => c.Attribute("ApplicationKey").Value == applicationKey))
        {
          if (genericEntity != null)
          {
            deleteThese.Add(genericEntity);
          }
        }

        foreach (var genericEntity in deleteThese)
        {
          genericEntity.Remove();
        }

        SaveToFile();
      }
    }

    /// <summary>
    /// Finds the full class names.
    /// </summary>
    /// <param name="applicationKey">The application key.</param>
    /// <returns>A list of all full class names saved for a given application.</returns>
    public IList<string> FindFullClassNames(string applicationKey)
    {
      IList<string> names = new List<string>();

      // Check arguments
      if (string.IsNullOrEmpty(applicationKey))
      {
        return names;
      }

      // Get entities
      foreach (var xmlData in from c in GenericEntitiesNode.Descendants("GenericEntity") let applicationKeyAttribute = c.Attribute("ApplicationKey") where applicationKeyAttribute.Value == applicationKey select c.Attribute("FullClassName").Value)
      {
        if (xmlData != null && !names.Contains(xmlData))
        {
          names.Add(xmlData);
        }
      }

      return names;
    }

    /// <summary>
    /// Finds the application keys from the data store file.
    /// </summary>
    /// <returns>A list of all application keys saved in the file.</returns>
    public IList<string> FindApplicationKeys()
    {
      IList<string> names = new List<string>();

      // Get entities
      foreach (var applicationKey in from c in GenericEntitiesNode.Descendants("GenericEntity") select c.Attribute("ApplicationKey").Value)
      {
        if (applicationKey != null && !names.Contains(applicationKey))
        {
          names.Add(applicationKey);
        }
      }

      return names;
    }

    #endregion
  }
}
