/*
 * Stores generic entities as XML files under a root directory: one subdirectory per application
 * key and one "<class name>.xml" file per class inside it. Each call resolves the key and class
 * name to a file path through getDirectoryName and getGenericEntityXmlFileDataStorage, then hands
 * the work to a new GenericEntityXmlFileDataStorage for that file. Both path steps use isInside to
 * reject keys or class names that would resolve outside their parent directory. The key-listing
 * methods scan the directories and read every XML file, silently skipping files that fail to load.
 */
using System.Collections.Generic;
using System.IO;
namespace telrotia.DataStorage
{
    public class GenericEntityXmlDirectoryDataStorage : IGenericEntityDataStorage
    {
        public GenericEntityXmlDirectoryDataStorage(string pathName)
        {
            // The trailing backslash is trimmed so that joining with "\\" later does not double
            // it.
            if (string.IsNullOrEmpty(pathName)) { throw new System.ArgumentException(@"invalid path name", nameof(pathName)); }
            PathName = pathName;
            if (PathName.EndsWith(@"\"))
                PathName = PathName.Substring(0, PathName.Length - 1);
        }

        private string PathName { get; set; }

        public void Save(GenericEntity genericEntity)
        {
            if (genericEntity == null) { return; }
            // Resolving the file creates the application directory if it is missing, so even a
            // save that then fails leaves that directory behind.
            this.getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey, genericEntity.FullClassName).Save(genericEntity);
        }

        /// <summary>
        /// Each item opens its own file storage, so the batch is a series of separate single saves
        /// with no shared commit.
        /// </summary>
        public void Save(IList<GenericEntity> genericEntities)
        {
            if (genericEntities == null || genericEntities.Count == 0) { return; }
            foreach (GenericEntity genericEntity in genericEntities)
            {
                getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey, genericEntity.FullClassName).Save(genericEntity);
            }
        }

        /// <summary>
        /// Find and Select also go through getGenericEntityXmlFileDataStorage, so a lookup for an
        /// unknown application key creates an empty directory for it.
        /// </summary>
        public GenericEntity Find(string id, string applicationKey, string fullClassName)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) { return null; }
            return getGenericEntityXmlFileDataStorage(applicationKey, fullClassName).Find(id, applicationKey, fullClassName);
        }

        public IList<GenericEntity> Select(string applicationKey, string fullClassName)
        {
            IList<GenericEntity> list = new List<GenericEntity>();
            if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) { return list; }
            return getGenericEntityXmlFileDataStorage(applicationKey, fullClassName).Select(applicationKey, fullClassName);
        }

        public void Delete(GenericEntity genericEntity)
        {
            if (genericEntity == null) return;
            getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey, genericEntity.FullClassName).Delete(genericEntity);
        }

        public void Delete(IList<GenericEntity> genericEntities)
        {
            if (genericEntities == null || genericEntities.Count == 0) return;
            foreach (GenericEntity genericEntity in genericEntities)
            {
                getGenericEntityXmlFileDataStorage(genericEntity.ApplicationKey, genericEntity.FullClassName).Delete(genericEntity);
            }
        }

        public void Delete(string applicationKey, string fullClassName)
        {
            if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) { return; }
            getGenericEntityXmlFileDataStorage(applicationKey, fullClassName).Delete(applicationKey, fullClassName);
        }

        /// <summary>
        /// Enumerates the class files first, then clears each file's entries for the key; files
        /// that fail to load are not listed and so are left alone.
        /// </summary>
        public void Delete(string applicationKey)
        {
            if (string.IsNullOrEmpty(applicationKey)) { return; }
            var classesNames = this.FindFullClassNames(applicationKey);
            foreach (var name in classesNames)
                getGenericEntityXmlFileDataStorage(applicationKey, name).Delete(applicationKey, name);
        }

        /// <summary>
        /// A file yields a name only if it loads; the empty catch drops any file that throws, and
        /// names are deduplicated in order of first appearance.
        /// </summary>
        public IList<string> FindFullClassNames(string applicationKey)
        {
            IList<string> options = new List<string>();
            if (string.IsNullOrEmpty(applicationKey)) { return options; }
            if (Directory.Exists(this.getDirectoryName(applicationKey)))
            {
                foreach (string file in Directory.GetFiles(this.getDirectoryName(applicationKey)))
                {
                    if (file.ToLowerInvariant().EndsWith(@".xml"))
                    {
                        try
                        {
                            var xmlDataStorage = new GenericEntityXmlFileDataStorage(file, false);
                            var names = xmlDataStorage.FindFullClassNames(applicationKey);
                            foreach (var name in names)
                            {
                                if (!options.Contains(name))
                                    options.Add(name);
                            }
                        }
                        catch { }
                    }
                }
            }
            return options;
        }

        /// <summary>
        /// Scans one level of subdirectories and every XML file in each; unlike FindFullClassNames
        /// it does not first check that the root exists.
        /// </summary>
        public IList<string> FindApplicationKeys()
        {
            IList<string> options = new List<string>();
            foreach (string directory in Directory.GetDirectories(this.PathName))
            {
                foreach (string file in Directory.GetFiles(directory))
                {
                    if (file.ToLowerInvariant().EndsWith(@".xml"))
                    {
                        try
                        {
                            var xmlDataStorage = new GenericEntityXmlFileDataStorage(file, false);
                            var names = xmlDataStorage.FindApplicationKeys();
                            foreach (var name in names)
                            {
                                if (!options.Contains(name))
                                    options.Add(name);
                            }
                        }
                        catch { }
                    }
                }
            }
            return options;
        }

        private GenericEntityXmlFileDataStorage getGenericEntityXmlFileDataStorage(string applicationKey, string fullClassName)
        {
            string directoryName = this.getDirectoryName(applicationKey);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            // A class name containing path segments such as "..\\x" would move the file out of the
            // key's directory: with root "C:\\data" and key "app" it resolves to
            // "C:\\data\\x.xml", which fails the isInside check and throws.
            string fileName = directoryName + "\\" + fullClassName + ".xml";
            if (!isInside(directoryName, fileName))
            {
                throw new System.ArgumentException(@"invalid class name", nameof(fullClassName));
            }
            return new GenericEntityXmlFileDataStorage(fileName, false);
        }

        /// <summary>
        /// Compares fully resolved paths, ignoring case, so relative segments in either one are
        /// resolved before the check.
        /// </summary>
        private static bool isInside(string baseDirectory, string path)
        {
            string fullBase = Path.GetFullPath(baseDirectory + "\\");
            // The trailing separator keeps "C:\\data\\app" from accepting a path under
            // "C:\\data\\app2".
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, System.StringComparison.OrdinalIgnoreCase);
        }

        private string getDirectoryName(string applicationKey)
        {
            // A key containing invalid path characters cannot name a directory, so existing
            // directories are searched for one whose files list this key.
            if (applicationKey != null && applicationKey.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                if (Directory.Exists(PathName))
                {
                    foreach (string directory in Directory.GetDirectories(PathName))
                    {
                        foreach (string file in Directory.GetFiles(directory))
                        {
                            if (file.ToLowerInvariant().EndsWith(@".xml"))
                            {
                                var xmlDataStorage = new GenericEntityXmlFileDataStorage(file, false);
                                var names = xmlDataStorage.FindApplicationKeys();
                                if (names.Contains(applicationKey))
                                {
                                    return directory;
                                }
                            }
                            // Only the first file in each directory is examined, whether or not it
                            // is XML, before moving to the next directory.
                            break;
                        }
                    }
                }
                // No directory was found, so a new GUID-named path under the root is returned;
                // each such call produces a different path.
                return PathName + "\\" + System.Guid.NewGuid().ToString();
            }
            string directoryName = PathName + "\\" + applicationKey;
            // Rejects keys like ".." or "..\\other" whose directory would resolve outside the
            // root.
            if (!isInside(PathName, directoryName))
            {
                throw new System.ArgumentException(@"invalid application key", nameof(applicationKey));
            }
            return directoryName;
        }
    }
}
