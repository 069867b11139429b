/*
 * Stores generic entities as XML files under a root directory, with one subdirectory per
 * application key and one .xml file per full class name inside it. Reads and writes on a single
 * file are handed to GenericEntityXmlFileDataStorage. Per-entity operations find their file
 * through getGenericEntityXmlFileDataStorage, which builds the path, rejects names that would
 * leave the application directory and creates that directory if it is missing. The listing
 * operations scan the tree instead: they open each .xml file and merge the keys or class names it
 * reports. An application key containing characters invalid in paths is stored under a directory
 * with a generated name, found again by reading file contents.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace telrotia.DataStorage
{
  public class GenericEntityXmlDirectoryDataStorage : IGenericEntityDataStorage
  {
    public GenericEntityXmlDirectoryDataStorage(string pathName)
    {
      if (string.IsNullOrEmpty(pathName))
      {
        throw new ArgumentException("invalid path name", "pathName");
      }
      
      PathName = pathName;
      // One trailing separator is removed. For example, "C:\data\" becomes "C:\data".
      if (PathName.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        PathName = PathName.Substring(0, PathName.Length - 1);
      }
    }

    /// <summary>
    /// Root directory without a trailing separator. Application directories are its direct
    /// children.
    /// </summary>
    private string PathName { get; set; }

    /// <summary>
    /// A new file storage object is built for each call, so nothing is cached between calls. The
    /// write itself is left to that object.
    /// </summary>
    public void Save(GenericEntity genericEntity)
    {
      if (genericEntity == null)
      {
        return;
      }

      GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey,
                                                                                                           genericEntity.FullClassName);
      genericEntityXmlFileDataStorage.Save(genericEntity);
    }

    public void Save(IList<GenericEntity> genericEntities)
    {
      if ((genericEntities == null) ||
          (genericEntities.Count == 0))
      {
        return;
      }

      // Each item is routed to the file for its own key and class name. A null item throws when
      // its keys are read.
      foreach (GenericEntity genericEntity in genericEntities)
      {
        GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey, 
                                                                                                             genericEntity.FullClassName);
        genericEntityXmlFileDataStorage.Save(genericEntity);
      }
    }

    public GenericEntity Find(string id, string applicationKey, string fullClassName)
    {
      if (string.IsNullOrEmpty(id) ||
          string.IsNullOrEmpty(applicationKey) ||
          string.IsNullOrEmpty(fullClassName))
      {
        return null;
      }

      // Resolving the file creates the application directory if it is missing, even when nothing
      // is found.
      GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(applicationKey, fullClassName);
      return genericEntityXmlFileDataStorage.Find(id, applicationKey, fullClassName);
    }

    public IList<GenericEntity> Select(string applicationKey, string fullClassName)
    {
      IList<GenericEntity> genericEntities = new List<GenericEntity>();

      if (string.IsNullOrEmpty(applicationKey) ||
          string.IsNullOrEmpty(fullClassName))
      {
        return genericEntities;
      }

      GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(applicationKey, fullClassName);
      return genericEntityXmlFileDataStorage.Select(applicationKey, fullClassName);
    }

    public void Delete(GenericEntity genericEntity)
    {
      if (genericEntity == null)
      {
        return;
      }

      GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey, 
                                                                                                           genericEntity.FullClassName);
      genericEntityXmlFileDataStorage.Delete(genericEntity);
    }

    public void Delete(IList<GenericEntity> genericEntities)
    {
      if ((genericEntities == null) ||
          (genericEntities.Count == 0))
      {
        return;
      }

      foreach (GenericEntity genericEntity in genericEntities)
      {
        GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey,
                                                                                                             genericEntity.FullClassName);
        genericEntityXmlFileDataStorage.Delete(genericEntity);
      }
    }

    public void Delete(string applicationKey, string fullClassName)
    {
      if (string.IsNullOrEmpty(applicationKey) ||
          string.IsNullOrEmpty(fullClassName))
      {
        return;
      }

      GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(applicationKey, fullClassName);
      genericEntityXmlFileDataStorage.Delete(applicationKey, fullClassName);
    }

    /// <summary>
    /// The class names come from the files on disk. Each file then has its entries for this key
    /// deleted through its own storage object.
    /// </summary>
    public void Delete(string applicationKey)
    {
      if (string.IsNullOrEmpty(applicationKey))
      {
        return;
      }

      IList<string> fullClassNames = FindFullClassNames(applicationKey);
      foreach (string fullClassName in fullClassNames)
      {
        GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = getGenericEntityXmlFileDataStorage(applicationKey, fullClassName);
        genericEntityXmlFileDataStorage.Delete(applicationKey, fullClassName);
      }
    }

    public IList<string> FindFullClassNames(string applicationKey)
    {
      IList<string> fullClassNames = new List<string>();

      if (string.IsNullOrEmpty(applicationKey))
      {
        return fullClassNames;
      }

      if (Directory.Exists(getDirectoryName(applicationKey)))
      {
        string[] fileNames = Directory.GetFiles(getDirectoryName(applicationKey));
        foreach (string fileName in fileNames)
        {
          // Only names ending in .xml, in any letter case, are opened. The empty catch skips any
          // file that cannot be loaded or read.
          if (fileName.ToLowerInvariant().EndsWith(".xml"))
          {
            try
            {
              GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = new GenericEntityXmlFileDataStorage(fileName, false, null);
              foreach (string fullClassName in genericEntityXmlFileDataStorage.FindFullClassNames(applicationKey))
              {
                if (!fullClassNames.Contains(fullClassName))
                {
                  fullClassNames.Add(fullClassName);
                }
              }
            }
            catch
            {
            }
          }
        }
      }

      return fullClassNames;
    }

    /// <summary>
    /// Keys are read from file contents rather than from directory names, since a directory name
    /// may be generated. GetDirectories throws if PathName does not exist.
    /// </summary>
    public IList<string> FindApplicationKeys()
    {
      IList<string> applicationKeys = new List<string>();
      
      string[] directoryNames = Directory.GetDirectories(PathName);

      foreach (string directoryName in directoryNames)
      {
        string[] fileNames = Directory.GetFiles(directoryName);
        foreach (string fileName in fileNames)
        {
          if (fileName.ToLowerInvariant().EndsWith(".xml"))
          {
            try
            {
              GenericEntityXmlFileDataStorage genericEntityXmlFileDataStorage = new GenericEntityXmlFileDataStorage(fileName, false, null);
              foreach (string applicationKey in genericEntityXmlFileDataStorage.FindApplicationKeys())
              {
                if (!applicationKeys.Contains(applicationKey))
                {
                  applicationKeys.Add(applicationKey);
                }
              }
            }
            catch
            {
            }
          }
        }
      }

      return applicationKeys;      
    }

    /// <summary>
    /// A class name that is rooted or contains ".." could point outside the application directory.
    /// Example: "..\y" combines to a path one level up, so isWithin rejects it before anything is
    /// created.
    /// </summary>
    private GenericEntityXmlFileDataStorage getGenericEntityXmlFileDataStorage(string applicationKey, string fullClassName)
    {
      string directoryName = getDirectoryName(applicationKey);
      string fileName = Path.Combine(directoryName, fullClassName + ".xml");
      if (!isWithin(directoryName, fileName))
      {
        throw new ArgumentException("invalid full class name", "fullClassName");
      }

      // Created here so that a later write has a directory for its file.
      if (!Directory.Exists(directoryName))
      {
        Directory.CreateDirectory(directoryName);
      }

      return new GenericEntityXmlFileDataStorage(fileName, false, null);
    }

    /// <summary>
    /// Compares canonical full paths, ignoring case. The separator is appended before StartsWith so
    /// that a sibling path such as "C:\data2" does not count as inside "C:\data".
    /// </summary>
    private static bool isWithin(string basePath, string path)
    {
      string fullBasePath = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      string fullPath = Path.GetFullPath(path);
      return fullPath.Equals(fullBasePath, StringComparison.OrdinalIgnoreCase) ||
             fullPath.StartsWith(fullBasePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    private string getDirectoryName(string applicationKey)
    {
      if (applicationKey != null)
      {
        // Keys that cannot form a path are matched by file contents. In each subdirectory only the
        // first file is tested; if it is not .xml or does not list the key, the loop breaks to the
        // next directory. Example: a directory whose first file is notes.txt never matches, even
        // if later files hold the key.
        if (applicationKey.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
          if (Directory.Exists(PathName))
          {
            foreach (string directoryName in Directory.GetDirectories(PathName))
            {
              string[] fileNames = Directory.GetFiles(directoryName);
              foreach (string fileName in fileNames)
              {
                if ((!fileName.ToLowerInvariant().EndsWith(".xml")) ||
                    (!new GenericEntityXmlFileDataStorage(fileName, false, null).FindApplicationKeys().Contains(applicationKey)))
                {
                  break;
                }

                return directoryName;
              }
            }
          }

          // With no match, a new directory name is made from a GUID. It is created only later, by
          // getDirectoryName's caller getGenericEntityXmlFileDataStorage.
          return Path.Combine(PathName, Guid.NewGuid().ToString());
        }
      }

      // A usable key names its directory directly. isWithin rejects keys such as ".." or rooted
      // paths that would escape PathName, and a null key makes Path.Combine throw
      // ArgumentNullException.
      string applicationDirectoryName = Path.Combine(PathName, applicationKey);
      if (!isWithin(PathName, applicationDirectoryName))
      {
        throw new ArgumentException("invalid application key", "applicationKey");
      }

      return applicationDirectoryName;
    }
  }
}
